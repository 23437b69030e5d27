namespace ValraRen.Obvobex.ScheduleMonitor
{
    partial class DependencyGraphForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.LegendGroupBox = new System.Windows.Forms.GroupBox();
            this.FrequencyPanel = new System.Windows.Forms.Panel();
            this.OtherCheckBox = new System.Windows.Forms.CheckBox();
            this.MonthlyCheckBox = new System.Windows.Forms.CheckBox();
            this.WeeklyCheckBox = new System.Windows.Forms.CheckBox();
            this.DailyCheckBox = new System.Windows.Forms.CheckBox();
            this.HourlyCheckBox = new System.Windows.Forms.CheckBox();
            this.RulePanel = new System.Windows.Forms.Panel();
            this.LegendPanel = new System.Windows.Forms.Panel();
            this.LegendGroupBox.SuspendLayout();
            this.FrequencyPanel.SuspendLayout();
            this.LegendPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // LegendGroupBox
            // 
            this.LegendGroupBox.Controls.Add(this.LegendPanel);
            this.LegendGroupBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.LegendGroupBox.Location = new System.Drawing.Point(0, 0);
            this.LegendGroupBox.Name = "LegendGroupBox";
            this.LegendGroupBox.Size = new System.Drawing.Size(1025, 80);
            this.LegendGroupBox.TabIndex = 0;
            this.LegendGroupBox.TabStop = false;
            this.LegendGroupBox.Text = "Dependency Rules to Display";
            // 
            // FrequencyPanel
            // 
            this.FrequencyPanel.AutoSize = true;
            this.FrequencyPanel.Controls.Add(this.OtherCheckBox);
            this.FrequencyPanel.Controls.Add(this.MonthlyCheckBox);
            this.FrequencyPanel.Controls.Add(this.WeeklyCheckBox);
            this.FrequencyPanel.Controls.Add(this.DailyCheckBox);
            this.FrequencyPanel.Controls.Add(this.HourlyCheckBox);
            this.FrequencyPanel.Location = new System.Drawing.Point(0, 20);
            this.FrequencyPanel.Name = "FrequencyPanel";
            this.FrequencyPanel.Size = new System.Drawing.Size(671, 20);
            this.FrequencyPanel.TabIndex = 0;
            // 
            // OtherCheckBox
            // 
            this.OtherCheckBox.AutoSize = true;
            this.OtherCheckBox.Checked = true;
            this.OtherCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.OtherCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.OtherCheckBox.Location = new System.Drawing.Point(278, 0);
            this.OtherCheckBox.Name = "OtherCheckBox";
            this.OtherCheckBox.Size = new System.Drawing.Size(64, 20);
            this.OtherCheckBox.TabIndex = 4;
            this.OtherCheckBox.Text = "OTHER";
            this.OtherCheckBox.UseVisualStyleBackColor = true;
            this.OtherCheckBox.CheckedChanged += new System.EventHandler(this.FrequencyCheckBox_CheckedChanged);
            // 
            // MonthlyCheckBox
            // 
            this.MonthlyCheckBox.AutoSize = true;
            this.MonthlyCheckBox.Checked = true;
            this.MonthlyCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.MonthlyCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.MonthlyCheckBox.Location = new System.Drawing.Point(199, 0);
            this.MonthlyCheckBox.Name = "MonthlyCheckBox";
            this.MonthlyCheckBox.Size = new System.Drawing.Size(79, 20);
            this.MonthlyCheckBox.TabIndex = 3;
            this.MonthlyCheckBox.Text = "MONTHLY";
            this.MonthlyCheckBox.UseVisualStyleBackColor = true;
            this.MonthlyCheckBox.CheckedChanged += new System.EventHandler(this.FrequencyCheckBox_CheckedChanged);
            // 
            // WeeklyCheckBox
            // 
            this.WeeklyCheckBox.AutoSize = true;
            this.WeeklyCheckBox.Checked = true;
            this.WeeklyCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.WeeklyCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.WeeklyCheckBox.Location = new System.Drawing.Point(128, 0);
            this.WeeklyCheckBox.Name = "WeeklyCheckBox";
            this.WeeklyCheckBox.Size = new System.Drawing.Size(71, 20);
            this.WeeklyCheckBox.TabIndex = 2;
            this.WeeklyCheckBox.Text = "WEEKLY";
            this.WeeklyCheckBox.UseVisualStyleBackColor = true;
            this.WeeklyCheckBox.CheckedChanged += new System.EventHandler(this.FrequencyCheckBox_CheckedChanged);
            // 
            // DailyCheckBox
            // 
            this.DailyCheckBox.AutoSize = true;
            this.DailyCheckBox.Checked = true;
            this.DailyCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.DailyCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.DailyCheckBox.Location = new System.Drawing.Point(71, 0);
            this.DailyCheckBox.Name = "DailyCheckBox";
            this.DailyCheckBox.Size = new System.Drawing.Size(57, 20);
            this.DailyCheckBox.TabIndex = 1;
            this.DailyCheckBox.Text = "DAILY";
            this.DailyCheckBox.UseVisualStyleBackColor = true;
            this.DailyCheckBox.CheckedChanged += new System.EventHandler(this.FrequencyCheckBox_CheckedChanged);
            // 
            // HourlyCheckBox
            // 
            this.HourlyCheckBox.AutoSize = true;
            this.HourlyCheckBox.Checked = true;
            this.HourlyCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.HourlyCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.HourlyCheckBox.Location = new System.Drawing.Point(0, 0);
            this.HourlyCheckBox.Name = "HourlyCheckBox";
            this.HourlyCheckBox.Size = new System.Drawing.Size(71, 20);
            this.HourlyCheckBox.TabIndex = 0;
            this.HourlyCheckBox.Text = "HOURLY";
            this.HourlyCheckBox.UseVisualStyleBackColor = true;
            this.HourlyCheckBox.CheckedChanged += new System.EventHandler(this.FrequencyCheckBox_CheckedChanged);
            // 
            // RulePanel
            // 
            this.RulePanel.AutoSize = true;
            this.RulePanel.Location = new System.Drawing.Point(0, 0);
            this.RulePanel.Name = "RulePanel";
            this.RulePanel.Size = new System.Drawing.Size(671, 20);
            this.RulePanel.TabIndex = 0;
            // 
            // LegendPanel
            // 
            this.LegendPanel.AutoScroll = true;
            this.LegendPanel.AutoSize = true;
            this.LegendPanel.Controls.Add(this.FrequencyPanel);
            this.LegendPanel.Controls.Add(this.RulePanel);
            this.LegendPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LegendPanel.Location = new System.Drawing.Point(3, 16);
            this.LegendPanel.Name = "LegendPanel";
            this.LegendPanel.Size = new System.Drawing.Size(1019, 61);
            this.LegendPanel.TabIndex = 1;
            // 
            // DependencyGraphForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1025, 576);
            this.Controls.Add(this.LegendGroupBox);
            this.Name = "DependencyGraphForm";
            this.Text = "DependencyGraphForm";
            this.Load += new System.EventHandler(this.DependencyGraphForm_Load);
            this.LegendGroupBox.ResumeLayout(false);
            this.LegendGroupBox.PerformLayout();
            this.FrequencyPanel.ResumeLayout(false);
            this.FrequencyPanel.PerformLayout();
            this.LegendPanel.ResumeLayout(false);
            this.LegendPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox LegendGroupBox;
        private System.Windows.Forms.Panel RulePanel;
        private System.Windows.Forms.Panel FrequencyPanel;
        private System.Windows.Forms.CheckBox HourlyCheckBox;
        private System.Windows.Forms.CheckBox OtherCheckBox;
        private System.Windows.Forms.CheckBox MonthlyCheckBox;
        private System.Windows.Forms.CheckBox WeeklyCheckBox;
        private System.Windows.Forms.CheckBox DailyCheckBox;
        private System.Windows.Forms.Panel LegendPanel;
    }
}
