namespace ValraRen.Obvobex.ScheduleMonitor
{
    partial class RunReportForm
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
            this.QueryStatementTextBox = new System.Windows.Forms.RichTextBox();
            this.QueryTabControl = new System.Windows.Forms.TabControl();
            this.FormattedQueryTabPage = new System.Windows.Forms.TabPage();
            this.RawQueryTabPage = new System.Windows.Forms.TabPage();
            this.RawQueryTextBox = new System.Windows.Forms.RichTextBox();
            this.RunReportSplitContainer = new System.Windows.Forms.SplitContainer();
            this.DetailsTextBox = new System.Windows.Forms.TextBox();
            this.QueryTabControl.SuspendLayout();
            this.FormattedQueryTabPage.SuspendLayout();
            this.RawQueryTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.RunReportSplitContainer)).BeginInit();
            this.RunReportSplitContainer.Panel1.SuspendLayout();
            this.RunReportSplitContainer.Panel2.SuspendLayout();
            this.RunReportSplitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // QueryStatementTextBox
            // 
            this.QueryStatementTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.QueryStatementTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.QueryStatementTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.QueryStatementTextBox.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.QueryStatementTextBox.Location = new System.Drawing.Point(3, 3);
            this.QueryStatementTextBox.Name = "QueryStatementTextBox";
            this.QueryStatementTextBox.ReadOnly = true;
            this.QueryStatementTextBox.Size = new System.Drawing.Size(659, 188);
            this.QueryStatementTextBox.TabIndex = 1;
            this.QueryStatementTextBox.Text = "";
            // 
            // QueryTabControl
            // 
            this.QueryTabControl.Controls.Add(this.FormattedQueryTabPage);
            this.QueryTabControl.Controls.Add(this.RawQueryTabPage);
            this.QueryTabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.QueryTabControl.Location = new System.Drawing.Point(0, 0);
            this.QueryTabControl.Name = "QueryTabControl";
            this.QueryTabControl.SelectedIndex = 0;
            this.QueryTabControl.Size = new System.Drawing.Size(673, 220);
            this.QueryTabControl.TabIndex = 2;
            // 
            // FormattedQueryTabPage
            // 
            this.FormattedQueryTabPage.Controls.Add(this.QueryStatementTextBox);
            this.FormattedQueryTabPage.Location = new System.Drawing.Point(4, 22);
            this.FormattedQueryTabPage.Name = "FormattedQueryTabPage";
            this.FormattedQueryTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.FormattedQueryTabPage.Size = new System.Drawing.Size(665, 194);
            this.FormattedQueryTabPage.TabIndex = 0;
            this.FormattedQueryTabPage.Text = "Formatted Query";
            this.FormattedQueryTabPage.UseVisualStyleBackColor = true;
            // 
            // RawQueryTabPage
            // 
            this.RawQueryTabPage.Controls.Add(this.RawQueryTextBox);
            this.RawQueryTabPage.Location = new System.Drawing.Point(4, 22);
            this.RawQueryTabPage.Name = "RawQueryTabPage";
            this.RawQueryTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.RawQueryTabPage.Size = new System.Drawing.Size(568, 335);
            this.RawQueryTabPage.TabIndex = 1;
            this.RawQueryTabPage.Text = "Raw Query";
            this.RawQueryTabPage.UseVisualStyleBackColor = true;
            // 
            // RawQueryTextBox
            // 
            this.RawQueryTextBox.BackColor = System.Drawing.SystemColors.Control;
            this.RawQueryTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.RawQueryTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RawQueryTextBox.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.RawQueryTextBox.Location = new System.Drawing.Point(3, 3);
            this.RawQueryTextBox.Name = "RawQueryTextBox";
            this.RawQueryTextBox.ReadOnly = true;
            this.RawQueryTextBox.Size = new System.Drawing.Size(562, 329);
            this.RawQueryTextBox.TabIndex = 0;
            this.RawQueryTextBox.Text = "";
            // 
            // RunReportSplitContainer
            // 
            this.RunReportSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.RunReportSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.RunReportSplitContainer.Name = "RunReportSplitContainer";
            this.RunReportSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // RunReportSplitContainer.Panel1
            // 
            this.RunReportSplitContainer.Panel1.Controls.Add(this.DetailsTextBox);
            // 
            // RunReportSplitContainer.Panel2
            // 
            this.RunReportSplitContainer.Panel2.Controls.Add(this.QueryTabControl);
            this.RunReportSplitContainer.Size = new System.Drawing.Size(673, 550);
            this.RunReportSplitContainer.SplitterDistance = 326;
            this.RunReportSplitContainer.TabIndex = 3;
            // 
            // DetailsTextBox
            // 
            this.DetailsTextBox.AcceptsReturn = true;
            this.DetailsTextBox.AcceptsTab = true;
            this.DetailsTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DetailsTextBox.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.DetailsTextBox.Location = new System.Drawing.Point(0, 0);
            this.DetailsTextBox.Multiline = true;
            this.DetailsTextBox.Name = "DetailsTextBox";
            this.DetailsTextBox.ReadOnly = true;
            this.DetailsTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.DetailsTextBox.Size = new System.Drawing.Size(673, 326);
            this.DetailsTextBox.TabIndex = 0;
            this.DetailsTextBox.WordWrap = false;
            // 
            // RunReportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(673, 550);
            this.Controls.Add(this.RunReportSplitContainer);
            this.Name = "RunReportForm";
            this.Text = "RunReportForm";
            this.QueryTabControl.ResumeLayout(false);
            this.FormattedQueryTabPage.ResumeLayout(false);
            this.RawQueryTabPage.ResumeLayout(false);
            this.RunReportSplitContainer.Panel1.ResumeLayout(false);
            this.RunReportSplitContainer.Panel1.PerformLayout();
            this.RunReportSplitContainer.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.RunReportSplitContainer)).EndInit();
            this.RunReportSplitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.RichTextBox QueryStatementTextBox;
        private System.Windows.Forms.TabControl QueryTabControl;
        private System.Windows.Forms.TabPage FormattedQueryTabPage;
        private System.Windows.Forms.TabPage RawQueryTabPage;
        private System.Windows.Forms.RichTextBox RawQueryTextBox;
        private System.Windows.Forms.SplitContainer RunReportSplitContainer;
        private System.Windows.Forms.TextBox DetailsTextBox;
    }
}
