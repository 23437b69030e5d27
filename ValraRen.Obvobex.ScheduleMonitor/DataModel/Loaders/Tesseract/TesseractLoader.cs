/*
 * Reads Tesseract test-run results from SQL Server for a date window and builds a tree of Rows for
 * the schedule monitor. The tree has one header row, one row per batch name, and nested category
 * and test rows under each batch. Load stores its arguments, probes the results table, then runs
 * one SQL batch. That batch first aggregates category timings into a temp table, then returns
 * tests and categories together, sorted so a parent path comes before its children. Each reader
 * row adds or reuses Rows and start-time-keyed Items, and test statuses flow up to the batch and
 * header items.
 */
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.Resources;
using ValraRen.Obvobex.ScheduleMonitor;
using System;
using System.Collections.Generic;
using System.Threading;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.Tesseract
{
    /// <summary>
    /// Each Load call rebuilds HeaderRow from scratch, so rows from the previous call are not kept.
    /// </summary>
    public class TesseractLoader : AbstractLoader
    {
		/// <summary>
		/// Static, so all loader instances share these images; header and batch rows use
		/// _ImageHeader, and test and category rows use the other two.
		/// </summary>
		private static System.Drawing.Image _ImageCategory = Resources.Resources.TesseractCategory;
		private static System.Drawing.Image _ImageTest = Resources.Resources.TesseractTest;
		private static System.Drawing.Image _ImageHeader = Resources.Resources.TesseractHeader;


		/// <summary>
		/// Overwritten at the start of every Load and used only while that call builds rows.
		/// </summary>
		private DatabaseConnection _DbConnection;
		private ExpandedMemory _ExpandedMemory;

		private DateTime _StartDate;
		private DateTime _EndDate;
		private ExpectedTasks _ExpectedTasks;

		/// <summary>
		/// Root of the built tree; null until the first result row is read, and it stays null when
		/// the query returns nothing.
		/// </summary>
		public Row HeaderRow { get; private set; }

		public TesseractLoader() : base(TaskDefinition.TesseractLoad)
		{
		}

		public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
		{
			_DbConnection = DbConnection;
			_ExpandedMemory = ExpandedMemory;
			_ExpectedTasks = ExpectedTasks;
			_StartDate = StartDate;
			_EndDate = EndDate;

			HeaderRow = null;
			// HeaderRow is cleared first so an empty result yields null; task tracking is
			// optional, hence the null-conditional calls.
			_ExpectedTasks?.Add(Task, ExpectedTasks.Status.Running);

			try
			{
				using (var conn = _DbConnection.GetConnection())
				{
					// If the BatchResult table cannot be read, the task is marked aborted and null
					// is returned before the main query runs.
					if (!conn.TryExecuteNonQuery("SELECT TOP 1 1 FROM Tesseract.result.BatchResult", 0))
					{
						_ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
						return null;
					}

					using (var cmdDataSource = conn.CreateCommand())
					{
						cmdDataSource.CommandTimeout = Timeout;
						// A batch is included when it started no later than EndDate and after one
						// day before StartDate, and ended on or after StartDate, with an
						// unfinished batch counted as ending at StartDate. Skip categories are
						// excluded. The temp table gives each category its tests' earliest start
						// and latest end, plus a generic error text when any test has an error.
						// Ordering by TestPath within a batch puts a path before its longer
						// children, which the parent lookup below relies on.
						cmdDataSource.CommandText = @"
SELECT cr.BatchKey, cr.CategoryPath, MIN(cr.[Status]) AS [Status], IIF(MIN(tr.ErrorMessage) IS NULL, NULL, 'At least one test failed') AS ErrorMessage, MIN(tr.StartDate) AS StartDate, MAX(tr.EndDate) AS EndDate
INTO #TesseractCategory
FROM Tesseract.result.CategoryResult cr
INNER JOIN Tesseract.result.BatchResult br ON br.BatchKey = cr.BatchKey
INNER JOIN Tesseract.result.TestResult tr ON tr.BatchKey = cr.BatchKey AND tr.TestPath LIKE cr.CategoryPath + ' / %'
WHERE cr.Status <> 'Skip'
AND br.StartDate <= @EndDate
AND br.StartDate > DATEADD(DAY, -1, @StartDate)
AND ISNULL(br.EndDate, @StartDate) >= @StartDate
GROUP BY cr.BatchKey, cr.CategoryPath

CREATE UNIQUE CLUSTERED INDEX MainIndex ON #TesseractCategory ( BatchKey, CategoryPath )

SELECT
	br.BatchName,
	br.[Status],
	br.StartDate,
	ISNULL(br.EndDate, GETDATE()) AS EndDate,
	br.RunMachine,
	br.RunProgram,
	br.RunUser,
	br.BatchName + ' / ' + tr.TestPath AS TestPath,
	tr.[Status] AS TestStatus,
	tr.ErrorMessage AS TestErrorMesssage,
	tr.StartDate AS TestStartDate,
	ISNULL(tr.EndDate, GETDATE()) AS TestEndDate,
	CAST(IsTest AS BIT) AS IsTest
FROM Tesseract.result.BatchResult br
INNER JOIN
(
	SELECT tr.BatchKey, tr.TestPath, tr.Status, tr.ErrorMessage, tr.StartDate, tr.EndDate, 1 AS IsTest
	FROM Tesseract.result.TestResult tr
	UNION ALL
	SELECT cr.BatchKey, cr.CategoryPath, cr.[Status], cr.ErrorMessage AS ErrorMessage, cr.StartDate AS StartDate, cr.EndDate AS EndDate, 0 AS IsTest
	FROM #TesseractCategory cr
) tr ON tr.BatchKey = br.BatchKey
WHERE br.StartDate <= @EndDate
AND br.StartDate > DATEADD(DAY, -1, @StartDate)
AND ISNULL(br.EndDate, @StartDate) >= @StartDate
ORDER BY br.BatchKey, br.BatchName, tr.TestPath
";
						cmdDataSource.AddParameter("StartDate", _StartDate);
						cmdDataSource.AddParameter("EndDate", _EndDate);

						using (var reader = cmdDataSource.ExecuteReader())
						{
							// Maps a full path to its Row, with the batch name alone used for
							// batch rows; entries are added only when a row is first created, so
							// one entry serves every run of the same batch name.
							var map = new Dictionary<string, Row>();

							// Counts reader rows; each new item takes the count of the row that
							// created it as its Id.
							var i = 0;
							while (reader.Read())
							{
								var BatchName = Convert.ToString(reader[0]);
								var BatchStatus = Convert.ToString(reader[1]);
								var BatchStart = Convert.ToDateTime(reader[2]);
								var BatchEnd = Convert.ToDateTime(reader[3]);
								var RunMachine = Convert.ToString(reader[4]);     // nullable
								var RunProgram = Convert.ToString(reader[5]);     // nullable
								var RunUser = Convert.ToString(reader[6]);        // nullable
								var TestPath = Convert.ToString(reader[7]);       // BatchName + / + categories
								var TestStatus = Convert.ToString(reader[8]);     // nullable
								var TestErrorMesssage = Convert.ToString(reader[9]);    // nullable
								var TestStart = Convert.ToDateTime(reader[10]);
								var TestEnd = Convert.ToDateTime(reader[11]);
								var TestIsTest = Convert.ToBoolean(reader[12]);

								// Items are keyed by start time to the second, so two runs of one
								// row starting in the same second share the first Item.
								var BatchKey = BatchStart.ToString("yyyy/MM/dd HH:mm:ss");
								var TestKey = TestStart.ToString("yyyy/MM/dd HH:mm:ss");

								if (HeaderRow == null)
								{
									var headerKey = new TesseractHeaderKey();
									HeaderRow = new Row() { DbConnection = _DbConnection, Key = headerKey, RowType = headerKey.RowType, Name = "Tesseract", PaintSubItems = false, Expanded = _ExpandedMemory.Add(headerKey, false), Parent = null, ParentKey = null, Enabled = true, IconImage = _ImageHeader };
								}
								
								// One header item per distinct batch start; it starts as Success
								// and is lowered by test statuses below.
								if (!HeaderRow.Items.TryGetValue(BatchKey, out var headerItem))
								{
									headerItem = new Item() { DbConnection = _DbConnection, Start = BatchStart, End = BatchEnd, Duration = BatchEnd - BatchStart, Row = HeaderRow, RunStatus = RunStatus.Success, Id = i };
									HeaderRow.Items.Add(BatchKey, headerItem);
								}

								// Batch rows are keyed by name only, so repeated runs of a batch
								// show as several items on one row.
								var batchKey = new TesseractBatchKey(BatchName);
								if (!HeaderRow.Children.TryGetValue(batchKey, out var batchRow))
								{
									batchRow = new Row() { DbConnection = _DbConnection, Enabled = true, Key = batchKey, Name = BatchName, PaintSubItems = false, Parent = HeaderRow, ParentKey = HeaderRow.Key, RowType = batchKey.RowType, Expanded = _ExpandedMemory.Add(batchKey, false), IconImage = _ImageHeader };
									HeaderRow.Children.Add(batchKey, batchRow);

									if (!map.ContainsKey(BatchName))
									{
										map.Add(BatchName, batchRow);
									}
								}

								if (!batchRow.Items.TryGetValue(BatchKey, out var batchItem))
								{
									batchItem = new Item() { DbConnection = _DbConnection, Start = BatchStart, End = BatchEnd, Duration = BatchEnd - BatchStart, Row = batchRow, RunStatus = RunStatus.Success, Id = i, Messages = new List<Message>() { new Message(BatchStart, $"Run Machine = {RunMachine}, User = {RunUser}, Program = {RunProgram}") } };
									batchRow.Items.Add(BatchKey, batchItem);
								}

								// Takes the last segment as the row name and drops it plus the
								// 3-character separator to get the parent path. For example,
								// "Nightly / Core / Parse" (22 chars) gives "Parse" and
								// Substring(0, 22-5-3=14) = "Nightly / Core".
								var parts = TestPath.Split(new[] { " / " }, StringSplitOptions.None);
								var category = parts[parts.Length - 1];
								var path = TestPath.Substring(0, TestPath.Length - category.Length - 3);

								// A result row whose parent path is not yet in the map is skipped.
								if (map.TryGetValue(path, out var parentRow))
								{
									var testKey = new TesseractTestKey(BatchName, TestPath);
									if (!parentRow.Children.TryGetValue(testKey, out var testRow))
									{
										testRow = new Row() { DbConnection = _DbConnection, Enabled = true, Key = testKey, Name = category, PaintSubItems = false, Parent = parentRow, ParentKey = parentRow.Key, RowType = testKey.RowType, Expanded = _ExpandedMemory.Add(testKey, false), IconImage = TestIsTest ? _ImageTest : _ImageCategory };
										parentRow.Children.Add(testKey, testRow);
										if (!map.ContainsKey(TestPath))
										{
											map.Add(TestPath, testRow);
										}
									}

									// A run already seen at the same start second is neither added
									// again nor propagated again.
									if (!testRow.Items.TryGetValue(TestKey, out var testItem))
									{
										var item = new Item()
										{
											DbConnection = _DbConnection,
											Start = TestStart,
											End = TestEnd,
											Duration = TestEnd - TestStart,
											Row = testRow,
											RunStatus = GetTestStatus(TestStatus),										
											Id = i,
											Messages = String.IsNullOrEmpty(TestErrorMesssage) ? null : new List<Message>() { new Message(TestStart, TestErrorMesssage) }
										};
										testRow.Items.Add(TestKey, item);

										// Batch and header items keep the smallest RunStatus value
										// among the items below them.
										if (batchItem.RunStatus > item.RunStatus)
											batchItem.RunStatus = item.RunStatus;

										if (headerItem.RunStatus > item.RunStatus)
											headerItem.RunStatus = item.RunStatus;
									}
								}
								
								i++;
							}
						}
					}
				}

                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Done);
            }
            catch (ThreadAbortException)
            {
                // A thread abort marks the task aborted rather than errored.
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
            }
            catch (Exception)
            {
                // Any other failure marks the task errored and goes on to the caller.
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Error);
                throw;
            }

            if (HeaderRow == null)
                return null;

			// The single entry is the header row; all batches, categories and tests hang below it
			// through Children.
			return new Dictionary<AbstractKey, Row>() { { HeaderRow.Key, HeaderRow } };
        }

		/// <summary>
		/// "Empty" counts as Success, and null or any unlisted text gives Unkown; category statuses
		/// are mapped here too.
		/// </summary>
		private RunStatus GetTestStatus(string BatchStatus)
		{
			switch (BatchStatus)
			{
				case "Fail":
					return RunStatus.Failure;
				case "Running":
					return RunStatus.Running;
				case "Empty":
				case "Success":
					return RunStatus.Success;
				default:
					return RunStatus.Unkown;
			}
		}
	}
}
