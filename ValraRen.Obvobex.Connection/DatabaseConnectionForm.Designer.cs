namespace ValraRen.Obvobex.Connection
{
    partial class DatabaseConnectionForm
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
            this.OkCancelPanel = new System.Windows.Forms.Panel();
            this.ErrorLabel = new System.Windows.Forms.Label();
            this.TestButton = new System.Windows.Forms.Button();
            this.ValidateCancelButton = new System.Windows.Forms.Button();
            this.ValidateOkButton = new System.Windows.Forms.Button();
            this.DatabaseNameLabel = new System.Windows.Forms.Label();
            this.DatabaseNameTextBox = new System.Windows.Forms.TextBox();
            this.DatabaseNamePanel = new System.Windows.Forms.Panel();
            this.ConnectionStringSplitContainer = new System.Windows.Forms.SplitContainer();
            this.PartSplitContainer = new System.Windows.Forms.SplitContainer();
            this.ConnectionTimeoutPanel = new System.Windows.Forms.Panel();
            this.ConnectionTimeoutNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.SecondLabel = new System.Windows.Forms.Label();
            this.ConnectionTimeoutLabel = new System.Windows.Forms.Label();
            this.ApplicationNameTextBox = new System.Windows.Forms.TextBox();
            this.ApplicationNameLabel = new System.Windows.Forms.Label();
            this.InitialCatalogTextBox = new System.Windows.Forms.TextBox();
            this.InitialCatalogLabel = new System.Windows.Forms.Label();
            this.DataSourceTextBox = new System.Windows.Forms.TextBox();
            this.DataSourceLabel = new System.Windows.Forms.Label();
            this.PasswordTextBox = new System.Windows.Forms.TextBox();
            this.PasswordLabel = new System.Windows.Forms.Label();
            this.UserIdTextBox = new System.Windows.Forms.TextBox();
            this.UserIdLabel = new System.Windows.Forms.Label();
            this.IntegratedSecurityTextBox = new System.Windows.Forms.TextBox();
            this.IntegratedSecurityLabel = new System.Windows.Forms.Label();
            this.FullConnectionStringTextBox = new System.Windows.Forms.TextBox();
            this.FullConnectionStringLabel = new System.Windows.Forms.Label();
            this.OkCancelPanel.SuspendLayout();
            this.DatabaseNamePanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ConnectionStringSplitContainer)).BeginInit();
            this.ConnectionStringSplitContainer.Panel1.SuspendLayout();
            this.ConnectionStringSplitContainer.Panel2.SuspendLayout();
            this.ConnectionStringSplitContainer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PartSplitContainer)).BeginInit();
            this.PartSplitContainer.Panel1.SuspendLayout();
            this.PartSplitContainer.Panel2.SuspendLayout();
            this.PartSplitContainer.SuspendLayout();
            this.ConnectionTimeoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ConnectionTimeoutNumericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // OkCancelPanel
            // 
            this.OkCancelPanel.Controls.Add(this.ErrorLabel);
            this.OkCancelPanel.Controls.Add(this.TestButton);
            this.OkCancelPanel.Controls.Add(this.ValidateCancelButton);
            this.OkCancelPanel.Controls.Add(this.ValidateOkButton);
            this.OkCancelPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.OkCancelPanel.Location = new System.Drawing.Point(0, 376);
            this.OkCancelPanel.Name = "OkCancelPanel";
            this.OkCancelPanel.Padding = new System.Windows.Forms.Padding(2);
            this.OkCancelPanel.Size = new System.Drawing.Size(668, 27);
            this.OkCancelPanel.TabIndex = 0;
            // 
            // ErrorLabel
            // 
            this.ErrorLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ErrorLabel.ForeColor = System.Drawing.Color.Red;
            this.ErrorLabel.Location = new System.Drawing.Point(97, 2);
            this.ErrorLabel.Name = "ErrorLabel";
            this.ErrorLabel.Padding = new System.Windows.Forms.Padding(4, 2, 0, 0);
            this.ErrorLabel.Size = new System.Drawing.Size(419, 23);
            this.ErrorLabel.TabIndex = 2;
            this.ErrorLabel.Text = "Error";
            // 
            // TestButton
            // 
            this.TestButton.AutoSize = true;
            this.TestButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.TestButton.Location = new System.Drawing.Point(2, 2);
            this.TestButton.Name = "TestButton";
            this.TestButton.Size = new System.Drawing.Size(95, 23);
            this.TestButton.TabIndex = 3;
            this.TestButton.Text = "Test Connection";
            this.TestButton.UseVisualStyleBackColor = true;
            this.TestButton.Click += new System.EventHandler(this.TestButton_Click);
            // 
            // ValidateCancelButton
            // 
            this.ValidateCancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ValidateCancelButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.ValidateCancelButton.Location = new System.Drawing.Point(516, 2);
            this.ValidateCancelButton.Name = "ValidateCancelButton";
            this.ValidateCancelButton.Size = new System.Drawing.Size(75, 23);
            this.ValidateCancelButton.TabIndex = 1;
            this.ValidateCancelButton.Text = "Cancel";
            this.ValidateCancelButton.UseVisualStyleBackColor = true;
            this.ValidateCancelButton.Click += new System.EventHandler(this.ValidateCancelButton_Click);
            // 
            // ValidateOkButton
            // 
            this.ValidateOkButton.Dock = System.Windows.Forms.DockStyle.Right;
            this.ValidateOkButton.Location = new System.Drawing.Point(591, 2);
            this.ValidateOkButton.Name = "ValidateOkButton";
            this.ValidateOkButton.Size = new System.Drawing.Size(75, 23);
            this.ValidateOkButton.TabIndex = 0;
            this.ValidateOkButton.Text = "OK";
            this.ValidateOkButton.UseVisualStyleBackColor = true;
            this.ValidateOkButton.Click += new System.EventHandler(this.ValidateOkButton_Click);
            // 
            // DatabaseNameLabel
            // 
            this.DatabaseNameLabel.AutoSize = true;
            this.DatabaseNameLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.DatabaseNameLabel.Location = new System.Drawing.Point(8, 8);
            this.DatabaseNameLabel.Name = "DatabaseNameLabel";
            this.DatabaseNameLabel.Size = new System.Drawing.Size(370, 13);
            this.DatabaseNameLabel.TabIndex = 1;
            this.DatabaseNameLabel.Text = "Enter the database name (you wil use this later to reconnect to this database)";
            // 
            // DatabaseNameTextBox
            // 
            this.DatabaseNameTextBox.Location = new System.Drawing.Point(12, 29);
            this.DatabaseNameTextBox.Name = "DatabaseNameTextBox";
            this.DatabaseNameTextBox.Size = new System.Drawing.Size(240, 20);
            this.DatabaseNameTextBox.TabIndex = 2;
            this.DatabaseNameTextBox.TextChanged += new System.EventHandler(this.ConnectionStringPartChanged);
            // 
            // DatabaseNamePanel
            // 
            this.DatabaseNamePanel.Controls.Add(this.DatabaseNameLabel);
            this.DatabaseNamePanel.Controls.Add(this.DatabaseNameTextBox);
            this.DatabaseNamePanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.DatabaseNamePanel.Location = new System.Drawing.Point(0, 0);
            this.DatabaseNamePanel.Name = "DatabaseNamePanel";
            this.DatabaseNamePanel.Padding = new System.Windows.Forms.Padding(8);
            this.DatabaseNamePanel.Size = new System.Drawing.Size(668, 56);
            this.DatabaseNamePanel.TabIndex = 3;
            // 
            // ConnectionStringSplitContainer
            // 
            this.ConnectionStringSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConnectionStringSplitContainer.Location = new System.Drawing.Point(0, 56);
            this.ConnectionStringSplitContainer.Name = "ConnectionStringSplitContainer";
            this.ConnectionStringSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // ConnectionStringSplitContainer.Panel1
            // 
            this.ConnectionStringSplitContainer.Panel1.Controls.Add(this.PartSplitContainer);
            // 
            // ConnectionStringSplitContainer.Panel2
            // 
            this.ConnectionStringSplitContainer.Panel2.Controls.Add(this.FullConnectionStringTextBox);
            this.ConnectionStringSplitContainer.Panel2.Controls.Add(this.FullConnectionStringLabel);
            this.ConnectionStringSplitContainer.Panel2.Padding = new System.Windows.Forms.Padding(8);
            this.ConnectionStringSplitContainer.Size = new System.Drawing.Size(668, 320);
            this.ConnectionStringSplitContainer.SplitterDistance = 200;
            this.ConnectionStringSplitContainer.TabIndex = 5;
            // 
            // PartSplitContainer
            // 
            this.PartSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PartSplitContainer.IsSplitterFixed = true;
            this.PartSplitContainer.Location = new System.Drawing.Point(0, 0);
            this.PartSplitContainer.Name = "PartSplitContainer";
            // 
            // PartSplitContainer.Panel1
            // 
            this.PartSplitContainer.Panel1.Controls.Add(this.ConnectionTimeoutPanel);
            this.PartSplitContainer.Panel1.Controls.Add(this.ConnectionTimeoutLabel);
            this.PartSplitContainer.Panel1.Controls.Add(this.ApplicationNameTextBox);
            this.PartSplitContainer.Panel1.Controls.Add(this.ApplicationNameLabel);
            this.PartSplitContainer.Panel1.Controls.Add(this.InitialCatalogTextBox);
            this.PartSplitContainer.Panel1.Controls.Add(this.InitialCatalogLabel);
            this.PartSplitContainer.Panel1.Controls.Add(this.DataSourceTextBox);
            this.PartSplitContainer.Panel1.Controls.Add(this.DataSourceLabel);
            this.PartSplitContainer.Panel1.Padding = new System.Windows.Forms.Padding(8);
            // 
            // PartSplitContainer.Panel2
            // 
            this.PartSplitContainer.Panel2.Controls.Add(this.PasswordTextBox);
            this.PartSplitContainer.Panel2.Controls.Add(this.PasswordLabel);
            this.PartSplitContainer.Panel2.Controls.Add(this.UserIdTextBox);
            this.PartSplitContainer.Panel2.Controls.Add(this.UserIdLabel);
            this.PartSplitContainer.Panel2.Controls.Add(this.IntegratedSecurityTextBox);
            this.PartSplitContainer.Panel2.Controls.Add(this.IntegratedSecurityLabel);
            this.PartSplitContainer.Panel2.Padding = new System.Windows.Forms.Padding(8);
            this.PartSplitContainer.Size = new System.Drawing.Size(668, 200);
            this.PartSplitContainer.SplitterDistance = 191;
            this.PartSplitContainer.TabIndex = 0;
            // 
            // ConnectionTimeoutPanel
            // 
            this.ConnectionTimeoutPanel.Controls.Add(this.ConnectionTimeoutNumericUpDown);
            this.ConnectionTimeoutPanel.Controls.Add(this.SecondLabel);
            this.ConnectionTimeoutPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ConnectionTimeoutPanel.Location = new System.Drawing.Point(8, 152);
            this.ConnectionTimeoutPanel.Name = "ConnectionTimeoutPanel";
            this.ConnectionTimeoutPanel.Size = new System.Drawing.Size(175, 20);
            this.ConnectionTimeoutPanel.TabIndex = 11;
            // 
            // ConnectionTimeoutNumericUpDown
            // 
            this.ConnectionTimeoutNumericUpDown.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ConnectionTimeoutNumericUpDown.Location = new System.Drawing.Point(0, 0);
            this.ConnectionTimeoutNumericUpDown.Maximum = new decimal(new int[] { 3600, 0, 0, 0 });
            this.ConnectionTimeoutNumericUpDown.Name = "ConnectionTimeoutNumericUpDown";
            this.ConnectionTimeoutNumericUpDown.Size = new System.Drawing.Size(133, 20);
            this.ConnectionTimeoutNumericUpDown.TabIndex = 1;
            this.ConnectionTimeoutNumericUpDown.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.ConnectionTimeoutNumericUpDown.ValueChanged += new System.EventHandler(this.ConnectionStringPartChanged);
            // 
            // SecondLabel
            // 
            this.SecondLabel.AutoSize = true;
            this.SecondLabel.Dock = System.Windows.Forms.DockStyle.Right;
            this.SecondLabel.Location = new System.Drawing.Point(133, 0);
            this.SecondLabel.Name = "SecondLabel";
            this.SecondLabel.Padding = new System.Windows.Forms.Padding(0, 4, 0, 0);
            this.SecondLabel.Size = new System.Drawing.Size(42, 17);
            this.SecondLabel.TabIndex = 0;
            this.SecondLabel.Text = "second";
            // 
            // ConnectionTimeoutLabel
            // 
            this.ConnectionTimeoutLabel.AutoSize = true;
            this.ConnectionTimeoutLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ConnectionTimeoutLabel.Location = new System.Drawing.Point(8, 131);
            this.ConnectionTimeoutLabel.Name = "ConnectionTimeoutLabel";
            this.ConnectionTimeoutLabel.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.ConnectionTimeoutLabel.Size = new System.Drawing.Size(102, 21);
            this.ConnectionTimeoutLabel.TabIndex = 10;
            this.ConnectionTimeoutLabel.Text = "Connection Timeout";
            // 
            // ApplicationNameTextBox
            // 
            this.ApplicationNameTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.ApplicationNameTextBox.Location = new System.Drawing.Point(8, 111);
            this.ApplicationNameTextBox.Name = "ApplicationNameTextBox";
            this.ApplicationNameTextBox.ReadOnly = true;
            this.ApplicationNameTextBox.Size = new System.Drawing.Size(175, 20);
            this.ApplicationNameTextBox.TabIndex = 9;
            this.ApplicationNameTextBox.TextChanged += new System.EventHandler(this.ConnectionStringPartChanged);
            // 
            // ApplicationNameLabel
            // 
            this.ApplicationNameLabel.AutoSize = true;
            this.ApplicationNameLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.ApplicationNameLabel.Location = new System.Drawing.Point(8, 90);
            this.ApplicationNameLabel.Name = "ApplicationNameLabel";
            this.ApplicationNameLabel.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.ApplicationNameLabel.Size = new System.Drawing.Size(90, 21);
            this.ApplicationNameLabel.TabIndex = 8;
            this.ApplicationNameLabel.Text = "Application Name";
            // 
            // InitialCatalogTextBox
            // 
            this.InitialCatalogTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.InitialCatalogTextBox.Location = new System.Drawing.Point(8, 70);
            this.InitialCatalogTextBox.Name = "InitialCatalogTextBox";
            this.InitialCatalogTextBox.Size = new System.Drawing.Size(175, 20);
            this.InitialCatalogTextBox.TabIndex = 7;
            this.InitialCatalogTextBox.TextChanged += new System.EventHandler(this.ConnectionStringPartChanged);
            // 
            // InitialCatalogLabel
            // 
            this.InitialCatalogLabel.AutoSize = true;
            this.InitialCatalogLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.InitialCatalogLabel.Location = new System.Drawing.Point(8, 49);
            this.InitialCatalogLabel.Name = "InitialCatalogLabel";
            this.InitialCatalogLabel.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.InitialCatalogLabel.Size = new System.Drawing.Size(70, 21);
            this.InitialCatalogLabel.TabIndex = 6;
            this.InitialCatalogLabel.Text = "Initial Catalog";
            // 
            // DataSourceTextBox
            // 
            this.DataSourceTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.DataSourceTextBox.Location = new System.Drawing.Point(8, 29);
            this.DataSourceTextBox.Name = "DataSourceTextBox";
            this.DataSourceTextBox.Size = new System.Drawing.Size(175, 20);
            this.DataSourceTextBox.TabIndex = 5;
            this.DataSourceTextBox.TextChanged += new System.EventHandler(this.ConnectionStringPartChanged);
            // 
            // DataSourceLabel
            // 
            this.DataSourceLabel.AutoSize = true;
            this.DataSourceLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.DataSourceLabel.Location = new System.Drawing.Point(8, 8);
            this.DataSourceLabel.Name = "DataSourceLabel";
            this.DataSourceLabel.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.DataSourceLabel.Size = new System.Drawing.Size(67, 21);
            this.DataSourceLabel.TabIndex = 4;
            this.DataSourceLabel.Text = "Data Source";
            // 
            // PasswordTextBox
            // 
            this.PasswordTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.PasswordTextBox.Location = new System.Drawing.Point(8, 111);
            this.PasswordTextBox.Name = "PasswordTextBox";
            this.PasswordTextBox.PasswordChar = '*';
            this.PasswordTextBox.Size = new System.Drawing.Size(457, 20);
            this.PasswordTextBox.TabIndex = 15;
            this.PasswordTextBox.TextChanged += new System.EventHandler(this.ConnectionStringPartChanged);
            // 
            // PasswordLabel
            // 
            this.PasswordLabel.AutoSize = true;
            this.PasswordLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.PasswordLabel.Location = new System.Drawing.Point(8, 90);
            this.PasswordLabel.Name = "PasswordLabel";
            this.PasswordLabel.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.PasswordLabel.Size = new System.Drawing.Size(53, 21);
            this.PasswordLabel.TabIndex = 14;
            this.PasswordLabel.Text = "Password";
            // 
            // UserIdTextBox
            // 
            this.UserIdTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.UserIdTextBox.Location = new System.Drawing.Point(8, 70);
            this.UserIdTextBox.Name = "UserIdTextBox";
            this.UserIdTextBox.Size = new System.Drawing.Size(457, 20);
            this.UserIdTextBox.TabIndex = 13;
            this.UserIdTextBox.TextChanged += new System.EventHandler(this.ConnectionStringPartChanged);
            // 
            // UserIdLabel
            // 
            this.UserIdLabel.AutoSize = true;
            this.UserIdLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.UserIdLabel.Location = new System.Drawing.Point(8, 49);
            this.UserIdLabel.Name = "UserIdLabel";
            this.UserIdLabel.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.UserIdLabel.Size = new System.Drawing.Size(41, 21);
            this.UserIdLabel.TabIndex = 12;
            this.UserIdLabel.Text = "User Id";
            // 
            // IntegratedSecurityTextBox
            // 
            this.IntegratedSecurityTextBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.IntegratedSecurityTextBox.Location = new System.Drawing.Point(8, 29);
            this.IntegratedSecurityTextBox.Name = "IntegratedSecurityTextBox";
            this.IntegratedSecurityTextBox.Size = new System.Drawing.Size(457, 20);
            this.IntegratedSecurityTextBox.TabIndex = 11;
            this.IntegratedSecurityTextBox.TextChanged += new System.EventHandler(this.ConnectionStringPartChanged);
            // 
            // IntegratedSecurityLabel
            // 
            this.IntegratedSecurityLabel.AutoSize = true;
            this.IntegratedSecurityLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.IntegratedSecurityLabel.Location = new System.Drawing.Point(8, 8);
            this.IntegratedSecurityLabel.Name = "IntegratedSecurityLabel";
            this.IntegratedSecurityLabel.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.IntegratedSecurityLabel.Size = new System.Drawing.Size(96, 21);
            this.IntegratedSecurityLabel.TabIndex = 10;
            this.IntegratedSecurityLabel.Text = "Integrated Security";
            // 
            // FullConnectionStringTextBox
            // 
            this.FullConnectionStringTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.FullConnectionStringTextBox.Location = new System.Drawing.Point(8, 21);
            this.FullConnectionStringTextBox.Multiline = true;
            this.FullConnectionStringTextBox.Name = "FullConnectionStringTextBox";
            this.FullConnectionStringTextBox.ReadOnly = true;
            this.FullConnectionStringTextBox.Size = new System.Drawing.Size(652, 87);
            this.FullConnectionStringTextBox.TabIndex = 2;
            // 
            // FullConnectionStringLabel
            // 
            this.FullConnectionStringLabel.AutoSize = true;
            this.FullConnectionStringLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.FullConnectionStringLabel.Location = new System.Drawing.Point(8, 8);
            this.FullConnectionStringLabel.Name = "FullConnectionStringLabel";
            this.FullConnectionStringLabel.Size = new System.Drawing.Size(113, 13);
            this.FullConnectionStringLabel.TabIndex = 1;
            this.FullConnectionStringLabel.Text = "Full connection string :";
            // 
            // DatabaseConnectionForm
            // 
            this.AcceptButton = this.ValidateOkButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.ValidateCancelButton;
            this.ClientSize = new System.Drawing.Size(668, 403);
            this.Controls.Add(this.ConnectionStringSplitContainer);
            this.Controls.Add(this.DatabaseNamePanel);
            this.Controls.Add(this.OkCancelPanel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DatabaseConnectionForm";
            this.Text = "Create New Database Connection...";
            this.Load += new System.EventHandler(this.DatabaseConnectionForm_Load);
            this.OkCancelPanel.ResumeLayout(false);
            this.OkCancelPanel.PerformLayout();
            this.DatabaseNamePanel.ResumeLayout(false);
            this.DatabaseNamePanel.PerformLayout();
            this.ConnectionStringSplitContainer.Panel1.ResumeLayout(false);
            this.ConnectionStringSplitContainer.Panel2.ResumeLayout(false);
            this.ConnectionStringSplitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ConnectionStringSplitContainer)).EndInit();
            this.ConnectionStringSplitContainer.ResumeLayout(false);
            this.PartSplitContainer.Panel1.ResumeLayout(false);
            this.PartSplitContainer.Panel1.PerformLayout();
            this.PartSplitContainer.Panel2.ResumeLayout(false);
            this.PartSplitContainer.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PartSplitContainer)).EndInit();
            this.PartSplitContainer.ResumeLayout(false);
            this.ConnectionTimeoutPanel.ResumeLayout(false);
            this.ConnectionTimeoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ConnectionTimeoutNumericUpDown)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Panel OkCancelPanel;
        private System.Windows.Forms.Button ValidateCancelButton;
        private System.Windows.Forms.Button ValidateOkButton;
        private System.Windows.Forms.Label DatabaseNameLabel;
        private System.Windows.Forms.TextBox DatabaseNameTextBox;
        private System.Windows.Forms.Panel DatabaseNamePanel;
        private System.Windows.Forms.SplitContainer ConnectionStringSplitContainer;
        private System.Windows.Forms.SplitContainer PartSplitContainer;
        private System.Windows.Forms.TextBox InitialCatalogTextBox;
        private System.Windows.Forms.Label InitialCatalogLabel;
        private System.Windows.Forms.TextBox DataSourceTextBox;
        private System.Windows.Forms.Label DataSourceLabel;
        private System.Windows.Forms.TextBox PasswordTextBox;
        private System.Windows.Forms.Label PasswordLabel;
        private System.Windows.Forms.TextBox UserIdTextBox;
        private System.Windows.Forms.Label UserIdLabel;
        private System.Windows.Forms.TextBox IntegratedSecurityTextBox;
        private System.Windows.Forms.Label IntegratedSecurityLabel;
        private System.Windows.Forms.TextBox FullConnectionStringTextBox;
        private System.Windows.Forms.Label FullConnectionStringLabel;
        private System.Windows.Forms.Label ErrorLabel;
        private System.Windows.Forms.TextBox ApplicationNameTextBox;
        private System.Windows.Forms.Label ApplicationNameLabel;
        private System.Windows.Forms.Button TestButton;
        private System.Windows.Forms.Label ConnectionTimeoutLabel;
        private System.Windows.Forms.Panel ConnectionTimeoutPanel;
        private System.Windows.Forms.NumericUpDown ConnectionTimeoutNumericUpDown;
        private System.Windows.Forms.Label SecondLabel;
    }
}
