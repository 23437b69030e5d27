/*
 * Shows, in its own window, the running queries loaded for a fixed span and grouping on one
 * connection, through a self-loading ScheduleControl that fills the form. The constructor only
 * stores the arguments and wires events. The control is built in the Load handler, and once it
 * exists the activation, resize and key events are passed on to it.
 */
namespace ValraRen.Obvobex.ScheduleMonitor
{
    using System;
    using System.Threading;
    using System.Windows.Forms;
    using ValraRen.Obvobex.Connection;
    using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;

    /// <summary>
    /// The queries that the monitoring snapshots caught over a span, grouped as chosen, on their
    /// own schedule.
    /// </summary>
    public class RunningQueriesForm : Form, IObvobexForm
    {
        private DatabaseConnection _DbConnection;
        private DateTime _StartDate;
        private DateTime _EndDate;
        private RunningQueryGrouping _Grouping;

        private ScheduleControl _ScheduleControl;

        public RunningQueriesForm(DatabaseConnection DbConnection, DateTime StartDate, DateTime EndDate, RunningQueryGrouping Grouping)
        {
            this._DbConnection = DbConnection;
            this._StartDate = StartDate;
            this._EndDate = EndDate;
            this._Grouping = Grouping;

            this.Icon = Resources.Resources.TheEye;
            this.Size = new System.Drawing.Size(1200, 700);
            this.Text = String.Format("Running queries from {0:yyyy/MM/dd HH:mm:ss} to {1:yyyy/MM/dd HH:mm:ss} split by {2} on {3}", StartDate, EndDate, Grouping, DbConnection.Name);

            // Activated, Deactivate and ResizeEnd can fire before Load has built the control,
            // hence the null-conditional calls.
            this.Load += this.RunningQueriesForm_Load;
            this.Activated += (s, e) => this._ScheduleControl?.FormActivated(this);
            this.Deactivate += (s, e) => this._ScheduleControl?.FormDeactivated(this);
            this.ResizeEnd += (s, e) => this._ScheduleControl?.Resized(this);
        }

        private void RunningQueriesForm_Load(Object sender, EventArgs e)
        {
            try
            {
                this._ScheduleControl = new ScheduleControl(this._DbConnection, new DataModel.Loaders.RunningQueryBigLoader(this._Grouping), this._StartDate, this._EndDate, ScheduleType.Normal, null, true);
                this._ScheduleControl.Dock = DockStyle.Fill;
                this.Controls.Add(this._ScheduleControl);
                // Passing the form makes it the host for the control's overlays; Shown starts the
                // first load when the control already has a handle, otherwise the control's own
                // OnLoad starts it.
                this._ScheduleControl.Shown(this, true);
            }
            catch (Exception Ex)
            {
                if (!(Ex is ThreadAbortException))
                    MessageBox.Show(Ex.ToString(), "Failed to load running queries", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        protected override Boolean ProcessCmdKey(ref Message Msg, Keys KeyData)
        {
            // The control gets the first chance at F5, the zoom keys and Escape; any key it
            // doesn't handle falls through to the form.
            if (this._ScheduleControl != null && this._ScheduleControl.ProcessCmdKey(this, ref Msg, KeyData))
                return true;
            return base.ProcessCmdKey(ref Msg, KeyData);
        }

        public void SmoothActivate()
        {
            // The control is told this form is its host before the form activates itself.
            if (this._ScheduleControl != null)
                this._ScheduleControl.SmoothActivate(this);

            this.Activate();
        }
    }
}
