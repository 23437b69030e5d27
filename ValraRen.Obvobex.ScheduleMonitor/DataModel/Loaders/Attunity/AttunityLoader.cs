/*
 * Builds the monitor's timeline tree for watcher runs between two dates: one header row whose
 * items are watch runs, a global statistics branch of stacked-area charts, one row per task with
 * its own statistics, and optionally one row per table. Load copies its arguments into fields and
 * probes the two source tables. It then fills a global temporary table with the runs in range and
 * runs up to three queries over it on that same connection. Each result row is merged into items
 * keyed by the watch date formatted to the second, while AddStatistics creates or reuses chart
 * rows and adds one series value per task or operation. After reading, legend maxima are set from
 * the collected chart rows, and the tracked status moves from Running to Done, Aborted or Error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using ValraRen.Obvobex.ScheduleMonitor.Resources;
 
namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.Attunity
{
    /// <summary>
    /// Each Load call rebuilds the whole tree from scratch and leaves its root in HeaderRow; all
    /// per-load state lives in the fields below and is overwritten on the next call.
    /// </summary>
    public class AttunityLoader : AbstractLoader
    {
        /// <summary>
        /// Copied from Load's argument; every row and item built here carries it, and its
        /// GetConnection supplies the single connection that all queries share.
        /// </summary>
        private DatabaseConnection _DbConnection;
        /// <summary>
        /// Holds expand state per key; each new row calls Add with a default of false and uses the
        /// returned value for Expanded.
        /// </summary>
        private ExpandedMemory _ExpandedMemory;
        private DateTime _StartDate;
        private DateTime _EndDate;
        /// <summary>
        /// Optional tracker; every use goes through ?., so a null tracker simply skips the status
        /// updates.
        /// </summary>
        private ExpectedTasks _ExpectedTasks;
        /// <summary>
        /// Every stacked-area row that AddStatistics creates during one Load, global and per task,
        /// so that the legend pass at the end can reach them all; it is replaced at the start of
        /// each load.
        /// </summary>
        private List<StackedAreaRow> _AllStackedAreaRows;

        /// <summary>
        /// Root of the tree built by the last Load; it is reset to null at the start and stays null
        /// when no watch run falls in range, which makes Load return null.
        /// </summary>
        public Row HeaderRow { get; private set; }

        /// <summary>
        /// Fixes the task definition at construction; nothing else is set here, since all data
        /// state is assigned in Load.
        /// </summary>
        public AttunityLoader()
            : base(TaskDefinition.AttunityLoad)
        { }

        /// <summary>
        /// Returns a dictionary holding only the header row under its key, or null when a probe
        /// fails or no run is found. The fields are overwritten on every call and read by
        /// AddStatistics, so they describe the load in progress.
        /// </summary>
        public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
        {
            _DbConnection = DbConnection;
            _ExpandedMemory = ExpandedMemory;
            _ExpectedTasks = ExpectedTasks;
            _StartDate = StartDate;
            _EndDate = EndDate;

            HeaderRow = null;
            // Running id given to items, advanced once per result row of the first and third
            // queries; items built from one result row share the same id, and the count continues
            // into the table query instead of restarting.
            long Cpt = 0;

            // Marked as running before any database work, so every exit path below moves it on:
            // Aborted on a failed probe or a thread abort, Error on other exceptions, Done on
            // success.
            _ExpectedTasks?.Add(Task, ExpectedTasks.Status.Running);

            try
            {
                // The global rows are created lazily on the first result row and cached in these
                // locals, so AddStatistics looks each chart up only once; the keys use empty task
                // and table parts to mark them as global.
                Row StatGlobalRow = null;
                AttunityStatisticsKey StatMemoryKey = new AttunityStatisticsKey("", "", "Memory Usage");
                StackedAreaRow StatMemoryRow = null;
                AttunityStatisticsKey StatDiskKey = new AttunityStatisticsKey("", "", "Disk Usage");
                StackedAreaRow StatDiskRow = null;
                AttunityStatisticsKey StatLatencyKey = new AttunityStatisticsKey("", "", "Overall Latency");
                StackedAreaRow StatLatencyRow = null;
                AttunityStatisticsKey StatCdcKey = new AttunityStatisticsKey("", "", "Change Capture Volumes");
                StackedAreaRow StatCdcRow = null;
                AttunityStatisticsKey StatCdcInsertKey = new AttunityStatisticsKey("", "", "Insert");
                StackedAreaRow StatCdcInsertRow = null;
                AttunityStatisticsKey StatCdcUpdateKey = new AttunityStatisticsKey("", "", "Update");
                StackedAreaRow StatCdcUpdateRow = null;
                AttunityStatisticsKey StatCdcDeleteKey = new AttunityStatisticsKey("", "", "Delete");
                StackedAreaRow StatCdcDeleteRow = null;
                _AllStackedAreaRows = new List<StackedAreaRow>();

                // One connection is held for the whole load because the temporary table created by
                // the first batch is read again by the log and table queries; disposing it at the
                // end of the block ends the session that created that table.
                using (IDbConnection Db = _DbConnection.GetConnection())
                {
                    // Cheap probes on the two tables the main batch reads; if either returns
                    // false, the load is marked aborted and returns null with no tree, before the
                    // temporary table exists.
                    if (!Helper.TryExecuteNonQuery(Db, "SELECT TOP 1 1 FROM M3_ODS_PROD.ATTREP.WatcherRun", 0) ||
                        !Helper.TryExecuteNonQuery(Db, "SELECT TOP 1 1 FROM M3_ODS_PROD.CONF.MONITOR_ALL_APPLY_EXCEPTIONS", 0))
                    {
                        _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
                        return null;
                    }

                    // Doubling every closing bracket in the machine name keeps it inside the
                    // bracketed identifier, and the process and managed thread ids keep loaders on
                    // different machines, processes or threads from sharing one global temporary
                    // table; a machine named A]B in process 4120 on thread 7 yields a name ending
                    // in A]]B 4120 7].
                    var TempTable = $"[##Attunity Watcher Run {Environment.MachineName.Replace("]", "]]")} {Process.GetCurrentProcess().Id} {Thread.CurrentThread.ManagedThreadId}]";

                    using (IDbCommand Cmd = Db.CreateCommand())
                    {
                        // The same Timeout is applied to all three commands built in this method.
                        Cmd.CommandTimeout = Timeout;
                        Cmd.CommandType = CommandType.Text;
                        // The batch first copies the runs in range into the temporary table,
                        // pairing each WatchDate with the previous run's date via LAG, so the
                        // first run in range gets a zero-length window. The unique clustered index
                        // on (LastWatchDate, WatchDate) serves the window joins, and its creation
                        // fails if two runs share the same pair. The final select yields one row
                        // per run and task, or a single row with null task columns for a run
                        // without task status. TableState there is the worst state, that is the
                        // lowest StateOrder, among the task's tables.
                        Cmd.CommandText = $@"
    DROP TABLE IF EXISTS {TempTable}

    SELECT
	    run.WatchDate,
	    ISNULL(LAG(run.WatchDate) OVER ( ORDER BY run.WatchDate ), run.WatchDate) AS LastWatchDate,
	    run.ErrorMessage,
	    run.HostName,
	    run.WatchRunKey
    INTO {TempTable}
    FROM M3_ODS_PROD.ATTREP.WatcherRun run WITH (NOLOCK)
    WHERE run.WatchDate BETWEEN @StartDate AND @EndDate

    CREATE UNIQUE CLUSTERED INDEX TheIndex on {TempTable}
    (
	    LastWatchDate,
	    WatchDate
    )
    ;
    WITH TableStates AS
    (
	    SELECT *
	    FROM
	    (
		    VALUES
		    ( 'TABLE_ERROR', 0 ),
		    ( 'TABLE_BEFORE_LOAD', 1),
		    ( 'TABLE_FULL_LOAD', 2),
		    ( 'TABLE_COMPLETED', 3)
	    ) e ( TableState, StateOrder )
    )
    SELECT
	    run.WatchDate,
	    run.LastWatchDate,
	    run.HostName,
	    run.ErrorMessage,
	    tsk.TaskName,
	    tsk.StartTime AS TaskStartTime,
	    tsk.StopTime AS TaskStopTime,
	    tsk.[State] AS TaskState,
	    ISNULL(tsk.ActualDiskUsageKb / 1024, 0) AS TaskDiskUsageInMB,
	    ISNULL(tsk.MemoryUsageKb / 1024, 0) AS TaskMemoryUsageInMB,
	    tsk.FreshStartTime AS TaskFreshStartTime,
	    ISNULL(tsk.CdcLatencySource, 0) AS TaskLatencySource,
	    ISNULL(tsk.CdcLatencyTarget, 0) AS TaskLatencyTarget,
	    ISNULL(tsk.CdcLatencyOverall, 0) AS TaskLatencyOverall,
	    ISNULL(tsk.FullLoadCompleted, 0) AS TaskFullLoadCompleted,
	    tsk.FullLoadStartTime AS TaskFullLoadStartTime,
	    tsk.FullLoadFinishTime AS TaskFullLoadFinishTime,
	    ts.TableState AS TableState,
	    ISNULL(exc.NbException, 0) AS TableNbException,
	    ISNULL(tsk.CdcAppliedDeleteCount, 0) AS TaskCdcNbDelete,
	    ISNULL(tsk.CdcAppliedInsertCount, 0) AS TaskCdcNbInsert,
	    ISNULL(tsk.CdcAppliedUpdateCount, 0) AS TaskCdcNbUpdate,
	    ISNULL(tsk.CdcAppliedDeleteCount, 0) - ISNULL(tsk.LastCdcAppliedDeleteCount, 0) AS TaskCdcNbDeleteDelta,
	    ISNULL(tsk.CdcAppliedInsertCount, 0) - ISNULL(tsk.LastCdcAppliedInsertCount, 0) AS TaskCdcNbInsertDelta,
	    ISNULL(tsk.CdcAppliedUpdateCount, 0) - ISNULL(tsk.LastCdcAppliedUpdateCount, 0) AS TaskCdcNbUpdateDelta
    FROM {TempTable} run
    LEFT JOIN
    (
	    SELECT
		    tsk.*,
		    LAG(tsk.CdcAppliedDeleteCount) OVER ( PARTITION BY tsk.TaskName ORDER BY tsk.WatchDate ASC ) AS LastCdcAppliedDeleteCount,
		    LAG(tsk.CdcAppliedInsertCount) OVER ( PARTITION BY tsk.TaskName ORDER BY tsk.WatchDate ASC ) AS LastCdcAppliedInsertCount,
		    LAG(tsk.CdcAppliedUpdateCount) OVER ( PARTITION BY tsk.TaskName ORDER BY tsk.WatchDate ASC ) AS LastCdcAppliedUpdateCount
	    FROM M3_ODS_PROD.ATTREP.WatcherTaskStatus tsk WITH (NOLOCK)
	    WHERE tsk.WatchDate BETWEEN @StartDate AND @EndDate
    ) tsk ON tsk.WatchRunKey = run.WatchRunKey
    LEFT JOIN
    (
	    SELECT
		    tbl.WatchTaskKey,
		    MIN(ts.StateOrder) AS WorstStateOrder
	    FROM M3_ODS_PROD.ATTREP.WatcherTableStatus tbl WITH (NOLOCK)
	    INNER JOIN TableStates ts ON ts.TableState = tbl.TableState
	    WHERE tbl.WatchDate BETWEEN @StartDate AND @EndDate
	    GROUP BY tbl.WatchTaskKey
    ) tbl ON tbl.WatchTaskKey = tsk.WatchTaskKey
    LEFT JOIN TableStates ts ON tbl.WorstStateOrder = ts.StateOrder
    LEFT JOIN
    (
	    SELECT
		    run.WatchDate,
		    exc.TASK_NAME,
		    COUNT(*) AS NbException
	    FROM M3_ODS_PROD.CONF.MONITOR_ALL_APPLY_EXCEPTIONS exc WITH (NOLOCK)
	    INNER JOIN {TempTable} run WITH (NOLOCK) ON exc.ERROR_TIME BETWEEN run.LastWatchDate AND run.WatchDate
	    WHERE exc.ERROR_TIME BETWEEN @StartDate AND @EndDate
	    GROUP BY run.WatchDate, exc.TASK_NAME
    ) exc
	    ON exc.WatchDate = run.WatchDate
	    AND exc.TASK_NAME = tsk.TaskName
    ORDER BY run.WatchDate, tsk.TaskName
";
                        // Each parameter name appears several times in the batch; a single binding
                        // per name covers every occurrence.
                        Helper.AddParameter(Cmd, "StartDate", _StartDate);
                        Helper.AddParameter(Cmd, "EndDate", _EndDate);

                        using (IDataReader Rdr = Cmd.ExecuteReader())
                        {
                            while (Rdr.Read())
                            {
                                // Columns are read by position, so these indices, 0 to 24, must
                                // follow the select list of the batch above exactly.
                                var WatchDate = Convert.ToDateTime(Rdr[0]);
                                var LastWatchDate = Convert.ToDateTime(Rdr[1]);
                                var HostName = Convert.ToString(Rdr[2]) ?? "???";
                                // Nullable columns from the LEFT JOINs are checked with IsDBNull;
                                // a run with no task status row arrives with TaskName null, and
                                // the task branch below is skipped for it.
                                var ErrorMessage = Convert.IsDBNull(Rdr[3]) ? null : Convert.ToString(Rdr[3]);
                                var TaskName = Convert.IsDBNull(Rdr[4]) ? null : Convert.ToString(Rdr[4]);
                                DateTime? TaskStartTime = Convert.IsDBNull(Rdr[5]) ? null : (DateTime?)Convert.ToDateTime(Rdr[5]);
                                DateTime? TaskStopTime = Convert.IsDBNull(Rdr[6]) ? null : (DateTime?)Convert.ToDateTime(Rdr[6]);
                                // Converting DBNull to a string gives an empty string, so a run
                                // without task status has TaskState "" and is classed as a failure
                                // by the status chain below.
                                var TaskState = Convert.ToString(Rdr[7]);
                                var TaskDiskUsageInMB = Convert.ToInt64(Rdr[8]);
                                var TaskMemoryUsageInMB = Convert.ToInt64(Rdr[9]);
                                DateTime? TaskFreshStartTime = Convert.IsDBNull(Rdr[10]) ? null : (DateTime?)Convert.ToDateTime(Rdr[10]);
                                var TaskLatencySource = Convert.ToInt64(Rdr[11]);
                                var TaskLatencyTarget = Convert.ToInt64(Rdr[12]);
                                var TaskLatencyOverall = Convert.ToInt64(Rdr[13]);
                                var TaskFullLoadCompleted = Convert.ToBoolean(Rdr[14]);
                                DateTime? TaskFullLoadStartTime = Convert.IsDBNull(Rdr[15]) ? null : (DateTime?)Convert.ToDateTime(Rdr[15]);
                                DateTime? TaskFullLoadFinishTime = Convert.IsDBNull(Rdr[16]) ? null : (DateTime?)Convert.ToDateTime(Rdr[16]);
                                // A table state missing from the CTE list, or a task whose tables
                                // all have unlisted states, arrives here as an empty string, which
                                // the status chain treats like TABLE_COMPLETED.
                                var TableState = Convert.ToString(Rdr[17]); // TABLE_ERROR, TABLE_BEFORE_LOAD, TABLE_FULL_LOAD, TABLE_COMPLETED
                                var TableNbException = Convert.ToInt64(Rdr[18]);
                                long CdcNbDelete = Convert.ToInt64(Rdr[19]);
                                long CdcNbInsert = Convert.ToInt64(Rdr[20]);
                                long CdcNbUpdate = Convert.ToInt64(Rdr[21]);
                                // Negative deltas, as when a counter goes down between two runs,
                                // are clamped to zero; for a task's first status in range LAG is
                                // null, so the delta equals the full count. Example: 1500 now and
                                // 1200 before gives 300.
                                long CdcNbDeleteDelta = Math.Max(0, Convert.ToInt64(Rdr[22]));
                                long CdcNbInsertDelta = Math.Max(0, Convert.ToInt64(Rdr[23]));
                                long CdcNbUpdateDelta = Math.Max(0, Convert.ToInt64(Rdr[24]));

                                // This string, formatted to the second in 24-hour time, is the
                                // item key in every row, so results from all three queries for one
                                // run land on the same item; two runs within the same second would
                                // share a key.
                                var WatchDateString = WatchDate.ToString("yyyy/MM/dd HH:mm:ss");
                                // Seconds since the previous run: 10:00:00 to 10:05:00 gives 300.
                                // The first run in range has LastWatchDate equal to WatchDate, so
                                // its Duration is 0.
                                var Duration = (WatchDate - LastWatchDate).TotalSeconds;
                                // A task not in the RUNNING state is a failure whatever its tables
                                // say; otherwise the worst table state picks failure, pending or
                                // running, and completed or unknown states fall through to
                                // success.
                                var RunStatus = TaskState != "RUNNING" ? DataModel.Generic.RunStatus.Failure : TableState == "TABLE_ERROR" ? DataModel.Generic.RunStatus.Failure : TableState == "TABLE_BEFORE_LOAD" ? DataModel.Generic.RunStatus.Pending : TableState == "TABLE_FULL_LOAD" ? DataModel.Generic.RunStatus.Running : DataModel.Generic.RunStatus.Success;
                                // A second status ignores the error and before-load table states:
                                // a running task counts as success unless a table is in full load.
                                // The cast then keeps the numerically lower of the two, and the
                                // merge below also keeps the lower value, so both rely on the same
                                // ordering of RunStatus.
                                var RowStatus = (DataModel.Generic.RunStatus)Math.Min((int)(TaskState != "RUNNING" ? DataModel.Generic.RunStatus.Failure : TableState == "TABLE_FULL_LOAD" ? DataModel.Generic.RunStatus.Running : DataModel.Generic.RunStatus.Success), (int)RunStatus);
                                // Rates need a window longer than 0.1 s, which excludes the
                                // zero-length first run. Example: 600 deletes over 300 s gives 2
                                // rows per second, truncated by the cast. CdcChangePerSec holds
                                // the delete rate and feeds the Delete series.
                                long CdcChangePerSec = Duration > 0.1 ? (long)(CdcNbDeleteDelta / Duration) : 0L;
                                long CdcInsertPerSec = Duration > 0.1 ? (long)(CdcNbInsertDelta / Duration) : 0L;
                                long CdcUpdatePerSec = Duration > 0.1 ? (long)(CdcNbUpdateDelta / Duration) : 0L;

                                // Create HeaderRow
                                AttunityHeaderKey Key = new AttunityHeaderKey();
                                // Built only once per load, on the first result row; every other
                                // row in the tree hangs under it.
                                if (HeaderRow == null)
                                {
                                    HeaderRow = new Row()
                                    {
                                        DbConnection = _DbConnection,
                                        Key = Key,
                                        RowType = Key.RowType,
                                        Name = "Attunity",
                                        PaintSubItems = false,
                                        Expanded = _ExpandedMemory.Add(Key, false),
                                        Parent = null,
                                        ParentKey = null,
                                        Enabled = true,
                                        PaintStatusIcon = true,
                                        IconImage = ImgAttunity,
                                    };
                                }

                                Item HeaderItem;
                                // One header item per watch run: the first task row of a run
                                // creates it with that task's values, and later task rows of the
                                // same run are merged into it.
                                if (!HeaderRow.Items.TryGetValue(WatchDateString, out HeaderItem))
                                {
                                    var NewHeaderItem = new AttunityItem()
                                    {
                                        DbConnection = _DbConnection,
                                        Start = LastWatchDate,
                                        End = WatchDate,
                                        Row = HeaderRow,
                                        RunStatus = RowStatus,
                                        Id = Cpt,
                                        Messages = !string.IsNullOrEmpty(ErrorMessage) ? new List<Message>() { new Message(WatchDate, ErrorMessage) } : null,
                                        HostName = HostName,
                                        TaskLatencyOverall = TaskLatencyOverall,
                                        TableNbException = TableNbException,
                                        TaskState = TaskState,
                                        TableState = TableState,
                                        LastWatchDate = LastWatchDate,
                                        TaskDiskUsageInMB = TaskDiskUsageInMB,
                                        TaskFreshStartTime = TaskFreshStartTime,
                                        TaskFullLoadCompleted = TaskFullLoadCompleted,
                                        TaskFullLoadFinishTime = TaskFullLoadFinishTime,
                                        TaskFullLoadStartTime = TaskFullLoadStartTime,
                                        TaskLatencySource = TaskLatencySource,
                                        TaskLatencyTarget = TaskLatencyTarget,
                                        TaskMemoryUsageInMB = TaskMemoryUsageInMB,
                                        TaskName = TaskName,
                                        TaskStartTime = TaskStartTime,
                                        TaskStopTime = TaskStopTime,
                                        WatchDate = WatchDate,
                                        Duration = WatchDate - LastWatchDate
                                    };
                                    HeaderRow.Items.Add(WatchDateString, NewHeaderItem);
                                }
                                else if (HeaderItem is AttunityItem AItem)
                                {
                                    // Merging sums the exception counts, keeps the lowest status
                                    // together with the state strings that produced it, and takes
                                    // the maximum of latency, disk and memory, so the header shows
                                    // the worst task of the run; tasks with 40 s and 90 s overall
                                    // latency give 90.
                                    AItem.TableNbException += TableNbException;
                                    if (AItem.RunStatus > RowStatus)
                                    {
                                        AItem.RunStatus = RowStatus;
                                        AItem.TaskState = TaskState;
                                        AItem.TableState = TableState;
                                    }
                                    AItem.TaskLatencyOverall = Math.Max(AItem.TaskLatencyOverall, TaskLatencyOverall);
                                    AItem.TaskLatencyTarget = Math.Max(AItem.TaskLatencyTarget, TaskLatencyTarget);
                                    AItem.TaskLatencySource = Math.Max(AItem.TaskLatencySource, TaskLatencySource);
                                    AItem.TaskDiskUsageInMB = Math.Max(AItem.TaskDiskUsageInMB, TaskDiskUsageInMB);
                                    AItem.TaskMemoryUsageInMB = Math.Max(AItem.TaskMemoryUsageInMB, TaskMemoryUsageInMB);
                                }

                                // Create StatGlobalRow
                                if (StatGlobalRow == null)
                                {
                                    // Empty task, table and counter names mark the global
                                    // statistics container row.
                                    AttunityStatisticsKey StatKey = new AttunityStatisticsKey("", "", "");
                                    StatGlobalRow = new Row()
                                    {
                                        DbConnection = _DbConnection,
                                        Enabled = true,
                                        Key = StatKey,
                                        Name = "Global Statistics",
                                        PaintSubItems = false,
                                        Parent = HeaderRow,
                                        ParentKey = Key,
                                        RowType = StatKey.RowType,
                                        Expanded = _ExpandedMemory.Add(StatKey, false),
                                        PaintStatusIcon = false,
                                        IconImage = ImgStat,
                                };
                                    // Added to the header's children only on this first-row path;
                                    // later rows reuse the cached local.
                                    HeaderRow.Children.Add(StatKey, StatGlobalRow);
                                }

                                // Add statistics
                                StatMemoryRow = AddStatistics(StatGlobalRow, StatMemoryRow, StatMemoryKey, TaskMemoryUsageInMB, TaskName, WatchDateString, Cpt, WatchDate, LastWatchDate, "MB", ImgMemoryUsage);
                                StatDiskRow = AddStatistics(StatGlobalRow, StatDiskRow, StatDiskKey, TaskDiskUsageInMB, TaskName, WatchDateString, Cpt, WatchDate, LastWatchDate, "MB", ImgDiskUsage);
                                StatLatencyRow = AddStatistics(StatGlobalRow, StatLatencyRow, StatLatencyKey, TaskLatencyOverall, TaskName, WatchDateString, Cpt, WatchDate, LastWatchDate, "s", ImgOverallLatency);
                                // The total change chart stacks each task's summed delete, insert
                                // and update rates; the three charts that follow sit under it as
                                // children and split the same rates by operation.
                                StatCdcRow = AddStatistics(StatGlobalRow, StatCdcRow, StatCdcKey, CdcChangePerSec + CdcInsertPerSec + CdcUpdatePerSec, TaskName, WatchDateString, Cpt, WatchDate, LastWatchDate, "rows / s", ImgCdc);
                                StatCdcInsertRow = AddStatistics(StatCdcRow, StatCdcInsertRow, StatCdcInsertKey, CdcInsertPerSec, TaskName, WatchDateString, Cpt, WatchDate, LastWatchDate, "rows / s", ImgCdcInsert);
                                StatCdcUpdateRow = AddStatistics(StatCdcRow, StatCdcUpdateRow, StatCdcUpdateKey, CdcUpdatePerSec, TaskName, WatchDateString, Cpt, WatchDate, LastWatchDate, "rows / s", ImgCdcUpdate);
                                StatCdcDeleteRow = AddStatistics(StatCdcRow, StatCdcDeleteRow, StatCdcDeleteKey, CdcChangePerSec, TaskName, WatchDateString, Cpt, WatchDate, LastWatchDate, "rows / s", ImgCdcDelete);

                                // Only rows that carry a task build task rows, task items and task
                                // statistics; a run without task status contributes to the header
                                // and global rows only.
                                if (TaskName != null)
                                {
                                    // Create TaskRow
                                    AttunityTaskKey TaskKey = new AttunityTaskKey(TaskName);
                                    // Task rows are keyed by task name under the header, so every
                                    // run of a task appends to the same row.
                                    if (!HeaderRow.Children.TryGetValue(TaskKey, out var TaskRow))
                                    {
                                        TaskRow = new Row()
                                        {
                                            DbConnection = _DbConnection,
                                            Enabled = true,
                                            Key = TaskKey,
                                            Name = TaskName,
                                            PaintSubItems = false,
                                            Parent = HeaderRow,
                                            ParentKey = Key,
                                            RowType = TaskKey.RowType,
                                            Expanded = _ExpandedMemory.Add(TaskKey, false),
                                            PaintStatusIcon = true,
                                            IconImage = ImgTask,
                                        };
                                        HeaderRow.Children.Add(TaskKey, TaskRow);
                                    }

                                    // Create TaskItem
                                    if (!TaskRow.Items.TryGetValue(WatchDateString, out var TaskItem))
                                    {
                                        var NewTaskItem = new AttunityItem()
                                        {
                                            DbConnection = _DbConnection,
                                            Start = LastWatchDate,
                                            End = WatchDate,
                                            Row = TaskRow,
                                            RunStatus = RowStatus,
                                            Id = Cpt,
                                            Messages = !string.IsNullOrEmpty(ErrorMessage) ? new List<Message>() { new Message(WatchDate, ErrorMessage) } : null,
                                            HostName = HostName,
                                            TaskLatencyOverall = TaskLatencyOverall,
                                            TableNbException = TableNbException,
                                            TaskState = TaskState,
                                            TableState = TableState,
                                            LastWatchDate = LastWatchDate,
                                            TaskDiskUsageInMB = TaskDiskUsageInMB,
                                            TaskFreshStartTime = TaskFreshStartTime,
                                            TaskFullLoadCompleted = TaskFullLoadCompleted,
                                            TaskFullLoadFinishTime = TaskFullLoadFinishTime,
                                            TaskFullLoadStartTime = TaskFullLoadStartTime,
                                            TaskLatencySource = TaskLatencySource,
                                            TaskLatencyTarget = TaskLatencyTarget,
                                            TaskMemoryUsageInMB = TaskMemoryUsageInMB,
                                            TaskName = TaskName,
                                            TaskStartTime = TaskStartTime,
                                            TaskStopTime = TaskStopTime,
                                            WatchDate = WatchDate,
                                            Duration = WatchDate - LastWatchDate
                                        };
                                        TaskRow.Items.Add(WatchDateString, NewTaskItem);
                                    }
                                    else if (TaskItem is AttunityItem ATItem)
                                    {
                                        ATItem.TableNbException += TableNbException;
                                        if (ATItem.RunStatus > RowStatus)
                                        {
                                            ATItem.RunStatus = RowStatus;
                                            ATItem.TaskState = TaskState;
                                            ATItem.TableState = TableState;
                                        }
                                    }

                                    // Create TaskStatRow
                                    var TaskStatKey = new AttunityStatisticsKey(TaskName, "", "");
                                    if (!TaskRow.Children.TryGetValue(TaskStatKey, out var TaskStatRow))
                                    {
                                        TaskStatRow = new Row()
                                        {
                                            DbConnection = _DbConnection,
                                            Enabled = true,
                                            Key = TaskStatKey,
                                            Name = "Task Statistics",
                                            PaintSubItems = false,
                                            Parent = TaskRow,
                                            ParentKey = TaskKey,
                                            RowType = TaskStatKey.RowType,
                                            Expanded = _ExpandedMemory.Add(TaskStatKey, false),
                                            PaintStatusIcon = false,
                                            IconImage = ImgStat,
                                        };
                                        TaskRow.Children.Add(TaskStatKey, TaskStatRow);
                                    }

                                    // Add statistics
                                    AddStatistics(TaskStatRow, null, new AttunityStatisticsKey(TaskName, "", "Memory Usage"), TaskMemoryUsageInMB, TaskName, WatchDateString, Cpt, WatchDate, LastWatchDate, "MB", ImgMemoryUsage);
                                    AddStatistics(TaskStatRow, null, new AttunityStatisticsKey(TaskName, "", "Disk Usage"), TaskDiskUsageInMB, TaskName, WatchDateString, Cpt, WatchDate, LastWatchDate, "MB", ImgDiskUsage);
                                    AddStatistics(TaskStatRow, null, new AttunityStatisticsKey(TaskName, "", "Overall Latency"), TaskLatencyOverall, TaskName, WatchDateString, Cpt, WatchDate, LastWatchDate, "s", ImgOverallLatency);
                                    // One change chart per task with three series: the first call
                                    // finds or creates it and returns it, and the next two calls
                                    // reuse that row under the same key to add the Update and
                                    // Delete values for the run.
                                    var TaskStatCdcRow = AddStatistics(TaskStatRow, null, new AttunityStatisticsKey(TaskName, "", "Change Capture Volumes"), CdcInsertPerSec, "Insert", WatchDateString, Cpt, WatchDate, LastWatchDate, "rows / s", ImgCdc);
                                    AddStatistics(TaskStatRow, TaskStatCdcRow, new AttunityStatisticsKey(TaskName, "", "Change Capture Volumes"), CdcUpdatePerSec, "Update", WatchDateString, Cpt, WatchDate, LastWatchDate, "rows / s", ImgCdc);
                                    AddStatistics(TaskStatRow, TaskStatCdcRow, new AttunityStatisticsKey(TaskName, "", "Change Capture Volumes"), CdcChangePerSec, "Delete", WatchDateString, Cpt, WatchDate, LastWatchDate, "rows / s", ImgCdc);
                                }
                                // Advanced after every item of this row is built, so they all
                                // share the id.
                                Cpt++;
                            }
                        }
                    }

                    // Add exceptions
                    if (HeaderRow != null)
                    {
                        using (IDbCommand Cmd = Db.CreateCommand())
                        {
                            Cmd.CommandTimeout = Timeout;
                            Cmd.CommandType = CommandType.Text;
                            // Error-level log lines are matched to runs whose window overlaps the
                            // log file's creation-to-modification span and contains the log date.
                            // No parameters are needed, because the temporary table already holds
                            // only runs in range. Ordering by task, run and log date keeps
                            // messages in time order on each item.
                            Cmd.CommandText = $@"
SELECT
	lf.TaskName,
	run.WatchDate,
	l.LogDate,
	l.LogComponent,
	l.LogMessage
FROM {TempTable} run
INNER JOIN M3_ODS_PROD.ATTREP.WatcherTaskLogFile lf ON run.WatchDate >= lf.FileCreationDate AND run.LastWatchDate <= lf.FileModificationDate
INNER JOIN M3_ODS_PROD.ATTREP.WatcherTaskLog l ON l.LogFileKey = lf.LogFileKey AND l.LogDate BETWEEN run.LastWatchDate AND run.WatchDate
WHERE l.LogLevel = 'E'
ORDER BY 1, 2, 3
";

                            using (IDataReader Rdr = Cmd.ExecuteReader())
                            {
                                while (Rdr.Read())
                                {
                                    var TaskName = Convert.ToString(Rdr[0]);
                                    var WatchDate = Convert.ToDateTime(Rdr[1]);
                                    var LogDate = Convert.ToDateTime(Rdr[2]);
                                    var LogComponent = Convert.ToString(Rdr[3]);
                                    var LogMessage = Convert.ToString(Rdr[4]);

                                    var TaskKey = new AttunityTaskKey(TaskName);
                                    // Only task items receive log lines; lines for a task or run
                                    // without an item built above are dropped, and the header item
                                    // keeps just the run's error message.
                                    if (HeaderRow.Children.TryGetValue(TaskKey, out var TaskRow))
                                    {
                                        var WatchDateString = WatchDate.ToString("yyyy/MM/dd HH:mm:ss");
                                        if (TaskRow.Items.TryGetValue(WatchDateString, out var TaskItem))
                                        {
                                            if (TaskItem.Messages == null)
                                                TaskItem.Messages = new List<Message>();
                                            // Appended after any error message the item was
                                            // created with, formatted as the component in brackets
                                            // followed by the text: component X and text Y give
                                            // "[X] Y".
                                            TaskItem.Messages.Add(new Message(LogDate, $"[{LogComponent}] {LogMessage}"));
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Table detail is optional, switched by a registry setting, and needs the
                    // header and task rows built above.
                    if (CustomRegistry.IncludeAttunityTableDetails && HeaderRow != null)
                    {
                        using (IDbCommand Cmd = Db.CreateCommand())
                        {
                            Cmd.CommandTimeout = Timeout;
                            Cmd.CommandType = CommandType.Text;
                            // Lists every table status for every run and task in range, with
                            // exception counts per run, task and table, ordered so that the rows
                            // of one run arrive together.
                            Cmd.CommandText = $@"
SELECT
    run.WatchDate,
    run.LastWatchDate,
    tbl.TaskName,
    tbl.TableName,
    tbl.TableState,
    tbl.TableOwner,
    tbl.UpdateTime AS TableUpdateTime,
    tbl.LastTime AS TableLastTime,
    tbl.CdcLastUpdateTime AS TableCdcLastUpdateTime,
    ISNULL(exc.NbException, 0) AS TableNbException
FROM {TempTable} run
INNER JOIN M3_ODS_PROD.ATTREP.WatcherTaskStatus tsk WITH (NOLOCK) ON tsk.WatchRunKey = run.WatchRunKey
INNER JOIN M3_ODS_PROD.ATTREP.WatcherTableStatus tbl WITH (NOLOCK) ON tbl.WatchTaskKey = tsk.WatchTaskKey
LEFT JOIN
(
    SELECT
        run.WatchDate,
        exc.TASK_NAME,
        exc.TABLE_NAME,
        COUNT(*) AS NbException
    FROM M3_ODS_PROD.CONF.MONITOR_ALL_APPLY_EXCEPTIONS exc WITH (NOLOCK)
    INNER JOIN {TempTable} run WITH (NOLOCK) ON exc.ERROR_TIME BETWEEN run.LastWatchDate AND run.WatchDate
    WHERE exc.ERROR_TIME BETWEEN @StartDate AND @EndDate
    GROUP BY run.WatchDate, exc.TASK_NAME, exc.TABLE_NAME
) exc
    ON exc.WatchDate = tbl.WatchDate
    AND exc.TASK_NAME = tbl.TaskName
    AND exc.TABLE_NAME = tbl.TableName
ORDER BY run.WatchDate, tbl.TaskName, tbl.TableName
";
                            Helper.AddParameter(Cmd, "StartDate", _StartDate);
                            Helper.AddParameter(Cmd, "EndDate", _EndDate);

                            using (IDataReader Rdr = Cmd.ExecuteReader())
                            {
                                while (Rdr.Read())
                                {
                                    var WatchDate = Convert.ToDateTime(Rdr[0]);
                                    var LastWatchDate = Convert.ToDateTime(Rdr[1]);
                                    var TaskName = Convert.IsDBNull(Rdr[2]) ? null : Convert.ToString(Rdr[2]);
                                    var TableName = Convert.IsDBNull(Rdr[3]) ? null : Convert.ToString(Rdr[3]);
                                    var TableState = Convert.ToString(Rdr[4]);
                                    var TableOwner = Convert.ToString(Rdr[5]);
                                    DateTime? TableUpdateTime = Convert.IsDBNull(Rdr[6]) ? null : (DateTime?)Convert.ToDateTime(Rdr[6]);
                                    DateTime? TableLastTime = Convert.IsDBNull(Rdr[7]) ? null : (DateTime?)Convert.ToDateTime(Rdr[7]);
                                    DateTime? TableCdcLastUpdateTime = Convert.IsDBNull(Rdr[8]) ? null : (DateTime?)Convert.ToDateTime(Rdr[8]);
                                    var TableNbException = Convert.ToInt64(Rdr[9]);

                                    // Table rows are only created under task rows that already
                                    // exist; rows for other tasks are skipped, but Cpt still
                                    // advances for them.
                                    var TaskKey = new AttunityTaskKey(TaskName);
                                    if (HeaderRow.Children.TryGetValue(TaskKey, out var TaskRow))
                                    {
                                        var WatchDateString = WatchDate.ToString("yyyy/MM/dd HH:mm:ss");
                                        // Unlike the task-level status, this maps only the table's
                                        // own state; the task state plays no part.
                                        var RunStatus = TableState == "TABLE_ERROR" ? DataModel.Generic.RunStatus.Failure : TableState == "TABLE_BEFORE_LOAD" ? DataModel.Generic.RunStatus.Pending : TableState == "TABLE_FULL_LOAD" ? DataModel.Generic.RunStatus.Running : DataModel.Generic.RunStatus.Success;

                                        // Create TableRow
                                        AttunityTableKey Key = new AttunityTableKey(TaskName, TableName);
                                        // Table rows are keyed by task and table name under their
                                        // task row.
                                        if (!TaskRow.Children.TryGetValue(Key, out var Row))
                                        {
                                            Row = new Row()
                                            {
                                                DbConnection = _DbConnection,
                                                Enabled = true,
                                                Key = Key,
                                                Name = TableName,
                                                PaintSubItems = false,
                                                Parent = TaskRow,
                                                ParentKey = TaskKey,
                                                RowType = Key.RowType,
                                                Expanded = _ExpandedMemory.Add(Key, false),
                                                PaintStatusIcon = true,
                                                IconImage = ImgTable,
                                        };
                                            TaskRow.Children.Add(Key, Row);
                                        }

                                        // Create Item
                                        AttunityItem Item = new AttunityItem()
                                        {
                                            DbConnection = _DbConnection,
                                            Start = LastWatchDate,
                                            End = WatchDate,
                                            Row = Row,
                                            RunStatus = RunStatus,
                                            Id = Cpt,
                                            TableCdcLastUpdateTime = TableCdcLastUpdateTime,
                                            TableNbException = TableNbException,
                                            LastWatchDate = LastWatchDate,
                                            TableLastTime = TableLastTime,
                                            TableName = TableName,
                                            TableState = TableState,
                                            TableUpdateTime = TableUpdateTime,
                                            TaskName = TaskName,
                                            WatchDate = WatchDate,
                                            TableOwner = TableOwner,
                                            Duration = WatchDate - LastWatchDate
                                        };
                                        // The item is built before this check; if the table
                                        // already has an item for the same run second, the new one
                                        // is discarded and the first one stays.
                                        if (!Row.Items.ContainsKey(WatchDateString))
                                        {
                                            Row.Items.Add(WatchDateString, Item);
                                        }
                                    }
                                    Cpt++;
                                }
                            }
                        }
                    }
                }

                // Update legend max value
                foreach (var Row in _AllStackedAreaRows)
                {
                    if (Row != StatCdcInsertRow && Row != StatCdcUpdateRow && Row != StatCdcDeleteRow)
                        Row.SetLegendMaxValueFromDynamicValues();
                }

                // The insert, update and delete series use the max value of the total volume
                if (StatCdcInsertRow != null && StatCdcUpdateRow != null && StatCdcDeleteRow != null && StatCdcRow != null)
                    StatCdcInsertRow.Legend.MaxValue = StatCdcUpdateRow.Legend.MaxValue = StatCdcDeleteRow.Legend.MaxValue = StatCdcRow.Legend.MaxValue;

                // Reached only when every query has finished; a failed probe returned earlier with
                // Aborted.
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Done);
            }
            catch (ThreadAbortException)
            {
                // A thread abort is recorded as Aborted rather than Error and is not rethrown by
                // this handler.
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
            }
            catch (Exception)
            {
                // Any other failure is recorded as Error and rethrown with throw;, which keeps its
                // original stack trace.
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Error);
                throw;
            }

            // Only the header is returned; tasks, tables and statistics are reached through its
            // Children.
            if (HeaderRow == null)
                return null;
            return new Dictionary<AbstractKey, Row>()
            {
                { HeaderRow.Key, HeaderRow },
            };
        }        

        /// <summary>
        /// Finds or creates the chart row for StatKey under ParentRow unless StatRow already holds
        /// it, adds CounterValue under SeriesName to that row's item for the run, and returns the
        /// row for the caller to cache. A null key returns null with nothing done. New rows are
        /// recorded in _AllStackedAreaRows for the legend pass, and their legend starts with the
        /// counter name and unit.
        /// </summary>
        private StackedAreaRow AddStatistics(Row ParentRow, StackedAreaRow StatRow, AttunityStatisticsKey StatKey, double CounterValue, string SeriesName, string WatchDateString, long Cpt, DateTime WatchDate, DateTime LastWatchDate, string Unit, System.Drawing.Image IconImage)
        {
            if (StatKey == null)
                return null;

            // Create the StatRow if not done already
            if (StatRow == null)
            {
                // An existing child under the same key is reused; the as cast yields null if that
                // child is not a stacked-area row.
                if (!ParentRow.Children.TryGetValue(StatKey, out var StatAbstractRow))
                {
                    StatRow = new StackedAreaRow()
                    {
                        DbConnection = _DbConnection,
                        Enabled = true,
                        Key = StatKey,
                        Name = StatKey.CounterName,
                        PaintSubItems = false,
                        Parent = ParentRow,
                        ParentKey = ParentRow.Key,
                        RowType = StatKey.RowType,
                        Expanded = _ExpandedMemory.Add(StatKey, false),
                        PaintStatusIcon = false,
                        IconImage = IconImage,
                        Legend = new Legend(StatKey.CounterName, false, Unit, 0, 0),
                        SortSeriesInSummary = true,
                    };
                    _AllStackedAreaRows.Add(StatRow);
                    // Scales the default display height sixfold; this applies to every chart row
                    // created here, global and per task.
                    StatRow.DisplayHeight *= 6;
                    ParentRow.Children.Add(StatKey, StatRow);
                }
                else
                {
                    StatRow = StatAbstractRow as StackedAreaRow;
                }
            }

            // A null series name, as for a run without a task, or a null date leaves the row
            // created but adds no item.
            if (SeriesName != null && WatchDateString != null)
            {
                // Create StatItem
                if (StatRow.Items.TryGetValue(WatchDateString, out var StatItem))
                {
                    // If the run already has an item, a series name already present keeps its
                    // first value; later values for the same run and series are ignored.
                    if (StatItem is StackedAreaItem StatSAItem)
                    {
                        if (!StatSAItem.Values.ContainsKey(SeriesName))
                            StatSAItem.Values.Add(SeriesName, CounterValue);
                    }
                }
                else
                {
                    // Chart items always report success and share the row's Legend object, so the
                    // legend maximum set at the end of Load applies to every item of the row.
                    StackedAreaItem NewStatItem = new StackedAreaItem()
                    {
                        DbConnection = _DbConnection,
                        Start = LastWatchDate,
                        End = WatchDate,
                        Row = StatRow,
                        RunStatus = DataModel.Generic.RunStatus.Success,
                        Id = Cpt,
                        Duration = WatchDate - LastWatchDate,
                        Legend = StatRow.Legend
                    };
                    StatRow.Items.Add(WatchDateString, NewStatItem);
                    NewStatItem.Values.Add(SeriesName, CounterValue);
                }

                // Register the series in the legend
                StatRow.Legend.AddNewSeries(SeriesName);
            }
            return StatRow;
        }

        /// <summary>
        /// Loaded once per type from the resources and shared by every row; ImgStat serves both the
        /// global and the per-task statistics containers, and ImgCdc marks both the global total
        /// chart and each task's change chart.
        /// </summary>
        private static System.Drawing.Bitmap ImgMemoryUsage = Resources.Resources.SqlMemory;
        private static System.Drawing.Bitmap ImgDiskUsage = Resources.Resources.DiskSpace;
        private static System.Drawing.Bitmap ImgOverallLatency = Resources.Resources.AttunityLatency;
        private static System.Drawing.Bitmap ImgCdc = Resources.Resources.AttunityCdc;
        private static System.Drawing.Bitmap ImgCdcInsert = Resources.Resources.AttunityInsert;
        private static System.Drawing.Bitmap ImgCdcUpdate = Resources.Resources.AttunityUpdate;
        private static System.Drawing.Bitmap ImgCdcDelete = Resources.Resources.AttunityDelete;
        private static System.Drawing.Bitmap ImgTask = Resources.Resources.AttunityTask;
        private static System.Drawing.Bitmap ImgStat = Resources.Resources.AgentCategory;
        private static System.Drawing.Bitmap ImgTable = Resources.Resources.AttunityTable;
        private static System.Drawing.Bitmap ImgAttunity = Resources.Resources.Attunity;
    }
}
