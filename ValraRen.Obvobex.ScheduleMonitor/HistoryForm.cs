/*
 * Shows the run history of one job in a ScheduleControl over the last HistoryDepth days. Load
 * creates the control; the form's activation, resize, key and activation requests are then passed
 * on to it. Each forwarder checks for null, since events can arrive before Load has created the
 * control or after Load failed. Resize notices are held back while the user drags the border and
 * sent once when the drag ends.
 */
namespace ValraRen.Obvobex.ScheduleMonitor
{
    using System;
    using System.Threading;
    using System.Windows.Forms;
    using ValraRen.Obvobex.Connection;

    public partial class HistoryForm : Form, IObvobexForm
    {
        private DatabaseConnection _DbConnection;
        private DataModel.Specific.AgentJobRow _Row;
        private Int32 _HistoryDepth;

        private ScheduleControl _ScheduleControl;

        /// <summary>
        /// True between ResizeBegin and ResizeEnd, which fire only for a user drag of the border or
        /// a move.
        /// </summary>
        private Boolean _IsLongRunningResize = false;

        public HistoryForm(DataModel.Specific.AgentJobRow Row, Int32 HistoryDepth)
        {
            this.InitializeComponent();
            this.Icon = Resources.Resources.TheEye;

            this._Row = Row;
            this._DbConnection = this._Row.DbConnection;
            this._HistoryDepth = HistoryDepth;

            this.Text = String.Format("History for job {0} for last {1} days on {2}", this._Row.Name, this._HistoryDepth, this._DbConnection.Name);
        }

        private void HistoryForm_Load(Object sender, EventArgs e)
        {
            try
            {
                // With HistoryDepth 7 and today the 10th, the range runs from the 3rd at midnight
                // to the 10th at 23:59:59.
                var FromDate = DateTime.Today.AddDays(-this._HistoryDepth);
                var ToDate = DateTime.Today.AddDays(1).AddSeconds(-1);

                DataModel.Loaders.BigLoader ScheduleLoader = new DataModel.Loaders.JobHistoryLoader(this._Row.Name);
                this._ScheduleControl = new ScheduleControl(this._DbConnection, ScheduleLoader, FromDate, ToDate, ScheduleType.History, null, true);
                this._ScheduleControl.Dock = DockStyle.Fill;
                this.Controls.Add(this._ScheduleControl);
                this.Controls.SetChildIndex(this._ScheduleControl, 0);
                // The control is told it is shown only after it has been docked and added to the
                // form.
                this._ScheduleControl.Shown(this, true);
            }
            catch (Exception Ex)
            {
                // A ThreadAbortException gets no message box; other errors show their full text
                // through Invoke.
                if (!(Ex is ThreadAbortException))
                    this.Invoke((MethodInvoker)delegate { MessageBox.Show(Ex.ToString(), "Failed to load history", MessageBoxButtons.OK, MessageBoxIcon.Error); });
            }
        }

        private void HistoryForm_Activated(Object sender, EventArgs e)
        {
            if (this._ScheduleControl != null)
                this._ScheduleControl.FormActivated(this);
        }

        private void HistoryForm_Deactivate(Object sender, EventArgs e)
        {
            if (this._ScheduleControl != null)
                this._ScheduleControl.FormDeactivated(this);
        }

        private void HistoryForm_ClientSizeChanged(Object sender, EventArgs e)
        {
            // During a drag this skips the many size changes; maximize and restore fire no
            // ResizeBegin, so they reach Resized here.
            if (this._IsLongRunningResize)
                return;

            if (this._ScheduleControl != null)
                this._ScheduleControl.Resized(this);
        }

        private void HistoryForm_ResizeBegin(Object sender, EventArgs e)
        {
            this._IsLongRunningResize = true;
        }

        private void HistoryForm_ResizeEnd(Object sender, EventArgs e)
        {
            // Sends one Resized call for the whole drag after the flag is cleared.
            this._IsLongRunningResize = false;

            if (this._ScheduleControl != null)
                this._ScheduleControl.Resized(this);
        }

        protected override Boolean ProcessCmdKey(ref Message Msg, Keys KeyData)
        {
            if (this._ScheduleControl != null)
                return this._ScheduleControl.ProcessCmdKey(this, ref Msg, KeyData);
            // Without a control the key is reported as not handled and the base key processing is
            // not called.
            return false;
        }

        public void SmoothActivate()
        {
            if (this._ScheduleControl != null)
                this._ScheduleControl.SmoothActivate(this);

            // The control gets its SmoothActivate call before the form itself is activated.
            this.Activate();
        }
    }
}
