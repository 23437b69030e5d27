/*
 * Polls a monitoring database for the queries running right now, keeps a history of those polls,
 * and turns it into chart rows for CPU, IO, tempdb, memory grants, blocking and wait types. Load
 * prunes polls older than the requested start, reads one new poll, links each query to its entry
 * in the previous poll, then calls PivotQueries. PivotQueries rebuilds every row from the whole
 * retained history on each call. The poll history is shared state: it doubles as the lock object
 * for Load and GetQuery, and it can be written to XML and read back through the XML constructor.
 */
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Xml;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
	public class LiveQueryMonitorLoader : AbstractLoader
	{
		/// <summary>
		/// Base height factor for each chart row; the two mirror rows use twice this value.
		/// </summary>
		public int DisplayHeight = 6;
		private static Bitmap IconSqlMemoryCpu = Resources.Resources.SqlMemoryCpu;
		private static Bitmap IconIO = Resources.Resources.IO;
		private static Bitmap IconDiskSpace = Resources.Resources.DiskSpace;
		private static Bitmap IconSqlMemoryGrant = Resources.Resources.SqlMemoryGrant;
		private static Bitmap IconStatusWarning = Resources.Resources.StatusWarning;

		/// <summary>
		/// Set by Load when a poll or the pivot throws a non-abort exception, so the caller can
		/// show why Load returned null.
		/// </summary>
		public Exception RunningQueriesException;
		/// <summary>
		/// Poll time mapped to session id mapped to that session's query at that poll; sorted by
		/// poll time so the oldest and newest polls are First() and Last().
		/// </summary>
		private IDictionary<DateTime, IDictionary<int, RunningQueryItem>> _Queries;

		public LiveQueryMonitorLoader() :
			base(null)
		{
			// A SortedList is needed here: the pruning in Load assumes the keys come back in
			// ascending date order.
			_Queries = new SortedList<DateTime, IDictionary<int, RunningQueryItem>>();
        }

		public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
		{
			// Serializes Load with GetQuery, because both read and change the same poll history.
			lock (_Queries)
			{
				try
				{
					if (GetMonitoringDatabase(DbConnection) != null)
					{
						// Local time of this poll; it becomes the history key, each item's
						// LastFlashDate and the end of its interval.
						DateTime flashDate = DateTime.Now;
						IDictionary<int, RunningQueryItem> previousRunningQueryItems;
						IDictionary<int, RunningQueryItem> thisRunningQueryItems;

						// The SortedList keeps poll dates in ascending order, so the oldest poll
						// is always First(). Older polls are dropped until the first one falls
						// inside the requested window, or none is left.
						if (_Queries.Count > 0)
						{
							bool removed;
							do
							{
								DateTime first = _Queries.Keys.First();
								if (first < StartDate)
								{
									_Queries.Remove(first);
									removed = true;
								}
								else
									removed = false;
							}
							while (removed && _Queries.Count > 0);
						}

						// The newest remaining poll supplies the previous state used to turn
						// cumulative counters into rates; with no history, every query in this
						// poll starts unlinked.
						if (_Queries.Count > 0)
						{
							DateTime lastFlashDate = _Queries.Keys.Last();
							previousRunningQueryItems = _Queries[lastFlashDate];
						}
						else
							previousRunningQueryItems = new Dictionary<int, RunningQueryItem>();
						thisRunningQueryItems = new SortedList<int, RunningQueryItem>();
						// The poll is registered before the database is read, so if the read
						// throws, an empty poll stays in the history.
						_Queries.Add(flashDate, thisRunningQueryItems);

						using (IDbConnection sqlConnection = DbConnection.GetConnection())
						{
							using (IDbCommand command = sqlConnection.CreateCommand())
							{
								command.CommandTimeout = Timeout;
								// Closing brackets in the database name are doubled so that the
								// name stays inside the bracketed identifier. NULLIF turns a
								// blocking session of 0 into NULL, which GetItem reads as no
								// blocker.
								command.CommandText = string.Format(@"
SELECT
	rq.StartDate,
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
FROM [{0}].monitor.RunningQueriesNoPlan rq WITH (NOLOCK)
ORDER BY StartDate ASC, SessionId ASC
", GetMonitoringDatabase(DbConnection).Replace("]", "]]"));
								using (IDataReader reader = command.ExecuteReader())
								{
									while (reader.Read())
									{
										RunningQueryItem thisRunningQueryItem = GetItem(DbConnection, flashDate, reader);
										RunningQueryItem previousRunningQueryItem;
										// A session is treated as the same query only when its
										// start time is unchanged; if a session id is reused for a
										// new query, the start differs, no link is made and its
										// rates show as zero.
										if (previousRunningQueryItems.TryGetValue(thisRunningQueryItem.SessionId, out previousRunningQueryItem) &&
											(previousRunningQueryItem.Start == thisRunningQueryItem.Start))
										{
											previousRunningQueryItem.NextRunningQueryItem = thisRunningQueryItem;
											thisRunningQueryItem.PreviousRunningQueryItem = previousRunningQueryItem;
											// Extends the earlier item's end to this poll, so the
											// previous sample covers the time up to now.
											previousRunningQueryItem.End = thisRunningQueryItem.LastFlashDate;
										}
										// If the reader returns a session twice in one poll, only
										// the first row is stored, although each row is still
										// linked above.
										if (!thisRunningQueryItems.ContainsKey(thisRunningQueryItem.SessionId))
											thisRunningQueryItems.Add(thisRunningQueryItem.SessionId, thisRunningQueryItem);
									}
								}
							}
						}
					}
					else
						return null;
					// Reached only after a successful read; the pivot runs over every retained
					// poll, not just the new one.
					return PivotQueries(DbConnection, ExpandedMemory, StartDate, EndDate);
				}
				catch (ThreadAbortException)
				{
					// A thread abort returns null without recording an exception.
					return null;
				}
				catch (Exception e)
				{
					RunningQueriesException = e;
					return null;
				}
			}
		}

		/// <summary>
		/// Maps one reader row to an item by column position, so the order of these indexes must
		/// match the SELECT list in Load.
		/// </summary>
		private RunningQueryItem GetItem(DatabaseConnection DbConnection, DateTime FlashDate, IDataReader Reader)
		{
			DateTime start = Convert.ToDateTime(Reader[0]);
			// Clamps the end so the duration is never negative: if the poll time is earlier than
			// the query start, the end equals the start and the duration is zero.
			DateTime end = FlashDate > start ? FlashDate : start;
			// Columns that are NULL in the database become null nullable values instead of
			// throwing in Convert.
			RunningQueryItem result = new RunningQueryItem
			{
				Start = start,
				End = end,
				Duration = end - start,
				Messages = new List<Message>(),
				LastFlashDate = FlashDate,
				SessionId = Convert.ToInt32(Reader[1]),
				DatabaseName = Convert.ToString(Reader[2]),
				SqlQuery = Convert.ToString(Reader[3]).Replace("\r\n", "\n").Replace("\n", "\r\n"),
				CpuTime = TimeSpan.FromSeconds(Convert.ToInt64(Reader[5])),
				ReadLogicalInMB = Convert.ToInt64(Reader[6]),
				ReadPhysicalInMB = Convert.ToInt64(Reader[7]),
				WriteInMB = Convert.ToInt64(Reader[8]),
				NtUserName = Convert.ToString(Reader[9]),
				Row = null,
				RunStatus = RunStatus.Success,
				Command = Convert.ToString(Reader[4]),
				HostName = Convert.ToString(Reader[10]),
				ProgramName = Convert.ToString(Reader[11]),
				ClientInterfaceName = Convert.ToString(Reader[12]),
				ClientNetworkAddress = Convert.ToString(Reader[13]),
				ClientNetworkPort = Convert.ToString(Reader[14]),
				WaitType = Convert.ToString(Reader[15]),
				BlockingSessionId = Convert.IsDBNull(Reader[16]) ? null : new int?(Convert.ToInt32(Reader[16])),
				DbConnection = DbConnection,
				KeyStr = string.Format("{0} - {1:yyyy/MM/dd HH:mm:ss}", Convert.ToInt32(Reader[1]), FlashDate),

				MemoryGrantDop = Convert.IsDBNull(Reader[17]) ? null : new int?(Convert.ToInt32(Reader[17])),
				MemoryGrantRequestTime = Convert.IsDBNull(Reader[18]) ? null : new DateTime?(Convert.ToDateTime(Reader[18])),
				MemoryGrantGrantTime = Convert.IsDBNull(Reader[19]) ? null : new DateTime?(Convert.ToDateTime(Reader[19])),
				MemoryGrantRequestedMemoryInMB = Convert.IsDBNull(Reader[20]) ? (long?)null : Convert.ToInt64(Reader[20]),
				MemoryGrantGrantedMemoryInMB = Convert.IsDBNull(Reader[21]) ? (long?)null : Convert.ToInt64(Reader[21]),
				MemoryGrantRequireMemoryInMB = Convert.IsDBNull(Reader[22]) ? (long?)null : Convert.ToInt64(Reader[22]),
				MemoryGrantUsedMemoryInMB = Convert.IsDBNull(Reader[23]) ? (long?)null : Convert.ToInt64(Reader[23]),
				MemoryGrantMaxUsedMemoryInMB = Convert.IsDBNull(Reader[24]) ? (long?)null : Convert.ToInt64(Reader[24]),
				MemoryGrantQueryCost = Convert.IsDBNull(Reader[25]) ? (double?)null : Convert.ToDouble(Reader[25]),
				MemoryGrantTimeout = Convert.IsDBNull(Reader[26]) ? (TimeSpan?)null : TimeSpan.FromSeconds(Convert.ToInt64(Reader[26])),
				MemoryGrantWaitTime = Convert.IsDBNull(Reader[27]) ? (TimeSpan?)null : TimeSpan.FromSeconds(Convert.ToInt64(Reader[27])),
				MemoryGrantIdealMemoryInMB = Convert.IsDBNull(Reader[28]) ? (long?)null : Convert.ToInt64(Reader[28]),
				TempDbAllocationInMB = Convert.IsDBNull(Reader[29]) ? (long?)null : Convert.ToInt64(Reader[29])
			};
			return result;
		}

		/// <summary>
		/// Builds nine rows, fills them with one bucket per poll time, then sets each row's legend
		/// maximum from the data.
		/// </summary>
		private IDictionary<AbstractKey, Row> PivotQueries(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, DateTime StartDate, DateTime EndDate)
		{
			// A single counter shared across all rows; each added value increments it, and new
			// buckets take its current value as their Id.
			long cpt = 0;
			IDictionary<AbstractKey, Row> result = new Dictionary<AbstractKey, Row>();

			StackedAreaRow cpuRow = CreateStackedAreaRow(DbConnection, ExpandedMemory, new LiveQueryMonitorKey(string.Empty, "Cpu"), "core", DisplayHeight, true, result, IconSqlMemoryCpu);
			StackedAreaRow ioReadLogRow = CreateStackedAreaRow(DbConnection, ExpandedMemory, new LiveQueryMonitorKey(string.Empty, "IO - Logical Read"), "MB/s", DisplayHeight, false, result, IconIO);
			StackedAreaRow ioReadPhyRow = CreateStackedAreaRow(DbConnection, ExpandedMemory, new LiveQueryMonitorKey(string.Empty, "IO - Physical Read"), "MB/s", DisplayHeight, false, result, IconIO);
			StackedAreaRow ioWriteRow = CreateStackedAreaRow(DbConnection, ExpandedMemory, new LiveQueryMonitorKey(string.Empty, "IO - Write"), "MB/s", DisplayHeight, false, result, IconIO);
			StackedAreaRow tempdbRow = CreateStackedAreaRow(DbConnection, ExpandedMemory, new LiveQueryMonitorKey(string.Empty, "TempDb Allocation"), "MB", DisplayHeight, false, result, IconDiskSpace);

			MirrorStackedAreaRow memoryGrantedUsedRow = CreateMirrorStackedAreaRow(DbConnection, ExpandedMemory, new LiveQueryMonitorKey(string.Empty, "Memory Grant"), "MB", "MB", DisplayHeight * 2, "Used", "Granted", result, IconSqlMemoryGrant);
			StackedAreaRow memoryGrantedQueryCostRow = CreateStackedAreaRow(DbConnection, ExpandedMemory, new LiveQueryMonitorKey(string.Empty, "Query Cost"), "s", DisplayHeight, false, result, IconSqlMemoryGrant);

			MirrorStackedAreaRow blockingRow = CreateMirrorStackedAreaRow(DbConnection, ExpandedMemory, new LiveQueryMonitorKey(string.Empty, "Blocked Queries"), null, null, DisplayHeight * 2, "Nb Query Blocked", "Nb Blocking Query", result, IconStatusWarning);

			StackedAreaRow waitTypeRow = CreateStackedAreaRow(DbConnection, ExpandedMemory, new LiveQueryMonitorKey(string.Empty, "Wait Types"), "queries", DisplayHeight, false, result, IconStatusWarning);

			// Rates compare each item with its linked previous poll: CPU going from 10 s to 16 s
			// over a 5 s gap gives (16 - 10) / 5 = 1.2 cores. Items without a link contribute 0.
			foreach (KeyValuePair<DateTime, IDictionary<int, RunningQueryItem>> perFlashDateItems in _Queries)
			{
				foreach (RunningQueryItem i in perFlashDateItems.Value.Values)
				{
					string lastFlashDateStr = i.LastFlashDate.ToString("yyyy/MM/dd HH:mm:ss");
					string sessionIdStr = i.SessionId.ToString();
					// The session id minus 50 is passed as the series id that picks the series
					// colour.
					AddStackAreaItem(DbConnection, lastFlashDateStr, i.SessionId - 50, sessionIdStr, cpuRow, ref cpt, i,
						i.PreviousRunningQueryItem == null ? 0 : (i.CpuTime.TotalSeconds - i.PreviousRunningQueryItem.CpuTime.TotalSeconds) / (i.LastFlashDate - i.PreviousRunningQueryItem.LastFlashDate).TotalSeconds);
					AddStackAreaItem(DbConnection, lastFlashDateStr, i.SessionId - 50, sessionIdStr, ioReadLogRow, ref cpt, i,
						i.PreviousRunningQueryItem == null ? 0 : (i.ReadLogicalInMB - i.PreviousRunningQueryItem.ReadLogicalInMB) / (i.LastFlashDate - i.PreviousRunningQueryItem.LastFlashDate).TotalSeconds);
					AddStackAreaItem(DbConnection, lastFlashDateStr, i.SessionId - 50, sessionIdStr, ioReadPhyRow, ref cpt, i,
						i.PreviousRunningQueryItem == null ? 0 : (i.ReadPhysicalInMB - i.PreviousRunningQueryItem.ReadPhysicalInMB) / (i.LastFlashDate - i.PreviousRunningQueryItem.LastFlashDate).TotalSeconds);
					AddStackAreaItem(DbConnection, lastFlashDateStr, i.SessionId - 50, sessionIdStr, ioWriteRow, ref cpt, i,
						i.PreviousRunningQueryItem == null ? 0 : (i.WriteInMB - i.PreviousRunningQueryItem.WriteInMB) / (i.LastFlashDate - i.PreviousRunningQueryItem.LastFlashDate).TotalSeconds);
					// TempDb and query cost are plotted as sampled values rather than rates, with
					// missing values taken as 0.
					AddStackAreaItem(DbConnection, lastFlashDateStr, i.SessionId - 50, sessionIdStr, tempdbRow, ref cpt, i, i.TempDbAllocationInMB.HasValue ? i.TempDbAllocationInMB.Value : 0);

					AddMirrorStackAreaItem(DbConnection, lastFlashDateStr, sessionIdStr, memoryGrantedUsedRow, ref cpt, i,
						i.MemoryGrantUsedMemoryInMB.HasValue ? i.MemoryGrantUsedMemoryInMB.Value : 0,
						i.MemoryGrantGrantedMemoryInMB.HasValue ? i.MemoryGrantGrantedMemoryInMB.Value : 0);
					AddStackAreaItem(DbConnection, lastFlashDateStr, i.SessionId - 50, sessionIdStr, memoryGrantedQueryCostRow, ref cpt, i, i.MemoryGrantQueryCost.HasValue ? i.MemoryGrantQueryCost.Value : 0);

					// The upper half gets 1 for every blocked query; the lower half starts at 0
					// and is filled by the second pass below.
					AddMirrorStackAreaItem(DbConnection, lastFlashDateStr, sessionIdStr, blockingRow, ref cpt, i,
						i.BlockingSessionId.HasValue ? 1 : 0,
						0);

					// Series are wait type names with a value of 1 each, so a bucket counts how
					// many queries share each wait type.
					if (!string.IsNullOrEmpty(i.WaitType))
						AddStackAreaItem(DbConnection, lastFlashDateStr, i.WaitType.GetHashCode() % 100, i.WaitType, waitTypeRow, ref cpt, i, 1);
				}
				// Runs after the whole poll has been added, so every running session already has a
				// lower-half entry at this poll time.
				foreach (RunningQueryItem i in perFlashDateItems.Value.Values)
				{
					if (i.BlockingSessionId.HasValue && (i.BlockingSessionId > 0))
					{
						string lastFlashDateStr = i.LastFlashDate.ToString("yyyy/MM/dd HH:mm:ss");
						string sessionIdStr = i.BlockingSessionId.Value.ToString();
						Item barOfBlockingRow;
						if (blockingRow.Items.TryGetValue(lastFlashDateStr, out barOfBlockingRow))
						{
							MirrorStackedAreaItem barOfBlockingRowMirror = barOfBlockingRow as MirrorStackedAreaItem;
							double valueUnder;
							// A blocker is counted only if it is itself one of the running queries
							// in that poll. If session 60 is blocked by 55 and 55 is in the poll,
							// 55's lower value goes up by 1.
							if (barOfBlockingRowMirror.ValuesUnderWater.TryGetValue(sessionIdStr, out valueUnder))
							{
								barOfBlockingRowMirror.ValuesUnderWater[sessionIdStr] = valueUnder + 1;
							}
						}
					}
				}
			}

			// Row types are checked so that each row calls its own form of the legend-maximum
			// update, with mirror rows passing true.
			foreach (Row r in result.Values)
			{
				if (r is StackedAreaRow)
					((r as StackedAreaRow)).SetLegendMaxValueFromDynamicValues();
				else if (r is MirrorStackedAreaRow)
					((r as MirrorStackedAreaRow)).SetLegendMaxValueFromDynamicValues(true);
			}

			return result;
		}

		/// <summary>
		/// Adds one session's upper and lower values to the row's bucket for the given poll time,
		/// creating the bucket the first time that time is seen.
		/// </summary>
		private void AddMirrorStackAreaItem(DatabaseConnection DbConnection, string LastFlashDateStr, string SessionIdStr, MirrorStackedAreaRow TheRow, ref long Cpt, RunningQueryItem Item, double ValueOver, double ValueUnder)
		{
			Item theItem;
			MirrorStackedAreaItem theItemStack;
			if (!TheRow.Items.TryGetValue(LastFlashDateStr, out theItem))
			{
				theItem = theItemStack = new MirrorStackedAreaItem
				{
					DbConnection = DbConnection,
					LegendOverWater = TheRow.LegendOverWater,
					LegendUnderWater = TheRow.LegendUnderWater,
					Id = Cpt,
					Row = TheRow,
					Start = Item.PreviousRunningQueryItem == null ? Item.LastFlashDate : Item.PreviousRunningQueryItem.LastFlashDate,
					End = Item.LastFlashDate,
					Duration = Item.Duration,
					RunStatus = Item.RunStatus,
				};
				TheRow.Items.Add(LastFlashDateStr, theItem);
			}
			else
				theItemStack = theItem as MirrorStackedAreaItem;

			// Widens an existing bucket back to the earliest previous poll among the sessions
			// added to it.
			if ((Item.PreviousRunningQueryItem != null) && (theItemStack.Start > Item.PreviousRunningQueryItem.LastFlashDate))
				theItemStack.Start = Item.PreviousRunningQueryItem.LastFlashDate;

			// Dictionary Add throws on a repeated session in the same bucket, so each session may
			// appear only once per poll time.
			theItemStack.ValuesOverWater.Add(SessionIdStr, ValueOver);
			theItemStack.ValuesUnderWater.Add(SessionIdStr, ValueUnder);

			TheRow.LegendOverWater.AddNewSeries(SessionIdStr, LegendSeriesSolidColor.GetNextColor(Item.SessionId - 50));
			TheRow.LegendUnderWater.AddNewSeries(SessionIdStr, LegendSeriesSolidColor.GetNextColor(Item.SessionId - 50));

			Cpt++;
		}

		/// <summary>
		/// Same bucketing as the mirror version, but values with the same series name in one bucket
		/// are summed. This is what lets wait-type counts accumulate.
		/// </summary>
		private void AddStackAreaItem(DatabaseConnection DbConnection, string LastFlashDateStr, int SeriesId, string SeriesName, StackedAreaRow TheRow, ref long Cpt, RunningQueryItem Item, double Value)
		{
			Item theItem;
			StackedAreaItem theItemStack;
			if (!TheRow.Items.TryGetValue(LastFlashDateStr, out theItem))
			{
				theItem = theItemStack = new StackedAreaItem
				{
					DbConnection = DbConnection,
					Legend = TheRow.Legend,
					Id = Cpt,
					Row = TheRow,
					Start = Item.PreviousRunningQueryItem == null ? Item.LastFlashDate : Item.PreviousRunningQueryItem.LastFlashDate,
					End = Item.LastFlashDate,
					Duration = Item.Duration,
					RunStatus = Item.RunStatus,
				};
				TheRow.Items.Add(LastFlashDateStr, theItem);
			}
			else
				theItemStack = theItem as StackedAreaItem;

			if ((Item.PreviousRunningQueryItem != null) && (theItemStack.Start > Item.PreviousRunningQueryItem.LastFlashDate))
				theItemStack.Start = Item.PreviousRunningQueryItem.LastFlashDate;

			double originalValue;
			if (theItemStack.Values.TryGetValue(SeriesName, out originalValue))
				theItemStack.Values[SeriesName] = originalValue + Value;
			else
			{
				// A series is registered in the row's legend when it first appears in a bucket.
				theItemStack.Values.Add(SeriesName, Value);
				TheRow.Legend.AddNewSeries(SeriesName, LegendSeriesSolidColor.GetNextColor(SeriesId));
			}

			Cpt++;
		}

		/// <summary>
		/// Creates a row with a fresh legend, registers it in the result under its key and returns
		/// it so values can be added.
		/// </summary>
		private StackedAreaRow CreateStackedAreaRow(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, LiveQueryMonitorKey Key, string Unit, int HeightFactor, bool IncludeDecimals, IDictionary<AbstractKey, Row> ResultRows, Image IconImage)
		{
			var result = new StackedAreaRow
			{
				DbConnection = DbConnection,
				Enabled = true,
				Expanded = ExpandedMemory.Add(Key, true),
				IconImage = IconImage,
				Key = Key,
				Name = Key.IndicatorName,
				Parent = null,
				ParentKey = null,
				SortSeriesInSummary = true,
				RowType = Key.RowType,

				Legend = new Legend(Key.IndicatorName, IncludeDecimals, Unit, 0, 0),
			};
			// Scales the row's own default height rather than replacing it.
			result.DisplayHeight *= HeightFactor;
			// Result keys must be distinct; each row here gets its own indicator name.
			ResultRows.Add(result.Key, result);

			return result;
		}

		/// <summary>
		/// Like CreateStackedAreaRow, but with separate legends and units for the values above and
		/// below the axis.
		/// </summary>
		private MirrorStackedAreaRow CreateMirrorStackedAreaRow(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, LiveQueryMonitorKey Key, string UnitOver, string UnitUnder, int HeightFactor, string IndicatorNameOver, string IndicatorNameUnder, IDictionary<AbstractKey, Row> ResultRows, Image IconImage)
		{
			MirrorStackedAreaRow result = new MirrorStackedAreaRow
			{
				DbConnection = DbConnection,
				Enabled = true,
				Expanded = ExpandedMemory.Add(Key, true),
				IconImage = IconImage,
				Key = Key,
				Name = Key.IndicatorName,
				Parent = null,
				ParentKey = null,
				RowType = Key.RowType,

				LegendOverWater = new Legend(IndicatorNameOver, false, UnitOver, 0, 0),
				LegendUnderWater = new Legend(IndicatorNameUnder, false, UnitUnder, 0, 0),
			};
			result.DisplayHeight *= HeightFactor;
			ResultRows.Add(result.Key, result);

			return result;
		}

		/// <summary>
		/// Needs the exact poll time used as the history key, including milliseconds, such as an
		/// item's LastFlashDate. Returns null if either the poll or the session is missing.
		/// </summary>
		public RunningQueryItem GetQuery(DateTime FlashDate, int SessionId)
		{
            lock (_Queries)
            {
                IDictionary<int, RunningQueryItem> forFlashDate;
                if (!_Queries.TryGetValue(FlashDate, out forFlashDate))
                    return null;
                RunningQueryItem found;
                if (!forFlashDate.TryGetValue(SessionId, out found))
                    return null;
                return found;
            }
		}

        /// <summary>
        /// Writes the display height, one SqlStatement element per distinct query text, and one
        /// Flash element per poll holding its items.
        /// </summary>
        public override XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
        {
            XmlNode result = Doc.CreateNode(XmlNodeType.Element, "LiveQueryMonitorLoader", null);
            ParentNode.AppendChild(result);

            result.Attributes.Append(Doc.CreateAttribute("DisplayHeight")).Value = DisplayHeight.ToString();

            // Deduplicates SQL text: each distinct non-empty text gets the next id in first-seen
            // order, 0, 1, 2, and the dictionary is passed to each item's SaveToXml.
            IDictionary<string, int> dicSqlOptimization = new Dictionary<string, int>();
            foreach (var i in _Queries)
                foreach (var j in i.Value)
                    if (!string.IsNullOrEmpty(j.Value.SqlQuery) && !dicSqlOptimization.ContainsKey(j.Value.SqlQuery))
                    {
                        int id = dicSqlOptimization.Count;
                        dicSqlOptimization.Add(j.Value.SqlQuery, id);

                        // Statements are written before any Flash element, so when the XML
                        // constructor reaches the Flash nodes, its dictionary already holds every
                        // statement.
                        XmlNode sqlStatement = Doc.CreateNode(XmlNodeType.Element, "SqlStatement", null);
                        result.AppendChild(sqlStatement);
                        sqlStatement.Attributes.Append(Doc.CreateAttribute("Id")).Value = id.ToString();
                        sqlStatement.Attributes.Append(Doc.CreateAttribute("Sql")).Value = j.Value.SqlQuery;
                    }

            foreach (var i in _Queries)
            {
                XmlNode flash = Doc.CreateNode(XmlNodeType.Element, "Flash", null);
                result.AppendChild(flash);
                // Milliseconds and the invariant culture keep the key exact, so ParseExact in the
                // XML constructor restores the same DateTime and GetQuery still matches it.
                flash.Attributes.Append(Doc.CreateAttribute("Date")).Value = i.Key.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

                foreach (KeyValuePair<int, RunningQueryItem> j in i.Value)
                    j.Value.SaveToXml(Doc, flash, dicSqlOptimization);
            }
            return result;

        }
        /// <summary>
        /// Rebuilds the poll history from an element written by SaveToXml. An unexpected node name
        /// or a missing attribute throws.
        /// </summary>
        public LiveQueryMonitorLoader(XmlNode Node) :
            base(null)
        {
            if (Node.Name != "LiveQueryMonitorLoader")
                throw new XmlException(string.Format("Expected LiveQueryMonitorLoader, read {0}", Node.Name));

            _Queries = new SortedList<DateTime, IDictionary<int, RunningQueryItem>>();
            DisplayHeight = int.Parse(Node.Attributes["DisplayHeight"].Value);

            IDictionary<int, string> dicSqlOptimization = new Dictionary<int, string>();
            foreach (XmlNode i in Node.ChildNodes)
                if (i.Name == "SqlStatement")
                {
                    // A repeated statement id throws here.
                    dicSqlOptimization.Add(
                        int.Parse(i.Attributes["Id"].Value),
                        i.Attributes["Sql"].Value);
                }
                else if (i.Name == "Flash")
                {
                    DateTime flash = DateTime.ParseExact(i.Attributes["Date"].Value, "yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                    IDictionary<int, RunningQueryItem> di = new SortedList<int, RunningQueryItem>();
                    // Polls are added in document order, and the sorted list orders them by date;
                    // a repeated date throws.
                    _Queries.Add(flash, di);
                    foreach (XmlNode j in i.ChildNodes)
                        if (j.Name == "RunningQueryItem")
                        {
                            RunningQueryItem queryItem = new RunningQueryItem(j, dicSqlOptimization);
                            // Items are keyed by their session id, so two items with the same
                            // session under one Flash throw.
                            di.Add(queryItem.SessionId, queryItem);
                        }
                        else
                            throw new XmlException(string.Format("Did not expect {0} under Flash", j.Name));
                }
                else
                    throw new XmlException(string.Format("Did not expect {0} under LiveQueryMonitorLoader", i.Name));

        }
    }
}
