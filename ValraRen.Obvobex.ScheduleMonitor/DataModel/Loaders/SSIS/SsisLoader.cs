/*
 * Reads SSIS run history from one database connection for a date window and shapes it into a tree
 * of Row objects keyed by AbstractKey, where each Row holds timed Items. Load registers its
 * progress entries with ExpectedTasks, checks that SSISDB can be used, and then runs up to four
 * loader threads at once: package executions, package messages, M3 staging statistics and,
 * optionally, task executions built from operation messages. Each thread fills its own fields and
 * stores any failure in its own exception field instead of throwing. After every thread is joined,
 * Load rethrows the first stored failure. Otherwise JoinParts merges the parts: it attaches
 * messages to package items, builds nested task rows, fits task items to their package runs, and
 * hangs M3 staging rows under package rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Threading;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using Tuple = System.Tuple;
using System.Drawing;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.SSIS
{
    
    /// <summary>
    /// All per-load state lives in instance fields that Load overwrites when it starts. The worker
    /// threads each write a separate set of those fields, and JoinParts reads them only after every
    /// thread has been joined.
    /// </summary>
    public class SsisLoader : AbstractLoader
    {

        #region Templates

        /// <summary>
        /// These definitions name the progress entries reported to ExpectedTasks, one per loader
        /// thread. The base class's Task, built from SsisMerge, tracks the JoinParts step.
        /// </summary>
        private readonly TaskDefinition _LoadPackageExecutionsTask = TaskDefinition.SsisPackageExecutionLoad;
        private readonly TaskDefinition _LoadPackageMessagesTask = TaskDefinition.SsisPackageMessageLoad;
        private readonly TaskDefinition _LoadTaskExecutionsTask = TaskDefinition.SsisTaskExecutionLoad;
        private readonly TaskDefinition _LoadM3StagingTask = TaskDefinition.SsisM3StagingLoad;

        #endregion

        #region Fields

        /// <summary>
        /// The icons are static, so every instance shares them. Package rows get ImgPackage, task
        /// rows get ImgTask and M3 staging rows get ImgM3.
        /// </summary>
        private static Bitmap ImgPackage = Resources.Resources.SsisPackage;
        private static Bitmap ImgTask = Resources.Resources.SsisTask;
        private static Bitmap ImgM3 = Resources.Resources.M3_16;

        private DatabaseConnection _DbConnection;
        private ExpandedMemory _ExpandedMemory;
        private ExpectedTasks _ExpectedTasks;

        private DateTime _StartDate;
        private DateTime _EndDate;

        /// <summary>
        /// Each field is written only by the catch block of its own loader thread. Load reads them
        /// after Thread.Join, which makes those writes visible to the calling thread.
        /// </summary>
        private Exception _PkgExecutionsException;
        private Exception _PkgMessagesException;
        private Exception _TaskExecutionsException;
        private Exception _PkgM3StagingException;

        /// <summary>
        /// _SplitByDay makes package and task keys carry a date or time, so separate runs get
        /// separate rows. _LoadTasks is read from CustomRegistry once, in the constructor.
        /// </summary>
        private bool _SplitByDay;
        private bool _LoadTasks;

        /// <summary>
        /// A null filter means no package restriction. An empty collection still produces a join,
        /// against a single NULL row, which matches nothing because NULL never compares equal in
        /// SQL.
        /// </summary>
        private ICollection<SsisPackageKey> _SsisPackageFilter;

        /// <summary>
        /// _PkgExecutions holds the top-level rows that Load returns. _PkgExecutionsById maps an
        /// execution id to its item, so JoinParts can attach messages and clip task items to their
        /// package run.
        /// </summary>
        private IDictionary<AbstractKey, Row> _PkgExecutions;
        private IDictionary<long, Item> _PkgExecutionsById;
        /// <summary>
        /// Maps an operation id to its messages. The query's ORDER BY keeps each list in time
        /// order.
        /// </summary>
        private IDictionary<long, IList<Message>> _PkgMessages;
        private IDictionary<AbstractKey, Row> _PkgM3Staging;
        /// <summary>
        /// _TasksByPackage keeps the distinct task paths per package key in first-seen order.
        /// _TaskExecutionsById maps operation id, then task path, to one item. _TaskRows indexes
        /// every task row that JoinParts creates, so items can be placed by key.
        /// </summary>
        private IDictionary<SsisPackageKey, List<string>> _TasksByPackage;
        private IDictionary<long, IDictionary<string, Item>> _TaskExecutionsById;
        private IDictionary<SsisPackageTaskKey, Row> _TaskRows;

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores settings. Connection, window and result fields are filled later by Load.
        /// </summary>
        public SsisLoader(bool SplitByDay, ICollection<SsisPackageKey> SsisPackageFilter)
            : base(TaskDefinition.SsisMerge)
        {
            _SplitByDay = SplitByDay;
            _SsisPackageFilter = SsisPackageFilter;
            _LoadTasks = CustomRegistry.IncludeSsisTasks;
        }

        #endregion

        #region Methods

        public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
        {
            _DbConnection = DbConnection;
            _ExpandedMemory = ExpandedMemory;
            _ExpectedTasks = ExpectedTasks;
            _StartDate = StartDate;
            _EndDate = EndDate;

            // Every entry is registered as Pending before any work starts, so the full list is
            // known up front. The task-execution entry is added only when task loading is on.
            _ExpectedTasks?.Add(_LoadPackageExecutionsTask, ExpectedTasks.Status.Pending);
            _ExpectedTasks?.Add(_LoadPackageMessagesTask, ExpectedTasks.Status.Pending);
            _ExpectedTasks?.Add(_LoadM3StagingTask, ExpectedTasks.Status.Pending);
            if (_LoadTasks)
                _ExpectedTasks?.Add(_LoadTaskExecutionsTask, ExpectedTasks.Status.Pending);
            _ExpectedTasks?.Add(Task, ExpectedTasks.Status.Pending);

            // In offline mock mode nothing touches the database. The package execution and message
            // entries are marked Aborted and null is returned.
            if (DatabaseConnection.MOCK_OFFLINE)
            {
                _ExpectedTasks?.SetStatus(_LoadPackageExecutionsTask, ExpectedTasks.Status.Aborted);
                _ExpectedTasks?.SetStatus(_LoadPackageMessagesTask, ExpectedTasks.Status.Aborted);
                return null;
            }

            // Opens a throwaway connection only to test "USE SSISDB". On failure, every entry,
            // including the merge task, is marked Aborted and null is returned. The connection is
            // disposed before the worker threads open their own.
            using (IDbConnection conn = _DbConnection.GetConnection())
                if (!Helper.TryExecuteNonQuery(conn, "USE SSISDB"))
                {
                    _ExpectedTasks?.SetStatus(_LoadPackageExecutionsTask, ExpectedTasks.Status.Aborted);
                    _ExpectedTasks?.SetStatus(_LoadPackageMessagesTask, ExpectedTasks.Status.Aborted);
                    _ExpectedTasks?.SetStatus(_LoadM3StagingTask, ExpectedTasks.Status.Aborted);
                    _ExpectedTasks?.SetStatus(_LoadTaskExecutionsTask, ExpectedTasks.Status.Aborted);
                    _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
                    return null;
                }

            // Each loader gets a dedicated thread named after the connection. tasksThread stays
            // null when task loading is off, which is why its calls below use ?.
            Thread pkgExecutionsThread = new Thread(LoadPkgExecutions) { Name = string.Format("SSIS Package Executions Loader on {0}", _DbConnection.Name) };
            Thread pkgMessagesThread = new Thread(LoadPkgMessages) { Name = string.Format("SSIS Package Messages Loader on {0}", _DbConnection.Name) };
            Thread pkgM3StagingThread = new Thread(LoadPkgM3Staging) { Name = string.Format("SSIS M3 Staging Loader on {0}", _DbConnection.Name) };
            Thread tasksThread = _LoadTasks ? new Thread(LoadTaskExecutions) { Name = string.Format("SSIS Task Executions Loader on {0}", _DbConnection.Name) } : null;
            // All threads are started before any Join, so their queries run at the same time. The
            // Joins simply wait until all of them have finished.
            try
            {
                pkgExecutionsThread.Start();
                pkgMessagesThread.Start();
                pkgM3StagingThread.Start();
                tasksThread?.Start();
                pkgExecutionsThread.Join();
                pkgMessagesThread.Join();
                pkgM3StagingThread.Join();
                tasksThread?.Join();
            }
            catch (Exception)
            {
                // Reached if starting or joining throws, for example when the calling thread is
                // interrupted. Every worker is aborted inside its own try, so one failed Abort
                // does not skip the rest, and then the original exception is rethrown.
                try { pkgExecutionsThread.Abort(); }
                catch (Exception) { }
                try { pkgMessagesThread.Abort(); }
                catch (Exception) { }
                try { pkgM3StagingThread.Abort(); }
                catch (Exception) { }
                try { tasksThread?.Abort(); }
                catch (Exception) { }
                throw;
            }

            // Failures are checked in a fixed order, and only the first one found becomes the
            // inner exception. When one is thrown, JoinParts never runs and the merge entry keeps
            // its Pending status.
            if (_PkgExecutionsException != null)
                throw new Exception(string.Format("Failed to load SSIS package executions: {0}", _PkgExecutionsException.Message), _PkgExecutionsException);
            if (_PkgMessagesException != null)
                throw new Exception(string.Format("Failed to load SSIS package messages: {0}", _PkgMessagesException.Message), _PkgMessagesException);
            if (_PkgM3StagingException != null)
                throw new Exception(string.Format("Failed to load SSIS M3 staging: {0}", _PkgM3StagingException.Message), _PkgM3StagingException);
            if (_TaskExecutionsException != null)
                throw new Exception(string.Format("Failed to load SSIS task executions: {0}", _TaskExecutionsException.Message), _TaskExecutionsException);

            // JoinParts changes the rows in _PkgExecutions in place, adding children and items.
            JoinParts();

            // Only top-level package rows are returned. Task rows and M3 staging rows are reached
            // through Children.
            return _PkgExecutions;
        }

        /// <summary>
        /// Builds an INNER JOIN against a VALUES table of folder, project and package names, or
        /// returns null when there is no filter. Single quotes are doubled so a name stays inside
        /// its string literal; for example, the key (A, B, C'D) yields the row ( 'A', 'B', 'C''D'
        /// ). Callers put a SQL comment in place of a null result.
        /// </summary>
        private string GetSqlPackageFilterJoin()
        {
            if (_SsisPackageFilter == null)
                return null;

            StringBuilder packageFilter = new StringBuilder();
            packageFilter.AppendLine("INNER JOIN");
            packageFilter.AppendLine("(");
            packageFilter.AppendLine("\tVALUES");
            // A comma and line break go before every row except the first, so the VALUES list has
            // no trailing comma.
            if (_SsisPackageFilter.Count > 0)
            {
                int i = 0;
                foreach (SsisPackageKey packageKey in _SsisPackageFilter)
                {
                    if (i > 0)
                        packageFilter.AppendLine(",");
                    packageFilter.AppendFormat("\t( '{0}', '{1}', '{2}' )", packageKey.Folder.Replace("'", "''"), packageKey.Project.Replace("'", "''"), packageKey.Package.Replace("'", "''"));
                    ++i;
                }
                packageFilter.AppendLine();
            }
            else
                packageFilter.AppendLine("\t( NULL, NULL, NULL )");
            // The ON clause refers to alias e, so every query that uses this join must alias the
            // executions table as e.
            packageFilter.AppendLine(") pf (folder_name, project_name, package_name)");
            packageFilter.AppendLine("\tON pf.folder_name = e.folder_name");
            packageFilter.AppendLine("\tAND pf.project_name = e.project_name");
            packageFilter.Append("\tAND pf.package_name = e.package_name");

            return packageFilter.ToString();
        }

        /// <summary>
        /// Runs on its own thread. It creates one Row per package key and one Item per execution,
        /// and indexes each Item by execution id for JoinParts.
        /// </summary>
        private void LoadPkgExecutions()
        {
            try
            {
                _ExpectedTasks?.SetStatus(_LoadPackageExecutionsTask, ExpectedTasks.Status.Running);
                string packageFilter = GetSqlPackageFilterJoin();
                // Both dictionaries are created before the query, so an empty result still leaves
                // them non-null.
                _PkgExecutions = new Dictionary<AbstractKey, Row>();
                _PkgExecutionsById = new Dictionary<long, Item>();
                using (IDbConnection conn = _DbConnection.GetConnection())
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandTimeout = Timeout;
                    // Selects runs that started by EndDate and ended, or are still running
                    // (GETDATE()), at or after StartDate. The extra bound drops runs that started
                    // more than a day before StartDate even when they still overlap. For example,
                    // with StartDate at 10:00, a run started two days earlier and still running is
                    // excluded.
                    cmd.CommandText = string.Format(@"
SELECT
	e.folder_name,
	e.project_name,
	e.package_name,
	o.server_name,
	CAST(o.start_time AS DATETIME2) AS start_time,
	CAST(ISNULL(o.end_time, GETDATE()) AS DATETIME2) AS end_time,
	e.execution_id,
	o.status
FROM SSISDB.internal.executions e WITH (NOLOCK)
INNER JOIN SSISDB.internal.operations o WITH (NOLOCK) ON e.execution_id = o.operation_id
{0}
WHERE CAST(o.start_time AS DATETIME2) <= @EndDate
AND ISNULL(CAST(o.end_time AS DATETIME2), GETDATE()) >= @StartDate
AND o.start_time >= DATEADD(DAY, -1, @StartDate)
", packageFilter == null ? "/* No package filter */" : packageFilter);
                    Helper.AddParameter(cmd, "StartDate", _StartDate);
                    Helper.AddParameter(cmd, "EndDate", _EndDate);
                    using (IDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            string folderName = dr[0].ToString();
                            string projectName = dr[1].ToString();
                            string packageName = dr[2].ToString();
                            string serverName = dr[3].ToString();
                            DateTime startTime = Convert.ToDateTime(dr[4]);
                            // With _SplitByDay the key also carries the run's start time, so rows
                            // follow SsisPackageHistoryKey's grouping. Otherwise all runs of a
                            // package share one row.
                            AbstractKey packageKey = null;
                            if (_SplitByDay)
                                packageKey = new SsisPackageHistoryKey(folderName, projectName, packageName, startTime);
                            else
                                packageKey = new SsisPackageKey(folderName, projectName, packageName);
                            Row pkgRow;
                            if (!_PkgExecutions.TryGetValue(packageKey, out pkgRow))
                            {
                                // A row is created only the first time its key is seen, and later
                                // runs of the same key reuse it. Its Expanded value comes from
                                // _ExpandedMemory.Add called with false.
                                pkgRow = new Row()
                                {
                                    DbConnection = _DbConnection,
                                    Key = packageKey,
                                    RowType = packageKey.RowType,
                                    Name = folderName + " / " + projectName + " / " + packageName,
                                    Expanded = _ExpandedMemory.Add(packageKey, false),
                                    Parent = null,
                                    ParentKey = null,
                                    Enabled = true,
                                    IconImage = ImgPackage,
                                };
                                _PkgExecutions.Add(packageKey, pkgRow);
                            }
                            // For runs that are still going, end_time is GETDATE(), so End and
                            // Duration describe the run as of the query. The status integer is
                            // translated by GetRunStatusFromSsis.
                            Item item = new Item
                            {
                                Start = startTime,
                                End = Convert.ToDateTime(dr[5]),
                                Duration = Convert.ToDateTime(dr[5]) - Convert.ToDateTime(dr[4]),
                                RunStatus = GetRunStatusFromSsis(Convert.ToInt32(dr[7])),
                                Id = Convert.ToInt64(dr[6]),
                                Row = pkgRow,
                                SsisFolder = folderName,
                                SsisProject = projectName,
                                SsisPackage = packageName,
                                SsisServer = serverName
                            };
                            // The id index receives every run, even one whose start-time key below
                            // is already taken in the row.
                            _PkgExecutionsById.Add(item.Id, item);
                            // A row's Items are keyed by start time to the microsecond. A second
                            // run with the identical start time is not added to the row.
                            if (!pkgRow.Items.ContainsKey(item.Start.ToString("yyyy/MM/dd HH:mm:ss.ffffff")))
                                pkgRow.Items.Add(item.Start.ToString("yyyy/MM/dd HH:mm:ss.ffffff"), item);
                        }
                    }
                }
                _ExpectedTasks?.SetStatus(_LoadPackageExecutionsTask, ExpectedTasks.Status.Done);
            }
            catch (ThreadAbortException)
            {
                _ExpectedTasks?.SetStatus(_LoadPackageExecutionsTask, ExpectedTasks.Status.Aborted);
            }
            catch (Exception ex)
            {
                _PkgExecutionsException = ex;
                _ExpectedTasks?.SetStatus(_LoadPackageExecutionsTask, ExpectedTasks.Status.Error);
            }
        }

        /// <summary>
        /// Translates the integer status read in LoadPkgExecutions, 1 to 9 as listed. Any other
        /// value throws, which fails the whole package-execution thread.
        /// </summary>
        private RunStatus GetRunStatusFromSsis(int RunStatusAsInt)
        {
            switch (RunStatusAsInt)
            {
                case 1:
                    return RunStatus.Created;
                case 2:
                    return RunStatus.Running;
                case 3:
                    return RunStatus.Canceled;
                case 4:
                    return RunStatus.Failure;
                case 5:
                    return RunStatus.Pending;
                case 6:
                    return RunStatus.EndedUnexpectedly;
                case 7:
                    return RunStatus.Success;
                case 8:
                    return RunStatus.Stopping;
                case 9:
                    return RunStatus.Completed;
                default:
                    throw new Exception(string.Format("Unknown SSIS run_status value {0}", RunStatusAsInt));
            }
        }

        /// <summary>
        /// Finds the lowest operation id that overlaps the window, then that operation's lowest
        /// message id. It then reads every type 120 message from that id upward and groups them by
        /// operation id. The lower bound comes from the message id, and there is no upper bound, so
        /// messages after EndDate are also read. If nothing overlaps, both minimums fall back to 0
        /// and every type 120 message is read.
        /// </summary>
        private void LoadPkgMessages()
        {
            try
            {
                _ExpectedTasks?.SetStatus(_LoadPackageMessagesTask, ExpectedTasks.Status.Running);
                _PkgMessages = new Dictionary<long, IList<Message>>();
                using (IDbConnection conn = _DbConnection.GetConnection())
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandTimeout = Timeout;
                    cmd.CommandText = @"
DECLARE @MinOperationId BIGINT
SELECT @MinOperationId = ISNULL(MIN(o.operation_id), 0)
FROM SSISDB.internal.operations o WITH (NOLOCK)
WHERE CAST(o.start_time AS DATETIME2) <= @EndDate
AND ISNULL(CAST(o.end_time AS DATETIME2), GETDATE()) >= @StartDate

DECLARE @MinOperationMessageId BIGINT
SELECT @MinOperationMessageId = ISNULL(MIN(om.operation_message_id), 0)
FROM SSISDB.internal.operation_messages om WITH (NOLOCK)
WHERE om.operation_id = @MinOperationId

SELECT
	om.operation_id,
	CAST(om.message_time AS DATETIME2) AS MessageDate,
	om.message
FROM SSISDB.internal.operation_messages om WITH (NOLOCK)
WHERE om.message_type = 120
AND om.operation_message_id >= @MinOperationMessageId
ORDER BY 1, 2
";
                    Helper.AddParameter(cmd, "StartDate", _StartDate);
                    Helper.AddParameter(cmd, "EndDate", _EndDate);
                    using (IDataReader dr = cmd.ExecuteReader())
                        while (dr.Read())
                        {
                            long operationId = Convert.ToInt64(dr[0]);
                            IList<Message> packageMessages;
                            // A list is created the first time an operation id appears. Rows come
                            // ordered by operation id and then time, so appends keep each list
                            // chronological.
                            if (!_PkgMessages.TryGetValue(operationId, out packageMessages))
                            {
                                packageMessages = new List<Message>();
                                _PkgMessages.Add(operationId, packageMessages);
                            }
                            // Message text is trimmed before it is stored.
                            packageMessages.Add(new Message(Convert.ToDateTime(dr[1]), dr[2].ToString().Trim()));
                        }
                }
                _ExpectedTasks?.SetStatus(_LoadPackageMessagesTask, ExpectedTasks.Status.Done);
            }
            catch (ThreadAbortException)
            {
                _ExpectedTasks?.SetStatus(_LoadPackageMessagesTask, ExpectedTasks.Status.Aborted);
            }
            catch (Exception ex)
            {
                _PkgMessagesException = ex;
                _ExpectedTasks?.SetStatus(_LoadPackageMessagesTask, ExpectedTasks.Status.Error);
            }
        }

        /// <summary>
        /// Uses one connection for three steps. First it drops a stale global temp table. Then it
        /// fills that table with the filtered operations in the window and reads them back into a
        /// local map. Finally one batch collects those operations' messages with their execution
        /// paths, and each message updates a per-task item.
        /// </summary>
        private void LoadTaskExecutions()
        {
            try
            {
                // Captured once and used as the provisional End of any task that never gets a
                // PostExecute message.
                DateTime loadDate = DateTime.Now;
                _ExpectedTasks?.SetStatus(_LoadTaskExecutionsTask, ExpectedTasks.Status.Running);
                string packageFilter = GetSqlPackageFilterJoin();
                _TasksByPackage = new QuickDictionary<SsisPackageKey, List<string>>();
                _TaskExecutionsById = new SortedList<long, IDictionary<string, Item>>();
                // Maps operation id to (folder, project, package, server). Messages of operations
                // missing from this map are skipped later.
                IDictionary<long, Tuple<string, string, string, string>> operations = new SortedList<long, Tuple<string, string, string, string>>();
                using (IDbConnection conn = _DbConnection.GetConnection())
                {
                    // The ## prefix makes this a global temp table that other connections can see.
                    // The machine name and process id keep concurrent processes apart. The
                    // brackets are needed because the name contains spaces.
                    string operationsTable = string.Format("[##OperationId {0} {1}]", Environment.MachineName, System.Diagnostics.Process.GetCurrentProcess().Id);
                    // Any error from dropping a leftover table is ignored, since the table usually
                    // does not exist yet.
                    try
                    {
                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandTimeout = Timeout;
                            cmd.CommandText = string.Format("DROP TABLE {0}", operationsTable);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    using (IDbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandTimeout = Timeout;
                        // SELECT INTO stores the filtered operations in the global table. The
                        // clustered index serves the joins in the next batch, and the final SELECT
                        // returns the same set to fill the local map.
                        cmd.CommandText = string.Format(@"
SELECT
	o.operation_id,
	e.folder_name,
	e.project_name,
	e.package_name,
	o.server_name
INTO {0}
FROM SSISDB.internal.operations o WITH (NOLOCK)
INNER JOIN SSISDB.internal.executions e WITH (NOLOCK) ON e.execution_id = o.operation_id
{1}
WHERE CAST(o.start_time AS DATETIME2) <= @EndDate
AND ISNULL(CAST(o.end_time AS DATETIME2), GETDATE()) >= @StartDate

CREATE UNIQUE CLUSTERED INDEX MainIndex ON {0} ( operation_id )

SELECT * FROM {0}", operationsTable, packageFilter == null ? "/* No package filter */" : packageFilter);
                        Helper.AddParameter(cmd, "StartDate", _StartDate);
                        Helper.AddParameter(cmd, "EndDate", _EndDate);
                        using (IDataReader dr = cmd.ExecuteReader())
                            while (dr.Read())
                            {
                                long operationId = Convert.ToInt64(dr[0]);
                                string folderName = dr[1].ToString();
                                string projectName = dr[2].ToString();
                                string packageName = dr[3].ToString();
                                string serverName = dr[4].ToString();
                                // A repeated operation id keeps its first entry.
                                if (!operations.ContainsKey(operationId))
                                    operations.Add(operationId, new Tuple<string, string, string, string>(folderName, projectName, packageName, serverName));
                            }
                    }
                    using (IDbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandTimeout = Timeout;
                        // Bounds the scan by the min and max message ids of the chosen operations.
                        // It copies the listed message types within the window, minus buffer
                        // notices, into #OperationMessage, then joins event_messages to get each
                        // execution_path. The condition on em in the WHERE keeps only messages
                        // that have a matching event message. The path loses its leading backslash
                        // and gets a backslash before each '[', so "\Pkg\Loop[1]\Task" becomes
                        // "Pkg\Loop\[1]\Task". The global table is dropped at the end of the
                        // batch.
                        cmd.CommandText = string.Format(@"
DROP TABLE IF EXISTS #OperationMessage
DECLARE @MinOperationMessageId BIGINT
DECLARE @MaxOperationMessageId BIGINT
    
SELECT @MinOperationMessageId = MIN(om.operation_message_id), @MaxOperationMessageId = MAX(om.operation_message_id)
FROM SSISDB.internal.operation_messages om
INNER JOIN {0} oi ON oi.operation_id = om.operation_id

SELECT
	om.operation_id,
	CONVERT(DATETIME2, om.message_time) AS MessageDate,
	om.operation_message_id,
	om.message_type,
	om.message
INTO #OperationMessage
FROM SSISDB.internal.operation_messages om WITH (NOLOCK)
INNER JOIN {0} oi ON oi.operation_id = om.operation_id
WHERE om.message_type IN (30, 40, 70, 110, 120, 130)
AND CAST(om.message_time AS DATETIME2) BETWEEN @StartDate AND @EndDate
AND om.operation_message_id BETWEEN @MinOperationMessageId AND @MaxOperationMessageId
AND om.message NOT LIKE '%: Component % owns % megabyte(s) physical buffer.%'
AND om.message NOT LIKE '%buffer manager%'

CREATE UNIQUE CLUSTERED INDEX CUIDX ON #OperationMessage ( operation_id, operation_message_id )

DECLARE @MinEventMessageId BIGINT
DECLARE @MaxEventMessageId BIGINT
    
SELECT @MinEventMessageId = MIN(em.event_message_id), @MaxEventMessageId = MAX(em.event_message_id)
FROM SSISDB.internal.event_messages em
INNER JOIN #OperationMessage om ON om.operation_id = em.operation_id AND om.operation_message_id = em.event_message_id

SELECT
	om.operation_id,
	REPLACE(CASE WHEN em.execution_path LIKE '\%' THEN RIGHT(em.execution_path, LEN(em.execution_path) - 1) ELSE em.execution_path END, '[', '\[') AS TaskPath,
	om.MessageDate,
	om.operation_message_id,
	om.message_type,
	om.message
FROM #OperationMessage om
LEFT JOIN SSISDB.internal.event_messages em WITH (NOLOCK) ON om.operation_id = em.operation_id AND om.operation_message_id = em.event_message_id
WHERE em.event_message_id BETWEEN @MinEventMessageId AND @MaxEventMessageId
ORDER BY om.operation_id, om.MessageDate, om.operation_message_id

DROP TABLE {0}
", operationsTable);
                        // The same window parameters serve both the operations table and the
                        // message date filter.
                        Helper.AddParameter(cmd, "StartDate", _StartDate);
                        Helper.AddParameter(cmd, "EndDate", _EndDate);
                        using (IDataReader dr = cmd.ExecuteReader())
                            while (dr.Read())
                            {
                                long operationId = Convert.ToInt64(dr[0]);
                                string taskPath = dr[1].ToString();
                                DateTime messageDate = Convert.ToDateTime(dr[2]);
                                long operationMessageId = Convert.ToInt64(dr[3]);
                                int messageType = Convert.ToInt32(dr[4]);
                                // Values that have no case in the switch below are still kept as
                                // messages on the item.
                                SsisTaskMessage.MessageTypeEnum type = (SsisTaskMessage.MessageTypeEnum)messageType;
                                string message = dr[5].ToString().Trim();

                                Tuple<string, string, string, string> operation;

                                // Messages whose operation was not loaded into the map are
                                // ignored.
                                if (operations.TryGetValue(operationId, out operation))
                                {
                                    string folderName = operation.Item1;
                                    string projectName = operation.Item2;
                                    string packageName = operation.Item3;
                                    string serverName = operation.Item4;

                                    SsisPackageKey packageKey;
                                    // With _SplitByDay this key uses the message time, not the
                                    // run's start time.
                                    if (_SplitByDay)
                                        packageKey = new SsisPackageHistoryKey(folderName, projectName, packageName, messageDate);
                                    else
                                        packageKey = new SsisPackageKey(folderName, projectName, packageName);
                                    List<string> tasks;
                                    if (!_TasksByPackage.TryGetValue(packageKey, out tasks))
                                    {
                                        tasks = new List<string>();
                                        _TasksByPackage.Add(packageKey, tasks);
                                    }
                                    // List.Contains keeps each path once and preserves first-seen
                                    // order, which JoinParts follows when creating rows.
                                    if (!tasks.Contains(taskPath))
                                        tasks.Add(taskPath);

                                    IDictionary<string, Item> packageItems;
                                    if (!_TaskExecutionsById.TryGetValue(operationId, out packageItems))
                                    {
                                        packageItems = new QuickDictionary<string, Item>();
                                        _TaskExecutionsById.Add(operationId, packageItems);
                                    }
                                    Item item;
                                    // There is one item per operation and task path. The first
                                    // message of a pair sets its Id and Start, and End starts at
                                    // loadDate until a PostExecute arrives.
                                    if (!packageItems.TryGetValue(taskPath, out item))
                                    {
                                        item = new Item
                                        {
                                            Id = operationMessageId,
                                            SsisFolder = folderName,
                                            SsisProject = projectName,
                                            SsisPackage = packageName,
                                            SsisServer = serverName,
                                            DbConnection = _DbConnection,
                                            RunStatus = RunStatus.Pending,
                                            Start = messageDate,
                                            End = loadDate,
                                            Duration = TimeSpan.Zero,
                                            Messages = new List<Message>()
                                        };
                                        packageItems.Add(taskPath, item);
                                    }

                                    SsisTaskMessage ssisMessage = new SsisTaskMessage(messageDate, message, operationMessageId, type);
                                    // PreExecute sets Start and moves Pending to Running.
                                    // PostExecute closes the item and sets Success unless it
                                    // already holds Failure or Warning. TaskFailed forces Failure.
                                    // A Warning forces Failure when its text contains
                                    // DTS_W_MAXIMUMERRORCOUNTREACHED, and otherwise sets Warning
                                    // unless the item already failed. For example, PreExecute,
                                    // Warning, PostExecute ends as Warning, and PreExecute,
                                    // TaskFailed, PostExecute ends as Failure.
                                    switch (ssisMessage.MessageType)
                                    {
                                        case SsisTaskMessage.MessageTypeEnum.PreExecute:
                                            item.Start = messageDate;
                                            if (item.RunStatus == RunStatus.Pending)
                                                item.RunStatus = RunStatus.Running;
                                            break;
                                        case SsisTaskMessage.MessageTypeEnum.PostExecute:
                                            item.End = messageDate;
                                            item.Duration = item.End - item.Start;
                                            if (item.RunStatus != RunStatus.Failure && item.RunStatus != RunStatus.Warning)
                                                item.RunStatus = RunStatus.Success;
                                            break;
                                        case SsisTaskMessage.MessageTypeEnum.TaskFailed:
                                            item.RunStatus = RunStatus.Failure;
                                            break;
                                        case SsisTaskMessage.MessageTypeEnum.Warning:
                                            if (message.Contains("DTS_W_MAXIMUMERRORCOUNTREACHED"))
                                                item.RunStatus = RunStatus.Failure;
                                            else if (item.RunStatus != RunStatus.Failure)
                                                item.RunStatus = RunStatus.Warning;
                                            break;
                                    }
                                    // Every message is recorded on the item, including those that
                                    // change no status.
                                    item.Messages.Add(ssisMessage);
                                }
                            }
                            
                    }
                    // Done is set only after every message has been read.
                    _ExpectedTasks?.SetStatus(_LoadTaskExecutionsTask, ExpectedTasks.Status.Done);
                }
            }
            catch (ThreadAbortException)
            {
                _ExpectedTasks?.SetStatus(_LoadTaskExecutionsTask, ExpectedTasks.Status.Aborted);
            }
            catch (Exception ex)
            {
                _TaskExecutionsException = ex;
                _ExpectedTasks?.SetStatus(_LoadTaskExecutionsTask, ExpectedTasks.Status.Error);
            }
        }

        /// <summary>
        /// First checks that the stats table can be queried. If not, the entry is marked Aborted
        /// and _PkgM3Staging stays null, which JoinParts checks for. It then reads the stats rows
        /// of executions in the window, ordered by StatId, and builds a hierarchy through
        /// ParentStatId.
        /// </summary>
        private void LoadPkgM3Staging()
        {
            try
            {
                _ExpectedTasks?.SetStatus(_LoadM3StagingTask, ExpectedTasks.Status.Running);
                using (IDbConnection conn = _DbConnection.GetConnection())
                {
                    if (!Helper.TryExecuteNonQuery(conn, "SELECT TOP 1 1 FROM [CommonSSIS].[dbo].[ZA_Table_M3_Stats]"))
                    {
                        _ExpectedTasks?.SetStatus(_LoadM3StagingTask, ExpectedTasks.Status.Aborted);
                        return;
                    }
                    using (IDbCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandTimeout = Timeout;
                        cmd.CommandText = string.Format(@"
SELECT
	s.StatId,
	s.ParentStatId,
	s.ActionName,
	s.StartDate,
	s.EndDate,
	s.NbRows,
	s.ErrorMessage,
	e.folder_name,
	e.project_name,
	e.package_name
FROM CommonSSIS.dbo.ZA_Table_M3_Stats s WITH (NOLOCK)
INNER JOIN SSISDB.internal.executions e WITH (NOLOCK) ON e.execution_id = s.ServerExecutionID
WHERE s.StartDate BETWEEN @StartDate AND @EndDate
AND s.[ServerExecutionID] > 0
ORDER BY s.StatId
");
                        Helper.AddParameter(cmd, "StartDate", _StartDate);
                        Helper.AddParameter(cmd, "EndDate", _EndDate);
                        // Maps StatId to its row and full action name, filled as rows are read. A
                        // child finds its parent only if the parent was read earlier; otherwise
                        // the child becomes a top-level row.
                        Dictionary<long, Tuple<Row, string>> parents = new Dictionary<long, Tuple<Row, string>>();
                        _PkgM3Staging = new Dictionary<AbstractKey, Row>();
                        using (IDataReader dr = cmd.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                long id = Convert.ToInt64(dr[0]);
                                long parentId = Convert.ToInt64(dr[1]);
                                string action = Convert.ToString(dr[2]);
                                DateTime start = Convert.ToDateTime(dr[3]);
                                DateTime? end = null;
                                if (!Convert.IsDBNull(dr[4])) end = Convert.ToDateTime(dr[4]);
                                // -1 stands for a NULL row count, which suppresses the row-count
                                // message below.
                                long nbRows = Convert.IsDBNull(dr[5]) ? -1 : Convert.ToInt64(dr[5]);
                                string error = Convert.ToString(dr[6]);
                                string sFolder = dr[7].ToString();
                                string sProject = dr[8].ToString();
                                string sPackage = dr[9].ToString();

                                Tuple<Row, string> parent;
                                parents.TryGetValue(parentId, out parent);
                                Row parentRow = parent?.Item1;
                                string parentAction = parent?.Item2;

                                // A child's action name is its parent's full name joined to its
                                // own with "/@#~", so "Orders" under "Load" becomes
                                // "Load/@#~Orders". The same action under the same parent path
                                // reuses one row.
                                SsisM3StagingKey actionKey = new SsisM3StagingKey(sFolder, sProject, sPackage, parentAction == null ? action : parentAction + "/@#~" + action);
                                // Rows without a parent go into _PkgM3Staging; children go into
                                // their parent row's Children.
                                IDictionary<AbstractKey, Row> rows = parentRow == null ? _PkgM3Staging : parentRow.Children;
                                Row row;
                                if (!rows.TryGetValue(actionKey, out row))
                                {
                                    row = new Row()
                                    {
                                        DbConnection = _DbConnection,
                                        Key = actionKey,
                                        RowType = actionKey.RowType,
                                        Name = action,
                                        Expanded = _ExpandedMemory.Add(actionKey, false),
                                        Parent = parentRow,
                                        ParentKey = parentRow?.Key,
                                        Enabled = true,
                                        IconImage = ImgM3,
                                    };
                                    rows.Add(actionKey, row);
                                }
                                // A row with no EndDate counts as Running and ends at the current
                                // time. One with an EndDate is Success unless ErrorMessage has
                                // text, in which case it is Failure.
                                Item item = new Item
                                {
                                    Start = start,
                                    End = end ?? DateTime.Now,
                                    Duration = (end ?? DateTime.Now) - start,
                                    RunStatus = end.HasValue ? (string.IsNullOrEmpty(error) ? RunStatus.Success : RunStatus.Failure) : RunStatus.Running,
                                    Id = id,
                                    Row = row,
                                    SsisFolder = sFolder,
                                    SsisProject = sProject,
                                    SsisPackage = sPackage,
                                };
                                item.Messages = new List<Message>();
                                // In the format, the spaces are literal characters that group the
                                // digits, and Trim removes the leading ones left by unused
                                // placeholders, so 1234567 gives "1 234 567".
                                if (nbRows >= 0 && end.HasValue)
                                    item.Messages.Add(new Message(end.Value, string.Format("Number of rows : {0}", nbRows.ToString("# ### ### ### ### ##0").Trim())));
                                if (end.HasValue && !string.IsNullOrEmpty(error))
                                    item.Messages.Add(new Message(end.Value, error));
                                // As with package rows, an item whose start time is already
                                // present in the row is skipped.
                                if (!row.Items.ContainsKey(item.Start.ToString("yyyy/MM/dd HH:mm:ss.ffffff")))
                                    row.Items.Add(item.Start.ToString("yyyy/MM/dd HH:mm:ss.ffffff"), item);
                                // The first occurrence of a StatId becomes the parent entry that
                                // its later children look up.
                                if (!parents.ContainsKey(id))
                                    parents.Add(id, new Tuple<Row, string>(row, actionKey.FullActionName));
                            }
                        }
                        _ExpectedTasks?.SetStatus(_LoadM3StagingTask, ExpectedTasks.Status.Done);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                _ExpectedTasks?.SetStatus(_LoadM3StagingTask, ExpectedTasks.Status.Aborted);
            }
            catch (Exception ex)
            {
                _PkgM3StagingException = ex;
                _ExpectedTasks?.SetStatus(_LoadM3StagingTask, ExpectedTasks.Status.Error);
            }
        }

        /// <summary>
        /// Runs on the calling thread once all loaders have been joined. It attaches messages,
        /// builds the task tree, fits task items to their package run, places task items into rows,
        /// and attaches M3 staging rows.
        /// </summary>
        private void JoinParts()
        {
            try
            {
                // Each message list is assigned to its package item as the same list object.
                // Operations with no loaded package execution are skipped.
                foreach (KeyValuePair<long, IList<Message>> operation in _PkgMessages)
                {
                    Item item;
                    if (_PkgExecutionsById.TryGetValue(operation.Key, out item))
                        item.Messages = operation.Value;
                }

                // SortedList needs the task key type to be comparable, and it keeps the task rows
                // ordered by key.
                _TaskRows = new SortedList<SsisPackageTaskKey, Row>();
                if (_TasksByPackage != null)
                    foreach (KeyValuePair<SsisPackageKey, List<string>> packageTasks in _TasksByPackage)
                    {
                        Row packageRow;
                        // Paths whose package key has no package row are dropped.
                        if (_PkgExecutions.TryGetValue(packageTasks.Key, out packageRow))
                            foreach (string task in packageTasks.Value)
                            {
                                // Creates one row per path prefix. Bracketed segments become "[x]"
                                // in both key and name, so "Pkg\Loop\[1]\Task" and
                                // "Pkg\Loop\[2]\Task" share the key "Pkg\Loop\[x]\Task".
                                string[] taskNames = task.Split('\\');
                                StringBuilder name = new StringBuilder();
                                Row parentRow = packageRow;

                                foreach (string taskName in taskNames)
                                {
                                    if (name.Length > 0)
                                        name.Append('\\');
                                    name.Append(taskName.StartsWith("[") && taskName.EndsWith("]") ? "[x]" : taskName);
                                    // An empty Children collection is replaced with a new
                                    // Dictionary before lookups and inserts.
                                    if (parentRow.Children.Count == 0)
                                        parentRow.Children = new Dictionary<AbstractKey, Row>();
                                    SsisPackageTaskKey taskKey;
                                    // History task keys take the package row's RunDate, so task
                                    // rows split by the same date as their package row.
                                    if (_SplitByDay && packageRow.Key is SsisPackageHistoryKey)
                                        taskKey = new SsisPackageTaskHistoryKey(packageTasks.Key.Folder, packageTasks.Key.Project, packageTasks.Key.Package, name.ToString(), (packageRow.Key as SsisPackageHistoryKey).RunDate);
                                    else
                                        taskKey = new SsisPackageTaskKey(packageTasks.Key.Folder, packageTasks.Key.Project, packageTasks.Key.Package, name.ToString());
                                    Row taskRow;
                                    if (!parentRow.Children.TryGetValue(taskKey, out taskRow))
                                    {
                                        taskRow = new Row()
                                        {
                                            DbConnection = _DbConnection,
                                            Key = taskKey,
                                            Name = taskName.StartsWith("[") && taskName.EndsWith("]") ? "[x]" : taskName,
                                            Parent = parentRow,
                                            ParentKey = parentRow.Key,
                                            IconImage = ImgTask,
                                            RowType = taskKey.RowType,
                                            Expanded = _ExpandedMemory.Add(taskKey, false),
                                        };
                                        parentRow.Children.Add(taskKey, taskRow);
                                        // Every new task row is indexed here, because the
                                        // placement pass below finds rows by key and not by
                                        // walking the tree.
                                        if (!_TaskRows.ContainsKey(taskKey))
                                            _TaskRows.Add(taskKey, taskRow);
                                    }
                                    // The next segment becomes a child of this one, which produces
                                    // the nested path.
                                    parentRow = taskRow;
                                }
                            }
                    }

                // Once the owning package run has stopped, a task item still marked Running, or one
                // ending after the package, takes the package's status and end time. Without this,
                // such tasks would keep End = loadDate and look endless. It runs after the joins,
                // once _PkgExecutionsById is complete.
                if (_TaskExecutionsById != null)
                    foreach (KeyValuePair<long, IDictionary<string, Item>> operation in _TaskExecutionsById)
                    {
                        long operationId = operation.Key;
                        foreach (KeyValuePair<string, Item> tasks in operation.Value)
                        {
                            Item item = tasks.Value;
                            Item packageItem;
                            // For example, if a package run ended Failure at 10:05 while a task
                            // stayed Running with End at loadDate 11:00, the task becomes Failure,
                            // ends at 10:05, and has its Duration recomputed.
                            if (_PkgExecutionsById.TryGetValue(operationId, out packageItem))
                                if (packageItem.RunStatus != RunStatus.Running)
                                    if (item.RunStatus == RunStatus.Running || item.End > packageItem.End)
                                    {
                                        item.RunStatus = packageItem.RunStatus;
                                        item.End = packageItem.End;
                                        item.Duration = item.End - item.Start;
                                    }
                        }
                    }

                // Places each task item into its task row. When the path's second-to-last segment
                // is bracketed, the item also goes into the row for the path up to that segment,
                // so the "[x]" container shows its children's items.
                if (_TaskExecutionsById != null)
                    foreach (KeyValuePair<long, IDictionary<string, Item>> operation in _TaskExecutionsById)
                    {
                        Item packageItem;
                        if (_PkgExecutionsById.TryGetValue(operation.Key, out packageItem))
                        {
                            Row packageRow = packageItem.Row;
                            if (packageRow != null)
                                foreach (KeyValuePair<string, Item> pair in operation.Value)
                                {
                                    string taskPath = pair.Key;
                                    string taskName;
                                    // Normalizes the path the same way as the tree-building pass,
                                    // so keys match. Paths without '[' are used unchanged.
                                    if (taskPath.Contains("["))
                                    {
                                        string[] taskNames = taskPath.Split('\\');
                                        StringBuilder name = new StringBuilder();
                                        foreach (string subName in taskNames)
                                        {
                                            if (name.Length > 0)
                                                name.Append("\\");
                                            name.Append(subName.StartsWith("[") && subName.EndsWith("]") ? "[x]" : subName);
                                        }
                                        taskName = name.ToString();
                                    }
                                    else taskName = taskPath;
                                    {
                                        SsisPackageTaskKey taskKey;
                                        // The key is built from the package item's folder, project
                                        // and package, and from its row's RunDate when split by
                                        // day.
                                        if (_SplitByDay && packageRow.Key is SsisPackageHistoryKey)
                                            taskKey = new SsisPackageTaskHistoryKey(packageItem.SsisFolder, packageItem.SsisProject, packageItem.SsisPackage, taskName, (packageRow.Key as SsisPackageHistoryKey).RunDate);
                                        else
                                            taskKey = new SsisPackageTaskKey(packageItem.SsisFolder, packageItem.SsisProject, packageItem.SsisPackage, taskName);
                                        {
                                            Row taskRow;
                                            // Rows are keyed by the item Id as a string, so each
                                            // item lands once. What is stored is the result of
                                            // Clone called with the target row.
                                            if (_TaskRows.TryGetValue(taskKey, out taskRow))
                                                if (!taskRow.Items.ContainsKey(pair.Value.Id.ToString()))
                                                    taskRow.Items.Add(pair.Value.Id.ToString(), pair.Value.Clone(taskRow));

                                            string[] taskNames = taskPath.Split('\\');
                                            // For example, "Pkg\Loop\[3]\Task" has "[3]" as its
                                            // second-to-last segment, so its item is also placed
                                            // in the row "Pkg\Loop\[x]".
                                            if (taskNames.Length >= 2 && taskNames[taskNames.Length - 2].StartsWith("[") && taskNames[taskNames.Length - 2].EndsWith("]"))
                                            {
                                                StringBuilder name = new StringBuilder();
                                                for (int i = 0; i < taskNames.Length - 1; ++i)
                                                {
                                                    if (name.Length > 0)
                                                        name.Append('\\');
                                                    name.Append(taskNames[i].StartsWith("[") && taskNames[i].EndsWith("]") ? "[x]" : taskNames[i]);
                                                }
                                                SsisPackageTaskKey parentTaskKey;
                                                if (_SplitByDay && packageRow.Key is SsisPackageHistoryKey)
                                                    parentTaskKey = new SsisPackageTaskHistoryKey(packageItem.SsisFolder, packageItem.SsisProject, packageItem.SsisPackage, name.ToString(), (packageRow.Key as SsisPackageHistoryKey).RunDate);
                                                else
                                                    parentTaskKey = new SsisPackageTaskKey(packageItem.SsisFolder, packageItem.SsisProject, packageItem.SsisPackage, name.ToString());
                                                Row parentTaskRow;
                                                if (_TaskRows.TryGetValue(parentTaskKey, out parentTaskRow))
                                                    if (!parentTaskRow.Items.ContainsKey(pair.Value.Id.ToString()))
                                                        parentTaskRow.Items.Add(pair.Value.Id.ToString(), pair.Value.Clone(parentTaskRow));
                                            }
                                        }
                                    }
                                }
                        }
                    }

                // Every row here was created with an SsisM3StagingKey. The package lookup uses a
                // plain SsisPackageKey built from that key's folder, project and package, and
                // staging rows without a matching package row are not attached.
                if (_PkgM3Staging != null)
                    foreach (Row m3Row in _PkgM3Staging.Values)
                    {
                        SsisM3StagingKey key = m3Row.Key as SsisM3StagingKey;
                        SsisPackageKey packageKey = new SsisPackageKey(key.SsisFolder, key.SsisProject, key.SsisPackage);
                        Row packageRow;
                        if (_PkgExecutions.TryGetValue(packageKey, out packageRow))
                        {
                            if (!packageRow.Children.ContainsKey(key))
                                packageRow.Children.Add(key, m3Row);
                        }
                    }

                // The merge entry is marked Done only after all passes finish.
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Done);
            }
            catch (ThreadAbortException)
            {
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
            }
            catch (Exception)
            {
                // An abort only marks the merge entry Aborted. Any other error is marked and
                // rethrown out of Load.
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Error);
                throw;
            }
        }

        #endregion

    }
}
