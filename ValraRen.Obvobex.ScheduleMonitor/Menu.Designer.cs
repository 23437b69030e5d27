namespace ValraRen.Obvobex.ScheduleMonitor
{
	partial class Menu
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

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Menu));
			this.RefreshTimer = new System.Windows.Forms.Timer(this.components);
			this.StartDateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.StartLabel = new System.Windows.Forms.Label();
			this.EndLabel = new System.Windows.Forms.Label();
			this.EndDateTimePicker = new System.Windows.Forms.DateTimePicker();
			this.MenuToolStrip = new System.Windows.Forms.ToolStrip();
			this.PredefinedDatesToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
			this.todayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fromYesterdayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fromOneWeekToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fromLastWeekEndToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.fromLastThursdayToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
			this.ManageConnectionsToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
			this.RefreshToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.AutoRefreshToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.FeaturesToolStripDropDownButton = new System.Windows.Forms.ToolStripDropDownButton();
			this.AgentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SsisPackageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SsisTaskToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
			this.DiskUsageToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.SqlMemoryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.IoToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.ErrorLogsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.MaintenancePlanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.AttunityToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.AttunityTablesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
			this.PowerBIToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.TesseractToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.NovitchokToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.PreviewDetailsToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
			this.ZoomToolStripLabel = new System.Windows.Forms.ToolStripLabel();
			this.ZoomFitToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.ZoomMinusToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.ZoomPlusToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
			this.HighlightSelectedItemsToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.TimeCursorToolStripLabel = new System.Windows.Forms.ToolStripLabel();
			this.DatePanel = new System.Windows.Forms.Panel();
			this.TalendToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuToolStrip.SuspendLayout();
			this.DatePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// RefreshTimer
			// 
			this.RefreshTimer.Interval = 60000;
			this.RefreshTimer.Tick += new System.EventHandler(this.RefreshTimer_Tick);
			// 
			// StartDateTimePicker
			// 
			this.StartDateTimePicker.CustomFormat = "yyyy/MM/dd HH:mm:ss";
			this.StartDateTimePicker.Dock = System.Windows.Forms.DockStyle.Left;
			this.StartDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.StartDateTimePicker.Location = new System.Drawing.Point(29, 0);
			this.StartDateTimePicker.Name = "StartDateTimePicker";
			this.StartDateTimePicker.Size = new System.Drawing.Size(200, 20);
			this.StartDateTimePicker.TabIndex = 2;
			this.StartDateTimePicker.ValueChanged += new System.EventHandler(this.StartDateTimePicker_ValueChanged);
			// 
			// StartLabel
			// 
			this.StartLabel.AutoSize = true;
			this.StartLabel.Dock = System.Windows.Forms.DockStyle.Left;
			this.StartLabel.Location = new System.Drawing.Point(0, 0);
			this.StartLabel.Name = "StartLabel";
			this.StartLabel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.StartLabel.Size = new System.Drawing.Size(29, 17);
			this.StartLabel.TabIndex = 3;
			this.StartLabel.Text = "Start";
			// 
			// EndLabel
			// 
			this.EndLabel.AutoSize = true;
			this.EndLabel.Dock = System.Windows.Forms.DockStyle.Left;
			this.EndLabel.Location = new System.Drawing.Point(229, 0);
			this.EndLabel.Name = "EndLabel";
			this.EndLabel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
			this.EndLabel.Size = new System.Drawing.Size(26, 17);
			this.EndLabel.TabIndex = 4;
			this.EndLabel.Text = "End";
			// 
			// EndDateTimePicker
			// 
			this.EndDateTimePicker.CustomFormat = "yyyy/MM/dd HH:mm:ss";
			this.EndDateTimePicker.Dock = System.Windows.Forms.DockStyle.Left;
			this.EndDateTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.EndDateTimePicker.Location = new System.Drawing.Point(255, 0);
			this.EndDateTimePicker.Name = "EndDateTimePicker";
			this.EndDateTimePicker.Size = new System.Drawing.Size(200, 20);
			this.EndDateTimePicker.TabIndex = 5;
			this.EndDateTimePicker.ValueChanged += new System.EventHandler(this.EndDateTimePicker_ValueChanged);
			// 
			// MenuToolStrip
			// 
			this.MenuToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.PredefinedDatesToolStripDropDownButton,
			this.toolStripSeparator9,
			this.ManageConnectionsToolStripButton,
			this.toolStripSeparator6,
			this.RefreshToolStripButton,
			this.AutoRefreshToolStripButton,
			this.toolStripSeparator1,
			this.FeaturesToolStripDropDownButton,
			this.PreviewDetailsToolStripButton,
			this.toolStripSeparator7,
			this.ZoomToolStripLabel,
			this.ZoomFitToolStripButton,
			this.ZoomMinusToolStripButton,
			this.ZoomPlusToolStripButton,
			this.toolStripSeparator8,
			this.HighlightSelectedItemsToolStripButton,
			this.TimeCursorToolStripLabel});
			this.MenuToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			this.MenuToolStrip.Location = new System.Drawing.Point(455, 0);
			this.MenuToolStrip.Name = "MenuToolStrip";
			this.MenuToolStrip.Size = new System.Drawing.Size(1049, 25);
			this.MenuToolStrip.TabIndex = 6;
			this.MenuToolStrip.Text = "toolStrip1";
			// 
			// PredefinedDatesToolStripDropDownButton
			// 
			this.PredefinedDatesToolStripDropDownButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.PredefinedDatesToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.todayToolStripMenuItem,
			this.fromYesterdayToolStripMenuItem,
			this.fromOneWeekToolStripMenuItem,
			this.fromLastWeekEndToolStripMenuItem,
			this.fromLastThursdayToolStripMenuItem});
			this.PredefinedDatesToolStripDropDownButton.Image = ((System.Drawing.Image)(resources.GetObject("PredefinedDatesToolStripDropDownButton.Image")));
			this.PredefinedDatesToolStripDropDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.PredefinedDatesToolStripDropDownButton.Name = "PredefinedDatesToolStripDropDownButton";
			this.PredefinedDatesToolStripDropDownButton.Size = new System.Drawing.Size(118, 22);
			this.PredefinedDatesToolStripDropDownButton.Text = "Predefined Dates...";
			// 
			// todayToolStripMenuItem
			// 
			this.todayToolStripMenuItem.Name = "todayToolStripMenuItem";
			this.todayToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
			this.todayToolStripMenuItem.Text = "Today";
			this.todayToolStripMenuItem.Click += new System.EventHandler(this.TodayAndRefreshButton_Click);
			// 
			// fromYesterdayToolStripMenuItem
			// 
			this.fromYesterdayToolStripMenuItem.Name = "fromYesterdayToolStripMenuItem";
			this.fromYesterdayToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
			this.fromYesterdayToolStripMenuItem.Text = "From Yesterday";
			this.fromYesterdayToolStripMenuItem.Click += new System.EventHandler(this.YesterdayToTodayAndRefreshButton_Click);
			// 
			// fromOneWeekToolStripMenuItem
			// 
			this.fromOneWeekToolStripMenuItem.Name = "fromOneWeekToolStripMenuItem";
			this.fromOneWeekToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
			this.fromOneWeekToolStripMenuItem.Text = "From One Week";
			this.fromOneWeekToolStripMenuItem.Click += new System.EventHandler(this.LastWeekAndRefreshButton_Click);
			// 
			// fromLastWeekEndToolStripMenuItem
			// 
			this.fromLastWeekEndToolStripMenuItem.Name = "fromLastWeekEndToolStripMenuItem";
			this.fromLastWeekEndToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
			this.fromLastWeekEndToolStripMenuItem.Text = "From Last Week End";
			this.fromLastWeekEndToolStripMenuItem.Click += new System.EventHandler(this.LastWeekEndAndRefreshButton_Click);
			// 
			// fromLastThursdayToolStripMenuItem
			// 
			this.fromLastThursdayToolStripMenuItem.Name = "fromLastThursdayToolStripMenuItem";
			this.fromLastThursdayToolStripMenuItem.Size = new System.Drawing.Size(181, 22);
			this.fromLastThursdayToolStripMenuItem.Text = "From Last Thursday";
			this.fromLastThursdayToolStripMenuItem.Click += new System.EventHandler(this.LastThursdayAndRefreshButton_Click);
			// 
			// toolStripSeparator9
			// 
			this.toolStripSeparator9.Name = "toolStripSeparator9";
			this.toolStripSeparator9.Size = new System.Drawing.Size(6, 25);
			// 
			// ManageConnectionsToolStripButton
			// 
			this.ManageConnectionsToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("ManageConnectionsToolStripButton.Image")));
			this.ManageConnectionsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ManageConnectionsToolStripButton.Name = "ManageConnectionsToolStripButton";
			this.ManageConnectionsToolStripButton.Size = new System.Drawing.Size(140, 22);
			this.ManageConnectionsToolStripButton.Text = "Manage Connections";
			this.ManageConnectionsToolStripButton.Click += new System.EventHandler(this.ManageConnectionsToolStripButton_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
			// 
			// RefreshToolStripButton
			// 
			this.RefreshToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("RefreshToolStripButton.Image")));
			this.RefreshToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.RefreshToolStripButton.Name = "RefreshToolStripButton";
			this.RefreshToolStripButton.Size = new System.Drawing.Size(66, 22);
			this.RefreshToolStripButton.Text = "Refresh";
			this.RefreshToolStripButton.Click += new System.EventHandler(this.RefreshToolStripButton_Click);
			// 
			// AutoRefreshToolStripButton
			// 
			this.AutoRefreshToolStripButton.CheckOnClick = true;
			this.AutoRefreshToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("AutoRefreshToolStripButton.Image")));
			this.AutoRefreshToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.AutoRefreshToolStripButton.Name = "AutoRefreshToolStripButton";
			this.AutoRefreshToolStripButton.Size = new System.Drawing.Size(95, 22);
			this.AutoRefreshToolStripButton.Text = "Auto Refresh";
			this.AutoRefreshToolStripButton.Click += new System.EventHandler(this.AutoRefreshToolStripButton_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// FeaturesToolStripDropDownButton
			// 
			this.FeaturesToolStripDropDownButton.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.AgentToolStripMenuItem,
			this.SsisPackageToolStripMenuItem,
			this.SsisTaskToolStripMenuItem,
			this.toolStripSeparator5,
			this.DiskUsageToolStripMenuItem,
			this.SqlMemoryToolStripMenuItem,
			this.IoToolStripMenuItem,
			this.toolStripSeparator4,
			this.ErrorLogsToolStripMenuItem,
			this.MaintenancePlanToolStripMenuItem,
			this.toolStripSeparator2,
			this.AttunityToolStripMenuItem,
			this.AttunityTablesToolStripMenuItem,
			this.toolStripSeparator10,
			this.PowerBIToolStripMenuItem,
			this.toolStripSeparator3,
			this.TesseractToolStripMenuItem,
			this.NovitchokToolStripMenuItem,
			this.TalendToolStripMenuItem});
			this.FeaturesToolStripDropDownButton.Image = ((System.Drawing.Image)(resources.GetObject("FeaturesToolStripDropDownButton.Image")));
			this.FeaturesToolStripDropDownButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.FeaturesToolStripDropDownButton.Name = "FeaturesToolStripDropDownButton";
			this.FeaturesToolStripDropDownButton.Size = new System.Drawing.Size(89, 22);
			this.FeaturesToolStripDropDownButton.Text = "Features...";
			// 
			// AgentToolStripMenuItem
			// 
			this.AgentToolStripMenuItem.CheckOnClick = true;
			this.AgentToolStripMenuItem.Name = "AgentToolStripMenuItem";
			this.AgentToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.AgentToolStripMenuItem.Text = "SQL Agent";
			this.AgentToolStripMenuItem.Click += new System.EventHandler(this.AgentToolStripMenuItem_Click);
			// 
			// SsisPackageToolStripMenuItem
			// 
			this.SsisPackageToolStripMenuItem.CheckOnClick = true;
			this.SsisPackageToolStripMenuItem.Name = "SsisPackageToolStripMenuItem";
			this.SsisPackageToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.SsisPackageToolStripMenuItem.Text = "SSIS Packages";
			this.SsisPackageToolStripMenuItem.Click += new System.EventHandler(this.SsisPackageToolStripMenuItem_Click);
			// 
			// SsisTaskToolStripMenuItem
			// 
			this.SsisTaskToolStripMenuItem.CheckOnClick = true;
			this.SsisTaskToolStripMenuItem.Name = "SsisTaskToolStripMenuItem";
			this.SsisTaskToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.SsisTaskToolStripMenuItem.Text = "SSIS Tasks";
			this.SsisTaskToolStripMenuItem.Click += new System.EventHandler(this.SsisTaskToolStripMenuItem_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(166, 6);
			// 
			// DiskUsageToolStripMenuItem
			// 
			this.DiskUsageToolStripMenuItem.CheckOnClick = true;
			this.DiskUsageToolStripMenuItem.Name = "DiskUsageToolStripMenuItem";
			this.DiskUsageToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.DiskUsageToolStripMenuItem.Text = "Disk Usage";
			this.DiskUsageToolStripMenuItem.Click += new System.EventHandler(this.DiskUsageToolStripMenuItem_Click);
			// 
			// SqlMemoryToolStripMenuItem
			// 
			this.SqlMemoryToolStripMenuItem.CheckOnClick = true;
			this.SqlMemoryToolStripMenuItem.Name = "SqlMemoryToolStripMenuItem";
			this.SqlMemoryToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.SqlMemoryToolStripMenuItem.Text = "Cpu && Memory";
			this.SqlMemoryToolStripMenuItem.Click += new System.EventHandler(this.SqlMemoryToolStripMenuItem_Click);
			// 
			// IoToolStripMenuItem
			// 
			this.IoToolStripMenuItem.CheckOnClick = true;
			this.IoToolStripMenuItem.Name = "IoToolStripMenuItem";
			this.IoToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.IoToolStripMenuItem.Text = "IO";
			this.IoToolStripMenuItem.Click += new System.EventHandler(this.IoToolStripMenuItem_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(166, 6);
			// 
			// ErrorLogsToolStripMenuItem
			// 
			this.ErrorLogsToolStripMenuItem.CheckOnClick = true;
			this.ErrorLogsToolStripMenuItem.Name = "ErrorLogsToolStripMenuItem";
			this.ErrorLogsToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.ErrorLogsToolStripMenuItem.Text = "Error Logs";
			this.ErrorLogsToolStripMenuItem.Click += new System.EventHandler(this.ErrorLogsToolStripMenuItem_Click);
			// 
			// MaintenancePlanToolStripMenuItem
			// 
			this.MaintenancePlanToolStripMenuItem.CheckOnClick = true;
			this.MaintenancePlanToolStripMenuItem.Name = "MaintenancePlanToolStripMenuItem";
			this.MaintenancePlanToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.MaintenancePlanToolStripMenuItem.Text = "Maintenance Plan";
			this.MaintenancePlanToolStripMenuItem.Click += new System.EventHandler(this.MaintenancePlanToolStripMenuItem_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(166, 6);
			// 
			// AttunityToolStripMenuItem
			// 
			this.AttunityToolStripMenuItem.CheckOnClick = true;
			this.AttunityToolStripMenuItem.Name = "AttunityToolStripMenuItem";
			this.AttunityToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.AttunityToolStripMenuItem.Text = "Attunity";
			this.AttunityToolStripMenuItem.Click += new System.EventHandler(this.AttunityToolStripMenuItem_Click);
			// 
			// AttunityTablesToolStripMenuItem
			// 
			this.AttunityTablesToolStripMenuItem.CheckOnClick = true;
			this.AttunityTablesToolStripMenuItem.Name = "AttunityTablesToolStripMenuItem";
			this.AttunityTablesToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.AttunityTablesToolStripMenuItem.Text = "Attunity Tables";
			this.AttunityTablesToolStripMenuItem.Click += new System.EventHandler(this.AttunityTablesToolStripMenuItem_Click);
			// 
			// toolStripSeparator10
			// 
			this.toolStripSeparator10.Name = "toolStripSeparator10";
			this.toolStripSeparator10.Size = new System.Drawing.Size(166, 6);
			// 
			// PowerBIToolStripMenuItem
			// 
			this.PowerBIToolStripMenuItem.CheckOnClick = true;
			this.PowerBIToolStripMenuItem.Name = "PowerBIToolStripMenuItem";
			this.PowerBIToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.PowerBIToolStripMenuItem.Text = "Power BI";
			this.PowerBIToolStripMenuItem.Click += new System.EventHandler(this.PowerBIToolStripMenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(166, 6);
			// 
			// TesseractToolStripMenuItem
			// 
			this.TesseractToolStripMenuItem.CheckOnClick = true;
			this.TesseractToolStripMenuItem.Name = "TesseractToolStripMenuItem";
			this.TesseractToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.TesseractToolStripMenuItem.Text = "Tesseract";
			this.TesseractToolStripMenuItem.Click += new System.EventHandler(this.TesseractToolStripMenuItem_Click);
			// 
			// NovitchokToolStripMenuItem
			// 
			this.NovitchokToolStripMenuItem.CheckOnClick = true;
			this.NovitchokToolStripMenuItem.Name = "NovitchokToolStripMenuItem";
			this.NovitchokToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.NovitchokToolStripMenuItem.Text = "Novitchok";
			this.NovitchokToolStripMenuItem.Click += new System.EventHandler(this.NovitchokToolStripMenuItem_Click);
			// 
			// PreviewDetailsToolStripButton
			// 
			this.PreviewDetailsToolStripButton.CheckOnClick = true;
			this.PreviewDetailsToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("PreviewDetailsToolStripButton.Image")));
			this.PreviewDetailsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.PreviewDetailsToolStripButton.Name = "PreviewDetailsToolStripButton";
			this.PreviewDetailsToolStripButton.Size = new System.Drawing.Size(106, 22);
			this.PreviewDetailsToolStripButton.Text = "Preview Details";
			this.PreviewDetailsToolStripButton.Click += new System.EventHandler(this.PreviewDetailsToolStripButton_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new System.Drawing.Size(6, 25);
			// 
			// ZoomToolStripLabel
			// 
			this.ZoomToolStripLabel.Name = "ZoomToolStripLabel";
			this.ZoomToolStripLabel.Size = new System.Drawing.Size(39, 22);
			this.ZoomToolStripLabel.Text = "Zoom";
			// 
			// ZoomFitToolStripButton
			// 
			this.ZoomFitToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.ZoomFitToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("ZoomFitToolStripButton.Image")));
			this.ZoomFitToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ZoomFitToolStripButton.Name = "ZoomFitToolStripButton";
			this.ZoomFitToolStripButton.Size = new System.Drawing.Size(24, 22);
			this.ZoomFitToolStripButton.Text = "Fit";
			this.ZoomFitToolStripButton.Click += new System.EventHandler(this.ZoomFitToolStripButton_Click);
			// 
			// ZoomMinusToolStripButton
			// 
			this.ZoomMinusToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.ZoomMinusToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("ZoomMinusToolStripButton.Image")));
			this.ZoomMinusToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ZoomMinusToolStripButton.Name = "ZoomMinusToolStripButton";
			this.ZoomMinusToolStripButton.Size = new System.Drawing.Size(23, 22);
			this.ZoomMinusToolStripButton.Text = "-";
			this.ZoomMinusToolStripButton.Click += new System.EventHandler(this.ZoomMinusToolStripButton_Click);
			// 
			// ZoomPlusToolStripButton
			// 
			this.ZoomPlusToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.ZoomPlusToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("ZoomPlusToolStripButton.Image")));
			this.ZoomPlusToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.ZoomPlusToolStripButton.Name = "ZoomPlusToolStripButton";
			this.ZoomPlusToolStripButton.Size = new System.Drawing.Size(23, 22);
			this.ZoomPlusToolStripButton.Text = "+";
			this.ZoomPlusToolStripButton.Click += new System.EventHandler(this.ZoomPlusToolStripButton_Click);
			// 
			// toolStripSeparator8
			// 
			this.toolStripSeparator8.Name = "toolStripSeparator8";
			this.toolStripSeparator8.Size = new System.Drawing.Size(6, 25);
			// 
			// HighlightSelectedItemsToolStripButton
			// 
			this.HighlightSelectedItemsToolStripButton.CheckOnClick = true;
			this.HighlightSelectedItemsToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.HighlightSelectedItemsToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("HighlightSelectedItemsToolStripButton.Image")));
			this.HighlightSelectedItemsToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.HighlightSelectedItemsToolStripButton.Name = "HighlightSelectedItemsToolStripButton";
			this.HighlightSelectedItemsToolStripButton.Size = new System.Drawing.Size(140, 22);
			this.HighlightSelectedItemsToolStripButton.Text = "Highlight Selected Items";
			this.HighlightSelectedItemsToolStripButton.Click += new System.EventHandler(this.HighlightSelectedItemsToolStripButton_Click);
			// 
			// TimeCursorToolStripLabel
			// 
			this.TimeCursorToolStripLabel.Name = "TimeCursorToolStripLabel";
			this.TimeCursorToolStripLabel.Size = new System.Drawing.Size(74, 22);
			this.TimeCursorToolStripLabel.Text = "Time Cursor:";
			// 
			// DatePanel
			// 
			this.DatePanel.AutoSize = true;
			this.DatePanel.Controls.Add(this.EndDateTimePicker);
			this.DatePanel.Controls.Add(this.EndLabel);
			this.DatePanel.Controls.Add(this.StartDateTimePicker);
			this.DatePanel.Controls.Add(this.StartLabel);
			this.DatePanel.Dock = System.Windows.Forms.DockStyle.Left;
			this.DatePanel.Location = new System.Drawing.Point(0, 0);
			this.DatePanel.Name = "DatePanel";
			this.DatePanel.Size = new System.Drawing.Size(455, 25);
			this.DatePanel.TabIndex = 8;
			// 
			// TalendToolStripMenuItem
			// 
			this.TalendToolStripMenuItem.CheckOnClick = true;
			this.TalendToolStripMenuItem.Name = "TalendToolStripMenuItem";
			this.TalendToolStripMenuItem.Size = new System.Drawing.Size(169, 22);
			this.TalendToolStripMenuItem.Text = "Talend";
			this.TalendToolStripMenuItem.Click += new System.EventHandler(this.TalendToolStripMenuItem_Click);
			// 
			// Menu
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoScroll = true;
			this.Controls.Add(this.MenuToolStrip);
			this.Controls.Add(this.DatePanel);
			this.Name = "Menu";
			this.Size = new System.Drawing.Size(1504, 23);
			this.Load += new System.EventHandler(this.Menu_Load);
			this.MenuToolStrip.ResumeLayout(false);
			this.MenuToolStrip.PerformLayout();
			this.DatePanel.ResumeLayout(false);
			this.DatePanel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion

		private System.Windows.Forms.Timer RefreshTimer;
		private System.Windows.Forms.DateTimePicker StartDateTimePicker;
		private System.Windows.Forms.Label StartLabel;
		private System.Windows.Forms.Label EndLabel;
		private System.Windows.Forms.DateTimePicker EndDateTimePicker;
		private System.Windows.Forms.ToolStrip MenuToolStrip;
		private System.Windows.Forms.ToolStripButton AutoRefreshToolStripButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripDropDownButton FeaturesToolStripDropDownButton;
		private System.Windows.Forms.ToolStripMenuItem SsisTaskToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem TesseractToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem AgentToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem SsisPackageToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
		private System.Windows.Forms.ToolStripMenuItem DiskUsageToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem SqlMemoryToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem IoToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem ErrorLogsToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem MaintenancePlanToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem AttunityToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem AttunityTablesToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripButton ManageConnectionsToolStripButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
		private System.Windows.Forms.ToolStripLabel ZoomToolStripLabel;
		private System.Windows.Forms.ToolStripButton ZoomFitToolStripButton;
		private System.Windows.Forms.ToolStripButton ZoomMinusToolStripButton;
		private System.Windows.Forms.ToolStripButton ZoomPlusToolStripButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
		private System.Windows.Forms.ToolStripButton HighlightSelectedItemsToolStripButton;
		private System.Windows.Forms.ToolStripLabel TimeCursorToolStripLabel;
		public System.Windows.Forms.ToolStripButton RefreshToolStripButton;
		private System.Windows.Forms.ToolStripDropDownButton PredefinedDatesToolStripDropDownButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
		private System.Windows.Forms.Panel DatePanel;
		private System.Windows.Forms.ToolStripMenuItem todayToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem fromYesterdayToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem fromOneWeekToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem fromLastWeekEndToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem fromLastThursdayToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem NovitchokToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
		private System.Windows.Forms.ToolStripMenuItem PowerBIToolStripMenuItem;
		private System.Windows.Forms.ToolStripButton PreviewDetailsToolStripButton;
		private System.Windows.Forms.ToolStripMenuItem TalendToolStripMenuItem;
	}
}
