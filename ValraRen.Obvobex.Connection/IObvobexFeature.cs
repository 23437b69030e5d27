using System.Windows.Forms;

namespace ValraRen.Obvobex.Connection
{
    /// <summary>
    /// <para>A feature hosted in an Obvobex window: the host forwards its form events to it.</para>
    /// </summary>
    public interface IObvobexFeature
    {
        void SmoothActivate(Form ParentForm);
        void FormActivated(Form ParentForm);
        void FormDeactivated(Form ParentForm);
        void Resized(Form ParentForm);
        void Shown(Form ParentForm, bool HideOtherFeatures);
        void Hidden(Form ParentForm);
        bool ProcessCmdKey(Form ParentForm, ref Message Msg, Keys KeyData);
    }
}
