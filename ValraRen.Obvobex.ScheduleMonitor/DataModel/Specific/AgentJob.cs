/*
 * Holds one SQL Server Agent job's category, name and state along with the connection to its
 * server, and offers four handlers that disable, enable, start or stop that job through msdb
 * procedures. Each handler does nothing when there is no connection, asks for OK/Cancel
 * confirmation naming the job and the connection's DataSource, and only then runs the command. Any
 * exception raised while confirming or executing is shown in an error dialog and not rethrown.
 */
using System;
using System.Windows.Forms;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{   public class AgentJob
    {

        /// <summary>
        /// When null, every action below returns at once without prompting.
        /// </summary>
        public DatabaseConnection DbConnection { get; private set; }
        public string JobName { get; private set; }
        public string CategoryName { get; private set; }
        /// <summary>
        /// IsEnabled and IsRunning are set only here in the constructor, so they stay as given even
        /// after an action below changes the job on the server.
        /// </summary>
        public bool IsEnabled { get; private set; }
        public bool IsRunning { get; private set; }

        public AgentJob(DatabaseConnection DbConnection, string CategoryName, string JobName, bool IsEnabled, bool IsRunning)
        {
            this.DbConnection = DbConnection;
            this.CategoryName = CategoryName;
            this.JobName = JobName;
            this.IsEnabled = IsEnabled;
            this.IsRunning = IsRunning;
        }


        /// <summary>
        /// The (sender, EventArgs) signature lets this method be attached directly as an event
        /// handler; both arguments are ignored.
        /// </summary>
        public void Disable(object sender, EventArgs e)
        {
            try
            {
                if (DbConnection == null) return;
                // The command runs only when the user clicks OK; Cancel leaves the job untouched.
                if (MessageBox.Show(string.Format("Are you sure you want to disable the job {0} on server: {1} ?", JobName, DbConnection.DataSource), string.Format("Disable {0} ?", JobName), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    // Single quotes in the job name are doubled so the name stays inside the T-SQL
                    // string literal; for example, Daily'Load becomes Daily''Load.
                    Helper.ExecuteNonQuery(this.DbConnection, string.Format("EXEC msdb.dbo.sp_update_job @job_name='{0}', @enabled=0", JobName.Replace("'", "''")));
                }
            }
            catch (Exception err)
            {
                // The full exception text, including the stack trace, is shown so that failures
                // such as missing permissions are visible to the user.
                MessageBox.Show(err.ToString(), string.Format("Failed to disable job {0}", JobName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void Enable(object sender, EventArgs e)
        {
            try
            {
                if (DbConnection == null) return;
                if (MessageBox.Show(string.Format("Are you sure you want to enable the job {0} on server: {1} ?", JobName, DbConnection.DataSource), string.Format("Enable  {0} ?", JobName), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    // Same as Disable, but with @enabled=1.
                    Helper.ExecuteNonQuery(this.DbConnection, string.Format("EXEC msdb.dbo.sp_update_job @job_name='{0}', @enabled=1", JobName.Replace("'", "''")));
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString(), string.Format("Failed to enable job {0}", JobName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void Start(object sender, EventArgs e)
        {
            try
            {
                if (DbConnection == null) return;
                // The prompt says "relaunch" while the title says "Start"; both lead to
                // sp_start_job.
                if (MessageBox.Show(string.Format("Are you sure you want to relaunch the job {0} on server: {1} ?", JobName, DbConnection.DataSource), string.Format("Start {0} ?", JobName), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    Helper.ExecuteNonQuery(this.DbConnection, string.Format("EXEC msdb.dbo.sp_start_job @job_name='{0}'", JobName.Replace("'", "''")));
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString(), string.Format("Failed to start job {0}", JobName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public void Stop(object sender, EventArgs e)
        {
            try
            {
                if (DbConnection == null) return;
                if (MessageBox.Show(string.Format("Are you sure you want to stop the job {0} on server: {1} ?", JobName, DbConnection.DataSource), string.Format("Stop {0} ?", JobName), MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
                {
                    // sp_stop_job is sent only after confirmation, and its outcome is not checked
                    // here.
                    Helper.ExecuteNonQuery(this.DbConnection, string.Format("EXEC msdb.dbo.sp_stop_job @job_name='{0}'", JobName.Replace("'", "''")));
                }
            }
            catch (Exception err)
            {
                MessageBox.Show(err.ToString(), string.Format("Failed to stop job {0}", JobName), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
