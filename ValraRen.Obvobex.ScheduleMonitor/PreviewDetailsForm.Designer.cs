namespace ValraRen.Obvobex.ScheduleMonitor
{
    partial class PreviewDetailsForm
    {
        System.ComponentModel.IContainer components;
        System.Windows.Forms.RichTextBox DetailsTextBox;

        /// <summary>
        /// Cleans up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.DetailsTextBox = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();

            this.DetailsTextBox.BackColor = System.Drawing.SystemColors.Info;
            this.DetailsTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DetailsTextBox.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point,((byte)(0)));
            this.DetailsTextBox.Location = new System.Drawing.Point(0, 0);
            this.DetailsTextBox.Name = "DetailsTextBox";
            this.DetailsTextBox.Size = new System.Drawing.Size(487, 321);
            this.DetailsTextBox.TabIndex = 0;
            this.DetailsTextBox.Text = "";

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 321);
            this.ControlBox = false;
            this.Controls.Add(this.DetailsTextBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "PreviewDetailsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "PreviewDetailsForm";
            this.ResumeLayout(false);
        }
    }
}
