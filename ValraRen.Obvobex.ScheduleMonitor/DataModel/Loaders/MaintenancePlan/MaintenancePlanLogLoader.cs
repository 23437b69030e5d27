/*
 * Reads one time frame of the maintenance command log into a four-level tree of rows: a header,
 * then database, object and command type, with each logged command as an item on its command-type
 * row. Load first finds the log's database, then reads the log in start order. GetRow creates rows
 * as new keys appear, and the header is created on the first log line. The fields hold the
 * connection and expanded-state memory of the current Load for GetRow, so Load must set them
 * before any row is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.MaintenancePlan
{
	/// <summary>
	/// Builds a "Maintenance Plan" header row, then one row per database, object and command type,
	/// from the maintenance command log (dbo.CommandLog) of the first online database that has one:
	/// index rebuilds and reorganisations, statistics updates and integrity checks.
	/// </summary>
	public class MaintenancePlanLogLoader : AbstractLoader
	{
		public MaintenancePlanLogLoader() : base(TaskDefinition.MaintenancePlanLoad) {}

		/// <summary>
		/// Resources builds a new bitmap on each read, so it is read once here and every row shares
		/// this one.
		/// </summary>
		private static Image _ImageMaintenancePlan = Resources.Resources.MaintenancePlan;

		/// <summary>
		/// Null until the first log line is read, and reset by each Load; it is also what Load
		/// returns.
		/// </summary>
		public Row HeaderRow {
			get;
			private set;
		}

		private DatabaseConnection _DbConnection;
		private ExpandedMemory _ExpandedMemory;

		/// <summary>
		/// Scans online databases (state = 0) in server order and returns the first holding
		/// dbo.CommandLog, or null. Per-database failures are swallowed so one unreadable database
		/// does not stop the scan.
		/// </summary>
		private string GetCommandLogDatabase(IDbConnection Connection)
		{
			// ExecuteList reads every name before returning, so this connection is free for the
			// per-database command below.
			foreach (var DbName in Connection.ExecuteList<string>("select name from sys.databases WHERE name IS NOT NULL AND state = 0"))
			{
				try
				{
					using (var Command = Connection.CreateCommand())
					{
						// OBJECT_ID gives NULL when the table is absent or not visible, and ISNULL
						// turns that into 0.
						Command.CommandText = "SELECT ISNULL(OBJECT_ID(@Name), 0)";
						// Closing brackets are doubled so the name stays quoted: a database named
						// a]b becomes [a]]b].dbo.CommandLog.
						Command.AddParameter("@Name", $"[{DbName.Replace("]", "]]")}].dbo.CommandLog");
						if (Convert.ToInt32(Command.ExecuteScalar()) != 0)
						{
							return DbName;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return null;
		}

		/// <summary>
		/// Finds the child row of Parent under Key, creating it when absent.
		/// </summary>
		private Row GetRow(Row Parent, AbstractKey Key, string Name)
		{
			// A later log line with an equal key gets the row made by the first line, so its items
			// gather there.
			if (!Parent.Children.TryGetValue(Key, out var Row))
			{
				Row = new Row {
					DbConnection = _DbConnection,
					Enabled = true,
					Key = Key,
					Name = Name,
					PaintSubItems = true,
					Parent = Parent,
					ParentKey = Parent.Key,
					RowType = Key.RowType,
					Expanded = _ExpandedMemory.Add(Key, false),
					IconImage = _ImageMaintenancePlan
				};
				Parent.Children.Add(Key, Row);
			}
			return Row;
		}

		public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
		{
			_DbConnection = DbConnection;
			_ExpandedMemory = ExpandedMemory;
			HeaderRow = null;

			ExpectedTasks?.Add(Task, ExpectedTasks.Status.Running);
			try
			{
				using (var Connection = _DbConnection.GetConnection())
				{
					var DbName = GetCommandLogDatabase(Connection);
					if (DbName == null)
					{
						ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
						// Finding no command log anywhere is not an error: the task ends as
						// Aborted and nothing is shown.
						return null;
					}
					using (var Command = Connection.CreateCommand())
					{
						Command.CommandTimeout = Timeout;
						// A command is read when it overlaps the frame. With a frame of 10:00 to
						// 11:00, a command from 09:50 to 10:05 starts before the end and ends
						// after the start, so it is read; a command still running counts as ending
						// now.
						Command.CommandText = $@"
SELECT
	cl.DatabaseName,
	ISNULL(cl.SchemaName, '') AS SchemaName,
	ISNULL(cl.ObjectName, '') AS ObjectName,
	cl.IndexName,
	cl.StatisticsName,
	CAST(cl.PartitionNumber AS VARCHAR(12)) AS PartitionNumber,
	cl.CommandType,
	cl.Command,
	cl.StartTime,
	cl.EndTime,
	ISNULL(cl.ErrorNumber, 0) AS ErrorNumber,
	cl.ErrorMessage
FROM [{DbName.Replace("]", "]]")}].dbo.CommandLog cl
WHERE cl.StartTime <= @EndDate
AND ISNULL(cl.EndTime, GETDATE()) >= @StartDate
ORDER BY cl.StartTime
";
						Command.AddParameter("StartDate", StartDate);
						Command.AddParameter("EndDate", EndDate);
						using (var Reader = Command.ExecuteReader())
						{
							var Cpt = 0;
							while (Reader.Read())
							{
								// Columns are read by position, so the indexes here and below must
								// follow the order of the SELECT list.
								var DatabaseName = Convert.ToString(Reader[0]);
								var SchemaName = Convert.ToString(Reader[1]);
								var ObjectName = Convert.ToString(Reader[2]);
								var CommandType = Convert.ToString(Reader[6]);
								var RunStartDate = Convert.ToDateTime(Reader[8]);
								// A command still running has no end time yet: it runs until now.
								var IsRunning = Convert.IsDBNull(Reader[9]);
								var RunEndDate = IsRunning ? DateTime.Now : Convert.ToDateTime(Reader[9]);
								var ErrorNumber = Convert.ToInt32(Reader[10]);
								var ErrorMessage = Convert.IsDBNull(Reader[11]) ? null : Convert.ToString(Reader[11]);

								if (HeaderRow == null)
								{
									var Key = new MaintenancePlanHeaderKey();
									HeaderRow = new Row {
										DbConnection = _DbConnection,
										Key = Key,
										RowType = Key.RowType,
										Name = "Maintenance Plan",
										PaintSubItems = true,
										Expanded = _ExpandedMemory.Add(Key, false),
										Parent = null,
										ParentKey = null,
										Enabled = true,
										IconImage = _ImageMaintenancePlan
									};
								}

								var DatabaseRow = GetRow(HeaderRow, new MaintenancePlanDbKey(DatabaseName), DatabaseName);
								// An integrity check runs on the whole database and names no object.
								var ObjectRow = GetRow(DatabaseRow, new MaintenancePlanObjectKey(DatabaseName, SchemaName, ObjectName), ObjectName == string.Empty ? DatabaseName : $"{SchemaName}.{ObjectName}");
								var CommandRow = GetRow(ObjectRow, new MaintenancePlanCommandKey(DatabaseName, SchemaName, ObjectName, CommandType), CommandType);
								// Command-type rows hold the items themselves; the rows above
								// them, made by GetRow, keep PaintSubItems true.
								CommandRow.PaintSubItems = false;

								// Status is chosen in this order: a nonzero error number gives
								// Failure even with no end time, then a missing end time gives
								// Running, and otherwise the status is Success.
								var Item = new MaintenancePlanLogItem {
									DbConnection = _DbConnection,
									Start = RunStartDate,
									End = RunEndDate,
									Duration = RunEndDate - RunStartDate,
									Row = CommandRow,
									Command = Convert.ToString(Reader[7]),
									RunStatus = ErrorNumber != 0 ? RunStatus.Failure : IsRunning ? RunStatus.Running : RunStatus.Success,
									Id = Cpt,
									Messages = new List<Message>(),
									CommandType = CommandType,
									DatabaseName = DatabaseName,
									SchemaName = SchemaName,
									ObjectName = ObjectName,
									IndexName = Convert.IsDBNull(Reader[3]) ? null : Convert.ToString(Reader[3]),
									StatisticsName = Convert.IsDBNull(Reader[4]) ? null : Convert.ToString(Reader[4]),
									PartitionNumber = Convert.IsDBNull(Reader[5]) ? null : Convert.ToString(Reader[5]),
									ErrorMessage = ErrorMessage
								};
								if (!string.IsNullOrEmpty(ErrorMessage))
								{
									// The error message is dated at the command's end, or at now
									// while the command runs.
									Item.Messages.Add(new Message(RunEndDate, $"Error {ErrorNumber}: {ErrorMessage}"));
								}
								// Two commands may start in the same second, so the counter keeps
								// their keys apart.
								CommandRow.Items.Add($"{RunStartDate:yyyy/MM/dd HH:mm:ss}-{Cpt}", Item);
								// Cpt counts every log line of this Load, so it is also the Id of
								// each item.
								++Cpt;
							}
						}
					}
				}
				ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Done);
			}
			catch (System.Threading.ThreadAbortException)
			{
				// A thread abort ends the task as Aborted.
				ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
			}
			catch (Exception)
			{
				ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Error);
				// Any other failure marks the task as Error and reaches the caller.
				throw;
			}
			// One entry keyed by the header's key, or null when no log line was read.
			return HeaderRow == null ? null : new Dictionary<AbstractKey, Row> { { HeaderRow.Key, HeaderRow } };
		}
	}
}
