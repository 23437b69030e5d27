namespace ValraRen.Obvobex.ScheduleMonitor
{
    partial class PleaseWait
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// PleaseWait form panel
        /// </summary>
        private System.Windows.Forms.Panel ImagePanel;

        /// <summary>
        /// PleaseWait picture
        /// </summary>
        private System.Windows.Forms.PictureBox PleaseWaitPictureBox;

        /// <summary>
        /// PleaseWait label
        /// </summary>
        private System.Windows.Forms.Label PleaseWaitLabel;

        /// <summary>
        /// TableLayoutPanel showing the list of Expected tasks
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel ExpectedTasksTableLayoutPanel;

        /// <summary>
        /// Shows the elapsed loading time as hh:mm:ss.
        /// </summary>
        private System.Windows.Forms.Label TimerLabel;
        /// <summary>
        /// Belongs to components, so Dispose releases it. It ticks every 1000 ms and starts
        /// enabled, so it runs even before Open resets the start time.
        /// </summary>
        private System.Windows.Forms.Timer TimerTimer;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the timer, so this also stops it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Initialize the PleaseWait Form
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.ImagePanel = new System.Windows.Forms.Panel();
            this.PleaseWaitPictureBox = new System.Windows.Forms.PictureBox();
            this.TimerLabel = new System.Windows.Forms.Label();
            this.PleaseWaitLabel = new System.Windows.Forms.Label();
            this.ExpectedTasksTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.TimerTimer = new System.Windows.Forms.Timer(components);
            this.ImagePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PleaseWaitPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // ImagePanel
            // 
            this.ImagePanel.Controls.Add(this.PleaseWaitPictureBox);
            this.ImagePanel.Controls.Add(this.TimerLabel);
            this.ImagePanel.Controls.Add(this.PleaseWaitLabel);
            this.ImagePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ImagePanel.Location = new System.Drawing.Point(0, 0);
            this.ImagePanel.Name = "ImagePanel";
            this.ImagePanel.Size = new System.Drawing.Size(490, 208);
            this.ImagePanel.TabIndex = 0;
            // 
            // PleaseWaitPictureBox
            // 
            this.PleaseWaitPictureBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.PleaseWaitPictureBox.Location = new System.Drawing.Point(0, 80);
            this.PleaseWaitPictureBox.Name = "PleaseWaitPictureBox";
            this.PleaseWaitPictureBox.Size = new System.Drawing.Size(490, 128);
            this.PleaseWaitPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.PleaseWaitPictureBox.TabIndex = 0;
            this.PleaseWaitPictureBox.TabStop = false;
            // 
            // TimerLabel
            // 
            this.TimerLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.TimerLabel.Font = new System.Drawing.Font("Courier New", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.TimerLabel.Location = new System.Drawing.Point(0, 54);
            this.TimerLabel.Name = "TimerLabel";
            this.TimerLabel.Size = new System.Drawing.Size(490, 26);
            this.TimerLabel.TabIndex = 2;
            this.TimerLabel.Text = "00:00:00";
            this.TimerLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // PleaseWaitLabel
            // 
            this.PleaseWaitLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.PleaseWaitLabel.Font = new System.Drawing.Font("Segoe UI", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PleaseWaitLabel.Location = new System.Drawing.Point(0, 0);
            this.PleaseWaitLabel.Name = "PleaseWaitLabel";
            this.PleaseWaitLabel.Size = new System.Drawing.Size(490, 54);
            this.PleaseWaitLabel.TabIndex = 1;
            this.PleaseWaitLabel.Text = "Please Wait ...";
            this.PleaseWaitLabel.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            // 
            // ExpectedTasksTableLayoutPanel
            // 
            this.ExpectedTasksTableLayoutPanel.ColumnCount = 2;
            this.ExpectedTasksTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ExpectedTasksTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.ExpectedTasksTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ExpectedTasksTableLayoutPanel.Location = new System.Drawing.Point(0, 208);
            this.ExpectedTasksTableLayoutPanel.Name = "ExpectedTasksTableLayoutPanel";
            this.ExpectedTasksTableLayoutPanel.Padding = new System.Windows.Forms.Padding(0, 16, 0, 0);
            this.ExpectedTasksTableLayoutPanel.RowCount = 1;
            this.ExpectedTasksTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.ExpectedTasksTableLayoutPanel.Size = new System.Drawing.Size(490, 169);
            this.ExpectedTasksTableLayoutPanel.TabIndex = 1;
            // 
            // TimerTimer
            // 
            this.TimerTimer.Enabled = true;
            this.TimerTimer.Interval = 1000;
            this.TimerTimer.Tick += new System.EventHandler(this.TimerTimer_Tick);
            // 
            // PleaseWait
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.ExpectedTasksTableLayoutPanel);
            this.Controls.Add(this.ImagePanel);
            this.DoubleBuffered = true;
            this.Name = "PleaseWait";
            this.Size = new System.Drawing.Size(490, 377);
            this.Load += new System.EventHandler(this.PleaseWait_Load);
            this.ImagePanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.PleaseWaitPictureBox)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

    }
}
