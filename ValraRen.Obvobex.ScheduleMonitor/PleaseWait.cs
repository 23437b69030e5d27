/*
 * Shows a centered waiting panel with an elapsed-time clock and a two-column table listing
 * expected tasks with a colored status. An ExpectedTasks object raises clear, add and
 * status-change events, and each handler posts its work to the UI thread with BeginInvoke. The
 * handlers keep a map from task order to task definition, add one row of labels when there are
 * more tasks than rows, and repaint every row from that map. Open sizes and centers the control
 * against its parent and starts the clock; Close hides it and stops the timer.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    public partial class PleaseWait : UserControl
    {
        #region Global Variables

        /// <summary>
        /// Expected tasks listed by execution order
        /// </summary>
        private IDictionary<int, TaskDefinition> _ExpectedByOrder = null;

        /// <summary>
        /// The Start Datetime
        /// </summary>
        private DateTime _StartTime;

        /// <summary>
        /// The list of Expected tasks
        /// </summary>
        public ExpectedTasks ExpectedTasks { get; private set; }

        #endregion

        #region Constructor and initialization

        /// <summary>
        /// Constructor
        /// </summary>
        public PleaseWait()
        {
            InitializeComponent();
            // SortedList keeps the keys in ascending Order, so enumeration follows execution
            // order. Its Add throws ArgumentException if two tasks share the same Order.
            _ExpectedByOrder = new SortedList<int, TaskDefinition>();

            ExpectedTasks = new ExpectedTasks();
            // Each handler below uses BeginInvoke, so these events can be raised from a thread
            // other than the UI thread.
            ExpectedTasks.TaskClear += ExpectedTasksClear;
            ExpectedTasks.TaskAdd += ExpectedTasksAdd;
            ExpectedTasks.TaskStatusChange += ExpectedTasksChangeStatus;
        }


        /// <summary>
        /// Start the timer and make sure the control has the correct size compared to the parent
        /// </summary>
        public void Open()
        {
            try
            {
                // Sizing happens before the control becomes visible, so it appears already
                // centered.
                UpdateSize();
                this.Visible = true;

                _StartTime = DateTime.Now;
                // An immediate tick resets the label to 00:00:00. Without it, the previous run's
                // time would show until the first one-second tick.
                TimerTimer_Tick(null, null);
                TimerTimer.Start();
            }
            catch (Exception) { }

        }

        /// <summary>
        /// Stop the timer
        /// </summary>
        public void Close()
        {
            try
            {
                this.Visible = false;
                TimerTimer.Stop();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Initial constructor
        /// </summary>
        private void PleaseWait_Load(object sender, EventArgs e)
        {
            PleaseWaitPictureBox.Image = ScheduleMonitor.Resources.Resources.Loading;
            // Creates the labels for row 0, matching the single designer row, so the first added
            // task has labels to fill.
            FillTableLayoutNewRow(0);
        }

        /// <summary>
        /// Resize the control and center it to the parent
        /// </summary>
        private void UpdateSize()
        {
            // The height grows 16 pixels per task. For example, 3 tasks give 290 + 48 = 338.
            this.Size = new System.Drawing.Size(490, 290 + (16 * _ExpectedByOrder.Count));
            if (this.Parent != null)
            {
                // For a 1000x800 parent and a 490x338 control, the location is (255, 231).
                this.Location = new System.Drawing.Point(
                    (this.Parent.ClientSize.Width - this.Width) / 2
                    , (this.Parent.ClientSize.Height - this.Height) / 2
                    );
            }
        }

        #endregion

        #region Management of the expected Tasks

        /// <summary>
        /// Refresh tasks list and status
        /// </summary>
        private void RefreshAllTasks()
        {
            int RowId = 0;
            // RowId counts rows while the keys ascend, so row n shows the task with the n-th
            // smallest Order. Labels are looked up by the same name format used in
            // FillTableLayoutNewRow.
            foreach (int Pos in _ExpectedByOrder.Keys)
            {
                TaskDefinition Task;
                _ExpectedByOrder.TryGetValue(Pos, out Task);

                ExpectedTasks.Status Stat = ExpectedTasks.GetStatus(Task);

                try
                {
                    Label TaskNameLabel = ExpectedTasksTableLayoutPanel.Controls[string.Format("Label_TaskName_{0}", RowId)] as Label;
                    // If a row has no labels yet, refreshing stops there and the later rows keep
                    // their old text.
                    if (TaskNameLabel == null) { return; }

                    Label TaskStatusLabel = ExpectedTasksTableLayoutPanel.Controls[string.Format("Label_TaskStatus_{0}", RowId)] as Label;

                    TaskNameLabel.Text = Task.Name;
                    TaskStatusLabel.Text = Stat.ToString();
                    TaskStatusLabel.ForeColor = GetStatusColor(Stat);

                    TaskNameLabel.Visible = true;
                    TaskStatusLabel.Visible = true;
                }
                catch (Exception) { }

                ++RowId;
            }
        }

        /// <summary>
        /// Return the color for a status
        /// </summary>
        private System.Drawing.Color GetStatusColor(ExpectedTasks.Status TaskStatus)
        {
            // Maps the waiting-screen statuses onto the shared RunStatus palette. Any other value
            // is shown in black.
            switch (TaskStatus)
            {
                case ExpectedTasks.Status.Aborted:
                    return StatusColor.GetColor(RunStatus.Canceled);
                case ExpectedTasks.Status.Done:
                    return StatusColor.GetColor(RunStatus.Success);
                case ExpectedTasks.Status.Error:
                    return StatusColor.GetColor(RunStatus.Failure);
                case ExpectedTasks.Status.Pending:
                    return StatusColor.GetColor(RunStatus.Pending);
                case ExpectedTasks.Status.Running:
                    return StatusColor.GetColor(RunStatus.Running);
                default:
                    return System.Drawing.Color.Black;
            }
        }


        /// <summary>
        /// Clear the list of expected tasks event
        /// </summary>
        public void ExpectedTasksClear(object Sender, System.EventArgs Args)
        {
            this.BeginInvoke((Action)(() =>
            {
                // The labels are only hidden, and RowCount is not reduced. Tasks added later reuse
                // the existing rows instead of creating new labels.
                _ExpectedByOrder.Clear();
                foreach (Control Ctrl in ExpectedTasksTableLayoutPanel.Controls)
                {
                    Ctrl.Visible = false;
                }
                UpdateSize();
            }));
            return;
        }

        /// <summary>
        /// Add a task in the list of expected tasks event
        /// </summary>
        public void ExpectedTasksAdd(object Sender, ExpectedTasks.TaskEventArgs Args)
        {
            this.BeginInvoke((Action)(() =>
            {

                _ExpectedByOrder.Add(Args.Task.Order, Args.Task);

                // A row is added only when the tasks outnumber the rows. After a clear, the
                // existing rows are filled again first.
                if (ExpectedTasksTableLayoutPanel.RowCount < _ExpectedByOrder.Count)
                {
                    ExpectedTasksTableLayoutPanel.RowCount++;
                    FillTableLayoutNewRow(ExpectedTasksTableLayoutPanel.RowCount - 1);
                }

                // Every row is rewritten, not just the new one. A task with a lower Order shifts
                // all later tasks down one row.
                RefreshAllTasks();

                UpdateSize();
            }));
            return;
        }

        /// <summary>
        /// Add a new row in the ExpectedTasksTableLayout
        /// </summary>
        private void FillTableLayoutNewRow(int RowId)
        {
            // In the two-column table, the name label takes the first column and is docked right.
            // The status label takes the second column and is docked left, so the two meet at the
            // center line.
            Label TaskNameLabel = new Label()
            {
                Name = string.Format("Label_TaskName_{0}", RowId),
                Dock = DockStyle.Right,
                Text = string.Empty,
                Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0))),
                AutoSize = true,
                Visible = false
            };
            Label TaskStatusLabel = new Label()
            {
                Name = string.Format("Label_TaskStatus_{0}", RowId),
                Dock = DockStyle.Left,
                Text = string.Empty,
                Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0))),
                AutoSize = true,
                Visible = false
            };

            ExpectedTasksTableLayoutPanel.Controls.Add(TaskNameLabel);
            ExpectedTasksTableLayoutPanel.Controls.Add(TaskStatusLabel);
        }

        /// <summary>
        /// Change the status of an expected task event
        /// </summary>
        public void ExpectedTasksChangeStatus(object Sender, ExpectedTasks.TaskEventArgs Args)
        {
            try
            {
                // Statuses live in ExpectedTasks, so a change only needs the rows repainted from
                // GetStatus.
                this.BeginInvoke((Action)(() =>
                {
                    RefreshAllTasks();
                }));
            }
            catch (Exception) { }
        }

        #endregion

        /// <summary>
        /// Refresh the running time label
        /// </summary>
        private void TimerTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // "hh" is the hours part of the TimeSpan, so whole days are not shown. For
                // example, 3725 seconds displays as 01:02:05.
                TimerLabel.Text = (DateTime.Now - _StartTime).ToString("hh\\:mm\\:ss");
            }
            catch (Exception) { }
        }

    }
}
