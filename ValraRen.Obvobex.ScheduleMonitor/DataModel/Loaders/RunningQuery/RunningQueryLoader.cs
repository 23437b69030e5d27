/*
 * Loads running-query history from a monitoring database for a time window and builds a tree of
 * rows for a timeline display. The tree has a group row per grouping value, a detail row per query
 * (identified by session and start time), and, for per-snapshot rows, graph rows for CPU, TempDb,
 * IO and memory grant. Load runs one SQL batch that joins aggregated rows with per-snapshot rows,
 * aggregated rows first, and walks the reader once. AddItem turns each reader row into a
 * RunningQueryItem and attaches it to a row unless an item with the same key is already there.
 * Task status goes through ExpectedTasks: Running at the start, then Done, Aborted or Error, and
 * every failure path returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using System.Drawing;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.RunningQuery
{
	public class RunningQueryLoader : AbstractLoader
	{
		/// <summary>
		/// Maps "session-start date" text to the detail row of that query; filled only from
		/// aggregated rows and recreated at the start of each Load call.
		/// </summary>
		private IDictionary<string, RunningQueryDetailRow> _QueryRow;
		/// <summary>
		/// Set only in the error path of Load and never cleared, so it can still hold an exception
		/// from an earlier failed call.
		/// </summary>
		public System.Exception RunningQueriesException { get; private set; }
		/// <summary>
		/// Chooses which reader column decides the top-level group a query falls into; fixed for
		/// the loader's lifetime.
		/// </summary>
		private RunningQueryGrouping _Grouping;

		/// <summary>
		/// The task handed to the base is the one Load later reports status for through this.Task.
		/// </summary>
		public RunningQueryLoader(RunningQueryGrouping Grouping) : base(TaskDefinition.RunningQueriesLoad)
		{
			_Grouping = Grouping;
		}
		/// <summary>
		/// Returns group rows keyed by QueryGroupKey, or null when there is no monitoring database,
		/// the thread is aborted or any exception occurs.
		/// </summary>
		public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
		{
			IDictionary<AbstractKey, Row> Result = new SortedList<AbstractKey, Row>();
			_QueryRow = new SortedList<string, RunningQueryDetailRow>();
			try
			{
				// Marked Running before anything can fail, so every exit below can move the task
				// to a final status.
				ExpectedTasks.Add(this.Task, ExpectedTasks.Status.Running);
				// Without a monitoring database name there is nothing to query, so this ends as
				// Aborted rather than Error.
				if (base.GetMonitoringDatabase(DbConnection) == null)
				{
					ExpectedTasks.SetStatus(this.Task, ExpectedTasks.Status.Aborted);
					return null;
				}
				using (IDbConnection Connection = DbConnection.GetConnection())
				using (IDbCommand Command = Connection.CreateCommand())
				{
					Command.CommandTimeout = this.Timeout;
					// The first statement moves the start back to the latest snapshot before
					// @StartDate, so a query last seen in that snapshot still shows. Example:
					// snapshots at 10:00 and 10:05 with StartDate 10:03 give 10:00; with no
					// earlier snapshot it stays at StartDate. An aggregated row ends at the next
					// larger LastFlashDate in its table, or now. A snapshot row gets its previous
					// snapshot of the same session and start as PrevFlashDate, or its start. A
					// blocking id of 0 becomes NULL. Doubling "]" keeps the database name inside
					// its brackets.
					Command.CommandText = string.Format(@"
/* If the query finished just before the requested TimeCursor, it may have been flashed only by the previous snapshot... so let's extend the timeframe to the previous snapshot */
DECLARE @ActualStartDate DATETIME2
SELECT @ActualStartDate = ISNULL(MAX(rq.FlashDate), @StartDate)
FROM [{0}].monitor.RunningQueriesHistory rq WITH (NOLOCK)
WHERE rq.FlashDate < @StartDate
;
SELECT
	rqa.StartDate,
	ISNULL(( SELECT MIN(next_rqa.LastFlashDate) FROM [{0}].monitor.RunningQueriesHistoryAggregated next_rqa WHERE next_rqa.LastFlashDate > rqa.LastFlashDate), GETDATE()) AS EndDate,
	rqa.LastFlashDate,
	rqa.SessionId,
	rqa.[Database],
	ISNULL(rqa.SqlQuery, ''),
	rqa.SqlCommand,
	rqa.CpuInSecond,
	rqa.ReadLogicalInMB,
	rqa.ReadPhysicalInMB,
	rqa.WritePhysicalInMB,
	rqa.NtUserName,
	rqa.HostName,
	rqa.ProgramName,
	rqa.ClientInterfaceName,
	rqa.ClientNetworkAddress,
	rqa.ClientNetworkPort,
	NULL AS WaitType,
	NULL AS BlockingSessionId,
	1 AS IsAggregated,
	NULL AS PrevFlashDate,
	rqa.MemoryGrantDop,
	rqa.MemoryGrantRequestTime,
	rqa.MemoryGrantGrantTime,
	rqa.MemoryGrantRequestedMemoryInMB,
	rqa.MemoryGrantGrantedMemoryInMB,
	rqa.MemoryGrantRequireMemoryInMB,
	rqa.MemoryGrantUsedMemoryInMB,
	rqa.MemoryGrantMaxUsedMemoryInMB,
	rqa.MemoryGrantQueryCost,
	rqa.MemoryGrantTimeoutInS,
	rqa.MemoryGrantWaitTimeInS,
	rqa.MemoryGrantIdealMemoryInMB,
	rqa.TempDbAllocationInMB
