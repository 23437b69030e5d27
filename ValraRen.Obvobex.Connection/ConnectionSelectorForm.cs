/*
 * A dialog for choosing a stored database connection. Load fills the combo box from the registry,
 * and the create, edit and delete buttons each change the registry and then rerun Load to rebuild
 * the list. The selection-changed handler keeps the connection-string preview and the button
 * states in line with the current item. On OK the chosen connection is recorded as last used, and
 * callers read it through the DatabaseConnection property once the dialog returns.
 */
using System;
using System.Windows.Forms;
namespace ValraRen.Obvobex.Connection
{
	public partial class ConnectionSelectorForm : Form
	{
		/// <summary>
		/// When true, Load preselects the connection that the registry reports as last used.
		/// </summary>
		private bool _SelectLastUsedFromRegistry;

		/// <summary>
		/// Holds null when no item is selected; the cast relies on Load adding only
		/// DatabaseConnection objects.
		/// </summary>
		public DatabaseConnection DatabaseConnection
		{
			get
			{
				if (DatabaseConnectionComboBox.SelectedItem == null)
				{
					return null;
				}
				return (DatabaseConnection)DatabaseConnectionComboBox.SelectedItem;
			}
		}

		public ConnectionSelectorForm(bool SelectLastUsedFromRegistry = true)
		{
			InitializeComponent();
			_SelectLastUsedFromRegistry = SelectLastUsedFromRegistry;

			CurrentConnectionStringTextBox.Text = string.Empty;

			// Starting as Cancel means the dialog reports Cancel unless SaveButton_Click sets OK.
			DialogResult = DialogResult.Cancel;
		}

		private void ConnectionSelectorForm_Load(object sender, EventArgs e)
		{
			// Clearing is needed because Load runs again after every create, edit or delete;
			// without it, entries would be listed twice.
			DatabaseConnectionComboBox.Items.Clear();
			DatabaseConnectionComboBox.DisplayMember = "Name";
			DatabaseConnection lastUsedDatabaseConnection = null;
			foreach (DatabaseConnection database in DatabaseConnection.GetAllFromRegistry(out lastUsedDatabaseConnection))
			{
				DatabaseConnectionComboBox.Items.Add(database);
			}

			if (_SelectLastUsedFromRegistry && lastUsedDatabaseConnection != null)
			{
				// The selection only takes effect if the combo box finds this object among the
				// items it just added.
				DatabaseConnectionComboBox.SelectedItem = lastUsedDatabaseConnection;
			}

			// Called by hand because the event may not fire when the selection is unchanged or
			// empty, which would leave a stale preview and stale button states.
			DatabaseConnectionComboBox_SelectedIndexChanged(sender, e);
		}

		private void CancelSelectionButton_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		private void SaveButton_Click(object sender, EventArgs e)
		{
			try
			{
				// A failure to record the last-used connection is ignored, so the dialog still
				// closes with OK.
				this.DatabaseConnection.SetAsLastUsedInRegistry();
			}
			catch (Exception) { }
			DialogResult = DialogResult.OK;
			Close();
		}

		private void CreateNewDatabaseButton_Click(object sender, EventArgs e)
		{
			DatabaseConnectionForm databaseConnectionForm = new DatabaseConnectionForm();
			if (databaseConnectionForm.ShowDialog(this) == DialogResult.OK)
			{
				databaseConnectionForm.DatabaseConnection.PushToRegistry();
				// After the reload, the new connection is found again by name; the loop has no
				// break, so if two items share a name, the later one ends up selected.
				ConnectionSelectorForm_Load(sender, e);
				for (int i = 0; i < DatabaseConnectionComboBox.Items.Count; i++)
				{
					if (((DatabaseConnection)DatabaseConnectionComboBox.Items[i]).Name.Equals(databaseConnectionForm.DatabaseConnection.Name))
					{
						DatabaseConnectionComboBox.SelectedIndex = i;
					}
				}
			}
		}

		private void DeleteDatabaseButton_Click(object sender, EventArgs e)
		{
			if (DatabaseConnectionComboBox.SelectedItem != null && DatabaseConnectionComboBox.SelectedItem is DatabaseConnection)
			{
				if (MessageBox.Show(String.Format("Are you sure you want to delete database connection {0} ?", (DatabaseConnectionComboBox.SelectedItem as DatabaseConnection).Name), "Confirm database connection deletion", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
					try
					{
						(DatabaseConnectionComboBox.SelectedItem as DatabaseConnection).Delete();
					}
					catch (Exception ex)
					{
						MessageBox.Show(ex.Message, "Failed to delete database connection", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					// The reload runs even when Delete threw, so the list shows whatever the
					// registry now holds.
					ConnectionSelectorForm_Load(sender, e);
				}
			}
		}

		private void EditDatabaseButton_Click(object sender, EventArgs e)
		{
			if (DatabaseConnectionComboBox.SelectedItem != null && DatabaseConnectionComboBox.SelectedItem is DatabaseConnection)
			{
				DatabaseConnectionForm databaseConnectionForm = new DatabaseConnectionForm(DatabaseConnectionComboBox.SelectedItem as DatabaseConnection);
				if (databaseConnectionForm.ShowDialog(this) == DialogResult.OK)
				{
					databaseConnectionForm.DatabaseConnection.PushToRegistry();
					ConnectionSelectorForm_Load(sender, e);
					for (int i = 0; i < DatabaseConnectionComboBox.Items.Count; i++)
					{
						if (((DatabaseConnection)DatabaseConnectionComboBox.Items[i]).Name.Equals(databaseConnectionForm.DatabaseConnection.Name))
						{
							DatabaseConnectionComboBox.SelectedIndex = i;
						}
					}
				}
			}
		}

		private void DatabaseConnectionComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			DatabaseConnection databaseConnection = (DatabaseConnectionComboBox.SelectedItem != null && DatabaseConnectionComboBox.SelectedItem is DatabaseConnection ? DatabaseConnectionComboBox.SelectedItem as DatabaseConnection : null);
			// Each semicolon becomes a line break, so "A=1;B=2" shows as two lines.
			CurrentConnectionStringTextBox.Text = (databaseConnection != null ? databaseConnection.GetConnectionString(true).Replace(";", Environment.NewLine) : String.Empty);
			// Volatile connections can be edited but not deleted.
			DeleteDatabaseButton.Enabled = (databaseConnection != null && !databaseConnection.IsVolatile);
			EditDatabaseButton.Enabled = (databaseConnection != null);
			// Confirming needs a connection to hand back.
			SaveButton.Enabled = (databaseConnection != null);
		}
	}
}
