namespace ValraRen.Obvobex.Connection
{
	partial class ConnectionSelectorForm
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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			SaveButton = new System.Windows.Forms.Button();
			CancelSelectionButton = new System.Windows.Forms.Button();
			ConnectionLabel = new System.Windows.Forms.Label();
			CreateNewDatabaseButton = new System.Windows.Forms.Button();
			DatabaseConnectionComboBox = new System.Windows.Forms.ComboBox();
			DeleteDatabaseButton = new System.Windows.Forms.Button();
			EditDatabaseButton = new System.Windows.Forms.Button();
			CurrentConnectionStringLabel = new System.Windows.Forms.Label();
			CurrentConnectionStringTextBox = new System.Windows.Forms.TextBox();
			SuspendLayout();
			// 
			// SaveButton
			// 
			SaveButton.Location = new System.Drawing.Point(309, 194);
			SaveButton.Name = "SaveButton";
			SaveButton.Size = new System.Drawing.Size(75, 23);
			SaveButton.TabIndex = 6;
			SaveButton.Text = "OK";
			SaveButton.UseVisualStyleBackColor = true;
			SaveButton.Click += new System.EventHandler(SaveButton_Click);
			// 
			// CancelSelectionButton
			// 
			CancelSelectionButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			CancelSelectionButton.Location = new System.Drawing.Point(309, 165);
			CancelSelectionButton.Name = "CancelSelectionButton";
			CancelSelectionButton.Size = new System.Drawing.Size(75, 23);
			CancelSelectionButton.TabIndex = 7;
			CancelSelectionButton.Text = "Cancel";
			CancelSelectionButton.UseVisualStyleBackColor = true;
			CancelSelectionButton.Click += new System.EventHandler(CancelSelectionButton_Click);
			// 
			// ConnectionLabel
			// 
			ConnectionLabel.AutoSize = true;
			ConnectionLabel.Location = new System.Drawing.Point(12, 18);
			ConnectionLabel.Name = "ConnectionLabel";
			ConnectionLabel.Size = new System.Drawing.Size(229, 13);
			ConnectionLabel.TabIndex = 4;
			ConnectionLabel.Text = "What is the database you want to connect to ?";
			// 
			// CreateNewDatabaseButton
			// 
			CreateNewDatabaseButton.Location = new System.Drawing.Point(12, 62);
			CreateNewDatabaseButton.Name = "CreateNewDatabaseButton";
			CreateNewDatabaseButton.Size = new System.Drawing.Size(120, 23);
			CreateNewDatabaseButton.TabIndex = 2;
			CreateNewDatabaseButton.Text = "New Connection...";
			CreateNewDatabaseButton.UseVisualStyleBackColor = true;
			CreateNewDatabaseButton.Click += new System.EventHandler(CreateNewDatabaseButton_Click);
			// 
			// DatabaseConnectionComboBox
			// 
			DatabaseConnectionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			DatabaseConnectionComboBox.FormattingEnabled = true;
			DatabaseConnectionComboBox.Location = new System.Drawing.Point(12, 35);
			DatabaseConnectionComboBox.Name = "DatabaseConnectionComboBox";
			DatabaseConnectionComboBox.Size = new System.Drawing.Size(372, 21);
			DatabaseConnectionComboBox.TabIndex = 1;
			DatabaseConnectionComboBox.SelectedIndexChanged += new System.EventHandler(DatabaseConnectionComboBox_SelectedIndexChanged);
			// 
			// DeleteDatabaseButton
			// 
			DeleteDatabaseButton.Location = new System.Drawing.Point(264, 62);
			DeleteDatabaseButton.Name = "DeleteDatabaseButton";
			DeleteDatabaseButton.Size = new System.Drawing.Size(120, 23);
			DeleteDatabaseButton.TabIndex = 4;
			DeleteDatabaseButton.Text = "Delete Connection...";
			DeleteDatabaseButton.UseVisualStyleBackColor = true;
			DeleteDatabaseButton.Click += new System.EventHandler(DeleteDatabaseButton_Click);
			// 
			// EditDatabaseButton
			// 
			EditDatabaseButton.Location = new System.Drawing.Point(138, 62);
			EditDatabaseButton.Name = "EditDatabaseButton";
			EditDatabaseButton.Size = new System.Drawing.Size(120, 23);
			EditDatabaseButton.TabIndex = 3;
			EditDatabaseButton.Text = "Edit Connection...";
			EditDatabaseButton.UseVisualStyleBackColor = true;
			EditDatabaseButton.Click += new System.EventHandler(EditDatabaseButton_Click);
			// 
			// CurrentConnectionStringLabel
			// 
			CurrentConnectionStringLabel.AutoSize = true;
			CurrentConnectionStringLabel.Location = new System.Drawing.Point(12, 110);
			CurrentConnectionStringLabel.Name = "CurrentConnectionStringLabel";
			CurrentConnectionStringLabel.Size = new System.Drawing.Size(97, 13);
			CurrentConnectionStringLabel.TabIndex = 15;
			CurrentConnectionStringLabel.Text = "Connection String :";
			// 
			// CurrentConnectionStringTextBox
			// 
			CurrentConnectionStringTextBox.AcceptsReturn = true;
			CurrentConnectionStringTextBox.Font = new System.Drawing.Font("Consolas", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			CurrentConnectionStringTextBox.Location = new System.Drawing.Point(12, 127);
			CurrentConnectionStringTextBox.Multiline = true;
			CurrentConnectionStringTextBox.Name = "CurrentConnectionStringTextBox";
			CurrentConnectionStringTextBox.ReadOnly = true;
			CurrentConnectionStringTextBox.Size = new System.Drawing.Size(291, 85);
			CurrentConnectionStringTextBox.TabIndex = 16;
			CurrentConnectionStringTextBox.TabStop = false;
			// 
			// ConnectionSelectorForm
			// 
			AcceptButton = SaveButton;
			AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = CancelSelectionButton;
			ClientSize = new System.Drawing.Size(396, 224);
			Controls.Add(CurrentConnectionStringTextBox);
			Controls.Add(CurrentConnectionStringLabel);
			Controls.Add(EditDatabaseButton);
			Controls.Add(DeleteDatabaseButton);
			Controls.Add(DatabaseConnectionComboBox);
			Controls.Add(CreateNewDatabaseButton);
			Controls.Add(ConnectionLabel);
			Controls.Add(CancelSelectionButton);
			Controls.Add(SaveButton);
			FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ConnectionSelectorForm";
			ShowIcon = false;
			ShowInTaskbar = false;
			StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			Text = "Select Connection...";
			Load += new System.EventHandler(this.ConnectionSelectorForm_Load);
			ResumeLayout(false);
			PerformLayout();
		}

		private System.Windows.Forms.Button SaveButton;
		private System.Windows.Forms.Button CancelSelectionButton;
		private System.Windows.Forms.Label ConnectionLabel;
		private System.Windows.Forms.Button CreateNewDatabaseButton;
		private System.Windows.Forms.ComboBox DatabaseConnectionComboBox;
		private System.Windows.Forms.Button DeleteDatabaseButton;
		private System.Windows.Forms.Button EditDatabaseButton;
		private System.Windows.Forms.Label CurrentConnectionStringLabel;
		private System.Windows.Forms.TextBox CurrentConnectionStringTextBox;

		#endregion
	}
}
