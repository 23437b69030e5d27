/*
 * Deploys the monitoring database to a chosen database on the connected server, then creates one
 * SQL Agent job for each ticked row of the schedule grid. On load the form fills the database
 * list, sets a default owner login and seeds the grid. Each edit to the database name, the owner
 * login or a grid cell reruns CheckParameters, which enables Deploy only while no input problem is
 * reported. After confirmation, Deploy runs the Wrapper deployment and then one job-creation batch
 * per row on a background thread. Progress lines from that thread and from Wrapper events reach
 * the output box through AppendUsingColor, which hands each append to the UI thread.
 */
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.SqlPackageWrapper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace ValraRen.ObvobexJobViewer
{
    public class ObvobexDeployForm : Form
    {
        /// <summary>
        /// Set only by the public constructor and read from Load onward: it supplies the server
        /// name for the title and confirmation, the database list, the Wrapper, and the connection
        /// used for job batches.
        /// </summary>
        private DatabaseConnection _Connection;

        /// <summary>
        /// <b>Do not use this constructor</b> directly, it is for the winform designer
        /// </summary>
        [Obsolete("To be used only by designer.", true)]
        public ObvobexDeployForm()
        {
            // Outside the designer this constructor always throws, so at run time the form can
            // only be built with a connection; the Obsolete error flag also stops code from
            // calling it.
            if(LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                throw new NotImplementedException();
            }
            InitializeComponent();
        }

        public ObvobexDeployForm(DatabaseConnection Connection)
        {
            InitializeComponent();
            _Connection = Connection;
        }

        private void ObvobexDeployForm_Load(object sender, EventArgs e)
        {
            this.Text = string.Format("Deploy Obvobex on {0}", _Connection.DataSource);
            Icon = Properties.Resources.ico_deploy_db;
            TheCloseButton.Image = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.Cancel_16;

            try
            {
                // A failure here is reported but the form still opens; the combo box stays empty
                // and the user can type a name instead.
                TargetDatabaseComboBox.Items.AddRange(_Connection.GetDatabaseList(true).ToArray());
            }
            catch(Exception ex)
            {
                MessageBox.Show(string.Format("Cannot find list of available databases:\n{0}", ex.Message), "Initialize Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Setting Text raises TextChanged, so CheckParameters already runs here, before the
            // grid has any rows.
            TargetDatabaseComboBox.Text = "Obvobex";
            // Uses the connection's user id when it has one, otherwise the Windows account; for
            // example, domain D and user U give "D\U", and an empty domain gives just "U".
            JobOwnerLoginTextBox.Text = string.IsNullOrEmpty(_Connection.UserId) ? string.IsNullOrEmpty(Environment.UserDomainName) ? Environment.UserName : string.Format("{0}\\{1}", Environment.UserDomainName, Environment.UserName) : _Connection.UserId;
            // Values follow the grid column order: Create flag, label, minutes, job name,
            // category, procedure. Frequencies are seeded as int, while typed edits arrive as
            // strings; CheckParameters accepts both. Memory and Port Usage start unticked and are
            // skipped unless ticked.
            ScheduleDataGridView.Rows.Add(true, "CPU Usage", 5 /* recommanded frequency */, "Obvobex Snapshot - CPU Usage", "Obvobex", "monitor.SnapshotCpu");
            ScheduleDataGridView.Rows.Add(true, "Disk Usage", 5 /* recommanded frequency */, "Obvobex Snapshot - Disk Usage", "Obvobex", "monitor.SnapshotDiskUsage");
            ScheduleDataGridView.Rows.Add(true, "IO Activity", 5 /* recommanded frequency */, "Obvobex Snapshot - IO", "Obvobex", "monitor.SnapshotIo");
            ScheduleDataGridView.Rows.Add(false, "Memory Usage", 5 /* recommanded frequency */, "Obvobex Snapshot - Memory", "Obvobex", "monitor.SnapshotMemory");
            ScheduleDataGridView.Rows.Add(true, "Performance Counters", 5 /* recommanded frequency */, "Obvobex Snapshot - Performance Counters", "Obvobex", "monitor.SnapshotPerformanceCounters");
            ScheduleDataGridView.Rows.Add(false, "Port Usage", 5 /* recommanded frequency */, "Obvobex Snapshot - Port Usage", "Obvobex", "monitor.SnapshotPortUsage");
            ScheduleDataGridView.Rows.Add(true, "Running Query", 5 /* recommanded frequency */, "Obvobex Snapshot - Running Query", "Obvobex", "monitor.SnapshotRunningQueries");
            ScheduleDataGridView.Rows.Add(true, "Object Execution", 5 /* recommanded frequency */, "Obvobex Snapshot - Object Execution", "Obvobex", "monitor.SnapshotObjectExecution");

            JobRunLoginCheckBox.Checked = false;
            // The handler is called directly because assigning false to an already unchecked box
            // raises no CheckedChanged, and the run-login text box must still be synced to it.
            JobRunLoginCheckBox_CheckedChanged(sender, e);
            CheckParameters();
        }

        /// <summary>
        /// Reports only the first failing rule, in the order database name, owner login,
        /// frequencies. The frequency check covers every row, ticked or not.
        /// </summary>
        private void CheckParameters()
        {
            // check parameters
            bool scheduleFrequencyOK = true;
            foreach(DataGridViewRow row in ScheduleDataGridView.Rows)
            {
                // A cell holds an int when seeded, a string after an edit, or null when cleared.
                // Any other type becomes null through "as string" and fails. The valid range is 5
                // to 1440 inclusive: "3" fails, "1440" passes, and "abc" fails TryParse.
                object val = row.Cells[FrequencyColumn.Index].Value;
                if(val == null)
                {
                    scheduleFrequencyOK = false;
                }
                else if(val is int)
                {
                    int frequ = (int)val;
                    if(frequ < 5 || frequ > 1440)
                    {
                        scheduleFrequencyOK = false;
                    }
                }
                else
                {
                    string strValue = val as string;
                    int frequ;
                    if(string.IsNullOrWhiteSpace(strValue) || !int.TryParse(strValue, out frequ) || frequ < 5 || frequ > 1440)
                    {
                        scheduleFrequencyOK = false;
                    }
                }
            }

            if(string.IsNullOrWhiteSpace(TargetDatabaseComboBox.Text))
            {
                StatusLabel.Text = "Please choose a database name";
            }
            else if(string.IsNullOrWhiteSpace(JobOwnerLoginTextBox.Text))
            {
                StatusLabel.Text = "Please choose a SQL login for SQL agent jobs ownership";
            }
            else if(!scheduleFrequencyOK)
            {
                StatusLabel.Text = "All schedule frequency must be positive integers between 5 and 1440";
            }
            else
            {
                StatusLabel.Text = string.Empty;
            }
            // The status label doubles as the validity flag, so any new check must write non-empty
            // text when it fails, or Deploy stays enabled.
            DeployButton.Enabled = string.IsNullOrEmpty(StatusLabel.Text);
        }

        private void TargetDatabaseComboBox_TextChanged(object sender, EventArgs e)
        {
            CheckParameters();
        }

        private void DeployButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Read on the UI thread before the worker starts; the worker's lambda captures
                // these values.
                string TargetDatabaseName = TargetDatabaseComboBox.Text;
                string AgentLogin = JobOwnerLoginTextBox.Text;
                if(DialogResult.OK ==
                   MessageBox.Show(string.Format("You are about to deploy Obvobex database to\nServer Instance {0}\nDatabase {1}\nDo you confirm ?", _Connection.DataSource, TargetDatabaseName),
                                         "Confirm Deployment", MessageBoxButtons.OKCancel, MessageBoxIcon.Question))
                {
                    this.Cursor = Cursors.WaitCursor;
                    // Blocks a second run and edits to the grid while the worker reads it; the
                    // worker's finally block turns both back on.
                    DeployButton.Enabled = ParametersGroupBox.Enabled = false;
                    OutputRichTextBox.Focus();
                    Wrapper deployWrapper = new Wrapper(_Connection, TargetDatabaseName, DropCreateCheckBox.Checked);
                    // Subscribed before Deploy runs, so every line the Wrapper reports reaches the
                    // output box.
                    deployWrapper.OutputLineReceived += OutputLineReceived;

                    Thread th = new Thread(new ThreadStart(delegate
                    {
                        try
                        {
                            AppendUsingColor("Starting deployment", Color.Black);
                            // Jobs are created only if Deploy returns normally; an exception skips
                            // every job and goes to the catch below.
                            deployWrapper.Deploy();
                            AppendUsingColor("Now deploying schedules", Color.Black);
                            // One connection to the target database serves the batches of all
                            // rows.
                            using(IDbConnection db = _Connection.GetConnection(TargetDatabaseName))
                            {
                                foreach(DataGridViewRow row in ScheduleDataGridView.Rows)
                                {
                                    bool active = Convert.ToBoolean(row.Cells[ActiveColumn.Index].Value);
                                    // Single quotes are doubled because these values go inside
                                    // quoted T-SQL literals, so O'Neil becomes O''Neil. The
                                    // description is built from the already escaped label, so it
                                    // is not escaped again.
                                    string scheduleName = Convert.ToString(row.Cells[ScheduleColumn.Index].Value).Replace("'", "''");
                                    string jobName = Convert.ToString(row.Cells[JobNameColumn.Index].Value).Replace("'", "''");
                                    string jobCategory = Convert.ToString(row.Cells[JobCategoryColumn.Index].Value).Replace("'", "''");
                                    string spName = Convert.ToString(row.Cells[StoredProcedureColumn.Index].Value);
                                    // Convert.ToInt32 takes both an int and a numeric string, the
                                    // same two forms CheckParameters allows.
                                    int frequency = Convert.ToInt32(row.Cells[FrequencyColumn.Index].Value);
                                    string jobDescription = string.Format("This job is part of Obvobex monitoring suite, it takes snapshots of {0}", scheduleName);
                                    if(!active)
                                    {
                                        AppendUsingColor(string.Format("Skip schedule of {0}", scheduleName), Color.Black);
                                        continue;
                                    }
                                    // When ticked, the login is escaped and quoted, so "svc"
                                    // becomes 'svc'. Otherwise the bare word NULL fills {7}, which
                                    // the template leaves unquoted so that either form is valid
                                    // T-SQL.
                                    string dbUserName = JobRunLoginCheckBox.Checked ? string.Format("'{0}'", JobRunLoginTextBox.Text.Replace("'", "''")) : "NULL";
                                    AppendUsingColor(string.Format("Create schedule of {0} every {1} minutes", scheduleName, frequency), Color.Black);
                                    // The batch turns placeholders {0} to {7} into variables.
                                    // CreateJob returns @JobId, which the step, schedule and
                                    // FinalizeJob calls then use, so their order matters. A
                                    // frequency of 5 gives the schedule name "Run every 5
                                    // minutes".
                                    const string template = @"
DECLARE @JobName SYSNAME = '{0}'
DECLARE @CategoryName SYSNAME = '{1}'
DECLARE @JobDescription NVARCHAR(128) = '{2}'
DECLARE @StoredProcedureName SYSNAME = '{3}'
DECLARE @SqlDatabaseName SYSNAME = '{4}'
DECLARE @OwnerLogin SYSNAME = '{5}'
DECLARE @FrequencyInMinute INT = {6}
DECLARE @DatabaseUserName SYSNAME = {7}

DECLARE @JobId BINARY(16)
DECLARE @StepName SYSNAME = 'Run ' + @StoredProcedureName
DECLARE @SqlCommand NVARCHAR(MAX) = 'EXEC ' + @StoredProcedureName
DECLARE @ScheduleName SYSNAME = 'Run every ' + CAST(@FrequencyInMinute AS VARCHAR(32)) + ' minutes'

EXEC schedule.CreateJob @JobName=@JobName, @CategoryName=@CategoryName, @JobDescription=@JobDescription, @OwnerLogin=@OwnerLogin, @JobId=@JobId OUT
EXEC schedule.CreateStepSql @JobId=@JobId, @StepName=@StepName, @SqlCommand=@SqlCommand, @SqlDatabaseName=@SqlDatabaseName, @DatabaseUserName=@DatabaseUserName
EXEC schedule.CreateScheduleHourly @JobId=@JobId, @ScheduleName=@ScheduleName, @FrequencyType='Minute', @FrequencyInterval=@FrequencyInMinute
EXEC schedule.FinalizeJob @JobId=@JobId
";

                                    string createScheduleSql = string.Format(template,
                                        jobName, jobCategory, jobDescription, spName.Replace("'", "''"), TargetDatabaseName.Replace("'", "''"), AgentLogin.Replace("'", "''"), frequency, dbUserName);
                                    // If this throws, the remaining rows are not processed; jobs
                                    // already created for earlier rows are left in place.
                                    Helper.ExecuteNonQuery(db, createScheduleSql);

                                }
                            }
                            AppendUsingColor("Deployment is successfull", Color.DarkGreen);
                        }
                        catch(Exception ex)
                        {
                            // ToString includes the stack trace, so the log shows where the
                            // deployment stopped.
                            AppendUsingColor(ex.ToString(), Color.DarkRed);
                        }    // cannot rethrow since we are in a new thread
                        finally
                        {
                            try
                            {
                                // CheckParameters runs after the unconditional enable, so Deploy
                                // again reflects the current inputs.
                                Invoke((MethodInvoker)delegate
                                {
                                    // enable all user interface
                                    this.Cursor = Cursors.Default;
                                    DeployButton.Enabled = ParametersGroupBox.Enabled = true;
                                    CheckParameters();
                                });
                            }
                            catch(InvalidOperationException) { }    // the form was closed meanwhile
                        }
                    }));
                    th.Start();
                }
            }
            catch(Exception ex)
            {
                // Catches only failures before the thread starts; errors inside the worker are
                // logged by its own catch.
                MessageBox.Show(string.Format("Failed to deploy:\n{0}", ex.Message), "Deployment Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void OutputLineReceived(object Sender, Wrapper.OutputLineReceivedEventArgs E)
        {
            // Wrapper lines that start with "***" are shown in orange-red; all others are black.
            AppendUsingColor(E.OutputLine, E.OutputLine.StartsWith("***") ? Color.OrangeRed : Color.Black);
        }

        private void AppendUsingColor(string Text, Color Color)
        {
            // Called from the deployment thread and from Wrapper output events. Invoke blocks
            // until the UI thread has appended the line; once the form is closed, the line is
            // dropped and the deployment goes on.
            if(InvokeRequired)
            {
                try
                {
                    Invoke((MethodInvoker)delegate { AppendUsingColor(Text, Color); });
                }
                catch(InvalidOperationException) { }
                return;
            }
            try
            {
                // Empty text is ignored. For other text, carriage returns are removed and a final
                // newline is ensured, so "abc\r\n" becomes "abc\n" with a length of 4.
                if(Text.Length > 0)
                {
                    Text = Text.Replace("\r", "");
                    if(!Text.EndsWith("\n"))
                    {
                        Text += "\n";
                    }
                    OutputRichTextBox.AppendText(Text);
                    // set selection colour
                    OutputRichTextBox.SelectionStart = Math.Max(0, OutputRichTextBox.TextLength - Text.Length);
                    OutputRichTextBox.SelectionLength = Text.Length;
                    OutputRichTextBox.SelectionColor = Color;
                    OutputRichTextBox.SelectionStart = OutputRichTextBox.TextLength;
                    OutputRichTextBox.SelectionLength = 0;
                }
            }
            catch(Exception ex)
            {
                // A failure while appending shows the message together with the line that could
                // not be added.
                MessageBox.Show(string.Format("Failed to report: {0}\n{1}", ex.Message, Text));
            }
        }

        /// <summary>
        /// CellValueChanged fires when a cell's new value is committed, so a typed frequency is
        /// checked after the edit is committed, not on each keystroke.
        /// </summary>
        private void ScheduleDataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            CheckParameters();
        }

        private void JobOwnerLoginTextBox_TextChanged(object sender, EventArgs e)
        {
            CheckParameters();
        }

        private void JobRunLoginCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // The run-login text is used only while the box is ticked, so the text box is editable
            // only then.
            JobRunLoginTextBox.Enabled = JobRunLoginCheckBox.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit dispose, and only if the
            // container was created.
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout and wires every handler, including Load and DeployButton.Click. Deploy
        /// is the AcceptButton, so Enter deploys while it is enabled. The Close button is the
        /// CancelButton and returns DialogResult.Cancel. Users cannot add or delete grid rows, so
        /// the grid keeps only the rows seeded in Load.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle rowHeadersCellStyle = new DataGridViewCellStyle();
            this.ButtonsPanel = new Panel();
            this.StatusLabel = new Label();
            this.TheCloseButton = new Button();
            this.DeployButton = new Button();
            this.TargetDatabaseComboBox = new ComboBox();
            this.TargetDatabaseLabel = new Label();
            this.DropCreateCheckBox = new CheckBox();
            this.OutputRichTextBox = new RichTextBox();
            this.ParametersGroupBox = new GroupBox();
            this.ScheduleDataGridView = new DataGridView();
            this.ActiveColumn = new DataGridViewCheckBoxColumn();
            this.ScheduleColumn = new DataGridViewTextBoxColumn();
            this.FrequencyColumn = new DataGridViewTextBoxColumn();
            this.JobNameColumn = new DataGridViewTextBoxColumn();
            this.JobCategoryColumn = new DataGridViewTextBoxColumn();
            this.StoredProcedureColumn = new DataGridViewTextBoxColumn();
            this.ParametersTableLayoutPanel = new TableLayoutPanel();
            this.JobOwnerLoginTextBox = new TextBox();
            this.JobOwnerLoginLabel = new Label();
            this.JobRunLoginCheckBox = new CheckBox();
            this.JobRunLoginTextBox = new TextBox();
            this.ButtonsPanel.SuspendLayout();
            this.ParametersGroupBox.SuspendLayout();
            ((ISupportInitialize)(this.ScheduleDataGridView)).BeginInit();
            this.ParametersTableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // ButtonsPanel
            // 
            this.ButtonsPanel.Controls.Add(this.StatusLabel);
            this.ButtonsPanel.Controls.Add(this.TheCloseButton);
            this.ButtonsPanel.Controls.Add(this.DeployButton);
            this.ButtonsPanel.Dock = DockStyle.Bottom;
            this.ButtonsPanel.Location = new Point(0, 415);
            this.ButtonsPanel.Name = "ButtonsPanel";
            this.ButtonsPanel.Size = new Size(957, 24);
            this.ButtonsPanel.TabIndex = 0;
            // 
            // StatusLabel
            // 
            this.StatusLabel.AutoSize = true;
            this.StatusLabel.ForeColor = Color.Red;
            this.StatusLabel.Location = new Point(4, 4);
            this.StatusLabel.Name = "StatusLabel";
            this.StatusLabel.Size = new Size(35, 13);
            this.StatusLabel.TabIndex = 2;
            this.StatusLabel.Text = "label1";
            // 
            // TheCloseButton
            // 
            this.TheCloseButton.AutoSize = true;
            this.TheCloseButton.DialogResult = DialogResult.Cancel;
            this.TheCloseButton.Dock = DockStyle.Right;
            this.TheCloseButton.Location = new Point(807, 0);
            this.TheCloseButton.Name = "TheCloseButton";
            this.TheCloseButton.Size = new Size(75, 24);
            this.TheCloseButton.TabIndex = 1;
            this.TheCloseButton.Text = "Close";
            this.TheCloseButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.TheCloseButton.UseVisualStyleBackColor = true;
            // 
            // DeployButton
            // 
            this.DeployButton.AutoSize = true;
            this.DeployButton.Dock = DockStyle.Right;
            this.DeployButton.Image = Properties.Resources.deploy_db_16;
            this.DeployButton.Location = new Point(882, 0);
            this.DeployButton.Name = "DeployButton";
            this.DeployButton.Size = new Size(75, 24);
            this.DeployButton.TabIndex = 0;
            this.DeployButton.Text = "Deploy";
            this.DeployButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            this.DeployButton.UseVisualStyleBackColor = true;
            this.DeployButton.Click += new EventHandler(this.DeployButton_Click);
            // 
            // TargetDatabaseComboBox
            // 
            this.TargetDatabaseComboBox.FormattingEnabled = true;
            this.TargetDatabaseComboBox.Location = new Point(129, 3);
            this.TargetDatabaseComboBox.Name = "TargetDatabaseComboBox";
            this.TargetDatabaseComboBox.Size = new Size(200, 21);
            this.TargetDatabaseComboBox.TabIndex = 1;
            this.TargetDatabaseComboBox.TextChanged += new EventHandler(this.TargetDatabaseComboBox_TextChanged);
            // 
            // TargetDatabaseLabel
            // 
            this.TargetDatabaseLabel.AutoSize = true;
            this.TargetDatabaseLabel.Dock = DockStyle.Right;
            this.TargetDatabaseLabel.Location = new Point(3, 0);
            this.TargetDatabaseLabel.Name = "TargetDatabaseLabel";
            this.TargetDatabaseLabel.Padding = new Padding(0, 6, 0, 0);
            this.TargetDatabaseLabel.Size = new Size(120, 27);
            this.TargetDatabaseLabel.TabIndex = 2;
            this.TargetDatabaseLabel.Text = "Select Target Database";
            // 
            // DropCreateCheckBox
            // 
            this.DropCreateCheckBox.AutoSize = true;
            this.DropCreateCheckBox.Location = new Point(335, 3);
            this.DropCreateCheckBox.Name = "DropCreateCheckBox";
            this.DropCreateCheckBox.Padding = new Padding(0, 2, 0, 0);
            this.DropCreateCheckBox.Size = new Size(224, 19);
            this.DropCreateCheckBox.TabIndex = 3;
            this.DropCreateCheckBox.Text = "Drop Target Database before Deployment";
            this.DropCreateCheckBox.UseVisualStyleBackColor = true;
            // 
            // OutputRichTextBox
            // 
            this.OutputRichTextBox.Dock = DockStyle.Fill;
            this.OutputRichTextBox.Font = new Font("Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.OutputRichTextBox.Location = new Point(0, 232);
            this.OutputRichTextBox.Name = "OutputRichTextBox";
            this.OutputRichTextBox.ReadOnly = true;
            this.OutputRichTextBox.Size = new Size(957, 183);
            this.OutputRichTextBox.TabIndex = 4;
            this.OutputRichTextBox.Text = "";
            // 
            // ParametersGroupBox
            // 
            this.ParametersGroupBox.Controls.Add(this.ScheduleDataGridView);
            this.ParametersGroupBox.Controls.Add(this.ParametersTableLayoutPanel);
            this.ParametersGroupBox.Dock = DockStyle.Top;
            this.ParametersGroupBox.Location = new Point(0, 0);
            this.ParametersGroupBox.Name = "ParametersGroupBox";
            this.ParametersGroupBox.Size = new Size(957, 232);
            this.ParametersGroupBox.TabIndex = 5;
            this.ParametersGroupBox.TabStop = false;
            this.ParametersGroupBox.Text = "Deployment Parameters";
            // 
            // ScheduleDataGridView
            // 
            this.ScheduleDataGridView.AllowUserToAddRows = false;
            this.ScheduleDataGridView.AllowUserToDeleteRows = false;
            this.ScheduleDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ScheduleDataGridView.Columns.AddRange(new DataGridViewColumn[] {
                this.ActiveColumn,
                this.ScheduleColumn,
                this.FrequencyColumn,
                this.JobNameColumn,
                this.JobCategoryColumn,
                this.StoredProcedureColumn});
            this.ScheduleDataGridView.Dock = DockStyle.Top;
            this.ScheduleDataGridView.Location = new Point(3, 72);
            this.ScheduleDataGridView.Name = "ScheduleDataGridView";
            rowHeadersCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            rowHeadersCellStyle.BackColor = SystemColors.Control;
            rowHeadersCellStyle.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            rowHeadersCellStyle.ForeColor = SystemColors.WindowText;
            rowHeadersCellStyle.SelectionBackColor = SystemColors.Highlight;
            rowHeadersCellStyle.SelectionForeColor = SystemColors.HighlightText;
            rowHeadersCellStyle.WrapMode = DataGridViewTriState.True;
            this.ScheduleDataGridView.RowHeadersDefaultCellStyle = rowHeadersCellStyle;
            this.ScheduleDataGridView.RowTemplate.Height = 18;
            this.ScheduleDataGridView.Size = new Size(951, 157);
            this.ScheduleDataGridView.TabIndex = 4;
            this.ScheduleDataGridView.CellValueChanged += new DataGridViewCellEventHandler(this.ScheduleDataGridView_CellValueChanged);
            // 
            // ActiveColumn
            // 
            this.ActiveColumn.HeaderText = "Create";
            this.ActiveColumn.Name = "ActiveColumn";
            this.ActiveColumn.Width = 60;
            // 
            // ScheduleColumn
            // 
            this.ScheduleColumn.HeaderText = "Schedule";
            this.ScheduleColumn.Name = "ScheduleColumn";
            this.ScheduleColumn.ReadOnly = true;
            this.ScheduleColumn.Width = 120;
            // 
            // FrequencyColumn
            // 
            this.FrequencyColumn.FillWeight = 80F;
            this.FrequencyColumn.HeaderText = "Frequency (min)";
            this.FrequencyColumn.Name = "FrequencyColumn";
            this.FrequencyColumn.Width = 110;
            // 
            // JobNameColumn
            // 
            this.JobNameColumn.HeaderText = "Job Name";
            this.JobNameColumn.Name = "JobNameColumn";
            this.JobNameColumn.Width = 200;
            // 
            // JobCategoryColumn
            // 
            this.JobCategoryColumn.HeaderText = "Job Category";
            this.JobCategoryColumn.Name = "JobCategoryColumn";
            // 
            // StoredProcedureColumn
            // 
            this.StoredProcedureColumn.HeaderText = "Stored Procedure";
            this.StoredProcedureColumn.Name = "StoredProcedureColumn";
            this.StoredProcedureColumn.ReadOnly = true;
            this.StoredProcedureColumn.Width = 200;
            // 
            // ParametersTableLayoutPanel
            // 
            this.ParametersTableLayoutPanel.ColumnCount = 4;
            this.ParametersTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.ParametersTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.ParametersTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.ParametersTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            this.ParametersTableLayoutPanel.Controls.Add(this.TargetDatabaseLabel, 0, 0);
            this.ParametersTableLayoutPanel.Controls.Add(this.JobOwnerLoginTextBox, 1, 1);
            this.ParametersTableLayoutPanel.Controls.Add(this.TargetDatabaseComboBox, 1, 0);
            this.ParametersTableLayoutPanel.Controls.Add(this.JobOwnerLoginLabel, 0, 1);
            this.ParametersTableLayoutPanel.Controls.Add(this.DropCreateCheckBox, 2, 0);
            this.ParametersTableLayoutPanel.Controls.Add(this.JobRunLoginCheckBox, 2, 1);
            this.ParametersTableLayoutPanel.Controls.Add(this.JobRunLoginTextBox, 3, 1);
            this.ParametersTableLayoutPanel.Dock = DockStyle.Top;
            this.ParametersTableLayoutPanel.Location = new Point(3, 16);
            this.ParametersTableLayoutPanel.Name = "ParametersTableLayoutPanel";
            this.ParametersTableLayoutPanel.RowCount = 2;
            this.ParametersTableLayoutPanel.RowStyles.Add(new RowStyle());
            this.ParametersTableLayoutPanel.RowStyles.Add(new RowStyle());
            this.ParametersTableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.ParametersTableLayoutPanel.Size = new Size(951, 56);
            this.ParametersTableLayoutPanel.TabIndex = 7;
            // 
            // JobOwnerLoginTextBox
            // 
            this.JobOwnerLoginTextBox.Location = new Point(129, 30);
            this.JobOwnerLoginTextBox.Name = "JobOwnerLoginTextBox";
            this.JobOwnerLoginTextBox.Size = new Size(200, 20);
            this.JobOwnerLoginTextBox.TabIndex = 6;
            this.JobOwnerLoginTextBox.TextChanged += new EventHandler(this.JobOwnerLoginTextBox_TextChanged);
            // 
            // JobOwnerLoginLabel
            // 
            this.JobOwnerLoginLabel.AutoSize = true;
            this.JobOwnerLoginLabel.Dock = DockStyle.Right;
            this.JobOwnerLoginLabel.Location = new Point(23, 27);
            this.JobOwnerLoginLabel.Name = "JobOwnerLoginLabel";
            this.JobOwnerLoginLabel.Padding = new Padding(0, 6, 0, 0);
            this.JobOwnerLoginLabel.Size = new Size(100, 29);
            this.JobOwnerLoginLabel.TabIndex = 5;
            this.JobOwnerLoginLabel.Text = "Owner login for jobs";
            // 
            // JobRunLoginCheckBox
            // 
            this.JobRunLoginCheckBox.AutoSize = true;
            this.JobRunLoginCheckBox.Dock = DockStyle.Right;
            this.JobRunLoginCheckBox.Location = new Point(451, 30);
            this.JobRunLoginCheckBox.Name = "JobRunLoginCheckBox";
            this.JobRunLoginCheckBox.Padding = new Padding(0, 2, 0, 0);
            this.JobRunLoginCheckBox.Size = new Size(108, 23);
            this.JobRunLoginCheckBox.TabIndex = 8;
            this.JobRunLoginCheckBox.Text = "Run login for jobs";
            this.JobRunLoginCheckBox.UseVisualStyleBackColor = true;
            this.JobRunLoginCheckBox.CheckedChanged += new EventHandler(this.JobRunLoginCheckBox_CheckedChanged);
            // 
            // JobRunLoginTextBox
            // 
            this.JobRunLoginTextBox.Location = new Point(565, 30);
            this.JobRunLoginTextBox.Name = "JobRunLoginTextBox";
            this.JobRunLoginTextBox.Size = new Size(200, 20);
            this.JobRunLoginTextBox.TabIndex = 9;
            // 
            // ObvobexDeployForm
            // 
            this.AcceptButton = this.DeployButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.TheCloseButton;
            this.ClientSize = new Size(957, 439);
            this.Controls.Add(this.OutputRichTextBox);
            this.Controls.Add(this.ParametersGroupBox);
            this.Controls.Add(this.ButtonsPanel);
            this.Name = "ObvobexDeployForm";
            this.Text = "Deploy Obvobex";
            this.Load += new EventHandler(this.ObvobexDeployForm_Load);
            this.ButtonsPanel.ResumeLayout(false);
            this.ButtonsPanel.PerformLayout();
            this.ParametersGroupBox.ResumeLayout(false);
            ((ISupportInitialize)(this.ScheduleDataGridView)).EndInit();
            this.ParametersTableLayoutPanel.ResumeLayout(false);
            this.ParametersTableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }

        private IContainer components;
        private Panel ButtonsPanel;
        private Button TheCloseButton;
        private Button DeployButton;
        private ComboBox TargetDatabaseComboBox;
        private Label TargetDatabaseLabel;
        private CheckBox DropCreateCheckBox;
        private RichTextBox OutputRichTextBox;
        private GroupBox ParametersGroupBox;
        private DataGridView ScheduleDataGridView;
        private Label StatusLabel;
        private TextBox JobOwnerLoginTextBox;
        private Label JobOwnerLoginLabel;
        /// <summary>
        /// The cell-reading code uses the grid columns' Index values, so the column order in
        /// AddRange must match the value order in Rows.Add.
        /// </summary>
        private DataGridViewCheckBoxColumn ActiveColumn;
        private DataGridViewTextBoxColumn ScheduleColumn;
        private DataGridViewTextBoxColumn FrequencyColumn;
        private DataGridViewTextBoxColumn JobNameColumn;
        private DataGridViewTextBoxColumn JobCategoryColumn;
        private DataGridViewTextBoxColumn StoredProcedureColumn;
        private TableLayoutPanel ParametersTableLayoutPanel;
        private TextBox JobRunLoginTextBox;
        private CheckBox JobRunLoginCheckBox;
    }
}
