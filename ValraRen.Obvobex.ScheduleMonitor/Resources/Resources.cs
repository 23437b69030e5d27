/*
 * Every image property builds a new square bitmap on each read, so two reads never return the same
 * object, and a caller that needs one shared image must keep its own, as the maintenance plan
 * loader does in a static field. A Bitmap made this way uses 32-bit ARGB pixels that start fully
 * transparent.
 */
using System.Drawing;

namespace ValraRen.Obvobex.ScheduleMonitor.Resources
{
    /// <summary>
    /// The images and the icon of the monitor. The art is missing: each one is a blank
    /// placeholder of the size its name gives (16 pixels otherwise).
    /// </summary>
    public class Resources
    {
        /// <summary>
        /// Size is used for both width and height, so every image is square; a size of zero or less
        /// makes the Bitmap constructor throw.
        /// </summary>
        private static Bitmap Blank(int Size)
        {
            return new Bitmap(Size, Size);
        }

        /// <summary>
        /// Property names matter beyond this class: the plug-in loader uses reflection to read the
        /// property whose name equals the Icon text of a plug-in definition, so renaming a property
        /// leaves such plug-ins without an icon.
        /// </summary>
        public static Bitmap AgentCategory { get { return Blank(16); } }
        public static Bitmap AgentJobDisable { get { return Blank(16); } }
        public static Bitmap AgentJobDisabled { get { return Blank(16); } }
        public static Bitmap AgentJobEnable { get { return Blank(16); } }
        public static Bitmap AgentJobEnabled { get { return Blank(16); } }
        public static Bitmap AgentJobRunning { get { return Blank(16); } }
        public static Bitmap AgentJobStart { get { return Blank(16); } }
        public static Bitmap AgentJobStop { get { return Blank(16); } }
        /// <summary>
        /// Some properties are typed Image and others Bitmap, but every getter returns a Bitmap;
        /// the declared type only limits what callers can use without a cast.
        /// </summary>
        public static Image AgentLog { get { return Blank(16); } }
        public static Image AgentStep { get { return Blank(16); } }
        public static Image AlwaysOnLog { get { return Blank(16); } }
        public static Bitmap Attunity { get { return Blank(16); } }
        public static Bitmap AttunityCdc { get { return Blank(16); } }
        public static Bitmap AttunityDelete { get { return Blank(16); } }
        public static Bitmap AttunityInsert { get { return Blank(16); } }
        public static Bitmap AttunityLatency { get { return Blank(16); } }
        public static Bitmap AttunityTable { get { return Blank(16); } }
        public static Bitmap AttunityTask { get { return Blank(16); } }
        public static Bitmap AttunityUpdate { get { return Blank(16); } }
        public static Bitmap BlockedProcess { get { return Blank(16); } }
        public static Image Cancel_16 { get { return Blank(16); } }
        public static Bitmap Collapse { get { return Blank(16); } }
        public static Bitmap DiskSpace { get { return Blank(16); } }
        public static Image DiskSpaceDataFile { get { return Blank(16); } }
        public static Image DiskSpaceDatabase { get { return Blank(16); } }
        public static Image DiskSpaceLogFile { get { return Blank(16); } }
        public static Image ErrorLog { get { return Blank(16); } }
        public static Bitmap Expand { get { return Blank(16); } }
        public static Bitmap Hash { get { return Blank(16); } }
        public static Bitmap IO { get { return Blank(16); } }
        public static Image Loading { get { return Blank(16); } }
        public static Bitmap M3_16 { get { return Blank(16); } }
        /// <summary>
        /// 24 pixels square, one of the few sizes that differ from 16.
        /// </summary>
        public static Image Magnifier_24 { get { return Blank(24); } }
        /// <summary>
        /// The maintenance plan loader reads this once into a static field, so all of its rows
        /// share that one bitmap.
        /// </summary>
        public static Image MaintenancePlan { get { return Blank(16); } }
        public static Image ManageConnection { get { return Blank(16); } }
        public static Image MenuAutoRefresh { get { return Blank(16); } }
        public static Image MenuFeature { get { return Blank(16); } }
        public static Image MenuRefresh { get { return Blank(16); } }
        public static Image Monitor { get { return Blank(16); } }
        public static Image Novitchok { get { return Blank(16); } }
        public static Bitmap PageLifeExpectancy { get { return Blank(16); } }
        public static Bitmap Percent { get { return Blank(16); } }
        public static Image PowerBI_16 { get { return Blank(16); } }
        /// <summary>
        /// 20 pixels square, while the property before it with the same prefix is 16.
        /// </summary>
        public static Image PowerBI_20 { get { return Blank(20); } }
        public static Image PowerBI_Error { get { return Blank(16); } }
        public static Image PowerBI_Perf { get { return Blank(16); } }
        public static Image PowerBI_Report { get { return Blank(16); } }
        public static Image PowerBI_User { get { return Blank(16); } }
        public static Bitmap SqlMemory { get { return Blank(16); } }
        public static Bitmap SqlMemoryBroker { get { return Blank(16); } }
        public static Bitmap SqlMemoryClerk { get { return Blank(16); } }
        public static Bitmap SqlMemoryCpu { get { return Blank(16); } }
        public static Bitmap SqlMemoryGrant { get { return Blank(16); } }
        public static Bitmap SqlMemoryNode { get { return Blank(16); } }
        public static Bitmap SqlPortUsage { get { return Blank(16); } }
        public static Bitmap SsisPackage { get { return Blank(16); } }
        public static Bitmap SsisTask { get { return Blank(16); } }
        public static Bitmap StatusFailure { get { return Blank(16); } }
        public static Bitmap StatusRunning { get { return Blank(16); } }
        public static Bitmap StatusSuccess { get { return Blank(16); } }
        public static Bitmap StatusWarning { get { return Blank(16); } }
        public static Image Talend { get { return Blank(16); } }
        public static Image TesseractCategory { get { return Blank(16); } }
        public static Image TesseractHeader { get { return Blank(16); } }
        public static Image TesseractTest { get { return Blank(16); } }
        /// <summary>
        /// The only Icon: a fresh 16-pixel bitmap is turned into a Windows icon handle that
        /// Icon.FromHandle wraps, and a new handle is made on every read.
        /// </summary>
        public static Icon TheEye { get { return Icon.FromHandle(Blank(16).GetHicon()); } }
    }
}
