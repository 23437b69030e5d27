/*
 * Lets the user edit a DatabaseConnection and see the connection string it produces. Load copies
 * the object's values into the controls and then sets _Ready. After that, every TextChanged or
 * ValueChanged event wired in the designer copies all controls back into the object, rebuilds the
 * preview and calls Check, which enables or disables OK and Test. The object is changed in place
 * as the user types, whatever the dialog result.
 */
using System;
using System.Windows.Forms;

namespace ValraRen.Obvobex.Connection
{
    public partial class DatabaseConnectionForm : Form
    {
        /// <summary>
        /// Stays false while Load fills the controls. Each Text assignment there raises
        /// TextChanged, and without this guard the handler would copy still-empty boxes back. For
        /// example, setting the name box would overwrite DataSource with the empty text of
        /// DataSourceTextBox before it was loaded.
        /// </summary>
        private bool _Ready = false;

        public DatabaseConnection DatabaseConnection { get; private set; }

        public DatabaseConnectionForm()
        {
            InitializeComponent();
            DialogResult = DialogResult.Cancel;
            DatabaseConnection = new DatabaseConnection();
        }

        /// <summary>
        /// The caller's object is edited directly rather than a copy, so its fields change even
        /// when the user later cancels.
        /// </summary>
        public DatabaseConnectionForm(DatabaseConnection DatabaseConnection)
        {
            InitializeComponent();
            DialogResult = DialogResult.Cancel;
            this.DatabaseConnection = DatabaseConnection;
        }

        private void DatabaseConnectionForm_Load(object sender, EventArgs e)
        {
            // Sets the splitter to half the panel's current width, since the designer value of 191
            // is fixed and does not follow the form's size.
            PartSplitContainer.SplitterDistance = (PartSplitContainer.ClientSize.Width / 2);

            DatabaseNameTextBox.Text = DatabaseConnection.Name;
            DataSourceTextBox.Text = DatabaseConnection.DataSource;
            InitialCatalogTextBox.Text = DatabaseConnection.InitialCatalog;
            ApplicationNameTextBox.Text = DatabaseConnection.ApplicationName;
            IntegratedSecurityTextBox.Text = DatabaseConnection.IntegratedSecurity;
            UserIdTextBox.Text = DatabaseConnection.UserId;
            PasswordTextBox.Text = DatabaseConnection.Password;
            // NumericUpDown throws if the stored timeout is outside its 0 to 3600 range.
            ConnectionTimeoutNumericUpDown.Value = DatabaseConnection.ConnectionTimeoutInSecond;

            DatabaseNameTextBox.ReadOnly = DataSourceTextBox.ReadOnly = InitialCatalogTextBox.ReadOnly = IntegratedSecurityTextBox.ReadOnly =
                UserIdTextBox.ReadOnly = PasswordTextBox.ReadOnly = DatabaseConnection.IsVolatile;

            ValidateOkButton.Enabled = !DatabaseConnection.IsVolatile;
            _Ready = true;

            // Refreshes the preview and the button states once the controls are filled, because
            // the guarded events raised during loading did nothing.
            ConnectionStringPartChanged(sender, e);
        }

        private void ValidateOkButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void ValidateCancelButton_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        /// <summary>
        /// Validates the fields in a fixed order, so only the first problem found is shown.
        /// Credentials pass when either IntegratedSecurity or UserId is non-empty; the password is
        /// never checked.
        /// </summary>
        private void Check()
        {
            try
            {
                if (string.IsNullOrEmpty(DatabaseConnection.Name))
                {
                    throw new Exception("Please provide a name for this connection");
                }

                if (string.IsNullOrEmpty(DatabaseConnection.DataSource))
                {
                    throw new Exception("Please provide Data Source information");
                }

                if (string.IsNullOrEmpty(DatabaseConnection.InitialCatalog))
                {
                    throw new Exception("Please provide Initial Catalog information");
                }

                if (string.IsNullOrEmpty(DatabaseConnection.IntegratedSecurity) && string.IsNullOrEmpty(DatabaseConnection.UserId))
                {
                    throw new Exception("Please provide connection credentials");
                }

                ErrorLabel.Text = string.Empty;
                // A volatile connection is shown read-only and cannot be confirmed.
                ValidateOkButton.Enabled = !DatabaseConnection.IsVolatile;
                TestButton.Enabled = true;
            }
            catch (Exception e)
            {
                ErrorLabel.ForeColor = System.Drawing.Color.Red;
                ErrorLabel.Text = e.Message;
                ValidateOkButton.Enabled = false;
                TestButton.Enabled = false;
            }
        }

        private void ConnectionStringPartChanged(object sender, EventArgs e)
        {
            if (!_Ready)
            {
                return;
            }

            // Copies every field, not just the one that changed, so a single handler can serve all
            // the controls.
            DatabaseConnection.Name = DatabaseNameTextBox.Text;
            DatabaseConnection.DataSource = DataSourceTextBox.Text;
            DatabaseConnection.InitialCatalog = InitialCatalogTextBox.Text;
            DatabaseConnection.IntegratedSecurity = IntegratedSecurityTextBox.Text;
            DatabaseConnection.UserId = UserIdTextBox.Text;
            DatabaseConnection.Password = PasswordTextBox.Text;
            DatabaseConnection.ApplicationName = ApplicationNameTextBox.Text;
            DatabaseConnection.ConnectionTimeoutInSecond = (int)ConnectionTimeoutNumericUpDown.Value;

            FullConnectionStringTextBox.Text = DatabaseConnection.GetConnectionString(true, null);
            Check();
        }

        private void TestButton_Click(object sender, EventArgs e)
        {
            try
            {
                Cursor = System.Windows.Forms.Cursors.WaitCursor;
                // The connection is only obtained and disposed. Reaching the next line without an
                // exception counts as success.
                using (var connection = DatabaseConnection.GetConnection())
                {
                }
                ErrorLabel.ForeColor = System.Drawing.Color.Green;
                ErrorLabel.Text = "Connection successfully established";
            }
            catch (Exception ex)
            {
                ErrorLabel.ForeColor = System.Drawing.Color.Red;
                // Line breaks are removed so a multi-line message fits the single-line label.
                ErrorLabel.Text = ex.Message.Replace("\r", "").Replace("\n", " ");
            }
            // Runs after both the success and failure paths, so the wait cursor is always
            // restored.
            Cursor = System.Windows.Forms.Cursors.Default;
        }
    }
}
