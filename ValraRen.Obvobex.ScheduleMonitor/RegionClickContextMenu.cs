/*
 * Builds a right-click menu for one time range on the schedule view, with the range shown as a
 * header and actions that reuse it. Each action is enabled only when the object it needs was
 * passed to the constructor. "Filter on this region" pushes the range into the schedule's date
 * selection and refreshes it. The running-queries submenu opens a window for the range, grouped by
 * the submenu item chosen. The live monitor opens on the connection alone.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ValraRen.Obvobex.Connection;
using static ValraRen.Obvobex.ScheduleMonitor.Menu;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;


namespace ValraRen.Obvobex.ScheduleMonitor
{
    class RegionClickContextMenu : ContextMenuStrip
    {
        #region --- Private Member ------------------------------------------

        /// <summary>
        /// Either reference may be null; the constructor disables the items that need it, so their
        /// handlers are not reached from the menu.
        /// </summary>
        private ScheduleControl _ScheduleControl;
        private DatabaseConnection _DbConnection;
        private DateTime _StartDate;
        private DateTime _EndDate;

        /// <summary>
        /// The four sub-item fields are kept so ViewRunningQueries_Click can tell by reference
        /// which one raised the click.
        /// </summary>
        private ToolStripMenuItem _ShowRunningQueriesItem;
        private ToolStripMenuItem _ShowRunningQueriesItem_SessionId;
        private ToolStripMenuItem _ShowRunningQueriesItem_NtUserName;
        private ToolStripMenuItem _ShowRunningQueriesItem_DatabaseName;
        private ToolStripMenuItem _ShowRunningQueriesItem_ProgramName;

        #endregion


        #region --- Public Constructor(s) -----------------------------------

        public RegionClickContextMenu(ScheduleControl ScheduleControl, DatabaseConnection DbConnection, DateTime StartDate, DateTime EndDate)
        {
            _ScheduleControl = ScheduleControl;
            _DbConnection = DbConnection;
            _StartDate = StartDate;
            _EndDate = EndDate;

            // A fixed-width font, with "To" padded by spaces, keeps both timestamps aligned under
            // each other.
            Items.Add(new ToolStripLabel(string.Format("From {0:yyyy/MM/dd HH:mm:ss}", _StartDate)) { Font = new Font("Consolas", 9F) });
            Items.Add(new ToolStripLabel(string.Format("To   {0:yyyy/MM/dd HH:mm:ss}", _EndDate)) { Font = new Font("Consolas", 9F) });
            Items.Add(new ToolStripSeparator());

            AddMenuAction("Filter on this region", _ScheduleControl != null, Filter_Click);
            // Gets no handler because it only opens the submenu that the next four calls attach to
            // it.
            _ShowRunningQueriesItem = AddMenuAction("View running queries", _DbConnection != null, null);
            _ShowRunningQueriesItem_SessionId     = AddMenuAction("Split By Session",  _DbConnection != null, ViewRunningQueries_Click, _ShowRunningQueriesItem);
            _ShowRunningQueriesItem_NtUserName    = AddMenuAction("Split By User",     _DbConnection != null, ViewRunningQueries_Click, _ShowRunningQueriesItem);
            _ShowRunningQueriesItem_DatabaseName  = AddMenuAction("Split By Database", _DbConnection != null, ViewRunningQueries_Click, _ShowRunningQueriesItem);
            _ShowRunningQueriesItem_ProgramName   = AddMenuAction("Split By Program",  _DbConnection != null, ViewRunningQueries_Click, _ShowRunningQueriesItem);

            AddMenuAction("Live Query Monitor", _DbConnection != null, LiveQueryMonitor_Click);
        }

        #endregion


        #region --- Protected Methods ---------------------------------------

        /// <summary>
        /// Adds the item to the top level when no parent is given, otherwise to the parent's
        /// dropdown, and returns it so callers can keep a reference.
        /// </summary>
        protected ToolStripMenuItem AddMenuAction(string Name, bool Enabled, EventHandler EventHandler, ToolStripMenuItem ParentItem = null)
        {
            ToolStripMenuItem MenuItem = new ToolStripMenuItem(Name)
            {
                AutoSize = true
            };

            if (EventHandler != null)
                MenuItem.Click += EventHandler;

            MenuItem.Enabled = Enabled;

            if (ParentItem == null)
                Items.Add(MenuItem);
            else
                ParentItem.DropDownItems.Add(MenuItem);

            return MenuItem;
        }

        #endregion


        #region --- Public Events -------------------------------------------

        public void LiveQueryMonitor_Click(object Sender, EventArgs e)
        {
            LiveQueryMonitorForm m = new LiveQueryMonitorForm(_DbConnection);
            m.Show();
        }

        public void ViewRunningQueries_Click(object Sender, EventArgs e)
        {
            RunningQueryGrouping Grouping;
            
            // Maps the clicked sub-item to a grouping; any other sender, such as a direct call,
            // falls back to grouping by session.
            if (Sender == _ShowRunningQueriesItem_SessionId)
                Grouping = RunningQueryGrouping.SessionId;
            else if (Sender == _ShowRunningQueriesItem_NtUserName)
                Grouping = RunningQueryGrouping.NtUserName;
            else if (Sender == _ShowRunningQueriesItem_DatabaseName)
                Grouping = RunningQueryGrouping.DatabaseName;
            else if (Sender == _ShowRunningQueriesItem_ProgramName)
                Grouping = RunningQueryGrouping.ProgramName;
            else
                Grouping = RunningQueryGrouping.SessionId;

            RunningQueriesForm m = new RunningQueriesForm(_DbConnection, _StartDate, _EndDate, Grouping);
            m.Show();
        }

        public void Filter_Click(object Sender, EventArgs e)
        {
            // When the control has a menu, its start and end dates are set; without one, the
            // date-change handler is called directly with the same dates and an interval of None.
            if (_ScheduleControl != null)
            {
                if (_ScheduleControl.MonitorMenu != null)
                {
                    _ScheduleControl.MonitorMenu.StartDate = _StartDate;
                    _ScheduleControl.MonitorMenu.EndDate = _EndDate;
                }
                else
                {
                    _ScheduleControl.MonitorMenu_FrameDateChangeHandler(Sender, new DateChangeEventArgs()
                    {
                        StartDate = _StartDate,
                        EndDate = _EndDate,
                        DateInterval = DateChangeEventArgs.PredifinedDateInterval.None
                    });
                }

                // Runs after the dates are set on either path, so the refresh works on the
                // region's range.
                _ScheduleControl.MonitorMenu_RefreshHandler(Sender, e);
            }
        }

        #endregion
    }
}