FROM [{0}].monitor.RunningQueriesHistoryAggregated rqa WITH (NOLOCK)
WHERE 1 = 1
AND rqa.StartDate <= @EndDate
AND rqa.LastFlashDate >= @ActualStartDate
UNION ALL
SELECT
	rq.StartDate,
	rq.FlashDate AS EndDate,
	rq.FlashDate,
	rq.SessionId,
	rq.[Database],
	ISNULL(rq.SqlQuery, ''),
	rq.SqlCommand,
	rq.CpuInSecond,
	rq.ReadLogicalInMB,
	rq.ReadPhysicalInMB,
	rq.WritePhysicalInMB,
	rq.NtUserName,
	rq.HostName,
	rq.ProgramName,
	rq.ClientInterfaceName,
	rq.ClientNetworkAddress,
	rq.ClientNetworkPort,
	rq.WaitType,
	NULLIF(rq.BlockingSessionId, 0) AS BlockingSessionId,
	0 AS IsAggregated,
	ISNULL(( SELECT MAX(prev_rq.FlashDate) FROM [{0}].monitor.RunningQueriesHistory prev_rq WHERE prev_rq.FlashDate < rq.FlashDate AND prev_rq.SessionId = rq.SessionId AND prev_rq.StartDate = rq.StartDate), rq.StartDate) AS PrevFlashDate,
	rq.MemoryGrantDop,
	rq.MemoryGrantRequestTime,
	rq.MemoryGrantGrantTime,
	rq.MemoryGrantRequestedMemoryInMB,
	rq.MemoryGrantGrantedMemoryInMB,
	rq.MemoryGrantRequireMemoryInMB,
	rq.MemoryGrantUsedMemoryInMB,
	rq.MemoryGrantMaxUsedMemoryInMB,
	rq.MemoryGrantQueryCost,
	rq.MemoryGrantTimeoutInS,
	rq.MemoryGrantWaitTimeInS,
	rq.MemoryGrantIdealMemoryInMB,
	rq.TempDbAllocationInMB
