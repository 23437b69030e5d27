/*
 * Builds a three-level timeline of Talend task executions. It takes the first online database
 * holding talend.TaskExecutionHistory or dbo.taskexecutionhistory and reads the executions that
 * overlap the date range, ordered by project and job. Each execution is placed under a header row,
 * a project row and a job row, with items at every level keyed by start time to the second.
 * CreateItem builds the project and job items with the execution details as messages. It also
 * lowers the status of the items above each new item to the lowest value seen. The task's progress
 * is reported to ExpectedTasks as Running, then Done, Aborted or Error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.Talend
{
	public class TalendLoader : AbstractLoader
	{
		public TalendLoader() : base(TaskDefinition.TalendLoad) {}

		private static Image _ImageTalend	= Resources.Resources.Talend;
		private static Image _ImageProject	= Resources.Resources.AgentCategory; // Dossier
		private static Image _ImageJob		= Resources.Resources.AgentStep; // Petit engrenage

		/// <summary>
		/// Reset to null on each Load and built from the first row read, so it stays null when
		/// nothing matches and Load then returns null.
		/// </summary>
		public Row HeaderRow {
			get;
			private set;
		}

		/// <summary>
		/// Hold the arguments of the current Load call; each call overwrites them.
		/// </summary>
		private DatabaseConnection _DbConnection;
		private ExpandedMemory _ExpandedMemory;
		private DateTime _StartDate;
		private DateTime _EndDate;
		private ExpectedTasks _ExpectedTasks;

		/// <summary>
		/// Returns a fully qualified, already bracketed table name ready to be placed in FROM, or
		/// null. In each database the talend schema is tried before dbo, and errors on one database
		/// only skip that database.
		/// </summary>
		private string GetTalendDatabaseTable(IDbConnection Connection)
		{
			try
			{
				foreach (var DbName in Connection.ExecuteList<string>("select name from sys.databases WHERE name IS NOT NULL AND state = 0"))
				{
					try
					{
						// The identifier form only doubles ] for brackets. The literal form also
						// doubles ' for the OBJECT_ID string. The returned name uses the
						// identifier form because it is not inside a literal.
						var DbNameIdentifier = DbName.Replace("]", "]]");
						var DbNameFormat = DbNameIdentifier.Replace("'", "''");
						if (Connection.ExecuteScalar<int>($"SELECT ISNULL(OBJECT_ID('[{DbNameFormat}].talend.TaskExecutionHistory'), 0)") != 0)
						{
							return $"[{DbNameIdentifier}].talend.TaskExecutionHistory";
						}
						if (Connection.ExecuteScalar<int>($"SELECT ISNULL(OBJECT_ID('[{DbNameFormat}].dbo.taskexecutionhistory'), 0)") != 0)
						{
							return $"[{DbNameIdentifier}].dbo.taskexecutionhistory";
						}
					}
					catch (Exception)
					{
					}
				}
			}
			catch (Exception)
			{
			}
			// A null result makes Load mark the task Aborted and return null.
			return null;
		}
		public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
		{
			_DbConnection = DbConnection;
			_ExpandedMemory = ExpandedMemory;
			_ExpectedTasks = ExpectedTasks;
			_StartDate = StartDate;
			_EndDate = EndDate;
			HeaderRow = null;

			// Registered as Running before any database work, so every exit path below updates the
			// same entry.
			_ExpectedTasks?.Add(Task, ExpectedTasks.Status.Running);
			try
			{
				using (var Connection = _DbConnection.GetConnection())
				{
					var TableName = GetTalendDatabaseTable(Connection);
					if (TableName == null)
					{
						_ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
						return null;
					}
					using (var Command = Connection.CreateCommand())
					{
						Command.CommandTimeout = Timeout;
						// Keeps tasks started by EndDate and not ended before StartDate, where a
						// null end counts as StartDate. The one-day lower bound on start is
						// commented out, so a task started weeks earlier and still open appears.
						// The > '' tests drop rows whose project or job name is null or empty. A
						// null basicstatus becomes RUNNING, which GetStatus maps to Running.
						Command.CommandText = $@"
SELECT
	ISNULL(teh.[basicstatus], 'RUNNING') AS BasicStatus,
	ISNULL(teh.[contextname], '') AS ContextName,
	ISNULL(teh.[contextvalues], '') AS ContextValues,
	ISNULL(teh.[detailedstatus], '') AS DetailedStatus,
	ISNULL(teh.[executionservername], '') AS ExecutionServerName,
	ISNULL(teh.[executionserverversion], '') AS ExecutionServerVersion,
	ISNULL(teh.[exitcode], -1) AS ExitCode,
	teh.[expectedtriggeringdate] AS ExpectedTriggeringDate,
	ISNULL(teh.[jobexecutionlogs], '') AS JobExecutionLogs,
	ISNULL(teh.[projectname], '') AS ProjectName,
	teh.[serverjobenddate] AS ServerJobEndDate,
	teh.[serverjobstartdate] AS ServerJobStartDate,
	ISNULL(teh.[talendjobname], '') AS TalendJobName,
	ISNULL(teh.[talendjobversion], '') AS TalendJobVersion,
	ISNULL(teh.[taskdescription], '') AS TaskDescription,
	teh.[taskenddate] AS TaskEndDate,
	ISNULL(teh.[taskerrorstacktrace], '') AS TaskErrorStackTrace,
	ISNULL(teh.[tasklabel], '') AS TaskLabel,
	teh.[taskstartdate] AS TaskStartDate,
	ISNULL(teh.[virtualservername], '') AS VirtualServerName
FROM {TableName} teh WITH (NOLOCK)
WHERE teh.[taskstartdate] <= @EndDate
/*AND teh.[taskstartdate] > DATEADD(DAY, -1, @StartDate)*/
AND ISNULL(teh.[taskenddate], @StartDate) >= @StartDate
AND teh.[projectname] > ''
AND teh.[talendjobname] > ''
ORDER BY teh.[projectname], teh.[talendjobname]
";
						Command.AddParameter("StartDate", _StartDate);
						Command.AddParameter("EndDate", _EndDate);
						using (var Reader = Command.ExecuteReader())
						{
							var Cpt = 0;
							while (Reader.Read())
							{
								// Columns are read by alias, so the order of the SELECT list can
								// change freely.
								var BasicStatus = GetStatus(Convert.ToString(Reader["BasicStatus"]));
								var ContextName = Convert.ToString(Reader["ContextName"]);
								var ContextValues = Convert.ToString(Reader["ContextValues"]);
								var DetailedStatus = Convert.ToString(Reader["DetailedStatus"]);
								var ExecutionServerName = Convert.ToString(Reader["ExecutionServerName"]);
								var ExecutionServerVersion = Convert.ToString(Reader["ExecutionServerVersion"]);
								int? ExitCode = !Convert.IsDBNull(Reader["ExitCode"]) ? (int?)Convert.ToInt32(Reader["ExitCode"]) : null;
								DateTime? ExpectedTriggeringDate = !Convert.IsDBNull(Reader["ExpectedTriggeringDate"]) ? (DateTime?)Convert.ToDateTime(Reader["ExpectedTriggeringDate"]) : null;
								// Line ends are normalised by stripping CR and then turning LF
								// into CRLF, so a\r\nb\nc becomes a\r\nb\r\nc.
								var JobExecutionLogs = Convert.ToString(Reader["JobExecutionLogs"]).Replace("\r", "").Replace("\n", "\r\n");
								var ProjectName = Convert.ToString(Reader["ProjectName"]);
								DateTime? ServerJobEndDate = !Convert.IsDBNull(Reader["ServerJobEndDate"]) ? (DateTime?)Convert.ToDateTime(Reader["ServerJobEndDate"]) : null;
								DateTime? ServerJobStartDate = !Convert.IsDBNull(Reader["ServerJobStartDate"]) ? (DateTime?)Convert.ToDateTime(Reader["ServerJobStartDate"]) : null;
								var TalendJobName = Convert.ToString(Reader["TalendJobName"]);
								var TalendJobVersion = Convert.ToString(Reader["TalendJobVersion"]);
								var TaskDescription = Convert.ToString(Reader["TaskDescription"]);
								// A missing end date becomes the time of this read, so an open
								// task's duration runs up to the moment of loading.
								var TaskEndDate = Convert.IsDBNull(Reader["TaskEndDate"]) ? DateTime.Now : Convert.ToDateTime(Reader["TaskEndDate"]);
								var TaskErrorStackTrace = Convert.ToString(Reader["TaskErrorStackTrace"]).Replace("\r", "").Replace("\n", "\r\n");
								var TaskLabel = Convert.ToString(Reader["TaskLabel"]);
								var TaskStartDate = Convert.ToDateTime(Reader["TaskStartDate"]);
								var VirtualServerName = Convert.ToString(Reader["VirtualServerName"]);
								var TaskStartDateString = TaskStartDate.ToString("yyyy/MM/dd HH:mm:ss");

								if (HeaderRow == null)
								{
									var Key = new TalendHeaderKey();
									// The header is expanded by default, while the project and job
									// rows start collapsed.
									HeaderRow = new Row {
										DbConnection		= _DbConnection,
										Key					= Key,
										RowType				= Key.RowType,
										Name				= "Talend",
										PaintSubItems		= false,
										Expanded			= _ExpandedMemory.Add(Key, true),
										Parent				= null,
										ParentKey			= null,
										Enabled				= true,
										IconImage			= _ImageTalend
									};
								}

								// One header item is shared by every execution starting in that
								// second. It starts at Success, takes End and Duration from the
								// first execution read, and is lowered through CreateItem.
								if (!HeaderRow.Items.TryGetValue(TaskStartDateString, out var HeaderItem))
								{
									HeaderItem = new Item {
										DbConnection		= _DbConnection,
										Start				= TaskStartDate,
										End					= TaskEndDate,
										Duration			= TaskEndDate - TaskStartDate,
										Row					= HeaderRow,
										RunStatus			= RunStatus.Success,
										Id					= Cpt
									};
									HeaderRow.Items.Add(TaskStartDateString, HeaderItem);
								}

								var TalendProjectKey = new TalendProjectKey(ProjectName);
								if (!HeaderRow.Children.TryGetValue(TalendProjectKey, out var RowProject))
								{
									RowProject = new Row {
										DbConnection		= _DbConnection,
										Enabled				= true,
										Key					= TalendProjectKey,
										Name				= ProjectName,
										PaintSubItems		= false,
										Parent				= HeaderRow,
										ParentKey			= HeaderRow.Key,
										RowType				= TalendProjectKey.RowType,
										Expanded			= _ExpandedMemory.Add(TalendProjectKey, false),
										IconImage			= _ImageProject,
										PaintStatusIcon		= true // Petite coche par dessus le dossier pour montrer plus clairement si tout c'est bien passé
									};
									HeaderRow.Children.Add(TalendProjectKey, RowProject);
								}

								// Created only for the first execution of this project in this
								// second. Later executions in the same second reuse it, so it
								// keeps that first execution's times and messages, while its
								// status can still be lowered by later jobs.
								if (!RowProject.Items.TryGetValue(TaskStartDateString, out var ProjectItem))
									ProjectItem = CreateItem(RowProject, Cpt, new List<Item> { HeaderItem }, BasicStatus, ContextName, ContextValues, DetailedStatus, ExecutionServerName, ExecutionServerVersion, ExitCode, ExpectedTriggeringDate, JobExecutionLogs, ProjectName, ServerJobEndDate, ServerJobStartDate, TalendJobName, TalendJobVersion, TaskDescription, TaskEndDate, TaskErrorStackTrace, TaskLabel, TaskStartDate, VirtualServerName, TaskStartDateString);

								var TalendJobKey = new TalendJobKey(ProjectName, TalendJobName);
								if (!RowProject.Children.TryGetValue(TalendJobKey, out var RowJob))
								{
									RowJob = new Row {
										DbConnection		= _DbConnection,
										Enabled				= true,
										Key					= TalendJobKey,
										Name				= TalendJobName,
										PaintSubItems		= false,
										Parent				= RowProject,
										ParentKey			= RowProject.Key,
										RowType				= TalendJobKey.RowType,
										Expanded			= _ExpandedMemory.Add(TalendJobKey, false),
										IconImage			= _ImageJob
									};
									RowProject.Children.Add(TalendJobKey, RowJob);
								}

								// The job item is linked to both the header and the project item,
								// so its status can lower both. A second execution of the same job
								// in the same second is skipped entirely.
								if (!RowJob.Items.TryGetValue(TaskStartDateString, out var JobItem))
									JobItem = CreateItem(RowJob, Cpt, new List<Item> { HeaderItem, ProjectItem }, BasicStatus, ContextName, ContextValues, DetailedStatus, ExecutionServerName, ExecutionServerVersion, ExitCode, ExpectedTriggeringDate, JobExecutionLogs, ProjectName, ServerJobEndDate, ServerJobStartDate, TalendJobName, TalendJobVersion, TaskDescription, TaskEndDate, TaskErrorStackTrace, TaskLabel, TaskStartDate, VirtualServerName, TaskStartDateString);

								// Counts every row read, so Ids follow reader order and duplicates
								// leave gaps.
								++Cpt;
							}
						}
					}
				}
				_ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Done);
			}
			catch (System.Threading.ThreadAbortException)
			{
				_ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
			}
			catch (Exception)
			{
				_ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Error);
				throw;
			}

			if (HeaderRow == null)
			{
				return null;
			}
			return new Dictionary<AbstractKey, Row> { { HeaderRow.Key, HeaderRow } };
		}

		/// <summary>
		/// The match ignores case through ToUpper, so "ok" gives Success; any value not listed
		/// gives Unkown.
		/// </summary>
		private RunStatus GetStatus(string TalendStatus)
		{
			switch (TalendStatus.ToUpper())
			{
				case "OK": // https://help.talend.com/display/TalendAdministrationCenter693EN/Logged+job+execution+statistics+data
					return RunStatus.Success;
				case "ERROR":
					return RunStatus.Failure;
				case "RUNNING":
					return RunStatus.Running;
				default:
					return RunStatus.Unkown;
			}
		}

		/// <summary>
		/// Builds an item for one execution, registers it in ParentRow.Items under the start-second
		/// key, and lowers each parent item's status to its own when lower. Callers check that the
		/// key is absent first, so each row holds one item per second.
		/// </summary>
		private Item CreateItem(
			Row ParentRow,
			int Cpt,
			IList<Item> ParentItems,
			RunStatus BasicStatus,
			string ContextName,
			string ContextValues,
			string DetailedStatus,
			string ExecutionServerName,
			string ExecutionServerVersion,
			int? ExitCode,
			DateTime? ExpectedTriggeringDate,
			string JobExecutionLogs,
			string ProjectName,
			DateTime? ServerJobEndDate,
			DateTime? ServerJobStartDate,
			string TalendJobName,
			string TalendJobVersion,
			string TaskDescription,
			DateTime TaskEndDate,
			string TaskErrorStackTrace,
			string TaskLabel,
			DateTime TaskStartDate,
			string VirtualServerName,
			string TaskStartDateString
		)
		{
			var JobItem = new Item {
				DbConnection		= _DbConnection,
				Start				= TaskStartDate,
				End					= TaskEndDate,
				Duration			= TaskEndDate - TaskStartDate,
				Row					= ParentRow,
				RunStatus			= BasicStatus,
				Id					= Cpt,
				Messages			= new List<Message>()
			};

			// Detailed status always comes first, then the logs and stack trace when non-empty,
			// then the labelled fields, which are added even when empty.
			JobItem.Messages.Add(new Message(TaskStartDate, $"Detailed Status = {DetailedStatus}"));
			if (!string.IsNullOrEmpty(JobExecutionLogs))
			{
				JobItem.Messages.Add(new Message(TaskStartDate, JobExecutionLogs));
			}
			if (!string.IsNullOrEmpty(TaskErrorStackTrace))
			{
				JobItem.Messages.Add(new Message(TaskStartDate, TaskErrorStackTrace));
			}
			JobItem.Messages.Add(new Message(TaskStartDate, $"Project Name = {ProjectName}"));
			JobItem.Messages.Add(new Message(TaskStartDate, $"Talend Job Name = {TalendJobName}"));
			JobItem.Messages.Add(new Message(TaskStartDate, $"Talend Job Version = {TalendJobVersion}"));
			JobItem.Messages.Add(new Message(TaskStartDate, $"Task Description = {TaskDescription}"));
			JobItem.Messages.Add(new Message(TaskStartDate, $"Task Label = {TaskLabel}"));
			JobItem.Messages.Add(new Message(TaskStartDate, $"Context Name = {ContextName}"));
			JobItem.Messages.Add(new Message(TaskStartDate, $"Context Values = {ContextValues}"));
			JobItem.Messages.Add(new Message(TaskStartDate, $"Execution ServerName = {ExecutionServerName}"));
			JobItem.Messages.Add(new Message(TaskStartDate, $"Execution ServerVersion = {ExecutionServerVersion}"));
			JobItem.Messages.Add(new Message(TaskStartDate, $"Virtual Server Name = {VirtualServerName}"));

			ParentRow.Items.Add(TaskStartDateString, JobItem);

			// Each parent keeps the lower of its own and the new item's RunStatus value. A job
			// whose status sorts below Success therefore pulls both its project item and the
			// header item down to that status.
			if (ParentItems != null)
			{
				foreach (var ParentItem in ParentItems)
				{
					if (ParentItem.RunStatus > JobItem.RunStatus)
					{
						ParentItem.RunStatus = JobItem.RunStatus;
					}
				}
			}

			return JobItem;
		}

	}
}
