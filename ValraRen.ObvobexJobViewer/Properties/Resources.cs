using System.Drawing;

namespace ValraRen.ObvobexJobViewer.Properties
{
    /// <summary>
    /// The deploy window's art. It is missing: each image is a blank placeholder.
    /// </summary>
    internal class Resources
    {
        internal static Icon ico_deploy_db { get { return Icon.FromHandle(new Bitmap(16, 16).GetHicon()); } }
        internal static Image deploy_db_16 { get { return new Bitmap(16, 16); } }
    }
}