FROM [{0}].monitor.RunningQueriesHistory rq WITH (NOLOCK)
WHERE 1 = 1
AND rq.StartDate <= @EndDate
AND rq.FlashDate >= @ActualStartDate
ORDER BY IsAggregated DESC, StartDate ASC, SessionId ASC
", GetMonitoringDatabase(DbConnection).Replace("]", "]]"));
					// Together with @ActualStartDate these keep every row whose lifetime overlaps
					// the window: it started by EndDate and was last seen on or after the widened
					// start.
					Helper.AddParameter(Command, "StartDate", StartDate);
					Helper.AddParameter(Command, "EndDate", EndDate);
					// Rows come aggregated first, then by start date and session, so a detail row
					// is created from its aggregated row when one exists.
					using (IDataReader Reader = Command.ExecuteReader())
					{
						// Gives each graph item an Id that is unique within this Load; it is
						// bumped once per graph item actually added.
						long ItemCounter = 0;
						while (Reader.Read())
						{
							// Key decides both the group and part of every child key; Name is only
							// the display text.
							string Key; // RunningQueryDetailRow key
							string Name;
							switch (this._Grouping)
							{
								case RunningQueryGrouping.SessionId:
									// Zero-padding makes text order match numeric order, e.g.
									// session 57 gives key "000057" and name "Session 57".
									Key = Convert.ToInt32(Reader[3]).ToString("000000");
									Name = string.Format("Session {0}", Convert.ToInt32(Reader[3]));
									break;
								case RunningQueryGrouping.NtUserName:
									// A database NULL becomes an empty string here, so such rows
									// share one group with an empty name.
									Key = Name = Convert.ToString(Reader[11]);
									break;
								case RunningQueryGrouping.DatabaseName:
									Key = Name = Convert.ToString(Reader[4]);
									break;
								case RunningQueryGrouping.ProgramName:
									Key = Name = Convert.ToString(Reader[13]);
									break;
								default:
									// Any other grouping value puts every query into a single
									// "Unknown" group.
									Key = Name = "Unknown";
									break;
							}
							DateTime QueryStartDate = Convert.ToDateTime(Reader[0]);
							DateTime QueryEndDate = Convert.ToDateTime(Reader[1]);
							DateTime FlashDate = Convert.ToDateTime(Reader[2]);
							// Text key with second precision; graph items are keyed by it, so one
							// snapshot adds at most one point per graph row.
							string FlashDateKey = FlashDate.ToString("yyyy/MM/dd HH:mm:ss");
							int SessionId = Convert.ToInt32(Reader[3]);
							bool IsAggregated = Convert.ToBoolean(Reader[19]);
							// Aggregated rows select NULL here, which becomes DateTime.MinValue;
							// AddItem only uses it for snapshot rows.
							DateTime PrevFlashDate = Convert.IsDBNull(Reader[20]) ? DateTime.MinValue : Convert.ToDateTime(Reader[20]);
							QueryGroupKey GroupKey = new QueryGroupKey(Key);
							Row GroupRow;
							// The first reader row with a given key creates the group row; later
							// rows reuse it.
							if (!Result.TryGetValue(GroupKey, out GroupRow))
							{
								GroupRow = new RunningQueryGroupRow()
								{
									DbConnection = DbConnection,
									Key = GroupKey,
									RowType = GroupKey.RowType,
									Name = Name,
									Expanded = ExpandedMemory.Add(GroupKey, false),
									Parent = null,
									ParentKey = null,
									Enabled = true,
									GroupingValue = Key,
									PaintSubItems = false,
								};
								Result.Add(GroupKey, GroupRow);
							}
							// The group row collects the same items as the detail rows under it;
							// duplicate keys are dropped inside AddItem and its return value is
							// not needed here.
							AddItem(DbConnection, GroupRow, IsAggregated, QueryStartDate, QueryEndDate, FlashDate, PrevFlashDate, SessionId, Reader);
							// Start date is part of the key, so separate queries run by the same
							// session become separate detail rows.
							AbstractKey QueryKey = new QueryDetailKey(Key, QueryStartDate, SessionId);
							Row GridRow;
							if (!GroupRow.Children.TryGetValue(QueryKey, out GridRow))
							{
								// Name and end date come from the first row seen for this query,
								// which is the aggregated row when one exists. Example name: "57 -
								// 10:00:00 - 10:05:00 ".
								GridRow = new RunningQueryDetailRow()
									{
										DbConnection = DbConnection,
										Key = QueryKey,
										RowType = QueryKey.RowType,
										Name = string.Format("{2} - {0:HH:mm:ss} - {1:HH:mm:ss} ", QueryStartDate, QueryEndDate, SessionId),
										Expanded = ExpandedMemory.Add(QueryKey, false),
										Parent = GroupRow,
										ParentKey = GroupRow.Key,
										Enabled = true,
										StartDate = QueryStartDate,
										EndDate = QueryEndDate,
									};
								GroupRow.Children.Add(QueryKey, GridRow);
								// Only aggregated rows are recorded in _QueryRow, keyed by session
								// and query start.
								if (IsAggregated)
								{
									this._QueryRow.Add(string.Format("{0}-{1:yyyy/MM/dd HH:mm:ss}", SessionId, QueryStartDate), GridRow as RunningQueryDetailRow);
								}
							}
							// The same reader row is added again, this time to the detail row; a
							// null result means an item with this key already existed, and then no
							// graph points are added.
							RunningQueryItem NewItem = AddItem(DbConnection, GridRow, IsAggregated, QueryStartDate, QueryEndDate, FlashDate, PrevFlashDate, SessionId, Reader);
							// Add other members of the Query
							if (!IsAggregated && NewItem != null)
							{
								// Only snapshot rows feed the graphs. Each graph row is created
								// once per detail row, keyed by metric name, and then reused for
								// later snapshots.
								QueryPerfKey KeyForCpu = new QueryPerfKey(Key, QueryStartDate, SessionId, "Cpu Time");
								Row FormerRow;
								StackedAreaRow GraphRow;
								if (!GridRow.Children.TryGetValue(KeyForCpu, out FormerRow))
								{
									GraphRow = new StackedAreaRow()
									{
										DbConnection = DbConnection,
										Enabled = true,
										Key = KeyForCpu,
										Name = "Cpu Time",
										PaintSubItems = false,
										Parent = GridRow,
										ParentKey = QueryKey,
										RowType = KeyForCpu.RowType,
										Expanded = ExpandedMemory.Add(KeyForCpu, false),
										Legend = new Legend("Cpu Time", false, "s", 0, 0),
									};
									GraphRow.Legend.AddNewSeries("Cpu Time", new LegendSeriesSolidColor(Color.Blue));
									// Graph rows are drawn four times the starting height; the IO
									// and memory rows below use six.
									GraphRow.DisplayHeight *= 4;
									GridRow.Children.Add(KeyForCpu, GraphRow);
								} else {
									GraphRow = FormerRow as StackedAreaRow;
								}
								// A second row for the same snapshot second adds no point.
								if (!GraphRow.Items.ContainsKey(FlashDateKey))
								{
									GraphRow.Items.Add(FlashDateKey, new StackedAreaItem()
									{
										DbConnection = DbConnection,
										Start = NewItem.Start,
										End = NewItem.End,
										Duration = NewItem.Duration,
										Row = GraphRow,
										RunStatus = RunStatus.Success,
										Id = ItemCounter++,
										Legend = GraphRow.Legend,
										Values = new Dictionary<string, double> { { "Cpu Time", NewItem.CpuTime.TotalSeconds } },
									});
								}
								// Recomputed after every row, even when no point was added.
								GraphRow.SetLegendMaxValueFromDynamicValues();
								QueryPerfKey KeyForTempDbAllocation = new QueryPerfKey(Key, QueryStartDate, SessionId, "TempDb Allocation");
								Row T;
								StackedAreaRow GraphTempDb;
								if (!GridRow.Children.TryGetValue(KeyForTempDbAllocation, out T))
								{
									GraphTempDb = new StackedAreaRow()
									{
										DbConnection = DbConnection,
										Enabled = true,
										Key = KeyForTempDbAllocation,
										Name = "TempDb Allocation",
										PaintSubItems = false,
										Parent = GridRow,
										ParentKey = QueryKey,
										RowType = KeyForTempDbAllocation.RowType,
										Expanded = ExpandedMemory.Add(KeyForTempDbAllocation, false),
										Legend = new Legend("TempDb Allocation", false, "MB", 0, 0),
									};
									GraphTempDb.Legend.AddNewSeries("TempDb Allocation", new LegendSeriesSolidColor(Color.Orange));
									GraphTempDb.DisplayHeight *= 4;
									GridRow.Children.Add(KeyForTempDbAllocation, GraphTempDb);
								} else {
									GraphTempDb = T as StackedAreaRow;
								}
								if (!GraphTempDb.Items.ContainsKey(FlashDateKey))
								{
									GraphTempDb.Items.Add(FlashDateKey, new StackedAreaItem()
									{
										DbConnection = DbConnection,
										Start = NewItem.Start,
										End = NewItem.End,
										Duration = NewItem.Duration,
										Row = GraphTempDb,
										RunStatus = RunStatus.Success,
										Id = ItemCounter++,
										Legend = GraphTempDb.Legend,
										Values = new Dictionary<string, double> { { "TempDb Allocation", NewItem.TempDbAllocationInMB.HasValue ? NewItem.TempDbAllocationInMB.Value : 0 } },
									});
								}
								GraphTempDb.SetLegendMaxValueFromDynamicValues();
								QueryPerfKey KeyForIO = new QueryPerfKey(Key, QueryStartDate, SessionId, "IO");
								Row U;
								MirrorStackedAreaRow GraphIO;
								if (!GridRow.Children.TryGetValue(KeyForIO, out U))
								{
									// A mirror row plots physical reads in its upper legend and
									// physical writes in its lower legend.
									GraphIO = new MirrorStackedAreaRow()
									{
										DbConnection = DbConnection,
										Enabled = true,
										Key = KeyForIO,
										Name = "IO",
										PaintSubItems = false,
										Parent = GridRow,
										ParentKey = QueryKey,
										RowType = KeyForIO.RowType,
										Expanded = ExpandedMemory.Add(KeyForIO, false),
										LegendOverWater = new Legend("Read Physical", false, "MB", 0, 0),
										LegendUnderWater = new Legend("Write Physical", false, "MB", 0, 0)
									};
									GraphIO.LegendOverWater.AddNewSeries("Read Physical", new LegendSeriesSolidColor(Color.Violet));
									GraphIO.LegendUnderWater.AddNewSeries("Write Physical", new LegendSeriesSolidColor(Color.Maroon));
									GraphIO.DisplayHeight *= 6;
									GridRow.Children.Add(KeyForIO, GraphIO);
								} else {
									GraphIO = U as MirrorStackedAreaRow;
								}
								if (!GraphIO.Items.ContainsKey(FlashDateKey))
								{
									GraphIO.Items.Add(FlashDateKey, new MirrorStackedAreaItem()
									{
										DbConnection = DbConnection,
										Start = NewItem.Start,
										End = NewItem.End,
										Duration = NewItem.Duration,
										Row = GraphIO,
										RunStatus = RunStatus.Success,
										Id = ItemCounter++,
										LegendOverWater = GraphIO.LegendOverWater,
										LegendUnderWater = GraphIO.LegendUnderWater,
                                        ValuesOverWater = new Dictionary<string, double> { { "Read Physical", NewItem.ReadPhysicalInMB } },
                                        ValuesUnderWater = new Dictionary<string, double> { { "Write Physical", NewItem.WriteInMB } },
									});
								}
								GraphIO.SetLegendMaxValueFromDynamicValues(true);
								// The memory graph row is only created once a snapshot has both
								// used and granted values. Snapshots without them add no point, so
								// the fallbacks to 0 below never apply.
								if (NewItem.MemoryGrantUsedMemoryInMB.HasValue && NewItem.MemoryGrantGrantedMemoryInMB.HasValue)
								{
									QueryPerfKey KeyForMemoryGrant = new QueryPerfKey(Key, QueryStartDate, SessionId, "Memory Grant");
									Row V;
									MirrorStackedAreaRow GraphMemoryGrant;
									if (!GridRow.Children.TryGetValue(KeyForMemoryGrant, out V))
									{
										GraphMemoryGrant = new MirrorStackedAreaRow()
										{
											DbConnection = DbConnection,
											Enabled = true,
											Key = KeyForMemoryGrant,
											Name = "Memory Grant",
											PaintSubItems = false,
											Parent = GridRow,
											ParentKey = QueryKey,
											RowType = KeyForMemoryGrant.RowType,
											Expanded = ExpandedMemory.Add(KeyForMemoryGrant, false),
											LegendOverWater = new Legend("Memory Used", false, "MB", 0, 0),
											LegendUnderWater = new Legend("Memory Granted", false, "MB", 0, 0)
										};
										GraphMemoryGrant.LegendOverWater.AddNewSeries("Memory Used", new LegendSeriesSolidColor(Color.Violet));
										GraphMemoryGrant.LegendUnderWater.AddNewSeries("Memory Granted", new LegendSeriesSolidColor(Color.Maroon));
										GraphMemoryGrant.DisplayHeight *= 6;
										GridRow.Children.Add(KeyForMemoryGrant, GraphMemoryGrant);
									} else {
										GraphMemoryGrant = V as MirrorStackedAreaRow;
									}
									if (!GraphMemoryGrant.Items.ContainsKey(FlashDateKey))
									{
										GraphMemoryGrant.Items.Add(FlashDateKey, new MirrorStackedAreaItem()
																	       {
											DbConnection = DbConnection,
											Start = NewItem.Start,
											End = NewItem.End,
											Duration = NewItem.Duration,
											Row = GraphMemoryGrant,
											RunStatus = RunStatus.Success,
											Id = ItemCounter++,
											LegendOverWater = GraphMemoryGrant.LegendOverWater,
											LegendUnderWater = GraphMemoryGrant.LegendUnderWater,
											ValuesOverWater = new Dictionary<string, double> { { "Memory Used", NewItem.MemoryGrantUsedMemoryInMB.HasValue ? NewItem.MemoryGrantUsedMemoryInMB.Value : 0 } },
											ValuesUnderWater = new Dictionary<string, double> { { "Memory Granted", NewItem.MemoryGrantGrantedMemoryInMB.HasValue ? NewItem.MemoryGrantGrantedMemoryInMB.Value : 0 } },
										});
									}
									GraphMemoryGrant.SetLegendMaxValueFromDynamicValues(true);
								}
							}
						}
					}
				}
				// Done is set only after the whole reader has been consumed.
				ExpectedTasks.SetStatus(this.Task, ExpectedTasks.Status.Done);
				return Result;
			}
			catch (System.Threading.ThreadAbortException)
			{
				// An abort is reported as Aborted and its exception is not stored, unlike other
				// failures.
				ExpectedTasks.SetStatus(this.Task, ExpectedTasks.Status.Aborted);
				return null;
			}
			catch (System.Exception Exception)
			{
				// The partial result is discarded; callers read the cause from
				// RunningQueriesException.
				this.RunningQueriesException = Exception;
				ExpectedTasks.SetStatus(this.Task, ExpectedTasks.Status.Error);
				return null;
			}
		}
		
		/// <summary>
		/// Reads reader columns by position, which must match the order of the SELECT list.
		/// Aggregated rows span query start to end. Snapshot rows span the previous snapshot to
		/// this one. Example: a query started at 10:00 and seen at 10:05 and 10:10 yields
		/// 10:00–10:05 and 10:05–10:10. Duration is always the EndDate column minus the start, so a
		/// snapshot item carries the query's age at that snapshot.
		/// </summary>
		private RunningQueryItem AddItem(DatabaseConnection DbConnection, Row OwningRow, bool IsAggregated, DateTime QueryStartDate, DateTime QueryEndDate, DateTime FlashDate, DateTime PrevFlashDate, int SessionId, IDataReader Reader)
		{
			RunningQueryItem NewItem = new RunningQueryItem()
			{
				Start = IsAggregated ? QueryStartDate : PrevFlashDate,
				End = IsAggregated ? QueryEndDate : FlashDate,
				Duration = Convert.ToDateTime(Reader[1]) - Convert.ToDateTime(Reader[0]),
				Messages = new System.Collections.Generic.List<Message>(),
				LastFlashDate = FlashDate,
				SessionId = SessionId,
				DatabaseName = Convert.ToString(Reader[4]),
				SqlQuery = Convert.ToString(Reader[5]).Replace("\r\n", "\n").Replace("\n", "\r\n"),
				CpuTime = TimeSpan.FromSeconds(Convert.ToInt64(Reader[7])),
				ReadLogicalInMB = Convert.ToInt64(Reader[8]),
				ReadPhysicalInMB = Convert.ToInt64(Reader[9]),
				WriteInMB = Convert.ToInt64(Reader[10]),
				NtUserName = Convert.ToString(Reader[11]),
				Row = OwningRow,
				RunStatus = RunStatus.Success,
				// Grid Row for Query Detail
				Command = Convert.ToString(Reader[6]),
				HostName = Convert.ToString(Reader[12]),
				ProgramName = Convert.ToString(Reader[13]),
				ClientInterfaceName = Convert.ToString(Reader[14]),
				ClientNetworkAddress = Convert.ToString(Reader[15]),
				ClientNetworkPort = Convert.ToString(Reader[16]),
				WaitType = Convert.ToString(Reader[17]),
				BlockingSessionId = Convert.IsDBNull(Reader[18]) ? new int?() : Convert.ToInt32(Reader[18]),
				IsAggregated = IsAggregated,
				DbConnection = DbConnection,
				KeyStr = string.Format("{0} - {2} - {1:yyyy/MM/dd HH:mm:ss}", IsAggregated ? 0 : 1, IsAggregated ? QueryStartDate : PrevFlashDate, SessionId),
				// Specific columns for memory grant
				MemoryGrantDop = Convert.IsDBNull(Reader[21]) ? new int?() : Convert.ToInt32(Reader[21]),
				MemoryGrantRequestTime = Convert.IsDBNull(Reader[22]) ? new DateTime?() : Convert.ToDateTime(Reader[22]),
				MemoryGrantGrantTime = Convert.IsDBNull(Reader[23]) ? new DateTime?() : Convert.ToDateTime(Reader[23]),
				MemoryGrantRequestedMemoryInMB = Convert.IsDBNull(Reader[24]) ? new long?() : Convert.ToInt64(Reader[24]),
				MemoryGrantGrantedMemoryInMB = Convert.IsDBNull(Reader[25]) ? new long?(): Convert.ToInt64(Reader[25]),
				MemoryGrantRequireMemoryInMB = Convert.IsDBNull(Reader[26]) ? new long?() : Convert.ToInt64(Reader[26]),
				MemoryGrantUsedMemoryInMB = Convert.IsDBNull(Reader[27]) ? new long?() : Convert.ToInt64(Reader[27]),
				MemoryGrantMaxUsedMemoryInMB = Convert.IsDBNull(Reader[28]) ? new long?() : Convert.ToInt64(Reader[28]),
				MemoryGrantQueryCost = Convert.IsDBNull(Reader[29]) ? new double?() : Convert.ToDouble(Reader[29]),
				MemoryGrantTimeout = Convert.IsDBNull(Reader[30]) ? new TimeSpan?() : TimeSpan.FromSeconds(Convert.ToInt64(Reader[30])),
				MemoryGrantWaitTime = Convert.IsDBNull(Reader[31]) ? new TimeSpan?() : TimeSpan.FromSeconds(Convert.ToInt64(Reader[31])),
				MemoryGrantIdealMemoryInMB = Convert.IsDBNull(Reader[32]) ? new long?() : Convert.ToInt64(Reader[32]),
				// Specific columns for TempDb usage
				TempDbAllocationInMB = Convert.IsDBNull(Reader[33]) ? new long?() : Convert.ToInt64(Reader[33]),
			};
			// Let's return the resulting object
			if (!OwningRow.Items.ContainsKey(NewItem.KeyStr))
			{
				// A null return tells the caller the key already existed, so it should skip work
				// for this row.
				OwningRow.Items.Add(NewItem.KeyStr, NewItem);
				return NewItem;
			}
			return null;
		}
	}
}
