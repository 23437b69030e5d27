/*
 * Builds and shows a right-click menu for one Row of the schedule tree, then forwards the user's
 * choice to handlers the caller supplies. Popup comes first: it creates the ContextMenuStrip that
 * the Add helpers write into, calls the overridable LoadItems to fill it, and only then stores the
 * handlers and time cursor that the click methods read later. Clicking one of the four split items
 * under View running queries raises the running-queries handler with the stored time and a
 * grouping chosen by which item was the sender. Expand All expands the row's subtree and then asks
 * for a refresh. ViewRunningQueriesEventArgs carries the time and grouping to the handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic
{
    /// <summary>
    /// Provide a context with custom menu item for each row on ValraRenLogTree
    /// </summary>
    public class ReactiveContextMenuStrip
    {
        /// <summary>
        /// Created anew on each Popup; every Add helper writes into it, so none of them can run
        /// before Popup assigns it.
        /// </summary>
        protected ContextMenuStrip _ContextMenuStrip;
        /// <summary>
        /// Null when the menu was opened without a time, in which case ViewRunningQueries_Click
        /// returns without raising anything.
        /// </summary>
        private DateTime? _TimeCursor;
        private EventHandler<ViewRunningQueriesEventArgs> _ViewRunningQueriesHandler;
        private EventHandler _RefreshHandler;
        private EventHandler _LiveQueryMonitorHandler;

        private ToolStripSeparator _ShowRunningQueriesSeparator;
        private ToolStripMenuItem _ShowRunningQueriesItem;

        private ToolStripMenuItem _ShowRunningQueriesItem_SessionId;
        private ToolStripMenuItem _ShowRunningQueriesItem_NtUserName;
        private ToolStripMenuItem _ShowRunningQueriesItem_DatabaseName;
        private ToolStripMenuItem _ShowRunningQueriesItem_ProgramName;

        /// <summary>
        /// The row the menu was built for; its name, type and children drive LoadItems and Expand
        /// All.
        /// </summary>
        protected Row _Row;
        
        public ReactiveContextMenuStrip(Row Row)
        {            
            _Row = Row;
        }

        /// <summary>
        /// Add a menu item
        /// </summary>
        /// <param name="Name"></param>
        /// <param name="EventHandler"></param>
        /// <returns></returns>
        protected ToolStripMenuItem AddMenuAction(string Name, bool Enabled, EventHandler EventHandler, ToolStripMenuItem ParentItem = null, Image Image = null)
        {
            // The item goes on the top-level strip when ParentItem is null, otherwise into that
            // item's submenu. A null handler leaves it with no click action, as with the View
            // running queries parent, whose children carry the handlers.
            var NewMenuItem = new ToolStripMenuItem (Name)
            {
                AutoSize = true
            };

            if (Image != null)
            {
                NewMenuItem.Image = Image;
            }

            if (EventHandler != null)
            {
                NewMenuItem.Click += EventHandler;
            }

            NewMenuItem.Enabled = Enabled;

            if (ParentItem == null)
            {
                _ContextMenuStrip.Items.Add(NewMenuItem);
            }
            else
            {
                 ParentItem.DropDownItems.Add(NewMenuItem);
            }

            return NewMenuItem;
        }

        protected ToolStripLabel AddMenuLabel(string Name, ToolStripMenuItem ParentItem = null)
        {
            // A non-clickable text line in 9pt Consolas, placed on the strip or in a parent's
            // submenu in the same way as AddMenuAction.
            var LabelItem = new ToolStripLabel(Name)
            {
                Font = new Font("Consolas", 9.0f)
            };

            if (ParentItem != null)
            {
                ParentItem.DropDownItems.Add(LabelItem);
            }
            else
            {
                _ContextMenuStrip.Items.Add(LabelItem);
            }

            return LabelItem;
        }

        protected ToolStripSeparator AddMenuSeparator (ToolStripMenuItem ParentItem = null)
        {
            var SeparatorItem = new ToolStripSeparator();

            if (ParentItem != null)
            {
                ParentItem.DropDownItems.Add(SeparatorItem);
            }
            else
            {
                _ContextMenuStrip.Items.Add(SeparatorItem);
            }

            return SeparatorItem;
        }

        public void ViewRunningQueries_Click(object Sender, EventArgs Args)
        {
            try
            {
                if (!_TimeCursor.HasValue)
                {
                    return;
                }

                RunningQueryGrouping Grouping;

                // The sender is compared by reference with the submenu items stored by LoadItems;
                // any other sender falls back to SessionId grouping.
                if (Sender == _ShowRunningQueriesItem_SessionId)
                {
                    Grouping = RunningQueryGrouping.SessionId;
                }
                else if (Sender == _ShowRunningQueriesItem_NtUserName)
                {
                    Grouping = RunningQueryGrouping.NtUserName;
                }
                else if (Sender == _ShowRunningQueriesItem_DatabaseName)
                {
                    Grouping = RunningQueryGrouping.DatabaseName;
                }
                else if (Sender == _ShowRunningQueriesItem_ProgramName)
                {
                    Grouping = RunningQueryGrouping.ProgramName;
                }
                else
                {
                    Grouping = RunningQueryGrouping.SessionId;
                }

                // If no handler was supplied, nothing is raised. Exceptions thrown by the handler
                // are caught below and shown in a message box instead of propagating out of the
                // menu click.
                _ViewRunningQueriesHandler?.Invoke(
                    this,
                    new ViewRunningQueriesEventArgs()
                    {
                        TimeCursor = _TimeCursor.Value,
                        RunningQueryGrouping = Grouping
                    });
            }
            catch (Exception Except)
            {
                System.Windows.Forms.MessageBox.Show(Except.ToString(), "Failed to show running queries", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void LiveQueryMonitor_Click(object Sender, EventArgs e)
        {
            // Passes the original event args through unchanged; a null handler makes the click do
            // nothing.
            _LiveQueryMonitorHandler?.Invoke(this, e);
        }

        /// <summary>
        /// Expand all item event handler
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Args"></param>
        public void ExpandAll_Click (object Sender, EventArgs Args)
        {
            try
            {
                // Expands before refreshing so the refresh handler sees the new Expanded flags.
                _Row.ExpandAll();
                _RefreshHandler?.Invoke(this, Args);
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString(), "Failed to refresh", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
        
        /// <summary>
        /// Load all menus
        /// </summary>
        public virtual void LoadItems(DateTime? TimeCursor)
        {
            AddMenuLabel (_Row.Name);
            AddMenuLabel (string.Format("[{0}]", _Row.RowType));
            AddMenuSeparator();

            // Disabled when the row has no children, because ExpandAll changes nothing on such a
            // row.
            AddMenuAction("Expand All", _Row.Children != null && _Row.Children.Count > 0, new EventHandler(ExpandAll_Click), null);
            AddMenuSeparator();

            // Parent item with no handler of its own; its four children pick the grouping, and
            // Popup later hides it or puts the time into its text.
            _ShowRunningQueriesItem = AddMenuAction("View running queries", true, null);

            _ShowRunningQueriesItem_SessionId = AddMenuAction("Split By Session", true, new EventHandler(ViewRunningQueries_Click), _ShowRunningQueriesItem);
            _ShowRunningQueriesItem_NtUserName = AddMenuAction("Split By User", true, new EventHandler(ViewRunningQueries_Click), _ShowRunningQueriesItem);
            _ShowRunningQueriesItem_DatabaseName = AddMenuAction("Split By Database", true, new EventHandler(ViewRunningQueries_Click), _ShowRunningQueriesItem);
            _ShowRunningQueriesItem_ProgramName = AddMenuAction("Split By Program", true, new EventHandler(ViewRunningQueries_Click), _ShowRunningQueriesItem);
            
            AddMenuAction("Live Query Monitor", true, new EventHandler(LiveQueryMonitor_Click));

            // Kept in a field so Popup can hide or show it together with the running-queries item.
            _ContextMenuStrip.Items.Add(_ShowRunningQueriesSeparator = new ToolStripSeparator());

        }

        /// <summary>
        /// Show the context menu at a given location
        /// </summary>
        /// <param name="Location"></param>
        /// <param name="TimeCursor"></param>
        public virtual void Popup(Point Location, DateTime? TimeCursor, EventHandler<ViewRunningQueriesEventArgs> ViewRunningQueriesHandler, EventHandler RefreshHandler, EventHandler LiveQueryMonitorHandler)
        {
            // A fresh strip for each popup, so items from an earlier call are never reused.
            _ContextMenuStrip = new ContextMenuStrip();
            // AutoSize stays off while items are added and their visibility is set, and is
            // switched back on just before Show.
            _ContextMenuStrip.AutoSize = false;

            LoadItems(TimeCursor);

            _ViewRunningQueriesHandler = ViewRunningQueriesHandler;
            _RefreshHandler = RefreshHandler;
            _LiveQueryMonitorHandler = LiveQueryMonitorHandler;
            // Read by ViewRunningQueries_Click; these handlers and the time stay in place until
            // the next Popup replaces them.
            _TimeCursor = TimeCursor;

            // Enable or disable the view running queries item at the bottom
            if (TimeCursor != null)
            {
                _ShowRunningQueriesItem.Visible = _ShowRunningQueriesSeparator.Visible = true;
                // The time is shown as year/month/day followed by 24-hour time to the second.
                _ShowRunningQueriesItem.Text = string.Format("View running queries at {0:yyyy/MM/dd HH:mm:ss}", TimeCursor);
            }
            else
            {
                _ShowRunningQueriesItem.Visible = _ShowRunningQueriesSeparator.Visible = false;
            }

            _ContextMenuStrip.AutoSize = true;
            _ContextMenuStrip.Show(Location);
        }
    }

    /// <summary>
    /// Data passed to the running-queries handler: the time the menu was opened for and the
    /// grouping chosen from the submenu.
    /// </summary>
    public class ViewRunningQueriesEventArgs : EventArgs
    {
        public DateTime TimeCursor;
        public RunningQueryGrouping RunningQueryGrouping;
    }

}
