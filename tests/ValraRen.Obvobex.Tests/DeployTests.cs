/*
 * Covers deployment of the Obvobex database in two parts. One part runs the SqlPackage Wrapper
 * against StandInServer and against an unreachable port. The other checks ObvobexDeployForm's
 * input validation and its handling of output that arrives after the window closes. Several checks
 * reach private form members by name through TestSupport.Field or reflection, so renaming those
 * members breaks them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ValraRen.Obvobex.SqlPackageWrapper;
using ValraRen.ObvobexJobViewer;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class DeployTests
    {
        /// <summary>
        /// Builds a Wrapper for the Obvobex database, runs Deploy and returns the output lines
        /// raised by then. The handler locks the list so that lines raised from other threads are
        /// added one at a time.
        /// </summary>
        private static List<string> Deploy(Connection.DatabaseConnection Target)
        {
            var Lines = new List<string>();
            var Wrapper = new Wrapper(Target, "Obvobex", true);
            Wrapper.OutputLineReceived += (s, e) => { lock (Lines) Lines.Add(e.OutputLine); };
            Wrapper.Deploy();
            return Lines;
        }

        [Fact]
        public void DeployRunsSqlPackageOnTheDacpacAndReportsItsOutput()
        {
            var Lines = Deploy(StandInServer.Connection());
            // The output echoes SqlPackage's command line, with a Publish action that names
            // ObvobexDb.dacpac.
            Assert.Contains(Lines, l => l.Contains("/Action:Publish") && l.Contains("ObvobexDb.dacpac"));
            Assert.Contains("Successfully published database.", Lines);
        }

        [Fact]
        public void DeployToNoServerThrowsSqlPackageExitCode()
        {
            var Target = StandInServer.Connection();
            // Port 1 on the loopback address is not where the server listens, so SqlPackage fails
            // and Deploy throws a plain Exception whose message starts with the exit code.
            Target.DataSource = "127.0.0.1,1";
            var Error = Assert.Throws<Exception>(() => Deploy(Target));
            Assert.StartsWith("SqlPackage exit code is ", Error.Message);
        }

        [Fact]
        public void OutputAfterTheWindowIsClosedIsDropped()
        {
            // The deployment thread reports through AppendUsingColor; the window may be closed
            // while it runs.
            var Form = new ObvobexDeployForm(StandInServer.Connection());
            Form.Show();
            Application.DoEvents();
            // The form is closed before the call, so AppendUsingColor runs against a closed form
            // from a non-UI thread, as a late deployment message would.
            Form.Close();
            var Append = typeof(ObvobexDeployForm).GetMethod("AppendUsingColor", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            Exception Error = null;
            var Deployment = new System.Threading.Thread(() =>
            {
                // Invoke reaches the private method and wraps any exception it throws. That
                // exception is caught into Error for the assertion below.
                try { Append.Invoke(Form, new object[] { "Deployment is successfull", System.Drawing.Color.DarkGreen }); }
                catch (Exception Ex) { Error = Ex; }
            });
            Deployment.Start();
            // Waits up to 5000 ms for the thread to finish. A thread still alive after that fails
            // the check.
            Assert.True(TestSupport.WaitFor(() => !Deployment.IsAlive, 5000));
            Assert.Null(Error);
        }

        [Fact]
        public void ScheduleValidationDisablesDeployWithItsMessage()
        {
            using (var Form = new ObvobexDeployForm(StandInServer.Connection()))
            {
                Form.Show();
                Application.DoEvents();
                var Deploy = TestSupport.Field<Button>(Form, "DeployButton");
                var Status = TestSupport.Field<Label>(Form, "StatusLabel");
                var Schedules = TestSupport.Field<DataGridView>(Form, "ScheduleDataGridView");
                var Database = TestSupport.Field<ComboBox>(Form, "TargetDatabaseComboBox");
                var Owner = TestSupport.Field<TextBox>(Form, "JobOwnerLoginTextBox");
                // With the defaults loaded, Deploy is enabled, the owner is obvobex and Obvobex is
                // offered as a target.
                Assert.True(Deploy.Enabled);
                Assert.Equal("obvobex", Owner.Text);
                Assert.Contains("Obvobex", Database.Items.Cast<string>());

                // 4 is below the minimum of 5 and the string "1441" is above 1440. Both must
                // disable Deploy with the same message, so the check handles a string cell value
                // as well as an int.
                foreach (var Frequency in new object[] { 4, "1441" })
                {
                    Schedules.Rows[0].Cells[2].Value = Frequency;
                    Assert.False(Deploy.Enabled);
                    Assert.Equal("All schedule frequency must be positive integers between 5 and 1440", Status.Text);
                }
                // 5, the lowest allowed value, clears the schedule error, so the next messages
                // come from the database and owner checks.
                Schedules.Rows[0].Cells[2].Value = 5;
                Database.Text = "";
                Assert.Equal("Please choose a database name", Status.Text);
                Database.Text = "Obvobex";
                // An empty owner gives its own message and keeps Deploy disabled.
                Owner.Text = "";
                Assert.Equal("Please choose a SQL login for SQL agent jobs ownership", Status.Text);
                Assert.False(Deploy.Enabled);
            }
        }
    }
}
