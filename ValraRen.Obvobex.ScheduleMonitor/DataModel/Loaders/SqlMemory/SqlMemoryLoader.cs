/*
 * Builds the "Sql Memory & CPU" section of the schedule monitor as a header row with a tree of
 * stacked-area chart rows. Each chart is filled from a time-series query against the monitor
 * schema of the monitoring database, limited to the StartDate to EndDate window. Load records the
 * run in ExpectedTasks and probes which monitor tables can be queried. It then calls
 * ReadStackedArea or ReadGrants once per chart, passing an earlier chart row as parent so related
 * charts nest under it. The helpers read the connection, date window, escaped database name and
 * max server memory from fields that Load sets, so they only work after Load has assigned them.
 * After each chart is built, Load replaces chosen legend series with fixed colours or threshold
 * gradients, matched by series name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using ValraRen.Obvobex.ScheduleMonitor.Resources;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.SqlMemory
{
	/// <summary>
	/// Load overwrites every state field on each call, and the helpers read those fields instead of
	/// taking them as parameters, so one Load call is one build.
	/// </summary>
	public class SqlMemoryLoader : AbstractLoader
	{
		/// <summary>
		/// Assigned at the start of each Load and copied onto every row and item created during
		/// that call.
		/// </summary>
		private DatabaseConnection _DbConnection;
		/// <summary>
		/// The value returned by its Add becomes the Expanded flag of each row, and every row key
		/// passes through it once per Load.
		/// </summary>
		private ExpandedMemory _ExpandedMemory;
		private DateTime _StartDate;
		private DateTime _EndDate;
		/// <summary>
		/// May be null; every status update in Load checks it first.
		/// </summary>
		private ExpectedTasks _ExpectedTasks;

		/// <summary>
		/// Root of the built tree. It is reset to null at the start of each Load and stays null
		/// when the monitoring tables cannot be queried, which makes Load return null.
		/// </summary>
		public Row HeaderRow { get; private set; }

		/// <summary>
		/// Multiplier for the starting DisplayHeight of each row built by ReadStackedArea and
		/// ReadGrants. ReadMirrorStackedArea takes its own factor as a parameter instead.
		/// </summary>
		private int _HeightFactor;

		/// <summary>
		/// Base colours for gradient stops. Each gradient below rebuilds them with an alpha of 192,
		/// or 128 for the buffer cache chart.
		/// </summary>
		private Color _CGood = Color.FromArgb(93, 219, 39);
		private Color _CWarning = Color.FromArgb(245, 172, 27);
		private Color _CCritical = Color.FromArgb(255, 0, 0);

		/// <summary>
		/// Read from sys.configurations in Load. It is the divisor of the memory-usage percentage
		/// and the starting legend maximum for the MB charts and the grant legend.
		/// </summary>
		private long _MaxServerMemoryInMB;
		/// <summary>
		/// Stored already escaped, with each ] doubled, so string.Format can place it directly
		/// inside [ ] in every query.
		/// </summary>
		private string _MonitoringDatabase;
		/// <summary>
		/// Probed once per Load. It gates the compilation, page life expectancy and blocked-process
		/// groups.
		/// </summary>
		private bool _DoesExistPerformanceCounters;

		/// <summary>
		/// Static, so the bitmaps are read from resources once per type and shared by every
		/// instance.
		/// </summary>
		private static Bitmap IconSqlMemory = Resources.Resources.SqlMemory;
		private static Bitmap IconSqlMemoryCpu = Resources.Resources.SqlMemoryCpu;
		private static Bitmap IconSqlMemoryClerk = Resources.Resources.SqlMemoryClerk;
		private static Bitmap IconSqlMemoryBroker = Resources.Resources.SqlMemoryBroker;
		private static Bitmap IconSqlMemoryNode = Resources.Resources.SqlMemoryNode;
		private static Bitmap IconSqlMemoryGrant = Resources.Resources.SqlMemoryGrant;
		private static Bitmap IconPortUsage = Resources.Resources.SqlPortUsage;
		private static Bitmap IconPageLifeExpectancy = Resources.Resources.PageLifeExpectancy;
		private static Bitmap IconCompilation = Resources.Resources.Hash;
		private static Bitmap IconBlockedProcess = Resources.Resources.BlockedProcess;
		private static Bitmap IconPercent = Resources.Resources.Percent;

		public SqlMemoryLoader()
			: base(TaskDefinition.SqlMemoryCpuLoad)
		{
			// Rows built here are drawn at eight times the DisplayHeight they start with.
			_HeightFactor = 8;
		}

		/// <summary>
		/// Returns a one-entry dictionary holding the header row, or null when the monitoring
		/// database or its MemoryClerks table cannot be reached. Every chart below depends on the
		/// connection and fields assigned at the top, so they are set before any query runs.
		/// </summary>
		public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
		{
			_DbConnection = DbConnection;
			_ExpandedMemory = ExpandedMemory;
			_ExpectedTasks = ExpectedTasks;
			_StartDate = StartDate;
			_EndDate = EndDate;

			// Cleared first so that a failed call leaves no header from an earlier call visible
			// through HeaderRow.
			HeaderRow = null;
			if (_ExpectedTasks != null) _ExpectedTasks.Add(Task, ExpectedTasks.Status.Running);

			try
			{
				SqlMemoryHeaderKey sqlMemoryHeaderKey = new SqlMemoryHeaderKey();

				HeaderRow = new Row
				{
					DbConnection = _DbConnection,
					Key = sqlMemoryHeaderKey,
					RowType = sqlMemoryHeaderKey.RowType,
					Name = "Sql Memory & CPU",
					PaintSubItems = false,
					Expanded = _ExpandedMemory.Add(sqlMemoryHeaderKey),
					Parent = null,
					ParentKey = null,
					Enabled = true,
					IconImage = IconSqlMemory,
				};

				// One connection serves every query in the section. The using block disposes it on
				// every exit, including the early return.
				using (IDbConnection conn = _DbConnection.GetConnection())
				{
					// TryExecuteNonQuery is used as an existence probe: a missing database name or
					// a failing probe query is handled alike, by marking the task Aborted and
					// returning no rows. Doubling ] keeps a name such as a]b valid as [a]]b].
					if (GetMonitoringDatabase(DbConnection) == null || !conn.TryExecuteNonQuery(string.Format(@"SELECT TOP 1 1 FROM [{0}].monitor.MemoryClerks", GetMonitoringDatabase(DbConnection).Replace("]", "]]"))))
					{
						if (_ExpectedTasks != null) _ExpectedTasks.SetStatus(Task, ExpectedTasks.Status.Aborted);
						HeaderRow = null;
						return null;
					}
					else
					{
						_MonitoringDatabase = GetMonitoringDatabase(DbConnection).Replace("]", "]]");

						// The cast to BIGINT gives ExecuteScalar<long> an integer, for example
						// 16384 for a 16 GB cap.
						_MaxServerMemoryInMB = conn.ExecuteScalar<long>("SELECT CAST(value_in_use AS BIGINT) FROM sys.configurations WHERE [name] = 'max server memory (MB)'");
						// Probed once here so the three performance-counter groups below share the
						// result.
						_DoesExistPerformanceCounters = conn.TryExecuteNonQuery(string.Format(@"SELECT TOP 1 1 FROM [{0}].monitor.PerformanceCounters", _MonitoringDatabase));

						// Sums clerk pages per snapshot and expresses the total against max server
						// memory. For example, 12288 MB in use with a 16384 MB cap gives 100 *
						// 12288 / 16384 = 75. The EXISTS filter keeps only clerk types whose total
						// over the window is above zero. The legend starts with a maximum of 100.
						StackedAreaRow row_MemoryPagesInMB = ReadStackedArea(conn, HeaderRow, "Memory", "Memory", 
							string.Format(@"
SELECT mc.FlashDate, 'Memory Usage %', ISNULL(100 * SUM(mc.PagesInMB), 0) / {1} AS MemoryUsagePercent
FROM [{0}].monitor.MemoryClerks mc
WHERE mc.FlashDate BETWEEN @StartDate AND @EndDate
AND EXISTS
(
	SELECT TOP 1 1
	FROM [{0}].monitor.MemoryClerks mc2
	WHERE mc2.FlashDate BETWEEN @StartDate AND @EndDate
	AND mc.ClerkType = mc2.ClerkType
	GROUP BY mc2.ClerkType
	HAVING SUM(mc2.PagesInMB) > 0
)
GROUP BY mc.FlashDate
ORDER BY mc.FlashDate
"
							, _MonitoringDatabase, _MaxServerMemoryInMB) //format
							, 100.0, false, "%", IconSqlMemory);

						// Replaces the series colour with a gradient whose stops at 0, 80, 95 and
						// 100 move from the good colour through warning to critical. The null
						// checks skip this when the query returned no rows.
						if (row_MemoryPagesInMB != null && row_MemoryPagesInMB.Legend != null && row_MemoryPagesInMB.Legend.Series != null && row_MemoryPagesInMB.Legend.Series.ContainsKey("Memory Usage %"))
						{
							row_MemoryPagesInMB.Legend.Series["Memory Usage %"] = new LegendSeriesGradientColor(
								new Tuple<double, Color>(0, Color.FromArgb(192, _CGood)),
								new Tuple<double, Color>(80, Color.FromArgb(192, _CGood)),
								new Tuple<double, Color>(95, Color.FromArgb(192, _CWarning)),
								new Tuple<double, Color>(100, Color.FromArgb(192, _CCritical))
							);
						}

						// Memory Grants is built under the memory-usage row, ahead of the clerk,
						// broker and node charts.
						ReadGrants(conn, row_MemoryPagesInMB);

						// ReadStackedArea returns null when its query returns no rows. The ??
						// HeaderRow fallback then attaches this chart to the header. The legend
						// range starts at max server memory in MB.
						ReadStackedArea(conn, row_MemoryPagesInMB ?? HeaderRow, "Memory Clerks", "Memory Clerk Types",
							string.Format(@"
SELECT mc.FlashDate, mc.ClerkType, ISNULL(SUM(mc.PagesInMB), 0) AS PagesInMB
FROM [{0}].monitor.MemoryClerks mc
WHERE mc.FlashDate BETWEEN @StartDate AND @EndDate
AND EXISTS
(
	SELECT TOP 1 1
	FROM [{0}].monitor.MemoryClerks mc2
	WHERE mc2.FlashDate BETWEEN @StartDate AND @EndDate
	AND mc.ClerkType = mc2.ClerkType
	GROUP BY mc2.ClerkType
	HAVING SUM(mc2.PagesInMB) > 0
)
GROUP BY mc.FlashDate, mc.ClerkType
ORDER BY mc.FlashDate, mc.ClerkType
"
							, _MonitoringDatabase) //format
							, _MaxServerMemoryInMB, false, "MB", IconSqlMemoryClerk);

						ReadStackedArea(conn, row_MemoryPagesInMB ?? HeaderRow, "Memory Brokers", "Memory Broker Types", 
							string.Format(@"
SELECT mb.FlashDate, mb.MemoryBrokerType, ISNULL(SUM(mb.AllocationInMB), 0) AS AllocationInMB
FROM [{0}].monitor.MemoryBrokers mb
WHERE mb.FlashDate BETWEEN @StartDate AND @EndDate
AND EXISTS
(
	SELECT TOP 1 1
	FROM [{0}].monitor.MemoryBrokers mb2
	WHERE mb2.FlashDate BETWEEN @StartDate AND @EndDate
	AND mb.MemoryBrokerType = mb2.MemoryBrokerType
	GROUP BY mb2.MemoryBrokerType
	HAVING SUM(mb2.AllocationInMB) > 0
)
GROUP BY mb.FlashDate, mb.MemoryBrokerType
ORDER BY mb.FlashDate, mb.MemoryBrokerType
"
							, _MonitoringDatabase) //format
							, _MaxServerMemoryInMB, false, "MB", IconSqlMemoryBroker);

						// Each series name joins node id and processor group with " - ", so node 1
						// in group 0 appears as "1 - 0". Unlike the clerk and broker queries,
						// there is no zero-total filter.
						ReadStackedArea(conn, row_MemoryPagesInMB ?? HeaderRow, "Memory Nodes", "Memory Node Id and Processor Group", 
							string.Format(@"
SELECT mn.FlashDate, CAST(mn.MemoryNodeId AS VARCHAR(12)) + ' - ' + CAST(mn.ProcessorGroup AS VARCHAR(12)), ISNULL(SUM(mn.PagesInMB), 0) AS PagesInMB
FROM [{0}].monitor.MemoryNodes mn
WHERE mn.FlashDate BETWEEN @StartDate AND @EndDate
GROUP BY mn.FlashDate, mn.MemoryNodeId, mn.ProcessorGroup
ORDER BY 1, 2
"
							, _MonitoringDatabase) //format
							, _MaxServerMemoryInMB, false, "MB", IconSqlMemoryNode);

						// Probed separately because only MemoryClerks is required, and the CPU
						// chart is simply left out when its table is missing.
						if (conn.TryExecuteNonQuery(string.Format(@"SELECT TOP 1 1 FROM [{0}].monitor.CpuHistory", _MonitoringDatabase)))
						{
							// Both series come from one snapshot copied into #t. With
							// SqlServerProcess 40 and SystemIdleProcess 50, SQL Server shows 40
							// and other processes 100 - 40 - 50 = 10. The numeric prefixes make
							// ORDER BY 2 list SQL Server first.
							StackedAreaRow row_Cpu_Usage = ReadStackedArea(conn, HeaderRow, "CPU Usage", "Who",
								string.Format(@"
SELECT
	FlashDate,
	SqlServerProcess,
	SystemIdleProcess
INTO #t
FROM [{0}].monitor.CpuHistory
WHERE FlashDate BETWEEN @StartDate AND @EndDate

SELECT FlashDate, '1. SQL Server Process', SqlServerProcess FROM #t
UNION ALL
SELECT FlashDate, '2. Other Process', 100 - SqlServerProcess - SystemIdleProcess FROM #t
ORDER BY 1, 2
"
								, _MonitoringDatabase) //format
								, 100.0, false, "%", IconSqlMemoryCpu);

							// The legend keys must match the literal series names written in the
							// query text.
							if (row_Cpu_Usage != null && row_Cpu_Usage.Legend != null && row_Cpu_Usage.Legend.Series != null)
							{
								if (row_Cpu_Usage.Legend.Series.ContainsKey("1. SQL Server Process"))
								{
									row_Cpu_Usage.Legend.Series["1. SQL Server Process"] = new LegendSeriesSolidColor(Color.FromArgb(192, Color.Green));
								}

								if (row_Cpu_Usage.Legend.Series.ContainsKey("2. Other Process"))
								{
									row_Cpu_Usage.Legend.Series["2. Other Process"] = new LegendSeriesSolidColor(Color.FromArgb(192, Color.Orange));
								}
							}
						}

						if (conn.TryExecuteNonQuery(string.Format(@"SELECT TOP 1 1 FROM [{0}].monitor.PortUsageHistory", _MonitoringDatabase)))
						{
							// Counts connections per status at each snapshot, with a starting
							// legend maximum of 1. Only ESTABLISHED and TIME_WAIT get fixed
							// colours; other statuses keep what AddNewSeries gave them.
							StackedAreaRow row_PortUsage = ReadStackedArea(conn, HeaderRow, "Port Usage", "Status",
								string.Format(@"
SELECT FlashDate, ConnectionStatus, COUNT(*)
FROM [{0}].monitor.PortUsageHistory
WHERE FlashDate BETWEEN @StartDate AND @EndDate
GROUP BY FlashDate, ConnectionStatus
ORDER BY 1, 2
"
									, _MonitoringDatabase) //format
								, 1, false, "cnx", IconPortUsage);

							if (row_PortUsage != null && row_PortUsage.Legend != null && row_PortUsage.Legend.Series != null)
							{
								if (row_PortUsage.Legend.Series.ContainsKey("ESTABLISHED"))
								{
									row_PortUsage.Legend.Series["ESTABLISHED"] = new LegendSeriesSolidColor(Color.FromArgb(192, Color.Green));
								}

								if (row_PortUsage.Legend.Series.ContainsKey("TIME_WAIT"))
								{
									row_PortUsage.Legend.Series["TIME_WAIT"] = new LegendSeriesSolidColor(Color.FromArgb(192, Color.Orange));
								}
							}
						}

						if (_DoesExistPerformanceCounters)
						{
							// The counters are cumulative, so LAG turns each sample into the
							// increase since the previous sample of the same counter, and NULL for
							// the first one. Compilations and recompilations are summed per
							// timestamp and divided by the batch increase: 30 plus 10 over 200
							// batches gives 100.0 * 40 / 200 = 20. A zero batch increase yields 0,
							// and the first timestamp drops out because its NULL compilation rows
							// are filtered before the join.
							StackedAreaRow row_Compilations = ReadStackedArea(conn, HeaderRow, "% Compilation in Batch Request", "% Compilation in Batch Request",
								string.Format(@"
WITH Compil AS
(
	SELECT
		pc.FlashDate,
		pc.CounterName,
		pc.PerformanceCounterValue - LAG(pc.PerformanceCounterValue) OVER ( PARTITION BY pc.CounterName ORDER BY pc.FlashDate) AS CounterValue
	FROM [{0}].monitor.PerformanceCounters pc
	WHERE pc.CounterName IN ('SQL Compilations/sec', 'SQL Re-Compilations/sec')
    AND pc.FlashDate BETWEEN @StartDate AND @EndDate
),
BatchRequest AS
(
	SELECT
		pc.FlashDate,
		pc.CounterName,
		pc.PerformanceCounterValue - LAG(pc.PerformanceCounterValue) OVER ( PARTITION BY pc.CounterName ORDER BY pc.FlashDate) AS CounterValue
	FROM [{0}].monitor.PerformanceCounters pc
	WHERE pc.CounterName IN ('Batch Requests/sec')
    AND pc.FlashDate BETWEEN @StartDate AND @EndDate
)
SELECT
	br.FlashDate,
	'Request With Compilation' AS CounterName,
	CASE WHEN br.CounterValue = 0 THEN 0 ELSE (100.0 * c.CounterValue) / br.CounterValue END AS CompilPerBatchRequestPercent
FROM BatchRequest br
INNER JOIN ( SELECT c.FlashDate, SUM(c.CounterValue) AS CounterValue FROM Compil c WHERE c.CounterValue IS NOT NULL GROUP BY c.FlashDate ) c ON c.FlashDate = br.FlashDate
ORDER BY 1, 2
"
								, _MonitoringDatabase) //format
							, 100.0, false, "%", IconCompilation);

							// Gradient stops at 0, 10, 30 and 100, so values up to 10 percent stay
							// in the good colour.
							if (row_Compilations != null && row_Compilations.Legend != null && row_Compilations.Legend.Series != null && row_Compilations.Legend.Series.ContainsKey("Request With Compilation"))
							{
								row_Compilations.Legend.Series["Request With Compilation"] = new LegendSeriesGradientColor(
									new Tuple<double, Color>(0, Color.FromArgb(192, _CGood)),
									new Tuple<double, Color>(10, Color.FromArgb(192, _CGood)),
									new Tuple<double, Color>(30, Color.FromArgb(192, _CWarning)),
									new Tuple<double, Color>(100, Color.FromArgb(192, _CCritical))
								);
							}

							// Rate per second is the counter increase divided by the seconds since
							// the previous sample; 600 compilations over a 60-second gap gives
							// 10/sec. A missing or zero gap gives NULL, and the outer WHERE drops
							// each counter's first sample. This is the only legend here built with
							// IncludeDecimals true.
							StackedAreaRow row_CompilationsPerSec = ReadStackedArea(conn, row_Compilations ?? HeaderRow, "Compilations", "Compilations",
								string.Format(@"
SELECT
	pc.FlashDate,
	pc.CounterName,
	CASE WHEN PeriodDurationinSecond IS NULL OR PeriodDurationinSecond = 0 THEN NULL ELSE pc.CounterValue / CAST(pc.PeriodDurationinSecond AS FLOAT) END
FROM
(
	SELECT
		pc.FlashDate,
		pc.CounterName,
		pc.PerformanceCounterValue - LAG(pc.PerformanceCounterValue) OVER ( PARTITION BY pc.CounterName ORDER BY pc.FlashDate) AS CounterValue,
		DATEDIFF(SECOND, LAG(pc.FlashDate) OVER ( PARTITION BY pc.CounterName ORDER BY pc.FlashDate), pc.FlashDate) AS PeriodDurationinSecond
	FROM [{0}].monitor.PerformanceCounters pc
	WHERE pc.CounterName IN ('SQL Compilations/sec', 'SQL Re-Compilations/sec')
    AND pc.FlashDate BETWEEN @StartDate AND @EndDate
) pc
WHERE pc.CounterValue IS NOT NULL
ORDER BY 1, 2
"
								, _MonitoringDatabase) //format
							, 1.0, true, "/sec", null);

							if (row_CompilationsPerSec != null && row_CompilationsPerSec.Legend != null && row_CompilationsPerSec.Legend.Series != null)
							{
								if (row_CompilationsPerSec.Legend.Series.ContainsKey("SQL Compilations/sec"))
								{
									row_CompilationsPerSec.Legend.Series["SQL Compilations/sec"] = new LegendSeriesSolidColor(Color.FromArgb(192, Color.Coral));
								}

								if (row_CompilationsPerSec.Legend.Series.ContainsKey("SQL Re-Compilations/sec"))
								{
									row_CompilationsPerSec.Legend.Series["SQL Re-Compilations/sec"] = new LegendSeriesSolidColor(Color.FromArgb(192, Color.Purple));
								}
							}

							// Same rate calculation as the compilations chart, applied to the
							// batch request counter alone, and nested under the
							// compilation-percent row when that row exists.
							StackedAreaRow row_Batches = ReadStackedArea(conn, row_Compilations ?? HeaderRow, "Batch Request", "Request / s",
								string.Format(@"
SELECT
	pc.FlashDate,
	pc.CounterName,
	CASE WHEN PeriodDurationinSecond IS NULL OR PeriodDurationinSecond = 0 THEN NULL ELSE pc.CounterValue / CAST(pc.PeriodDurationinSecond AS FLOAT) END
FROM
(
	SELECT
		pc.FlashDate,
		pc.CounterName,
		pc.PerformanceCounterValue - LAG(pc.PerformanceCounterValue) OVER ( PARTITION BY pc.CounterName ORDER BY pc.FlashDate) AS CounterValue,
		DATEDIFF(SECOND, LAG(pc.FlashDate) OVER ( PARTITION BY pc.CounterName ORDER BY pc.FlashDate), pc.FlashDate) AS PeriodDurationinSecond
	FROM [{0}].monitor.PerformanceCounters pc
	WHERE pc.CounterName IN ('Batch Requests/sec')
    AND pc.FlashDate BETWEEN @StartDate AND @EndDate
) pc
WHERE pc.CounterValue IS NOT NULL
ORDER BY 1, 2
"
								, _MonitoringDatabase) //format
							, 1.0, false, "/sec", null);

							if (row_Batches != null && row_Batches.Legend != null && row_Batches.Legend.Series != null && row_Batches.Legend.Series.ContainsKey("Batch Requests/sec"))
							{
								row_Batches.Legend.Series["Batch Requests/sec"] = new LegendSeriesSolidColor(Color.FromArgb(192, Color.ForestGreen));
							}

							// Plots the stored counter value as it is, without a LAG difference,
							// ordered by timestamp only.
							StackedAreaRow row_transaction = ReadStackedArea(conn, row_Compilations ?? HeaderRow, "Active Transactions", "Active Transactions",
								string.Format(@"
SELECT
	pc.FlashDate,
	pc.CounterName,
	pc.PerformanceCounterValue
FROM [{0}].monitor.PerformanceCounters pc
WHERE pc.CounterName IN ('Active Transactions')
AND pc.FlashDate BETWEEN @StartDate AND @EndDate
ORDER BY 1
"
								, _MonitoringDatabase) //format
							, 1, false, "", null);

							if (row_transaction != null && row_transaction.Legend != null && row_transaction.Legend.Series != null && row_transaction.Legend.Series.ContainsKey("Active Transactions"))
							{
								// The first stop is at 5, so every value up to 5 takes the good
								// colour; the critical colour is reached at 50.
								row_transaction.Legend.Series["Active Transactions"] = new LegendSeriesGradientColor(
									new Tuple<double, Color>(5, Color.FromArgb(192, _CGood)),
									new Tuple<double, Color>(20, Color.FromArgb(192, _CWarning)),
									new Tuple<double, Color>(50, Color.FromArgb(192, _CCritical))
								);
							}
						}

						if (_DoesExistPerformanceCounters)
						{
							// The stored value in seconds is divided by 60, so 1800 becomes 30
							// minutes. ObjectName LIKE '%:Buffer Manager' matches the Buffer
							// Manager object whatever text comes before the colon.
							StackedAreaRow row_PageLifeExpectancy = ReadStackedArea(conn, HeaderRow, "Page Life Expectancy", "Page Life Expectancy",
								string.Format(@"
SELECT
	PLE.FlashDate,
	'Page Life Expectancy',
	PLE.PerformanceCounterValue / 60 AS PLE_InMinute
FROM [{0}].monitor.PerformanceCounters PLE
WHERE PLE.CounterName = 'Page life expectancy'
AND PLE.ObjectName LIKE '%:Buffer Manager'
AND PLE.FlashDate BETWEEN @StartDate AND @EndDate
ORDER BY 1"
									, _MonitoringDatabase) //format
								, 1, false, "minute", IconPageLifeExpectancy);

							if (row_PageLifeExpectancy != null && row_PageLifeExpectancy.Legend != null && row_PageLifeExpectancy.Legend.Series != null && row_PageLifeExpectancy.Legend.Series.ContainsKey("Page Life Expectancy"))
							{
								// The stops run the opposite way from the usage charts: 3 is
								// critical, 10 is warning and 60 is good, so lower values are
								// worse.
								row_PageLifeExpectancy.Legend.Series["Page Life Expectancy"] = new LegendSeriesGradientColor(
									new Tuple<double, Color>(3, Color.FromArgb(192, _CCritical)),
									new Tuple<double, Color>(10, Color.FromArgb(192, _CWarning)),
									new Tuple<double, Color>(60, Color.FromArgb(192, _CGood))
								);
							}

							// Divides the ratio counter by its base counter at the same timestamp,
							// so 950 over 1000 gives 95. A zero base gives 0. Only timestamps
							// present in both subqueries survive the inner join.
							StackedAreaRow row_BufferCacheHitRatio = ReadStackedArea(conn, row_PageLifeExpectancy ?? HeaderRow, "Buffer Cache Hit Ratio", "Buffer Cache Hit Ratio",
								string.Format(@"
SELECT
	CHR_Denom.FlashDate,
	'Buffer Cache Hit Ratio',
	CASE WHEN CHR_Denom.PerformanceCounterValue = 0 THEN 0 ELSE CHR_Num.PerformanceCounterValue * 100.0 / CHR_Denom.PerformanceCounterValue END AS CHR
FROM ( SELECT FlashDate, PerformanceCounterValue FROM [{0}].monitor.PerformanceCounters WHERE CounterName = 'Buffer cache hit ratio base' AND ObjectName LIKE '%:Buffer Manager' ) CHR_Denom
INNER JOIN ( SELECT FlashDate, PerformanceCounterValue FROM [{0}].monitor.PerformanceCounters WHERE CounterName = 'Buffer cache hit ratio' AND ObjectName LIKE '%:Buffer Manager' ) CHR_Num
	ON CHR_Num.FlashDate = CHR_Denom.FlashDate
WHERE CHR_Denom.FlashDate BETWEEN @StartDate AND @EndDate
ORDER BY 1"
									, _MonitoringDatabase) //format
								, 1, false, "%", IconPercent);

							if (row_BufferCacheHitRatio != null && row_BufferCacheHitRatio.Legend != null && row_BufferCacheHitRatio.Legend.Series != null && row_BufferCacheHitRatio.Legend.Series.ContainsKey("Buffer Cache Hit Ratio"))
							{
								// Uses alpha 128. Critical holds up to 90, warning is at 95, and
								// good is reached at 100.
								row_BufferCacheHitRatio.Legend.Series["Buffer Cache Hit Ratio"] = new LegendSeriesGradientColor(
									new Tuple<double, Color>(0, Color.FromArgb(128, _CCritical)),
									new Tuple<double, Color>(90, Color.FromArgb(128, _CCritical)),
									new Tuple<double, Color>(95, Color.FromArgb(128, _CWarning)),
									new Tuple<double, Color>(100, Color.FromArgb(128, _CGood))
								);
							}
						}

						if (_DoesExistPerformanceCounters)
						{
							// Plots the stored counter value per timestamp with no difference
							// taken, starting the legend maximum at 1.
							StackedAreaRow row_ProcessesBlocked = ReadStackedArea(conn, HeaderRow, "Processes Blocked", "Processes Blocked",
								string.Format(@"
SELECT pc.FlashDate, 'Processes Blocked', pc.PerformanceCounterValue
FROM [{0}].monitor.PerformanceCounters pc
WHERE pc.CounterName = 'Processes Blocked'
AND pc.FlashDate BETWEEN @StartDate AND @EndDate
ORDER BY 1
"
									, _MonitoringDatabase) //format
								, 1, false, "", IconBlockedProcess);

							if (row_ProcessesBlocked != null && row_ProcessesBlocked.Legend != null && row_ProcessesBlocked.Legend.Series != null && row_ProcessesBlocked.Legend.Series.ContainsKey("Processes Blocked"))
							{
								row_ProcessesBlocked.Legend.Series["Processes Blocked"] = new LegendSeriesGradientColor(
									new Tuple<double, Color>(0, Color.FromArgb(192, _CGood)),
									new Tuple<double, Color>(10, Color.FromArgb(192, _CGood)),
									new Tuple<double, Color>(20, Color.FromArgb(192, _CWarning)),
									new Tuple<double, Color>(100, Color.FromArgb(192, _CCritical))
								);
							}
						}
					}
				}

				// Also reached when optional groups were skipped; only the failed MemoryClerks
				// probe reports Aborted.
				if (_ExpectedTasks != null) _ExpectedTasks.SetStatus(Task, ExpectedTasks.Status.Done);
			}
			catch (ThreadAbortException)
			{
				// A thread abort is reported as Aborted rather than Error.
				if (_ExpectedTasks != null) _ExpectedTasks.SetStatus(Task, ExpectedTasks.Status.Aborted);
			}
			catch (Exception)
			{
				// Any other failure is recorded as Error, then rethrown with its original stack
				// trace by the bare throw.
				if (_ExpectedTasks != null) _ExpectedTasks.SetStatus(Task, ExpectedTasks.Status.Error);
				throw;
			}

			if (HeaderRow == null) return null;

			// Only the header is returned; the chart rows are reachable through its Children.
			return new Dictionary<AbstractKey, Row> { { HeaderRow.Key, HeaderRow } };
		}

		/// <summary>
		/// Builds the Memory Grants chart from per-snapshot totals of the grant columns in
		/// RunningQueriesHistory. It adds one SqlMemoryGrantItem per snapshot, whose span comes
		/// from the query rather than from a pass over the items.
		/// </summary>
		private void ReadGrants(IDbConnection Connection, Row ParentRow)
		{
			// The range starts at 0 to max server memory and grows below to the largest requested
			// total seen.
			Legend legendUsage = new Legend("Memory Grants", false, "MB", 0, _MaxServerMemoryInMB);

			using (IDbCommand cmd = Connection.CreateCommand())
			{
				cmd.CommandTimeout = Timeout;
				// Sums the grant columns over every query recorded at a snapshot. LEAD gives each
				// snapshot the time of the next one, and the last snapshot runs to the server's
				// current time. NOLOCK reads the history without waiting on locks held by writers.
				cmd.CommandText = string.Format(@"
SELECT
	rqh.FlashDate,
	LEAD(rqh.FlashDate, 1, GETDATE()) OVER ( ORDER BY rqh.FlashDate ) AS NextFlashDate,
	ISNULL(SUM(rqh.MemoryGrantQueryCost), 0) AS QueryCost,
	ISNULL(SUM(rqh.MemoryGrantMaxUsedMemoryInMB), 0) AS MemoryGrantMaxUsedMemoryInMB,
	ISNULL(SUM(rqh.MemoryGrantRequestedMemoryInMB), 0) AS MemoryGrantRequestedMemoryInMB,
	ISNULL(SUM(rqh.MemoryGrantRequireMemoryInMB), 0) AS MemoryGrantRequireMemoryInMB,
	ISNULL(SUM(rqh.MemoryGrantUsedMemoryInMB), 0) AS MemoryGrantUsedMemoryInMB,
	ISNULL(SUM(rqh.MemoryGrantIdealMemoryInMB), 0) AS MemoryGrantIdealMemoryInMB,
	ISNULL(SUM(rqh.MemoryGrantGrantedMemoryInMB), 0) AS MemoryGrantGrantedMemoryInMB
FROM [{0}].monitor.RunningQueriesHistory rqh WITH (NOLOCK)
WHERE rqh.FlashDate BETWEEN @StartDate AND @EndDate
GROUP BY rqh.FlashDate
", _MonitoringDatabase);
				// The query text refers to @StartDate and @EndDate, so both parameters must be
				// added before ExecuteReader.
				Helper.AddParameter(cmd, "StartDate", _StartDate);
				Helper.AddParameter(cmd, "EndDate", _EndDate);

				using (IDataReader rd = cmd.ExecuteReader())
				{
					int Id = 0;
					StackedAreaRow stackedArea = null;

					while (rd.Read())
					{
						DateTime flashDate = Convert.ToDateTime(rd[0]);
						DateTime nextFlashDate = Convert.ToDateTime(rd[1]);
						double queryCost = Convert.ToDouble(rd[2]);
						long memoryGrantMaxUsedMemoryInMB = Convert.ToInt64(rd[3]);
						long memoryGrantRequestedMemoryInMB = Convert.ToInt64(rd[4]);
						long memoryGrantRequireMemoryInMB = Convert.ToInt64(rd[5]);
						long memoryGrantUsedMemoryInMB = Convert.ToInt64(rd[6]);
						long memoryGrantIdealMemoryInMB = Convert.ToInt64(rd[7]);
						long memoryGrantGrantedMemoryInMB = Convert.ToInt64(rd[8]);

						// The same key is rebuilt for every row read, but only the instance from
						// the first row is stored on the created row.
						SqlMemoryGroupKey groupKey = new SqlMemoryGroupKey("0 Memory Grants");

						// The row is created lazily, so a window with no grant snapshots adds no
						// Memory Grants child at all.
						if (stackedArea == null)
						{
							stackedArea = new StackedAreaRow
							{
								DbConnection = _DbConnection,
								Enabled = true,
								Key = groupKey,
								Name = "Memory Grants",
								PaintSubItems = false,
								Parent = ParentRow,
								ParentKey = ParentRow.Key,
								RowType = groupKey.RowType,
								Expanded = _ExpandedMemory.Add(groupKey),
								IconImage = IconSqlMemoryGrant,
								Legend = legendUsage,
							};

							stackedArea.DisplayHeight *= _HeightFactor;

							ParentRow.Children.Add(groupKey, stackedArea);
						}

						// Unlike ReadStackedArea, the span comes straight from the query: a
						// snapshot at 10:00:00 followed by one at 10:05:00 gets a Duration of five
						// minutes.
						SqlMemoryGrantItem item = new SqlMemoryGrantItem
						{
							DbConnection = _DbConnection,
							Start = flashDate,
							End = nextFlashDate,
							Row = stackedArea,
							RunStatus = RunStatus.Success,
							Id = Id,

							MemoryGrantGrantedMemoryInMB = memoryGrantGrantedMemoryInMB,
							MemoryGrantIdealMemoryInMB = memoryGrantIdealMemoryInMB,
							MemoryGrantMaxUsedMemoryInMB = memoryGrantMaxUsedMemoryInMB,
							MemoryGrantRequestedMemoryInMB = memoryGrantRequestedMemoryInMB,
							MemoryGrantRequireMemoryInMB = memoryGrantRequireMemoryInMB,
							MemoryGrantUsedMemoryInMB = memoryGrantUsedMemoryInMB,

							MaxServerMemoryInMB = _MaxServerMemoryInMB,
							QueryCost = queryCost,
							Duration = nextFlashDate - flashDate,
							IsAggregated = false,
						};

						// Items are keyed by timestamp to the second, so a later row that formats
						// to the same key is dropped and the first is kept.
						if (!stackedArea.Items.ContainsKey(flashDate.ToString("yyyy/MM/dd HH:mm:ss")))
						{
							stackedArea.Items.Add(flashDate.ToString("yyyy/MM/dd HH:mm:ss"), item);
						}

						// Only requested memory widens the legend range. Starting from max server
						// memory, the range can grow but never shrink.
						legendUsage.MaxValue = Math.Max(legendUsage.MaxValue, memoryGrantRequestedMemoryInMB);

						Id++;
					}
				}
			}
		}

		private StackedAreaRow ReadStackedArea(IDbConnection Connection, Row ParentRow, string GroupName, string LegendName, string SqlQuery, double InitialMaxValue, bool IncludeDecimals, string Unit, Image IconImage = null)
		{
			// The range starts at 0 to InitialMaxValue; UpdateMinMax adjusts it as items receive
			// values.
			Legend legend = new Legend(LegendName, IncludeDecimals, Unit, 0, InitialMaxValue);
			SqlMemoryGroupKey groupKey = new SqlMemoryGroupKey(GroupName);

			StackedAreaRow stackedArea = null;

			using (IDbCommand cmd = Connection.CreateCommand())
			{
				cmd.CommandTimeout = Timeout;
				cmd.CommandText = SqlQuery;
				Helper.AddParameter(cmd, "StartDate", _StartDate);
				Helper.AddParameter(cmd, "EndDate", _EndDate);

				using (IDataReader rd = cmd.ExecuteReader())
				{
					int Id = 0;

					while (rd.Read())
					{
						DateTime flashDate = Convert.ToDateTime(rd[0]);
						// The ?? guard keeps the name usable as a dictionary key and legend series
						// name.
						string seriesName = Convert.ToString(rd[1]) ?? string.Empty;
						double value = Convert.ToDouble(rd[2]);

						if (stackedArea == null)
						{
							stackedArea = new StackedAreaRow
							{
								DbConnection = _DbConnection,
								Enabled = true,
								Key = groupKey,
								Name = groupKey.GroupName,
								PaintSubItems = false,
								Parent = ParentRow,
								ParentKey = ParentRow.Key,
								RowType = groupKey.RowType,
								Expanded = _ExpandedMemory.Add(groupKey),
								IconImage = IconImage,
								Legend = legend,
							};

							stackedArea.DisplayHeight *= _HeightFactor;

							ParentRow.Children.Add(groupKey, stackedArea);
						}

						// The format is zero-padded, largest unit first and 24-hour, so keys order
						// by time, and two rows in the same second share one item.
						string flashDateKey = flashDate.ToString("yyyy/MM/dd HH:mm:ss");

						Item item;

						// Rows with the same timestamp but a different series reuse the item
						// created by the first of them. For example, clerk types A and B at
						// 10:00:00 land in one item.
						if (!stackedArea.Items.TryGetValue(flashDateKey, out item))
						{
							item = new StackedAreaItem
							{
								DbConnection = _DbConnection,
								Start = flashDate,
								Row = stackedArea,
								RunStatus = RunStatus.Success,
								Id = Id,
								Legend = legend,
							};

							if (!stackedArea.Items.ContainsKey(flashDateKey))
							{
								stackedArea.Items.Add(flashDateKey, item);
							}
						}

						StackedAreaItem stackedAreaItem = item as StackedAreaItem;

						// Only the first value per series and timestamp is kept. AddNewSeries runs
						// for each new pair, and UpdateMinMax then sees the item with the value
						// added.
						if (!stackedAreaItem.Values.ContainsKey(seriesName))
						{
							legend.AddNewSeries(seriesName);
							stackedAreaItem.Values.Add(seriesName, value);
							legend.UpdateMinMax(stackedAreaItem);
						}

						// Id counts rows, not items, so with two series per timestamp the items
						// get ids 0, 2, 4.
						Id++;
					}
				}
			}

			// Each item ends where the next item in Items.Values starts: items at 10:00 and 10:05
			// give the first one a five-minute Duration. The last item gets no End from this pass.
			if (stackedArea != null)
			{
				StackedAreaItem previousValue = null;

				foreach (StackedAreaItem item in stackedArea.Items.Values)
				{
					if (previousValue != null)
					{
						previousValue.End = item.Start;
						previousValue.Duration = previousValue.End - previousValue.Start;
					}

					previousValue = item;
				}
			}

			return stackedArea;
		}

		/// <summary>
		/// Same pattern as ReadStackedArea for a two-sided chart. Each row gives a timestamp, then
		/// a name and value above the axis, then a name and value below it, in columns 0 to 4. The
		/// caller supplies both legends and the height factor, and the icon falls back to the
		/// SqlMemory bitmap.
		/// </summary>
		private MirrorStackedAreaRow ReadMirrorStackedArea(IDbConnection Connection, Row ParentRow, string GroupName
			, Legend LegendOverWater
			, Legend LegendUnderWater
			, string SqlQuery, Image IconImage, int HeightFactor)
		{
			SqlMemoryGroupKey groupKey = new SqlMemoryGroupKey(GroupName);

			MirrorStackedAreaRow stackedArea = null;

			using (IDbCommand cmd = Connection.CreateCommand())
			{
				cmd.CommandTimeout = Timeout;
				cmd.CommandText = SqlQuery;
				Helper.AddParameter(cmd, "StartDate", _StartDate);
				Helper.AddParameter(cmd, "EndDate", _EndDate);

				using (IDataReader rd = cmd.ExecuteReader())
				{
					int Id = 0;

					while (rd.Read())
					{
						DateTime flashDate = Convert.ToDateTime(rd[0]);
						string nameOverWater = Convert.ToString(rd[1]) ?? string.Empty;
						double valueOverWater = Convert.ToDouble(rd[2]);
						string nameUnderWater = Convert.ToString(rd[3]) ?? string.Empty;
						double valueUnderWater = Convert.ToDouble(rd[4]);

						if (stackedArea == null)
						{
							stackedArea = new MirrorStackedAreaRow
							{
								DbConnection = _DbConnection,
								Enabled = true,
								Key = groupKey,
								Name = groupKey.GroupName,
								PaintSubItems = false,
								Parent = ParentRow,
								ParentKey = ParentRow.Key,
								RowType = groupKey.RowType,
								Expanded = _ExpandedMemory.Add(groupKey),
								IconImage = IconImage ?? IconSqlMemory,
								LegendOverWater = LegendOverWater,
								LegendUnderWater = LegendUnderWater,
							};

							stackedArea.DisplayHeight *= HeightFactor;

							ParentRow.Children.Add(groupKey, stackedArea);
						}

						string flashDateKey = flashDate.ToString("yyyy/MM/dd HH:mm:ss");

						Item item;

						if (!stackedArea.Items.TryGetValue(flashDateKey, out item))
						{
							item = new MirrorStackedAreaItem
							{
								DbConnection = _DbConnection,
								Start = flashDate,
								Row = stackedArea,
								RunStatus = RunStatus.Success,
								Id = Id,
								LegendOverWater = LegendOverWater,
								LegendUnderWater = LegendUnderWater,
							};

							if (!stackedArea.Items.ContainsKey(flashDateKey))
							{
								stackedArea.Items.Add(flashDateKey, item);
							}
						}

						MirrorStackedAreaItem mirrorStackedAreaItem = item as MirrorStackedAreaItem;

						// The first value per name and timestamp wins, checked separately for each
						// side.
						if (!mirrorStackedAreaItem.ValuesOverWater.ContainsKey(nameOverWater))
						{
							mirrorStackedAreaItem.ValuesOverWater.Add(nameOverWater, valueOverWater);
						}

						if (!mirrorStackedAreaItem.ValuesUnderWater.ContainsKey(nameUnderWater))
						{
							mirrorStackedAreaItem.ValuesUnderWater.Add(nameUnderWater, valueUnderWater);
						}

						Id++;
					}
				}
			}

			if (stackedArea != null)
			{
				MirrorStackedAreaItem previousValue = null;

				foreach (MirrorStackedAreaItem item in stackedArea.Items.Values)
				{
					if (previousValue != null)
					{
						previousValue.End = item.Start;
						previousValue.Duration = previousValue.End - previousValue.Start;
					}

					previousValue = item;
				}

				// Legend maxima are derived once, after every item is in place, rather than
				// updated per value as in ReadStackedArea.
				stackedArea.SetLegendMaxValueFromDynamicValues(true);
			}

			return stackedArea;
		}
	}
}
