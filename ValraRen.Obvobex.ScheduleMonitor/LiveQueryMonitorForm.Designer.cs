namespace ValraRen.Obvobex.ScheduleMonitor
{
	partial class LiveQueryMonitorForm
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.QuerySplitContainer = new System.Windows.Forms.SplitContainer();
			this.LegendSplitContainer = new System.Windows.Forms.SplitContainer();
			this.LegendRichTextBox = new System.Windows.Forms.RichTextBox();
			this.QueryStatementTextBox = new System.Windows.Forms.RichTextBox();
			this.DetailSplitContainer = new System.Windows.Forms.SplitContainer();
			this.QueryDetailsLeftLabel = new System.Windows.Forms.Label();
			this.QueryDetailsRightLabel = new System.Windows.Forms.Label();
			this.MenuPanel = new System.Windows.Forms.Panel();
			this.OpenTraceButton = new System.Windows.Forms.Button();
			this.OutputComboBox = new System.Windows.Forms.ComboBox();
			this.OutputLabel = new System.Windows.Forms.Label();
			this.ZoomTrackBar = new System.Windows.Forms.TrackBar();
			this.ZoomLabel = new System.Windows.Forms.Label();
			this.HistoryComboBox = new System.Windows.Forms.ComboBox();
			this.HistoryLabel = new System.Windows.Forms.Label();
			this.RefreshIntervalUnitLabel = new System.Windows.Forms.Label();
			this.RefreshIntervalNumericUpDown = new System.Windows.Forms.NumericUpDown();
			this.RefreshIntervalLabel = new System.Windows.Forms.Label();
			this.MonitorCheckBox = new System.Windows.Forms.CheckBox();
			this.RefreshTimer = new System.Windows.Forms.Timer(this.components);
			this.SaveTraceFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.OpenTraceFileDialog = new System.Windows.Forms.OpenFileDialog();
			((System.ComponentModel.ISupportInitialize)(this.QuerySplitContainer)).BeginInit();
			this.QuerySplitContainer.Panel2.SuspendLayout();
			this.QuerySplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.LegendSplitContainer)).BeginInit();
			this.LegendSplitContainer.Panel1.SuspendLayout();
			this.LegendSplitContainer.Panel2.SuspendLayout();
			this.LegendSplitContainer.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.DetailSplitContainer)).BeginInit();
			this.DetailSplitContainer.Panel1.SuspendLayout();
			this.DetailSplitContainer.Panel2.SuspendLayout();
			this.DetailSplitContainer.SuspendLayout();
			this.MenuPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ZoomTrackBar)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.RefreshIntervalNumericUpDown)).BeginInit();
			this.SuspendLayout();
			// 
			// QuerySplitContainer
			// 
			this.QuerySplitContainer.BackColor = System.Drawing.SystemColors.ControlDark;
			this.QuerySplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.QuerySplitContainer.Location = new System.Drawing.Point(0, 24);
			this.QuerySplitContainer.Name = "QuerySplitContainer";
			this.QuerySplitContainer.Panel1.BackColor = System.Drawing.SystemColors.Control;
			this.QuerySplitContainer.Panel2.BackColor = System.Drawing.SystemColors.Control;
			this.QuerySplitContainer.Panel2.Controls.Add(this.LegendSplitContainer);
			this.QuerySplitContainer.Size = new System.Drawing.Size(1305, 490);
			this.QuerySplitContainer.SplitterDistance = 735;
			this.QuerySplitContainer.TabIndex = 0;
			// 
			// LegendSplitContainer
			// 
			this.LegendSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LegendSplitContainer.Location = new System.Drawing.Point(0, 0);
			this.LegendSplitContainer.Name = "LegendSplitContainer";
			this.LegendSplitContainer.Panel1.Controls.Add(this.LegendRichTextBox);
			this.LegendSplitContainer.Panel2.Controls.Add(this.QueryStatementTextBox);
			this.LegendSplitContainer.Panel2.Controls.Add(this.DetailSplitContainer);
			this.LegendSplitContainer.Size = new System.Drawing.Size(566, 490);
			this.LegendSplitContainer.SplitterDistance = 188;
			this.LegendSplitContainer.TabIndex = 4;
			// 
			// LegendRichTextBox
			// 
			this.LegendRichTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.LegendRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.LegendRichTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LegendRichTextBox.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LegendRichTextBox.Location = new System.Drawing.Point(0, 0);
			this.LegendRichTextBox.Name = "LegendRichTextBox";
			this.LegendRichTextBox.ReadOnly = true;
			this.LegendRichTextBox.Size = new System.Drawing.Size(188, 490);
			this.LegendRichTextBox.TabIndex = 1;
			this.LegendRichTextBox.Text = "Legend Details";
			// 
			// QueryStatementTextBox
			// 
			this.QueryStatementTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.QueryStatementTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.QueryStatementTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.QueryStatementTextBox.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.QueryStatementTextBox.Location = new System.Drawing.Point(0, 100);
			this.QueryStatementTextBox.Name = "QueryStatementTextBox";
			this.QueryStatementTextBox.ReadOnly = true;
			this.QueryStatementTextBox.Size = new System.Drawing.Size(374, 390);
			this.QueryStatementTextBox.TabIndex = 0;
			this.QueryStatementTextBox.Text = "Query Details";
			// 
			// DetailSplitContainer
			// 
			this.DetailSplitContainer.BackColor = System.Drawing.SystemColors.ControlDark;
			this.DetailSplitContainer.Dock = System.Windows.Forms.DockStyle.Top;
			this.DetailSplitContainer.Location = new System.Drawing.Point(0, 0);
			this.DetailSplitContainer.Name = "DetailSplitContainer";
			this.DetailSplitContainer.Panel1.BackColor = System.Drawing.SystemColors.Control;
			this.DetailSplitContainer.Panel1.Controls.Add(this.QueryDetailsLeftLabel);
			this.DetailSplitContainer.Panel2.BackColor = System.Drawing.SystemColors.Control;
			this.DetailSplitContainer.Panel2.Controls.Add(this.QueryDetailsRightLabel);
			this.DetailSplitContainer.Size = new System.Drawing.Size(374, 100);
			this.DetailSplitContainer.SplitterDistance = 187;
			this.DetailSplitContainer.TabIndex = 3;
			// 
			// QueryDetailsLeftLabel
			// 
			this.QueryDetailsLeftLabel.AutoSize = true;
			this.QueryDetailsLeftLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.QueryDetailsLeftLabel.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.QueryDetailsLeftLabel.Location = new System.Drawing.Point(0, 0);
			this.QueryDetailsLeftLabel.Name = "QueryDetailsLeftLabel";
			this.QueryDetailsLeftLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 12);
			this.QueryDetailsLeftLabel.Size = new System.Drawing.Size(43, 25);
			this.QueryDetailsLeftLabel.TabIndex = 1;
			this.QueryDetailsLeftLabel.Text = "label1";
			// 
			// QueryDetailsRightLabel
			// 
			this.QueryDetailsRightLabel.AutoSize = true;
			this.QueryDetailsRightLabel.Dock = System.Windows.Forms.DockStyle.Top;
			this.QueryDetailsRightLabel.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.QueryDetailsRightLabel.Location = new System.Drawing.Point(0, 0);
			this.QueryDetailsRightLabel.Name = "QueryDetailsRightLabel";
			this.QueryDetailsRightLabel.Padding = new System.Windows.Forms.Padding(0, 0, 0, 12);
			this.QueryDetailsRightLabel.Size = new System.Drawing.Size(43, 25);
			this.QueryDetailsRightLabel.TabIndex = 2;
			this.QueryDetailsRightLabel.Text = "label1";
			// 
			// MenuPanel
			// 
			this.MenuPanel.Controls.Add(this.OpenTraceButton);
			this.MenuPanel.Controls.Add(this.OutputComboBox);
			this.MenuPanel.Controls.Add(this.OutputLabel);
			this.MenuPanel.Controls.Add(this.ZoomTrackBar);
			this.MenuPanel.Controls.Add(this.ZoomLabel);
			this.MenuPanel.Controls.Add(this.HistoryComboBox);
			this.MenuPanel.Controls.Add(this.HistoryLabel);
			this.MenuPanel.Controls.Add(this.RefreshIntervalUnitLabel);
			this.MenuPanel.Controls.Add(this.RefreshIntervalNumericUpDown);
			this.MenuPanel.Controls.Add(this.RefreshIntervalLabel);
			this.MenuPanel.Controls.Add(this.MonitorCheckBox);
			this.MenuPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.MenuPanel.Location = new System.Drawing.Point(0, 0);
			this.MenuPanel.Name = "MenuPanel";
			this.MenuPanel.Size = new System.Drawing.Size(1305, 24);
			this.MenuPanel.TabIndex = 0;
			// 
			// OpenTraceButton
			// 
			this.OpenTraceButton.AutoSize = true;
			this.OpenTraceButton.Dock = System.Windows.Forms.DockStyle.Left;
			this.OpenTraceButton.Location = new System.Drawing.Point(898, 0);
			this.OpenTraceButton.Name = "OpenTraceButton";
			this.OpenTraceButton.Size = new System.Drawing.Size(75, 24);
			this.OpenTraceButton.TabIndex = 11;
			this.OpenTraceButton.Text = "Open Trace";
			this.OpenTraceButton.UseVisualStyleBackColor = true;
			this.OpenTraceButton.Click += new System.EventHandler(this.OpenTraceButton_Click);
			// 
			// OutputComboBox
			// 
			this.OutputComboBox.Dock = System.Windows.Forms.DockStyle.Left;
			this.OutputComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.OutputComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.OutputComboBox.FormatString = "h\\h\\ mm\\m";
			this.OutputComboBox.FormattingEnabled = true;
			this.OutputComboBox.Items.AddRange(new object[] {
			"Live Display",
			"Live Display and Trace File",
			"Trace File"});
			this.OutputComboBox.Location = new System.Drawing.Point(697, 0);
			this.OutputComboBox.Name = "OutputComboBox";
			this.OutputComboBox.Size = new System.Drawing.Size(201, 21);
			this.OutputComboBox.TabIndex = 10;
			this.OutputComboBox.SelectedIndexChanged += new System.EventHandler(this.OutputComboBox_SelectedIndexChanged);
			// 
			// OutputLabel
			// 
			this.OutputLabel.AutoSize = true;
			this.OutputLabel.Dock = System.Windows.Forms.DockStyle.Left;
			this.OutputLabel.Location = new System.Drawing.Point(643, 0);
			this.OutputLabel.Name = "OutputLabel";
			this.OutputLabel.Padding = new System.Windows.Forms.Padding(12, 4, 0, 0);
			this.OutputLabel.Size = new System.Drawing.Size(54, 17);
			this.OutputLabel.TabIndex = 9;
			this.OutputLabel.Text = "Output:";
			// 
			// ZoomTrackBar
			// 
			this.ZoomTrackBar.Dock = System.Windows.Forms.DockStyle.Left;
			this.ZoomTrackBar.Location = new System.Drawing.Point(443, 0);
			this.ZoomTrackBar.Maximum = 32;
			this.ZoomTrackBar.Minimum = 1;
			this.ZoomTrackBar.Name = "ZoomTrackBar";
			this.ZoomTrackBar.Size = new System.Drawing.Size(200, 24);
			this.ZoomTrackBar.TabIndex = 8;
			this.ZoomTrackBar.Value = 1;
			this.ZoomTrackBar.Scroll += new System.EventHandler(this.ZoomTrackBar_Scroll);
			// 
			// ZoomLabel
			// 
			this.ZoomLabel.AutoSize = true;
			this.ZoomLabel.Dock = System.Windows.Forms.DockStyle.Left;
			this.ZoomLabel.Location = new System.Drawing.Point(394, 0);
			this.ZoomLabel.Name = "ZoomLabel";
			this.ZoomLabel.Padding = new System.Windows.Forms.Padding(12, 4, 0, 0);
			this.ZoomLabel.Size = new System.Drawing.Size(49, 17);
			this.ZoomLabel.TabIndex = 7;
			this.ZoomLabel.Text = "Zoom:";
			// 
			// HistoryComboBox
			// 
			this.HistoryComboBox.Dock = System.Windows.Forms.DockStyle.Left;
			this.HistoryComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.HistoryComboBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.HistoryComboBox.FormatString = "h\\h\\ mm\\m";
			this.HistoryComboBox.FormattingEnabled = true;
			this.HistoryComboBox.Location = new System.Drawing.Point(273, 0);
			this.HistoryComboBox.Name = "HistoryComboBox";
			this.HistoryComboBox.Size = new System.Drawing.Size(121, 21);
			this.HistoryComboBox.TabIndex = 6;
			this.HistoryComboBox.SelectedIndexChanged += new System.EventHandler(this.HistoryComboBox_SelectedIndexChanged);
			// 
			// HistoryLabel
			// 
			this.HistoryLabel.AutoSize = true;
			this.HistoryLabel.Dock = System.Windows.Forms.DockStyle.Left;
			this.HistoryLabel.Location = new System.Drawing.Point(219, 0);
			this.HistoryLabel.Name = "HistoryLabel";
			this.HistoryLabel.Padding = new System.Windows.Forms.Padding(12, 4, 0, 0);
			this.HistoryLabel.Size = new System.Drawing.Size(54, 17);
			this.HistoryLabel.TabIndex = 5;
			this.HistoryLabel.Text = "History:";
			// 
			// RefreshIntervalUnitLabel
			// 
			this.RefreshIntervalUnitLabel.AutoSize = true;
			this.RefreshIntervalUnitLabel.Dock = System.Windows.Forms.DockStyle.Left;
			this.RefreshIntervalUnitLabel.Location = new System.Drawing.Point(207, 0);
			this.RefreshIntervalUnitLabel.Name = "RefreshIntervalUnitLabel";
			this.RefreshIntervalUnitLabel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.RefreshIntervalUnitLabel.Size = new System.Drawing.Size(12, 17);
			this.RefreshIntervalUnitLabel.TabIndex = 3;
			this.RefreshIntervalUnitLabel.Text = "s";
			// 
			// RefreshIntervalNumericUpDown
			// 
			this.RefreshIntervalNumericUpDown.Dock = System.Windows.Forms.DockStyle.Left;
			this.RefreshIntervalNumericUpDown.Location = new System.Drawing.Point(149, 0);
			this.RefreshIntervalNumericUpDown.Maximum = new decimal(new int[] {
			3600,
			0,
			0,
			0});
			this.RefreshIntervalNumericUpDown.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.RefreshIntervalNumericUpDown.Name = "RefreshIntervalNumericUpDown";
			this.RefreshIntervalNumericUpDown.Size = new System.Drawing.Size(58, 20);
			this.RefreshIntervalNumericUpDown.TabIndex = 2;
			this.RefreshIntervalNumericUpDown.Value = new decimal(new int[] {
			2,
			0,
			0,
			0});
			this.RefreshIntervalNumericUpDown.ValueChanged += new System.EventHandler(this.RefreshIntervalNumericUpDown_ValueChanged);
			// 
			// RefreshIntervalLabel
			// 
			this.RefreshIntervalLabel.AutoSize = true;
			this.RefreshIntervalLabel.Dock = System.Windows.Forms.DockStyle.Left;
			this.RefreshIntervalLabel.Location = new System.Drawing.Point(52, 0);
			this.RefreshIntervalLabel.Name = "RefreshIntervalLabel";
			this.RefreshIntervalLabel.Padding = new System.Windows.Forms.Padding(12, 4, 0, 0);
			this.RefreshIntervalLabel.Size = new System.Drawing.Size(97, 17);
			this.RefreshIntervalLabel.TabIndex = 1;
			this.RefreshIntervalLabel.Text = "Refresh Interval:";
			// 
			// MonitorCheckBox
			// 
			this.MonitorCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
			this.MonitorCheckBox.AutoSize = true;
			this.MonitorCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
			this.MonitorCheckBox.Location = new System.Drawing.Point(0, 0);
			this.MonitorCheckBox.Name = "MonitorCheckBox";
			this.MonitorCheckBox.Size = new System.Drawing.Size(52, 24);
			this.MonitorCheckBox.TabIndex = 4;
			this.MonitorCheckBox.Text = "Monitor";
			this.MonitorCheckBox.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			this.MonitorCheckBox.UseVisualStyleBackColor = true;
			this.MonitorCheckBox.CheckedChanged += new System.EventHandler(this.MonitorCheckBox_CheckedChanged);
			// 
			// RefreshTimer
			// 
			this.RefreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
			// 
			// SaveTraceFileDialog
			// 
			this.SaveTraceFileDialog.DefaultExt = "obvobextrace.zip";
			this.SaveTraceFileDialog.Filter = "Compressed Obvobex Trace|*.obvobextrace.zip|Obvobex Trace|*.obvobextrace.xml|All files|*.*";
			this.SaveTraceFileDialog.Title = "Select where to save trace file";
			// 
			// OpenTraceFileDialog
			// 
			this.OpenTraceFileDialog.DefaultExt = "obvobextrace.zip";
			this.OpenTraceFileDialog.Filter = "All Obvobex Traces|*.obvobextrace.zip;*.obvobextrace.xml|All files|*.*";
			this.OpenTraceFileDialog.Title = "Select a trace file to open";
			// 
			// LiveQueryMonitorForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1305, 514);
			this.Controls.Add(this.QuerySplitContainer);
			this.Controls.Add(this.MenuPanel);
			this.Name = "LiveQueryMonitorForm";
			this.Text = "RunningQueriesForm";
			this.Activated += new System.EventHandler(this.LiveQueryMonitorForm_Activated);
			this.Deactivate += new System.EventHandler(this.LiveQueryMonitorForm_Deactivate);
			this.Load += new System.EventHandler(this.RunningQueriesForm_Load);
			this.ResizeBegin += new System.EventHandler(this.LiveQueryMonitorForm_ResizeBegin);
			this.ResizeEnd += new System.EventHandler(this.LiveQueryMonitorForm_ResizeEnd);
			this.ClientSizeChanged += new System.EventHandler(this.LiveQueryMonitorForm_ClientSizeChanged);
			this.Resize += new System.EventHandler(this.RunningQueriesForm_Resize);
			this.QuerySplitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.QuerySplitContainer)).EndInit();
			this.QuerySplitContainer.ResumeLayout(false);
			this.LegendSplitContainer.Panel1.ResumeLayout(false);
			this.LegendSplitContainer.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.LegendSplitContainer)).EndInit();
			this.LegendSplitContainer.ResumeLayout(false);
			this.DetailSplitContainer.Panel1.ResumeLayout(false);
			this.DetailSplitContainer.Panel1.PerformLayout();
			this.DetailSplitContainer.Panel2.ResumeLayout(false);
			this.DetailSplitContainer.Panel2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.DetailSplitContainer)).EndInit();
			this.DetailSplitContainer.ResumeLayout(false);
			this.MenuPanel.ResumeLayout(false);
			this.MenuPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ZoomTrackBar)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.RefreshIntervalNumericUpDown)).EndInit();
			this.ResumeLayout(false);

		}

		private System.Windows.Forms.SplitContainer QuerySplitContainer;
		private System.Windows.Forms.RichTextBox QueryStatementTextBox;
		private System.Windows.Forms.Label QueryDetailsLeftLabel;
		private System.Windows.Forms.SplitContainer DetailSplitContainer;
		private System.Windows.Forms.Label QueryDetailsRightLabel;
		private System.Windows.Forms.Panel MenuPanel;
		private System.Windows.Forms.NumericUpDown RefreshIntervalNumericUpDown;
		private System.Windows.Forms.Label RefreshIntervalLabel;
		private System.Windows.Forms.Label RefreshIntervalUnitLabel;
		private System.Windows.Forms.CheckBox MonitorCheckBox;
		private System.Windows.Forms.Timer RefreshTimer;
		private System.Windows.Forms.ComboBox HistoryComboBox;
		private System.Windows.Forms.Label HistoryLabel;
		private System.Windows.Forms.SplitContainer LegendSplitContainer;
		private System.Windows.Forms.RichTextBox LegendRichTextBox;
		private System.Windows.Forms.Label ZoomLabel;
		private System.Windows.Forms.TrackBar ZoomTrackBar;
		private System.Windows.Forms.ComboBox OutputComboBox;
		private System.Windows.Forms.Label OutputLabel;
		private System.Windows.Forms.SaveFileDialog SaveTraceFileDialog;
		private System.Windows.Forms.Button OpenTraceButton;
		private System.Windows.Forms.OpenFileDialog OpenTraceFileDialog;
	}
}
