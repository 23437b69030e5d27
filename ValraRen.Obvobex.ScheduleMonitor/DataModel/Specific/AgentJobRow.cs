/*
 * Shows a SQL Server Agent job as a schedule row, paints its runs, and gives it a right-click menu
 * of job actions. The header and schedule reactive items each get a new
 * AgentJobScheduleContextMenu bound to the row. That menu's LoadItems wires the row's public
 * handlers as click actions and enables each one from IsJobCurrentlyRunning, Enabled and
 * DependencyGraphAvailable. The handlers confirm with the user, then run msdb procedures over
 * DbConnection or open the history and dependency-graph forms. PaintSchedule draws the child step
 * rows' runs on the lower half and the job's own runs on the upper half. A final submenu lists
 * AllAgentJobs by category, with per-job actions that call the AgentJob objects themselves.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Linq;

using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    /// <summary>
    /// A job row whose children are its step rows and whose Items are the job's own runs;
    /// PaintSchedule depends on both collections being filled.
    /// </summary>
    public class AgentJobRow : Row
    {
        /// <summary>
        /// Enables or greys out both dependency-graph menu entries.
        /// </summary>
        public bool DependencyGraphAvailable;
        public DateTime RunDate {get; set;}
        /// <summary>
        /// Decides which of the Relaunch/Stop pair is enabled in this row's menu, and whether the
        /// step rows' Relaunch entry is enabled.
        /// </summary>
        public bool IsJobCurrentlyRunning { get; set; }
        /// <summary>
        /// When non-empty, adds the "All Agent Categories" section to the menu; LoadItems expects
        /// jobs of the same category to be next to each other.
        /// </summary>
        public IList<AgentJob> AllAgentJobs { get; set; }
        private static Bitmap __AgentJobRunningImage = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.AgentJobRunning;

        /// <summary>
        /// Takes the base item and attaches a new context menu bound to this row on each call, so
        /// the menu reflects the row's state at that time.
        /// </summary>
        public override ReactiveItem GetHeaderReactiveItem(DrawingContext DrawingContext)
        {
            var Item = base.GetHeaderReactiveItem(DrawingContext);
            Item.ContextMenu = new AgentJobScheduleContextMenu(this);
            return Item;
        }
        /// <summary>
        /// Same as the header item, so a right-click on the schedule bars gives the same job menu.
        /// </summary>
        public override ReactiveItem GetScheduleReactiveItem(DrawingContext DrawingContext)
        {
            var Item = base.GetScheduleReactiveItem(DrawingContext);
            Item.ContextMenu = new AgentJobScheduleContextMenu(this);
            return Item;
        }
        #region Jobs Actions
        /// <summary>
        /// Has an event-handler signature so it can be passed straight to AddMenuAction. It returns
        /// silently when there is no connection.
        /// </summary>
        public void Relaunch(object sender, EventArgs e)
        {
            try
            {
                if (this.DbConnection == null)
                    return;
                // Only OK runs the command. Single quotes in the name are doubled so the name
                // stays one string literal, e.g. Nightly's → 'Nightly''s'.
                if (System.Windows.Forms.MessageBox.Show(string.Format("Are you sure you want to relaunch the job {0} on server: {1} ?", this.Name, this.DbConnection.DataSource),
                                string.Format("Relaunch {0} ?", this.Name),
                                System.Windows.Forms.MessageBoxButtons.OKCancel,
                                System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK) 
                    Helper.ExecuteNonQuery(this.DbConnection, string.Format("EXEC msdb.dbo.sp_start_job @job_name='{0}'", this.Name.Replace("'", "''")));
            }
            catch (Exception Ex)
            {
                // Any failure, including one raised by the server, is shown as the full exception
                // text and not rethrown, so the menu click never throws.
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Failed to relaunch", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// Same flow as Relaunch, but runs sp_stop_job, so the menu offers it only while
        /// IsJobCurrentlyRunning is true.
        /// </summary>
        public void Stop(object sender, EventArgs e)
        {
            try
            {
                if (this.DbConnection == null)
                    return;
                if (System.Windows.Forms.MessageBox.Show(string.Format("Are you sure you want to stop the job {0} on server: {1} ?", this.Name, this.DbConnection.DataSource),
                                string.Format("Stop {0} ?", this.Name),
                                System.Windows.Forms.MessageBoxButtons.OKCancel,
                                System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK) 
                    Helper.ExecuteNonQuery(this.DbConnection, string.Format("EXEC msdb.dbo.sp_stop_job @job_name='{0}'", this.Name.Replace("'", "''")));
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Failed to stop", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        public void Enable(object sender, EventArgs e)
        {
            try
            {
                if (this.DbConnection == null)
                    return;
                if (System.Windows.Forms.MessageBox.Show(string.Format("Are you sure you want to enable the job {0} on server: {1} ?", this.Name, this.DbConnection.DataSource),
                                string.Format("Enable {0} ?", this.Name),
                                System.Windows.Forms.MessageBoxButtons.OKCancel,
                                System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK) 
                    Helper.ExecuteNonQuery(this.DbConnection, string.Format("EXEC msdb.dbo.sp_update_job @job_name='{0}', @enabled=1", this.Name.Replace("'", "''")));
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Failed to enable", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        public void Disable(object sender, EventArgs e)
        {
            try
            {
                if (this.DbConnection == null)
                    return;
                if (System.Windows.Forms.MessageBox.Show(string.Format("Are you sure you want to disable the job {0} on server: {1} ?", this.Name, this.DbConnection.DataSource),
                                string.Format("Disable {0} ?", this.Name),
                                System.Windows.Forms.MessageBoxButtons.OKCancel,
                                System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK) 
                    Helper.ExecuteNonQuery(this.DbConnection, string.Format("EXEC msdb.dbo.sp_update_job @job_name='{0}', @enabled=0", this.Name.Replace("'", "''")));
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Failed to disable", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        /// <summary>
        /// The four ViewHistory handlers differ only in the day count passed to HistoryForm (5, 30,
        /// 90, 365), each matching a "Last N days" menu entry.
        /// </summary>
        public void ViewHistory_5(object sender, EventArgs e) 
        {
            try
            {
                new HistoryForm(this, 5).Show();
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Failed to view history", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        public void ViewHistory_30(object sender, EventArgs e)
        {
            try
            {
                new HistoryForm(this, 30).Show();
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Failed to view history", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        public void ViewHistory_90(object sender, EventArgs e)
        {
            try
            {
                new HistoryForm(this, 90).Show();
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Failed to view history", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        public void ViewHistory_365(object sender, EventArgs e)
        {
            try
            {
                new HistoryForm(this, 365).Show();
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Failed to view history", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The flag is false for the "whole dependency graph" entry and true for the "this job"
        /// entry.
        /// </summary>
        public void ViewDependencyGraphForAll(object sender, EventArgs e)
        {
            try
            {
                new DependencyGraphForm(this, false).Show();
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Failed to view dependency graph", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        public void ViewDependencyGraphForRow(object sender, EventArgs e)
        {
            try
            {
                new DependencyGraphForm(this, true).Show();
            }
            catch (Exception Ex)
            {
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Failed to view dependency graph", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        #endregion

        /// <summary>
        /// Uses a custom layout only when the row has runs, has step children and the frame is
        /// longer than one second; otherwise base painting is used.
        /// </summary>
        public override void PaintSchedule(ReactiveImage ReactiveImage, DrawingContext DrawingContext, bool RegisterBackgroundRow, bool IsPaintingForParent)
        {
            ///Paint currently scheduled steps in gray to anticipate the rest
            if ((this.Items != null) && (this.Items.Count > 0) && (this.Children != null) && (this.Children.Count > 0) && (DrawingContext.FrameTotalSeconds > 1))
            {
                ///Register row first
                if (RegisterBackgroundRow)
                    ReactiveImage.ReactiveMap.Register(ReactiveImage.Bounds, GetScheduleReactiveItem(DrawingContext));

                // Holds a span in seconds, used as the divisor that maps time to pixels.
                long FrameMilliseconds;
                DateTime FrameStart;
                switch (DrawingContext.ScheduleType)
                {
                    case ScheduleType.History:
                        // In History mode every run is folded onto today, so the frame is one day:
                        // the span is 86400.001 seconds, truncated to 86400 by the cast.
                        FrameStart = DateTime.Today;
                        FrameMilliseconds = (long)((FrameStart.AddDays(1).AddMilliseconds(1) - FrameStart).TotalSeconds);
                        break;
                    default:
                        FrameStart = DrawingContext.FrameStartDate;
                        FrameMilliseconds = DrawingContext.FrameTotalSeconds;
                        break;
                }
                
                ///Paint all steps not in execution
                foreach (var DescendantRow in this.Children.Values)
                {
                    // A step row with no items is skipped, so steps without runs leave the lower
                    // half empty.
                    if (DescendantRow.Items != null)
                    {
                        foreach (var Item in DescendantRow.Items.Values)
                        {
                            var RunStart = Item.Start;
                            // Shifts the run by whole days onto today and keeps its time of day; a
                            // run at 14:30 on an earlier day lands at 14:30 today.
                            if (DrawingContext.ScheduleType == ScheduleType.History)
                                RunStart = RunStart.AddDays((DateTime.Today - RunStart.Date).Days);

                            // X is seconds from frame start scaled to the image width, e.g. 14:30
                            // = 52200 s, and 52200 × 864 / 86400 = 522 px. W uses the unshifted
                            // duration with a floor of 1 px, so very short runs stay visible.
                            var X = (float)((RunStart - FrameStart).TotalSeconds * ReactiveImage.Width / FrameMilliseconds);
                            var W = (float)Math.Max(1, (Item.End - Item.Start).TotalSeconds * ReactiveImage.Width / FrameMilliseconds);

                            // Step runs fill the lower half only and are not registered in the
                            // reactive map, so clicks there fall to the row-level item registered
                            // above.
                            ReactiveImage.Graphics.DrawRectangle(Item.GetSchedulePen(), X, ReactiveImage.Height / 2, W, ReactiveImage.Height / 2);
                            ReactiveImage.Graphics.FillRectangle(Item.GetScheduleBrush(), X, ReactiveImage.Height / 2, W, ReactiveImage.Height / 2);
                        }
                    }
                }

                ///Paint executed steps in red/green on the upper half
                foreach (var Item in this.Items.Values)
                {
                    // The job's own runs use the same History day-folding as the steps, so the two
                    // halves line up on one timeline.
                    var RunStart = Item.Start;
                    if (DrawingContext.ScheduleType == ScheduleType.History)
                        RunStart = RunStart.AddDays((DateTime.Today - RunStart.Date).Days);

                    var X = (float)((RunStart - FrameStart).TotalSeconds * ReactiveImage.Width / FrameMilliseconds);
                    var W = (float)Math.Max(1, (Item.End - Item.Start).TotalSeconds * ReactiveImage.Width / FrameMilliseconds);

                    // Own runs fill the upper half, but the click area registered for each one
                    // spans the full height and covers the step bars beneath it.
                    ReactiveImage.Graphics.DrawRectangle(Item.GetSchedulePen(), X, 0, W, ReactiveImage.Height / 2);
                    ReactiveImage.Graphics.FillRectangle(Item.GetScheduleBrush(), X, 0, W, ReactiveImage.Height / 2);
                    ReactiveImage.ReactiveMap.Register((int)X, 0, (int)W, ReactiveImage.Height, Item.GetScheduleReactiveItem(DrawingContext));
                }
            }
            else
                base.PaintSchedule(ReactiveImage, DrawingContext, RegisterBackgroundRow, IsPaintingForParent);
        }
    }

    /// <summary>
    /// Context menu for a job row, shared by both of its reactive items; the base class holds the
    /// row in _Row.
    /// </summary>
    internal class AgentJobScheduleContextMenu : ReactiveContextMenuStrip
    {
        public AgentJobScheduleContextMenu(AgentJobRow Row) : base(Row) { }
        #region Job properties
        /// <summary>
        /// Adds the job entries after the base entries; each pair of opposite actions has exactly
        /// one entry enabled, chosen by the row's current state.
        /// </summary>
        public override void LoadItems(DateTime? TimeCursor)
        {
            base.LoadItems(TimeCursor);
            // The constructor only accepts an AgentJobRow, so this cast does not yield null for
            // menus built through it.
            var CustomRow = this._Row as AgentJobRow;

            ///Launch/Stop
            AddMenuAction("Relaunch", !CustomRow.IsJobCurrentlyRunning, CustomRow.Relaunch, null, __AgentJobStartImage);
            // Stop is enabled only while the job runs and Relaunch only while it doesn't, so the
            // two are never enabled together.
            AddMenuAction("Stop", CustomRow.IsJobCurrentlyRunning, CustomRow.Stop, null, __AgentJobStopImage);
            AddMenuSeparator();

            ///Enable/Disable
            AddMenuAction("Enable", !CustomRow.Enabled, CustomRow.Enable, null, __AgentJobEnableImage);
            // Enabled comes from the base Row; it picks which of Enable/Disable is clickable.
            AddMenuAction("Disable", CustomRow.Enabled, CustomRow.Disable, null, __AgentJobDisableImage);
            AddMenuSeparator();

            ///View History
            var ViewHistory = AddMenuAction("View History", true, CustomRow.ViewHistory_30);
            AddMenuAction("Last 5 days", true, CustomRow.ViewHistory_5, ViewHistory);
            AddMenuAction("Last 30 days", true, CustomRow.ViewHistory_30, ViewHistory);
            AddMenuAction("Last 90 days", true, CustomRow.ViewHistory_90, ViewHistory);
            AddMenuAction("Last 365 days", true, CustomRow.ViewHistory_365, ViewHistory);
            AddMenuSeparator();

            ///Dependency graph
            AddMenuAction("View whole dependency graph", CustomRow.DependencyGraphAvailable, CustomRow.ViewDependencyGraphForAll);
            AddMenuAction("View dependency graph for this job", CustomRow.DependencyGraphAvailable, CustomRow.ViewDependencyGraphForRow);

            ///Other agent jobs
            if ((CustomRow.AllAgentJobs != null) && (CustomRow.AllAgentJobs.Count > 0))
            {
                AddMenuSeparator();
                // The section heading is added only when AllAgentJobs has entries, after a
                // separator.
                AddMenuLabel("All Agent Categories");

                ///Group by Category
                string PreviousCategory = null;
                System.Windows.Forms.ToolStripMenuItem CategoryMenuItem = null;
                // A new category submenu starts whenever CategoryName differs from the previous
                // job's, so the list must be ordered by category to get one submenu per category.
                foreach (var AgentJob in CustomRow.AllAgentJobs)
                {
                    ///1) Group by categories
                    if (AgentJob.CategoryName != PreviousCategory)
                    {
                        PreviousCategory = AgentJob.CategoryName;
                        // The category entry has no action of its own; it only carries the label,
                        // a separator and the job submenus.
                        CategoryMenuItem = AddMenuAction(AgentJob.CategoryName, true, null, null, __AgentCategoryImage);
                        AddMenuLabel("Agent Jobs", CategoryMenuItem);
                        AddMenuSeparator(CategoryMenuItem);
                    }
                    ///2) Add submenus for start / enable / disable item 
                    if (CategoryMenuItem.DropDownItems.Count < 100)
                    {
                        // The icon shows the job's enabled state. Each job submenu holds its own
                        // Enable/Disable and Start/Stop pairs, which act on the AgentJob object
                        // and not on this row.
                        var AgentJobMenuItem = AddMenuAction(AgentJob.JobName, true, null, CategoryMenuItem, AgentJob.IsEnabled ? __AgentJobEnabledImage :  __AgentJobDisabledImage);
                        AddMenuLabel(AgentJob.JobName, AgentJobMenuItem);
                        AddMenuSeparator(AgentJobMenuItem);

                        AddMenuAction("Enable", !AgentJob.IsEnabled, AgentJob.Enable, AgentJobMenuItem, __AgentJobEnableImage);
                        AddMenuAction("Disable", AgentJob.IsEnabled, AgentJob.Disable, AgentJobMenuItem, __AgentJobDisableImage);
                        AddMenuSeparator(AgentJobMenuItem);
                        AddMenuAction("Start", !AgentJob.IsRunning, AgentJob.Start, AgentJobMenuItem, __AgentJobStartImage);
                        AddMenuAction("Stop", AgentJob.IsRunning, AgentJob.Stop, AgentJobMenuItem, __AgentJobStopImage);
                    }
                }
            }
        }
        /// <summary>
        /// The icons are loaded from the resources once, when the type is initialized, and are
        /// shared by every menu instance.
        /// </summary>
        private static Bitmap __AgentJobEnabledImage = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.AgentJobEnabled;
        private static Bitmap __AgentJobDisabledImage = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.AgentJobDisabled;
        private static Bitmap __AgentCategoryImage = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.AgentCategory;
        private static Bitmap __AgentJobStartImage = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.AgentJobStart;
        private static Bitmap __AgentJobStopImage = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.AgentJobStop;
        private static Bitmap __AgentJobEnableImage = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.AgentJobEnable;
        private static Bitmap __AgentJobDisableImage = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.AgentJobDisable;
        #endregion
    }
}
