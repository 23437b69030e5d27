namespace ValraRen.Obvobex.ScheduleMonitor
{
    partial class HistoryForm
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
            this.SuspendLayout();
            // 
            // HistoryForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(921, 517);
            this.Name = "HistoryForm";
            this.Text = "HistoryForm";
            this.Activated += new System.EventHandler(this.HistoryForm_Activated);
            this.Deactivate += new System.EventHandler(this.HistoryForm_Deactivate);
            this.Load += new System.EventHandler(this.HistoryForm_Load);
            this.ResizeBegin += new System.EventHandler(this.HistoryForm_ResizeBegin);
            this.ResizeEnd += new System.EventHandler(this.HistoryForm_ResizeEnd);
            this.ClientSizeChanged += new System.EventHandler(this.HistoryForm_ClientSizeChanged);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
