/*
 * Shows a SQL Server Agent job step as a schedule row with a one-entry context menu that restarts
 * the parent job from this step. The menu enables that entry only when the parent row is an
 * AgentJobRow and its job is not running.
 */
using System;

using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class AgentStepRow : Row
    {
        /// <summary>
        /// Both reactive items get a new step menu bound to this row on each call, as in
        /// AgentJobRow.
        /// </summary>
        public override ReactiveItem GetHeaderReactiveItem(DrawingContext DrawingContext)
        {
            var Item = base.GetHeaderReactiveItem(DrawingContext);
            Item.ContextMenu = new AgentStepScheduleContextMenu(this);
            return Item;
        }
        public override ReactiveItem GetScheduleReactiveItem(DrawingContext DrawingContext)
        {
            var Item = base.GetScheduleReactiveItem(DrawingContext);
            Item.ContextMenu = new AgentStepScheduleContextMenu(this);
            return Item;
        }

        #region Agent Step Actions

        public void Relaunch(object sender, EventArgs e)
        {
            try
            {
                if (this.DbConnection == null)
                    return;
                // Format arguments are job, server and step, so {2} is the step name and {1} the
                // server.
                if (System.Windows.Forms.MessageBox.Show(string.Format("Are you sure you want to relaunch the job {0} at step {2} on server: {1} ?", (Parent as AgentJobRow).Name, this.DbConnection.DataSource, this.Name),
                                string.Format("Relaunch {0} ?", this.Name),
                                System.Windows.Forms.MessageBoxButtons.OKCancel,
                                System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.OK) 
                    ValraRen.Obvobex.Connection.Helper.ExecuteNonQuery(this.DbConnection, string.Format("EXEC msdb.dbo.sp_start_job @job_name='{0}', @step_name='{1}'", (Parent as AgentJobRow).Name.Replace("'", "''"), this.Name.Replace("'", "''")));
            }
            catch (Exception Ex)
            {
                // Any failure, including a server error, is shown as the exception text and not
                // rethrown.
                System.Windows.Forms.MessageBox.Show(Ex.ToString(), "Failed to relaunch", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }
        #endregion
    }

    internal class AgentStepScheduleContextMenu : ReactiveContextMenuStrip
    {
        public AgentStepScheduleContextMenu(AgentStepRow Row) : base(Row) { }
        #region Job properties
        public override void LoadItems(DateTime? TimeCursor)
        {
            base.LoadItems(TimeCursor);
            var CustomRow = this._Row as AgentStepRow;

            // The check that the parent is an AgentJobRow keeps Relaunch greyed out unless the
            // parent casts in Relaunch will find a job row.
            AddMenuAction("Relaunch", (CustomRow.Parent != null) && (CustomRow.Parent is AgentJobRow) && !(CustomRow.Parent as AgentJobRow).IsJobCurrentlyRunning, CustomRow.Relaunch);
        }
        #endregion
    }
}
