/*
 * Builds a two-level timeline of deployment runs. It takes the first online database, in listing
 * order, that holds a novitchok.Deployment table and reads the runs that overlap the requested
 * date range. A single header row gets one summary item per start second. One child row per
 * environment holds the runs themselves, with error, comment, host and user attached as messages.
 * The task's progress is reported to ExpectedTasks as Running, then Done, Aborted or Error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.Novitchok
{
	public class NovitchokLoader : AbstractLoader
	{
		public NovitchokLoader() : base(TaskDefinition.NovitchokLoad) {}

		private static Image _ImageNovitchok = Resources.Resources.Novitchok;

		/// <summary>
		/// Reset to null at the start of each Load and built from the first row read, so it stays
		/// null when the query returns nothing and Load then returns null.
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
		/// Returns the first database name whose OBJECT_ID lookup succeeds, or null; errors on one
		/// database only skip that database.
		/// </summary>
		private string GetNovitchokDatabase(IDbConnection Connection)
		{
			try
			{
				// state = 0 in sys.databases limits the scan to online databases, whose objects
				// can be queried.
				foreach (var DbName in Connection.ExecuteList<string>("select name from sys.databases WHERE name IS NOT NULL AND state = 0"))
				{
					try
					{
						// The name is escaped twice: ] is doubled for the bracketed identifier,
						// then ' is doubled because the name sits inside the OBJECT_ID string
						// literal; a]b'c becomes a]]b''c. ISNULL turns a missing object into 0.
						if (Connection.ExecuteScalar<int>($"SELECT ISNULL(OBJECT_ID('[{DbName.Replace("]", "]]").Replace("'", "''")}].novitchok.Deployment'), 0)") != 0)
						{
							return DbName;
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
					var DbName = GetNovitchokDatabase(Connection);
					// With no matching database the task is marked Aborted and Load returns null
					// without throwing.
					if (DbName == null)
					{
						_ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
						return null;
					}
					using (var Command = Connection.CreateCommand())
					{
						Command.CommandTimeout = Timeout;
						// A run is kept when it started by EndDate, after one day before
						// StartDate, and had not ended before StartDate. A null end passes the
						// filter and is returned as the current time. With StartDate at 10:00 on
						// day D, a run started at 09:00 on D-1 is excluded even if still running.
						Command.CommandText = $@"
SELECT
	d.Environment,
	d.StartDate,
	ISNULL(d.EndDate, GETDATE()) AS EndDate,
	d.IsSuccess,
	d.RunUser,
	d.RunHost,
	d.Comment,
	ISNULL(d.ErrorMessage, '') AS ErrorMessage
FROM [{DbName.Replace("]", "]]")}].novitchok.Deployment d
WHERE d.StartDate <= @EndDate
AND d.StartDate > DATEADD(DAY, -1, @StartDate)
AND ISNULL(d.EndDate, @StartDate) >= @StartDate
";
						Command.AddParameter("StartDate", _StartDate);
						Command.AddParameter("EndDate", _EndDate);
						using (var Reader = Command.ExecuteReader())
						{
							var Cpt = 0;
							while (Reader.Read())
							{
								var Environment = Convert.ToString(Reader[0]);
								var RunStartDate = Convert.ToDateTime(Reader[1]);
								var RunEndDate = Convert.ToDateTime(Reader[2]);
								// A null IsSuccess stays null and maps to Unkown below.
								bool? IsSuccess = !Convert.IsDBNull(Reader[3]) ? (bool?)Convert.ToBoolean(Reader[3]) : null;
								var RunUser = Convert.ToString(Reader[4]);
								var RunHost = Convert.ToString(Reader[5]);
								var Comment = Convert.ToString(Reader[6]);
								var ErrorMessage = Convert.ToString(Reader[7]);
								// Items are keyed to the second, so two runs of one environment
								// starting in the same second collapse into the first one read.
								var StartDateString = RunStartDate.ToString("yyyy/MM/dd HH:mm:ss");

								if (HeaderRow == null)
								{
									var Key = new NovitchokHeaderKey();
									HeaderRow = new Row {
										DbConnection = _DbConnection,
										Key			= Key,
										RowType		= Key.RowType,
										Name		= "Novitchok",
										PaintSubItems = false,
										Expanded		= _ExpandedMemory.Add(Key, false), // Par defaut on ne l'affiche pas
										Parent		= null,
										ParentKey	= null,
										Enabled		= true,
										IconImage	= _ImageNovitchok
									};
								}

								// One header item is shared by every environment starting in that
								// second. It starts at Success, takes its End and Duration from
								// the first run read, and its status is lowered by its children
								// below.
								if (!HeaderRow.Items.TryGetValue(StartDateString, out var HeaderItem))
								{
									HeaderItem = new Item {
										DbConnection = _DbConnection,
										Start = RunStartDate,
										End = RunEndDate,
										Duration = RunEndDate - RunStartDate,
										Row = HeaderRow,
										RunStatus = RunStatus.Success,
										Id = Cpt
									};
									HeaderRow.Items.Add(StartDateString, HeaderItem);
								}

								var NovitchokBatchKey = new NovitchokBatchKey(Environment);
								if (!HeaderRow.Children.TryGetValue(NovitchokBatchKey, out var Row))
								{
									Row = new Row {
										DbConnection = _DbConnection,
										Enabled = true,
										Key = NovitchokBatchKey,
										Name = Environment,
										PaintSubItems = false,
										Parent = HeaderRow,
										ParentKey = HeaderRow.Key,
										RowType = NovitchokBatchKey.RowType,
										Expanded	= _ExpandedMemory.Add(NovitchokBatchKey, false),
										IconImage	= _ImageNovitchok
									};
									HeaderRow.Children.Add(NovitchokBatchKey, Row);
								}

								if (!Row.Items.TryGetValue(StartDateString, out var Item))
								{
									// IsSuccess true maps to Success, false to Failure and null to
									// Unkown.
									Item = new Item {
										DbConnection	= _DbConnection,
										Start			= RunStartDate,
										End				= RunEndDate,
										Duration		= RunEndDate - RunStartDate,
										Row				= Row,
										RunStatus		= IsSuccess == true ? RunStatus.Success : (IsSuccess == false ? RunStatus.Failure : RunStatus.Unkown),
										Id				= Cpt,
										Messages		= new List<Message>()
									};

									if (!string.IsNullOrEmpty(ErrorMessage))
									{
										Item.Messages.Add(new Message(RunStartDate, ErrorMessage));
									}

									if (!string.IsNullOrEmpty(Comment))
									{
										Item.Messages.Add(new Message(RunStartDate, Comment));
									}
									// Host and user messages are added even when their values are
									// empty.
									Item.Messages.Add(new Message(RunStartDate, $"Run Machine = {RunHost}"));
									Item.Messages.Add(new Message(RunStartDate, $"Run User = {RunUser}"));

									Row.Items.Add(StartDateString, Item);

									// The header item keeps the lowest RunStatus value among the
									// runs under it.
									if (HeaderItem.RunStatus > Item.RunStatus)
									{
										HeaderItem.RunStatus = Item.RunStatus;
									}
								}
								// Counts every row read, duplicates included, so the Ids of one
								// row's items can have gaps.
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

	}
}
