// TEMPORARY: signatures of the project's own classes that are still to be written, so that the
// rest of ScheduleMonitor builds meanwhile. Each issue moves its class out of this file, written
// for real, and the last one deletes the file. Nothing here is done: every body throws.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    public class ScheduleControl : UserControl, IPlexiContainer
    {
        public class TimeCursorEventArgs : EventArgs { public DateTime? TimeCursor; }
        public class LastRefreshEventArgs : EventArgs { public DateTime LastRefreshDate; }
        public class ObjectUnderMouseEventArgs : EventArgs { public Row Row; public Item Item; public string ItemSubKey; }

        public ScheduleControl(DatabaseConnection DbConnection, ILoader Loader, DateTime StartDate, DateTime EndDate, ScheduleType ScheduleType, Menu MonitorMenu, bool SelfLoading) { throw new NotImplementedException(); }

        public event EventHandler<TimeCursorEventArgs> TimeCursorChanged;
        public event EventHandler<LastRefreshEventArgs> LastRefreshDateChanged;
        public event EventHandler<ObjectUnderMouseEventArgs> ObjectUnderMouseChanged;

        public Menu MonitorMenu { get { throw new NotImplementedException(); } }
        public ILoader Loader { get { throw new NotImplementedException(); } }
        public string TraceFile { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public void MonitorMenu_RefreshHandler(object Sender, EventArgs e) { throw new NotImplementedException(); }
        public void MonitorMenu_FrameDateChangeHandler(object Sender, Menu.DateChangeEventArgs e) { throw new NotImplementedException(); }
        public void MonitorMenu_ZoomFitHandler(object Sender, EventArgs e) { throw new NotImplementedException(); }
        public void MonitorMenu_ZoomPlusHandler(object Sender, EventArgs e) { throw new NotImplementedException(); }
        public void MonitorMenu_ZoomMinusHandler(object Sender, EventArgs e) { throw new NotImplementedException(); }
        public void MonitorMenu_HightlightSelectedItemsHandler(object Sender, Menu.HighlightSelectedItemsEventArgs e) { throw new NotImplementedException(); }
        public void MonitorMenu_PreviewDetailsHandler(object Sender, Menu.PreviewDetailsEventArgs e) { throw new NotImplementedException(); }

        public void SmoothActivate(Form ParentForm) { throw new NotImplementedException(); }
        public void FormActivated(Form ParentForm) { throw new NotImplementedException(); }
        public void FormDeactivated(Form ParentForm) { throw new NotImplementedException(); }
        public void Resized(Form ParentForm) { throw new NotImplementedException(); }
        public void Shown(Form ParentForm, bool HideOtherFeatures) { throw new NotImplementedException(); }
        public void Hidden(Form ParentForm) { throw new NotImplementedException(); }
        public bool ProcessCmdKey(Form ParentForm, ref System.Windows.Forms.Message Msg, Keys KeyData) { throw new NotImplementedException(); }

        public void SetSplitterDistance(int Distance) { throw new NotImplementedException(); }
        public void UpdateStartDateEndDate(DateTime StartDate, DateTime EndDate) { throw new NotImplementedException(); }
        public void LoadAndPaint(bool Reload, bool Paint, bool Wait) { throw new NotImplementedException(); }
        public void LoadFromXml(string FileName) { throw new NotImplementedException(); }

        public void Plexi_Hide(bool HideHorizontal = true, bool HideVertical = true, bool HideHighlight = true) { throw new NotImplementedException(); }
        public void Plexi_Show(Point MouseScreenLocation, Point MousePictureBoxLocation, ReactivePictureBox RPB, Row Row, Item Item, string ItemSubKey) { throw new NotImplementedException(); }
        public void Plexi_MouseMove(object Sender, MouseEventArgs e) { throw new NotImplementedException(); }
        public void Plexi_MouseDown(object Sender, MouseEventArgs e) { throw new NotImplementedException(); }
        public void Plexi_MouseUp(object Sender, MouseEventArgs e) { throw new NotImplementedException(); }
        public void Plexi_MouseWheel(object Sender, MouseEventArgs e) { throw new NotImplementedException(); }
    }

    public class RunningQueriesForm : Form
    {
        public RunningQueriesForm(DatabaseConnection DbConnection, DateTime StartDate, DateTime EndDate, RunningQueryGrouping Grouping) { throw new NotImplementedException(); }
    }

}

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.MaintenancePlan
{
    public class MaintenancePlanLogLoader : AbstractLoader
    {
        public MaintenancePlanLogLoader() : base(null) { throw new NotImplementedException(); }
        public Row HeaderRow { get { throw new NotImplementedException(); } }
        public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate) { throw new NotImplementedException(); }
    }
}

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.PlugInLoader
{
    public class PlugInLoader : AbstractLoader
    {
        public PlugInLoader(DataModel.PlugIn.PlugIn PlugIn, int Index) : base(null) { throw new NotImplementedException(); }
        public Row HeaderRow { get { throw new NotImplementedException(); } }
        public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate) { throw new NotImplementedException(); }
    }
}
