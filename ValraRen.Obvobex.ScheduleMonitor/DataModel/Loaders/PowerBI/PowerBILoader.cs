/*
 * Builds a tree of timeline rows for one date window from the ReportServer log tables and the
 * monitor snapshot tables, with a PowerBI header row above optional Data Refresh, Performance,
 * Errors and SSAS Memory category rows. Load stores the connection, window and helpers in fields,
 * checks that the two log tables can be queried, creates HeaderRow and then calls the four loaders
 * in a fixed order. Each loader attaches its own category row to HeaderRow, and only after filling
 * it. LoadDataRefreshSchedule fills _AllErrorsByDate from failed subscription runs, and LoadError
 * turns that map into error counts per time slot, so LoadError must run after it. The Add helpers
 * create rows keyed by order and name, and create or reuse items keyed by the slot start formatted
 * as text.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Collections;
using ValraRen.Obvobex.Connection;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.PowerBI
{
    /// <summary>
    /// Loader for the PowerBI part of the schedule monitor; one instance keeps the arguments of its
    /// latest Load call in fields, so the private loaders only work during a Load call.
    /// </summary>
    public class PowerBILoader : AbstractLoader
    {
        #region Private Members

        /// <summary>
        /// Set by Load and copied onto every row and item built here.
        /// </summary>
        private DatabaseConnection _DbConnection;
        /// <summary>
        /// Gives each new row its Expanded value; every row passes its key and false to its Add
        /// method.
        /// </summary>
        private ExpandedMemory _ExpandedMemory;
        /// <summary>
        /// Start of the loaded window; used for the SQL parameters, the error slot grid and the
        /// slot size.
        /// </summary>
        private DateTime _StartDate;
        /// <summary>
        /// End of the loaded window; the error slot loop stops once a slot start reaches it.
        /// </summary>
        private DateTime _EndDate;
        
        /// <summary>
        /// Icons are static, so all loader instances share these images; the data refresh and
        /// duration icons use the same resource.
        /// </summary>
        private static System.Drawing.Image
            _ImagePowerBI = Resources.Resources.PowerBI_16,
            _ImagePowerBIDataRefresh = Resources.Resources.AttunityLatency,
            _ImagePowerBIFolder = Resources.Resources.AgentCategory,
            _ImagePowerBIReport = Resources.Resources.PowerBI_Report,
            _ImagePowerBIPerformance = Resources.Resources.PowerBI_Perf,
            _ImagePowerBIMemory = Resources.Resources.SqlMemory,
            _ImagePowerBIError = Resources.Resources.PowerBI_Error,
            _ImagePowerBIUser = Resources.Resources.PowerBI_User,
            _ImagePowerBIDuration = Resources.Resources.AttunityLatency,
            _ImagePowerBINbExecution = Resources.Resources.Hash;

        /// <summary>
        /// May be null; every status update checks for null first.
        /// </summary>
        private ExpectedTasks _ExpectedTasks;

        /// <summary>
        /// Number of time slots the window is split into, both for the error counts in LoadError
        /// and, through string.Format, for the slot table in the performance query.
        /// </summary>
        private const int
            _NbPerfSlot = 200;

        /// <summary>
        /// Subscription error messages grouped by run end time. The map is a SortedList, so
        /// LoadError can walk it in ascending time order. It is rebuilt by each
        /// LoadDataRefreshSchedule call and read by LoadError.
        /// </summary>
        private IDictionary<DateTime, List<string>>
            _AllErrorsByDate;

        #endregion

        #region Accessors

        /// <summary>
        /// Root row of this loader. Load resets it to null, so it stays null when the log table
        /// check fails, and the final check then returns null.
        /// </summary>
        public ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic.Row
            HeaderRow
        {
            // Every category row takes HeaderRow as its parent, so the loaders must only be called
            // after Load has set it.
            get;
            private set;
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public PowerBILoader()
            : base(TaskDefinition.PowerBiLoad)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns a dictionary with HeaderRow as its single entry, or null when the log tables
        /// cannot be read or no category row was added. StartDate and EndDate bound every query,
        /// and the fields set first are read by all the private loaders.
        /// </summary>
        public override IDictionary<AbstractKey, DataModel.Generic.Row> Load(Connection.DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
        {
            #region Init

            // The fields must be set before any loader runs, because the loaders read them instead
            // of taking parameters.
            _DbConnection = DbConnection;
            _ExpandedMemory = ExpandedMemory;
            _ExpectedTasks = ExpectedTasks;
            _StartDate = StartDate;
            _EndDate = EndDate;

            // Clears the tree left by an earlier call, so a failed check cannot return stale rows.
            HeaderRow = null;

            // The task is marked Running here, and every later exit path sets Aborted, Error or
            // Done.
            if (_ExpectedTasks != null)
            {
                // ExpectedTasks here is the parameter, which the field was just set to, so the
                // call reaches the same object as the field.
                _ExpectedTasks.Add(this.Task, ExpectedTasks.Status.Running);
            }

            #endregion

            // Errors other than a thread abort set the status to Error and are rethrown. A thread
            // abort only sets Aborted, and the method then goes on to the final check.
            try
            {
                // One connection is shared by all loaders and is disposed when the block ends,
                // including on the early return.
                using (IDbConnection
                        cnn = _DbConnection.GetConnection())
                {
                    // Check PowerBI log tables
                    if (
                        !cnn.TryExecuteNonQuery("SELECT TOP 1 1 FROM ReportServer.dbo.ExecutionLog3", 0)
                        || !cnn.TryExecuteNonQuery("SELECT TOP 1 ContentSize FROM ReportServer.dbo.Catalog", 0)
                        )
                    {
                        // Both ExecutionLog3 and the ContentSize column of Catalog are needed, by
                        // the data refresh query and the memory part of the performance query. If
                        // either probe fails, nothing is loaded and null is returned.
                        if (_ExpectedTasks != null) _ExpectedTasks.SetStatus(this.Task, ScheduleMonitor.ExpectedTasks.Status.Aborted);
                        // HeaderRow is still null here, so callers get no PowerBI row at all.
                        return null;
                    }

                    #region Header Row

                    // header row for this loader
                    PowerBIHeaderKey
                        headerKey = new PowerBIHeaderKey();
                    // The header row has no parent. Loaders add their categories to its Children,
                    // and the count of those children decides whether anything is returned.
                    HeaderRow = new DataModel.Generic.Row()
                    {
                        DbConnection = _DbConnection,
                        Key = headerKey,
                        RowType = headerKey.RowType,
                        Name = "PowerBI",

                        PaintSubItems = false,
                        Expanded = _ExpandedMemory.Add(headerKey, false),
                        Parent = null,
                        ParentKey = null,
                        Enabled = true,
                        IconImage = _ImagePowerBI,
                    };

                    #endregion

                    // Load PowerBI data refresh calendar
                    LoadDataRefreshSchedule(cnn);

                    // Load PowerBI performance
                    LoadPerformance(cnn);

                    // Load PowerBi user login errors
                    LoadError();

                    // Load PowerBI SSAS memory
                    LoadMemory(cnn);
                }

                #region we return a dictionnary of one row here!

                // Done is set only after all four loaders finish without throwing.
                if (_ExpectedTasks != null) _ExpectedTasks.SetStatus(this.Task, ScheduleMonitor.ExpectedTasks.Status.Done);
                #endregion
            }
            catch (System.Threading.ThreadAbortException)
            {
                // An aborted thread leaves the status at Aborted, and control falls through to the
                // child check below.
                if (_ExpectedTasks != null) _ExpectedTasks.SetStatus(this.Task, ScheduleMonitor.ExpectedTasks.Status.Aborted);
            }
            catch (Exception)
            {
                // The status is recorded before rethrowing, so callers tracking expected tasks see
                // the failure.
                if (_ExpectedTasks != null) _ExpectedTasks.SetStatus(this.Task, ScheduleMonitor.ExpectedTasks.Status.Error);
                throw;
            }
            // do not show loader if nothing to show
            if (HeaderRow == null || HeaderRow.Children == null || HeaderRow.Children.Count == 0)
                return null;

            // Keyed by the header key, so callers can merge this dictionary with those of other
            // loaders.
            return new Dictionary<AbstractKey, DataModel.Generic.Row>()
            {
                {
                    HeaderRow.Key,
                    HeaderRow
                }
            };
        }

        #endregion

        #region Loaders
        /// <summary>
        /// Loads the scheduled data refresh calendar
        /// </summary>
        /// <param name="Connection"></param>
        private void LoadDataRefreshSchedule(IDbConnection Connection)
        {
            // Created lazily on the first execution row, so an empty result adds no Data Refresh
            // category.
            DataModel.Generic.Row
                dataRefreshRow = null;
            // Failed subscription runs per report path, each as start, end and message. They are
            // later matched to executions of the same path whose time span lies inside the run.
            IDictionary<string, List<Tuple<DateTime, DateTime, string>>>
                subscriptionHistoryByReportPath = new QuickSortedList<string, List<Tuple<DateTime, DateTime, string>>>();

            // Rebuilt on every call, so errors from an earlier Load call do not leak into
            // LoadError.
            _AllErrorsByDate = new SortedList<DateTime, List<string>>();

            // !! SubscriptionHistory table does not exist when no subscriptions, but mandatory to display error !!
            if (Connection.TryExecuteNonQuery("SELECT TOP 1 1 FROM ReportServer.dbo.SubscriptionHistory", 0))
            {
                // Reads only subscription runs with Status 2 that have start, end and message set,
                // ordered by path then start time.
                using (
                    IDbCommand
                        cmd = Connection.CreateCommand()
                    )
                {
                    // Timeout comes from the base loader and applies to each query.
                    cmd.CommandTimeout = this.Timeout;

                    cmd.CommandText = @"
SELECT c.Path, sh.StartTime, sh.EndTime, sh.Message, sh.Details
FROM ReportServer.dbo.SubscriptionHistory sh
LEFT JOIN ReportServer.dbo.ReportSchedule s ON s.SubscriptionID = sh.SubscriptionID
LEFT JOIN ReportServer.dbo.Catalog c ON c.ItemID = s.ReportID
WHERE sh.StartTime BETWEEN @StartDate AND @EndDate
AND sh.Status = 2
AND sh.StartTime IS NOT NULL
AND sh.EndTime IS NOT NULL
AND sh.Message IS NOT NULL
ORDER BY 1, 2
";
                    // The run start time must fall between these two parameters; the end time is
                    // not filtered, so a run may end after EndDate.
                    Helper.AddParameter(cmd, "StartDate", _StartDate);
                    Helper.AddParameter(cmd, "EndDate", _EndDate);

                    // Each row adds its main message and any JSON embedded messages to two places:
                    // the history list of its report and the error list for its end time.
                    using (IDataReader
                            reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A NULL path from the left joins comes back from Convert.ToString as
                            // an empty string, and the next check relies on that.
                            string
                                reportPath = Convert.ToString(reader[0]);
                            DateTime
                                startTime = Convert.ToDateTime(reader[1]),
                                endTime = Convert.ToDateTime(reader[2]);
                            string
                                error = Convert.ToString(reader[3]) ?? "???",
                                details = Convert.ToString(reader[4]);
                            List<Tuple<DateTime, DateTime, string>>
                                history;

                            // Runs with no report path still count in _AllErrorsByDate. Their
                            // history list is thrown away, because no execution can be matched to
                            // them by path.
                            if (string.IsNullOrEmpty(reportPath))
                            {
                                // helper list only
                                history = new List<Tuple<DateTime, DateTime, string>>();
                            }
                            else if (!subscriptionHistoryByReportPath.TryGetValue(reportPath, out history))
                            {
                                // The first failed run of a path creates its list; later runs of
                                // the same path append to it in start order, following the ORDER
                                // BY.
                                history = new List<Tuple<DateTime, DateTime, string>>();
                                subscriptionHistoryByReportPath.Add(reportPath, history);
                            }

                            List<string>
                                errors;
                            // Runs that end at the same instant share one list, so their messages
                            // fall into the same error slot in LoadError.
                            if (!_AllErrorsByDate.TryGetValue(endTime, out errors))
                            {
                                errors = new List<string>();
                                _AllErrorsByDate.Add(endTime, errors);
                            }

                            // add main error, find it by report path
                            history.Add(new Tuple<DateTime, DateTime, string>(startTime, endTime, error));
                            // The main message goes into both structures, so it can show on the
                            // matching execution and in the error counts.
                            errors.Add(error);

                            // Add embedded errors
                            if (!string.IsNullOrEmpty(details) && details.StartsWith("{") && details.EndsWith("}"))
                            {
                                // Details is parsed only when it looks like a JSON object, meaning
                                // it starts with { and ends with }. Other text is ignored.
                                Newtonsoft.Json.Linq.JToken
                                    json = Newtonsoft.Json.Linq.JToken.Parse(details);

                                // Details without an Errors member have no embedded errors.
                                foreach (Newtonsoft.Json.Linq.JToken
                                    jtokenError in json.SelectToken("Errors") ?? new Newtonsoft.Json.Linq.JArray())
                                {
                                    // Only entries whose Message is a plain JSON value are added;
                                    // objects, arrays or missing messages are skipped.
                                    Newtonsoft.Json.Linq.JToken
                                        jtokenMessage = jtokenError.SelectToken("Message");
                                    if (jtokenMessage is Newtonsoft.Json.Linq.JValue)
                                    {
                                        // Each embedded message is counted separately, so one run
                                        // with two embedded errors adds three messages in total.
                                        string message = ((jtokenMessage as Newtonsoft.Json.Linq.JValue).Value as object).ToString();
                                        history.Add(new Tuple<DateTime, DateTime, string>(startTime, endTime, message));
                                        errors.Add(message);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            #region PowerBI Report Catalog Refresh

            // Reads every cache refresh execution whose start falls in the window. A still running
            // execution gets the database server time as its end, and rows are ordered by
            // ExecutionId.
            using (
                IDbCommand
                    cmd = Connection.CreateCommand()
                )
            {
                // Same timeout as the subscription query.
                cmd.CommandTimeout = this.Timeout;

                cmd.CommandText = @"
SELECT
	l.InstanceName,
	l.ItemPath,
	l.UserName,
	l.ExecutionId,
	l.ItemAction,
	l.TimeStart,
	ISNULL(l.TimeEnd, GETDATE()) AS TimeEnd,
	l.Source,
	l.Status,
	l.ByteCount
FROM ReportServer.dbo.ExecutionLog3 l
WHERE l.TimeStart BETWEEN @StartDate AND @EndDate
AND l.RequestType = 'Refresh Cache'
ORDER BY l.ExecutionId
";
                // Only TimeStart is bounded by the window; TimeEnd may lie after EndDate.
                Helper.AddParameter(cmd, "StartDate", _StartDate);
                Helper.AddParameter(cmd, "EndDate", _EndDate);

                // Each execution becomes one item, copied into the Data Refresh row and into every
                // folder row along its path.
                using (IDataReader
                        reader = cmd.ExecuteReader())
                {
                    // Running index used as the Id of each execution item; it grows for every row
                    // read, including rows later dropped as duplicates.
                    int
                        cpt = 0;

                    while (reader.Read())
                    {
                        // The fallbacks only apply to a null result; a NULL column already
                        // converts to an empty string.
                        string
                            serverName = Convert.ToString(reader[0]) ?? "???",
                            reportPath = Convert.ToString(reader[1]) ?? "Unknown",
                            userName = Convert.ToString(reader[2]) ?? "???",
                            executionId = Convert.ToString(reader[3]) ?? "???",
                            action = Convert.ToString(reader[4]) ?? "???";
                        DateTime
                            timeStart = Convert.ToDateTime(reader[5]),
                            timeEnd = Convert.ToDateTime(reader[6]);
                        string
                            source = Convert.ToString(reader[7]) ?? "???",
                            statusName = Convert.ToString(reader[8]) ?? "???";
                        // Read but not used below.
                        long
                            byteCount = Convert.ToInt64(reader[9]);

                        // Identifies one refresh of one report, for example E1-A-/Sales/Monthly. A
                        // second row with the same id is dropped by the ContainsKey checks below.
                        string
                            reportId = executionId + "-" + action + "-" + reportPath;

                        // Maps the log status text to a run status: rsSuccess gives Success,
                        // rsInternalError gives Failure, rsProcessingAborted gives Canceled, and
                        // any other text gives Unkown.
                        RunStatus
                            status = statusName == "rsSuccess" ?
                                    DataModel.Generic.RunStatus.Success :
                                    statusName == "rsInternalError" ? DataModel.Generic.RunStatus.Failure :
                                    statusName == "rsProcessingAborted" ? DataModel.Generic.RunStatus.Canceled :
                                    DataModel.Generic.RunStatus.Unkown;

                        // add header if necessary
                        PowerBICategoryKey
                            categoryKey = new PowerBICategoryKey("Data Refresh Schedule");
                        // The category key is built for every row but is only used the first time,
                        // when the row is created.
                        if (dataRefreshRow == null)
                        {
                            // Not yet attached to HeaderRow; it is added at the end of the method,
                            // once all executions are read.
                            dataRefreshRow = new DataModel.Generic.Row()
                            {
                                DbConnection = _DbConnection,
                                Key = categoryKey,
                                RowType = categoryKey.RowType,
                                Name = "Data Refresh",

                                PaintSubItems = false,
                                Expanded = _ExpandedMemory.Add(categoryKey, false),
                                Parent = HeaderRow,
                                ParentKey = HeaderRow.Key,
                                Enabled = true,
                                IconImage = _ImagePowerBIDataRefresh,
                            };
                        }

                        // Template item. It is never placed in a row directly; each row gets its
                        // own copy through Clone.
                        DataModel.Generic.Item
                            newItem = new DataModel.Generic.Item()
                            {
                                DbConnection = _DbConnection,
                                Start = timeStart,
                                End = timeEnd,
                                Duration = timeEnd - timeStart,
                                Row = dataRefreshRow,
                                RunStatus = status,
                                Id = cpt,
                                Command = action,
                                SubSystem = source,
                                UserName = userName,
                                ServerName = serverName,
                            };

                        #region Add errors

                        // deal with errors
                        bool
                            hasLogin = false;
                        // Attaches the subscription errors of the same report path whose run
                        // encloses this execution. For example, a run from 10:00 to 10:30 encloses
                        // an execution from 10:05 to 10:20, but not one ending at 10:35.
                        List<Tuple<DateTime, DateTime, string>>
                            history;
                        // The lookup uses the full report path as returned by ExecutionLog3, so it
                        // must match Catalog.Path exactly.
                        if (subscriptionHistoryByReportPath.TryGetValue(reportPath, out history))
                        {
                            // One execution can collect several messages when overlapping failed
                            // runs of the same report enclose it.
                            foreach (Tuple<DateTime, DateTime, string>
                                errorDetail in history.Where(
                                        h => h.Item1 <= timeStart && h.Item2 >= timeEnd
                                    ))
                            {
                                // Messages stays null for executions without matching errors.
                                if (newItem.Messages == null)
                                {
                                    newItem.Messages = new List<Message>();
                                }

                                // The message is stamped with the run end time.
                                newItem.Messages.Add(new Message(errorDetail.Item2, errorDetail.Item3));

                                // The match ignores case and uses the same three keywords as the
                                // Login Errors row in LoadError.
                                if (
                                    errorDetail.Item3.ToLower().Contains("login")
                                    || errorDetail.Item3.ToLower().Contains("credential")
                                    || errorDetail.Item3.ToLower().Contains("authentication")
                                    )
                                {
                                    hasLogin = true;
                                }
                            }
                        }

                        // Only a Failure with a credential related message becomes
                        // EndedUnexpectedly, so login problems show apart from other failures.
                        // Success and Canceled keep their status.
                        if (hasLogin && newItem.RunStatus == DataModel.Generic.RunStatus.Failure)
                        {
                            newItem.RunStatus = DataModel.Generic.RunStatus.EndedUnexpectedly;
                        }

                        #endregion

                        // one unique item per schedule AND by full report path, PowerBI can refresh many times the same report :(
                        // no need to report duplicates
                        if (!dataRefreshRow.Items.ContainsKey(reportId))
                        {
                            // The first execution with a given id wins. Later duplicates only add
                            // folder rows, because the same check runs again in the loop.
                            dataRefreshRow.Items.Add(reportId, newItem.Clone(dataRefreshRow));
                        }

                        // For example, /Sales/Monthly/Report splits into Sales, Monthly and
                        // Report. Empty parts from leading, trailing or doubled slashes are
                        // dropped.
                        string[]
                            folderNames = reportPath.Split(
                                    new char[] { '/' },
                                    StringSplitOptions.RemoveEmptyEntries
                                );
                        // Walks down from the Data Refresh row, creating one child row per path
                        // part and reusing rows already made by earlier executions.
                        DataModel.Generic.Row
                            currentRow = dataRefreshRow;
                        // Accumulated path of the current level, such as /Sales then
                        // /Sales/Monthly, used as the key of the row at that level.
                        string
                            currentPath = "";
                        foreach (string
                            fName in folderNames)
                        {
                            DataModel.Generic.Row
                                nextRow;

                            // The path is rebuilt with one slash per part, so the key does not
                            // depend on slashes that the split dropped.
                            currentPath += "/" + fName;

                            PowerBIPathKey
                                nextRowKey = new PowerBIPathKey(currentPath);
                            if (!currentRow.Children.TryGetValue(nextRowKey, out nextRow))
                            {
                                // A row gets the report icon when its accumulated path equals the
                                // full report path with all slashes removed from both sides, which
                                // is the last level. Every other level gets the folder icon.
                                nextRow = new DataModel.Generic.Row()
                                {
                                    DbConnection = _DbConnection,
                                    Key = nextRowKey,
                                    RowType = nextRowKey.RowType,
                                    Name = fName,

                                    PaintSubItems = false,
                                    Expanded = _ExpandedMemory.Add(nextRowKey, false),
                                    Parent = currentRow,
                                    ParentKey = currentRow.Key,
                                    Enabled = true,
                                    IconImage = currentPath.Replace("/", "") == reportPath.Replace("/", "") ?
                                        _ImagePowerBIReport :
                                        _ImagePowerBIFolder,
                                };
                                // Child rows are attached right away. Only the top level row is
                                // attached to HeaderRow later.
                                currentRow.Children.Add(nextRowKey, nextRow);
                            }

                            // one unique item per schedule AND by full report path, PowerBI can refresh many times the same report :(
                            // no need to report duplicates
                            if (!nextRow.Items.ContainsKey(reportId))
                            {
                                // Every folder level gets its own copy of the item, so a folder
                                // row shows the refreshes of everything below it.
                                nextRow.Items.Add(
                                    reportId,
                                    newItem.Clone(nextRow)
                                );
                            }

                            // Moves one level down for the next part of the path.
                            currentRow = nextRow;
                        }

                        // Counts every execution row read, so Ids are unique within this method.
                        cpt++;
                    }
                }
            }

            #endregion

            // The Data Refresh category appears only if at least one execution row was read.
            if (dataRefreshRow != null)
            {
                // Added after the loop, so HeaderRow only receives the finished subtree.
                HeaderRow.Children.Add(dataRefreshRow.Key, dataRefreshRow);
            }
        }

        /// <summary>
        /// Builds the Errors category from _AllErrorsByDate, counting each message text per time
        /// slot in one of three stacked area rows. It relies on LoadDataRefreshSchedule having
        /// filled the map during the same Load call.
        /// </summary>
        private void LoadError()
        {
            // Nothing is added when the data refresh load found no failed subscription runs, or
            // never ran.
            if (_AllErrorsByDate == null || _AllErrorsByDate.Count == 0)
            {
                return;
            }

            #region Add rows
            PowerBICategoryKey
                categoryKey = new PowerBICategoryKey("Errors");
            // Created before any message is checked, so the category is added whenever the map has
            // any entry, even if every message is skipped below.
            DataModel.Generic.Row
                rowErrors = new DataModel.Generic.Row()
                {
                    DbConnection = _DbConnection,
                    Key = categoryKey,
                    RowType = categoryKey.RowType,
                    Name = "Errors",

                    PaintSubItems = false,
                    Expanded = _ExpandedMemory.Add(categoryKey, false),
                    Parent = HeaderRow,
                    ParentKey = HeaderRow.Key,
                    Enabled = true,
                    IconImage = _ImagePowerBIError,
                };

            // The three child rows are attached to rowErrors at once by AddErrorRow. They share
            // order 0, so their keys differ only by name.
            StackedAreaRow
                rowErrorLogin = AddErrorRow(0, rowErrors, "Login Errors", "", 10, false);
            StackedAreaRow
                rowErrorIDbCommands = AddErrorRow(0, rowErrors, "IDbCommand Errors", "", 10, false);
            StackedAreaRow
                rowErrorOthers = AddErrorRow(0, rowErrors, "Other Errors", "", 10, false);
            #endregion

            #region Add items

            // Shared Id counter for new slot items across all three rows.
            long
                cpt = 0;

            // Splits the window into _NbPerfSlot slots: a 24 hour window gives 1440 / 200 = 7.2
            // minutes per slot.
            TimeSpan
                resolution = TimeSpan.FromMinutes((_EndDate - _StartDate).TotalMinutes / _NbPerfSlot);
            // Short windows are capped at one minute per slot: a one hour window would give 0.3
            // minutes, so it uses 1 minute and 60 slots instead.
            if (resolution.TotalMinutes < 1)
            {
                resolution = TimeSpan.FromMinutes(1);
            }

            // The enumerator walks the errors in ascending end time, in step with the slot loop,
            // so each entry is read once.
            IEnumerator<KeyValuePair<DateTime, List<string>>>
                iEnumerator = _AllErrorsByDate.GetEnumerator();
            // False when the map is empty; the early return above already covers that case.
            bool
                bMoveNextDone = iEnumerator.MoveNext();

            // The loop stops when the slots pass EndDate or the errors run out, whichever comes
            // first.
            for (DateTime slotStartTime = _StartDate; slotStartTime < _EndDate && bMoveNextDone; slotStartTime += resolution)
            {
                // The last slot may end after EndDate when the window is not an exact multiple of
                // the resolution.
                DateTime
                    slotEndTime = slotStartTime + resolution;
                // Text key of the slot, to millisecond precision, shared by all messages that fall
                // in the slot.
                string
                    dateRef = slotStartTime.ToString("yyyy/MM/dd HH:mm:ss.fff");

                // Takes every entry ending before this slot ends. An entry ending before StartDate
                // therefore lands in the first slot, and entries ending at or after the last slot
                // end are never counted.
                while (iEnumerator.Current.Key < slotEndTime && bMoveNextDone)
                {
                    KeyValuePair<DateTime, List<string>>
                        errors = iEnumerator.Current;

                    foreach (string
                        sError in errors.Value)
                    {
                        // Messages starting with Several are left out of the counts.
                        if (sError.StartsWith("Several"))
                        {
                            // skip counter errors
                            continue;
                        }

                        // Login, credential and authentication keywords win over IDbCommand, so a
                        // message containing both goes to Login Errors. Anything else goes to
                        // Other Errors.
                        StackedAreaRow
                            parentRow =
                                (
                                    sError.ToLower().Contains("login")
                                    || sError.ToLower().Contains("credential")
                                    || sError.ToLower().Contains("authentication")
                                ) ? rowErrorLogin :
                                sError.Contains("IDbCommand") ? rowErrorIDbCommands : rowErrorOthers;

                        DataModel.Generic.Item
                            item;
                        // One stacked item per row and slot; it is created the first time a
                        // message of that row falls into the slot.
                        if (!parentRow.Items.TryGetValue(dateRef, out item))
                        {
                            // The item spans the whole slot and shares the legend of its row.
                            item = new StackedAreaItem()
                            {
                                DbConnection = _DbConnection,
                                Start = slotStartTime,
                                End = slotEndTime,
                                Duration = resolution,
                                Row = parentRow,
                                RunStatus = RunStatus.Success,
                                Id = cpt++,
                                Legend = parentRow.Legend,
                            };

                            parentRow.Items.Add(dateRef, item);
                        }

                        StackedAreaItem
                            rmItem = item as StackedAreaItem;

                        double
                            value;
                        // Each distinct message text is its own series, and the value is the count
                        // in the slot. For example, the same message twice in one slot gives a
                        // value of 2.
                        if (rmItem.Values.TryGetValue(sError, out value))
                        {
                            rmItem.Values[sError] = value + 1;
                        }
                        else
                        {
                            rmItem.Values.Add(sError, 1);
                            // A text is registered in the legend the first time it appears in a
                            // given slot item.
                            parentRow.Legend.AddNewSeries(sError);
                        }
                    }

                    // Advancing after the inner loop handles the entry ensures the while condition
                    // reads the next entry or stops.
                    bMoveNextDone = iEnumerator.MoveNext();
                }
            }
            #endregion

            #region Finalize

            // The legend maximum is derived from the values just added, so this must come after
            // the loop.
            if (rowErrorLogin != null) rowErrorLogin.SetLegendMaxValueFromDynamicValues();
            if (rowErrorIDbCommands != null) rowErrorIDbCommands.SetLegendMaxValueFromDynamicValues();
            if (rowErrorOthers != null) rowErrorOthers.SetLegendMaxValueFromDynamicValues();

            if (rowErrors != null)
            {
                // Attached last, so HeaderRow only receives the finished Errors subtree.
                HeaderRow.Children.Add(rowErrors.Key, rowErrors);
            }

            #endregion
        }

        /// <summary>
        /// Creates a stacked area row under ParentRow with the key order-name, such as 0-Login
        /// Errors, and a legend of the same name. The row is added to the parent at once, so two
        /// calls with the same order and name would collide on the key.
        /// </summary>
        private StackedAreaRow AddErrorRow(int RowOrder, DataModel.Generic.Row ParentRow, string RowName, string UnitName, int HeightFactor, bool IncludeDecimals)
        {
            PowerBICategoryKey
                categoryKey = new PowerBICategoryKey(string.Format("{0}-{1}", RowOrder, RowName));
            StackedAreaRow
                row = new StackedAreaRow()
                {
                    DbConnection = _DbConnection,
                    Key = categoryKey,
                    RowType = categoryKey.RowType,
                    Name = RowName,

                    PaintSubItems = false,
                    Expanded = _ExpandedMemory.Add(categoryKey, false),
                    Parent = ParentRow,
                    ParentKey = ParentRow.Key,
                    Enabled = true,
                    Legend = new Legend(RowName, IncludeDecimals, UnitName, 0, 0),
                };
            // Scales the default height; the error rows pass 10.
            row.DisplayHeight *= HeightFactor;
            ParentRow.Children.Add(categoryKey, row);

            return row;
        }

        /// <summary>
        /// Builds the Performance category from one query that splits the window into slots and
        /// returns execution counts, users, reports, time spent and memory estimates per slot and
        /// request type. Each value goes into one of four mirror rows or the memory row, and the
        /// category is attached only if at least one item was created.
        /// </summary>
        private void LoadPerformance(IDbConnection Connection)
        {
            // Counts the items created through AddPerformanceItem; it decides whether the category
            // is attached.
            int
                nbPerf = 0;
            PowerBICategoryKey
                categoryKey = new PowerBICategoryKey("Performance");
            // Built up front, but attached to HeaderRow only when nbPerf ends above zero.
            DataModel.Generic.Row
                rowPerformance = new DataModel.Generic.Row()
                {
                    DbConnection = _DbConnection,
                    Key = categoryKey,
                    RowType = categoryKey.RowType,
                    Name = "Performance",

                    PaintSubItems = false,
                    Expanded = _ExpandedMemory.Add(categoryKey, false),
                    Parent = HeaderRow,
                    ParentKey = HeaderRow.Key,
                    Enabled = true,
                    IconImage = _ImagePowerBIPerformance,
                };

            #region Add rows
            // The mirror rows show Interactive values over the line and Refresh Cache values under
            // it. The order numbers only affect the keys, which differ by name anyway.
            MirrorStackedAreaRow
                rowNbExecution = AddPerformanceRowMirror(0, rowPerformance, "Nb Execution", "", 12, false, _ImagePowerBINbExecution);
            MirrorStackedAreaRow
                rowCumulativeExecutionDuration = AddPerformanceRowMirror(2, rowPerformance, "Cumulative Execution Duration", "s", 12, true, _ImagePowerBIDuration);
            MirrorStackedAreaRow
                rowNbDistinctUser = AddPerformanceRowMirror(3, rowPerformance, "Nb Distinct User", "", 12, false, _ImagePowerBIUser);
            MirrorStackedAreaRow
                rowNbDistinctObject = AddPerformanceRowMirror(4, rowPerformance, "Nb Distinct Report", "", 12, false, _ImagePowerBIReport);
            // The memory row is a plain stacked row with one series for each request type the
            // query returns.
            StackedAreaRow
                rowMemoryRequired = AddPerformanceRow(4, rowPerformance, "Memory Required", "MB", 12, false, _ImagePowerBIMemory);
            // The four series are registered with fixed colors at half opacity before any data
            // arrives. Their names match the RequestType values of the memory part of the query.
            rowMemoryRequired.Legend.AddNewSeries("Refresh Cache", System.Drawing.Color.FromArgb(128, System.Drawing.Color.Red));
            rowMemoryRequired.Legend.AddNewSeries("Standing Copy", System.Drawing.Color.FromArgb(128, System.Drawing.Color.OrangeRed));
            rowMemoryRequired.Legend.AddNewSeries("Interactive", System.Drawing.Color.FromArgb(128, System.Drawing.Color.Green));
            rowMemoryRequired.Legend.AddNewSeries("Smoke Trail", System.Drawing.Color.FromArgb(128, System.Drawing.Color.LightSkyBlue));

            #endregion

            #region Retrieve NbExec and CumulExecDuration
            // The query creates temporary tables on this connection and drops any left over first,
            // so it can run more than once on the same connection.
            using (
                IDbCommand
                    cmd = Connection.CreateCommand()
                )
            {
                // One batch runs all steps, so this timeout covers the whole slot and memory
                // computation.
                cmd.CommandTimeout = this.Timeout;

                // The {0} placeholder receives _NbPerfSlot. Slots are whole minutes, at least 1: a
                // 24 hour window gives 1440 / 200 = 7 minutes. Slot bounds are inclusive at both
                // ends, so an execution touching a boundary counts in both slots. Standing Copy
                // duplicates refresh memory unless the same report is Interactive in that slot.
                // Smoke Trail adds the memory of a report to slots up to 60 minutes after its use,
                // where the report has no other row.
                cmd.CommandText = string.Format(@"
DECLARE @SplitInMinute INT
DECLARE @SmokeTrailDelayInMinute INT = 60

SELECT @SplitInMinute = DATEDIFF(MINUTE, @StartDate, @EndDate) / {0}
IF @SplitInMinute < 1 SET @SplitInMinute = 1

DROP TABLE IF EXISTS #Split ;
DROP TABLE IF EXISTS #MemoryByReport ;

WITH T AS
(
	SELECT @StartDate AS StartDate, DATEADD(MINUTE, @SplitInMinute, @StartDate) AS EndDate
	UNION ALL
	SELECT EndDate, DATEADD(MINUTE, @SplitInMinute, EndDate)
	FROM T
	WHERE EndDate <= @EndDate
)
SELECT *
INTO #Split
FROM T
OPTION (MAXRECURSION 1000)

CREATE UNIQUE CLUSTERED INDEX CUIDX_Date ON #Split ( StartDate, EndDate )

SELECT 
	s.StartDate,
	s.EndDate,
	el.RequestType,
	el.ItemPath,
	MAX(c.ContentSize) AS MaxByteCount
INTO #MemoryByReport
FROM #Split s
INNER JOIN ReportServer.dbo.ExecutionLog3 el
	ON el.TimeStart <= s.EndDate
	AND el.TimeEnd >= s.StartDate
LEFT JOIN ReportServer.dbo.Catalog c WITH (NOLOCK) ON c.Path = el.ItemPath
WHERE el.TimeStart BETWEEN @StartDate AND @EndDate
AND el.RequestType IN ('Refresh Cache', 'Interactive')
--and el.ItemPath = '/REPORTS/Sample Folder/Sample Report'
GROUP BY s.StartDate, s.EndDate, el.RequestType, el.ItemPath

CREATE CLUSTERED INDEX CUIDX_Date ON #MemoryByReport ( StartDate, EndDate, RequestType )

-- Duplicate memory needed for refresh tasks, except if the item is already used for Interactive report
INSERT INTO #MemoryByReport
( StartDate, EndDate, RequestType, ItemPath, MaxByteCount )
SELECT
	mbr.StartDate,
	mbr.EndDate,
	'Standing Copy' AS RequestType,
	mbr.ItemPath,
	mbr.MaxByteCount
FROM #MemoryByReport mbr
WHERE mbr.RequestType = 'Refresh Cache'
AND NOT EXISTS
(
	SELECT TOP 1 1
	FROM #MemoryByReport i
	WHERE i.StartDate = mbr.StartDate
	AND i.EndDate = mbr.EndDate
	AND i.ItemPath = mbr.ItemPath
	AND i.RequestType = 'Interactive'
)

-- Duplicate memory somke trail for report, even if it is not used, as it is kept in cache by SSAS (1h by default)
INSERT INTO #MemoryByReport
( StartDate, EndDate, RequestType, ItemPath, MaxByteCount )
SELECT DISTINCT
	s.StartDate,
	s.EndDate,
	'Smoke Trail' AS RequestType,
	mbr.ItemPath,
	mbr.MaxByteCount
FROM #MemoryByReport mbr
INNER JOIN #Split s ON s.StartDate >= mbr.StartDate AND s.EndDate < DATEADD(MINUTE, @SmokeTrailDelayInMinute, mbr.EndDate)
WHERE 1 = 1
AND NOT EXISTS
(
	SELECT TOP 1 1
	FROM #MemoryByReport i
	WHERE i.StartDate = s.StartDate
	AND i.EndDate = s.EndDate
	AND i.ItemPath = mbr.ItemPath
)

SELECT
	ISNULL(e.StartDate, mem.StartDate) AS StartDate,
	ISNULL(e.EndDate, mem.EndDate) AS EndDate,
	ISNULL(e.RequestType, mem.RequestType) AS RequestType,
	e.NbExecutionSuccess,
	e.NbExecutionFailure,
	e.NbDistinctUser,
	e.NbDistinctReport,
	e.CurrentExecutionWaitInMS,
	mem.MaxByteCount / (1024 * 1024) AS MaxByteCountInMB
FROM
(
	SELECT
		s.StartDate,
		s.EndDate,
		el.RequestType,
		COUNT(DISTINCT el.ExecutionId) - COUNT(DISTINCT CASE el.Status WHEN 'rsSuccess' THEN NULL ELSE el.ExecutionId END) AS NbExecutionSuccess,
		COUNT(DISTINCT CASE el.Status WHEN 'rsSuccess' THEN NULL ELSE el.ExecutionId END) AS NbExecutionFailure,
		COUNT(DISTINCT el.UserName) AS NbDistinctUser,
		COUNT(DISTINCT el.ItemPath) AS NbDistinctReport,
		SUM(CAST(DATEDIFF(MS, el.TimeStart, CASE WHEN el.TimeEnd < s.EndDate THEN el.TimeEnd ELSE s.EndDate END) AS BIGINT)) AS CurrentExecutionWaitInMS
	FROM #Split s
	INNER JOIN ReportServer.dbo.ExecutionLog3 el
		ON el.TimeStart <= s.EndDate
		AND el.TimeEnd >= s.StartDate
	WHERE el.TimeStart BETWEEN @StartDate AND @EndDate
	AND el.RequestType IN ('Refresh Cache', 'Interactive')
	GROUP BY s.StartDate, s.EndDate, el.RequestType
) e
FULL OUTER JOIN
(
	SELECT
		StartDate,
		EndDate,
		RequestType,
		SUM(MaxByteCount) AS MaxByteCount
	FROM #MemoryByReport mem
	GROUP BY StartDate, EndDate, RequestType
) mem
	ON mem.StartDate = e.StartDate
	AND mem.EndDate = e.EndDate
	AND mem.RequestType = e.RequestType
ORDER BY 1
", _NbPerfSlot);

                // Both the slot generator and the execution filters use these two parameters.
                Helper.AddParameter(cmd, "StartDate", _StartDate);
                Helper.AddParameter(cmd, "EndDate", _EndDate);

                // Rows come back ordered by slot start, one per slot and request type, including
                // Standing Copy and Smoke Trail rows that only carry memory.
                using (IDataReader
                        reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Index advanced before each read, so the columns are read in the order of
                        // the SELECT list.
                        int
                            pos = -1;
                        DateTime
                             slotStartTime = Convert.ToDateTime(reader[++pos]),
                             slotEndTime = Convert.ToDateTime(reader[++pos]);
                        string
                            requestType = Convert.ToString(reader[++pos]);
                        // The execution columns are NULL for rows that only come from the memory
                        // side of the full outer join.
                        int?
                            nbExecSuccess = reader.IsDBNull(++pos) ? default(int?) : Convert.ToInt32(reader[pos]),
                            nbExecFailure = reader.IsDBNull(++pos) ? default(int?) : Convert.ToInt32(reader[pos]),
                            nbDistinctUser = reader.IsDBNull(++pos) ? default(int?) : Convert.ToInt32(reader[pos]),
                            nbDistinctReport = reader.IsDBNull(++pos) ? default(int?) : Convert.ToInt32(reader[pos]);
                        // Milliseconds spent in executions, each clipped at the slot end, then
                        // summed.
                        long?
                            currentExecutionWaitInMS = reader.IsDBNull(++pos) ? default(long?) : Convert.ToInt64(reader[pos]);
                        // Memory in whole megabytes; the query divides by 1024 * 1024 with integer
                        // arithmetic.
                        int?
                            storageMemoryRequired = reader.IsDBNull(++pos) ? default(int?) : Convert.ToInt32(reader[pos]);

                        // not null if exec happened during slot period
                        if (nbDistinctUser.HasValue) AddPerformanceItem(rowNbDistinctUser, slotStartTime, slotEndTime, requestType, nbDistinctUser.Value, ref nbPerf);
                        // requestType is used as the series name. On the mirror rows only
                        // Interactive and Refresh Cache match a side in AddPerformanceItem.
                        if (nbDistinctReport.HasValue) AddPerformanceItem(rowNbDistinctObject, slotStartTime, slotEndTime, requestType, nbDistinctReport.Value, ref nbPerf);

                        // The suffix selects the failure and success series of the matching side,
                        // for example Interactive - Failure.
                        if (nbExecFailure.HasValue) AddPerformanceItem(rowNbExecution, slotStartTime, slotEndTime, requestType + " - Failure", nbExecFailure.Value, ref nbPerf);
                        if (nbExecSuccess.HasValue) AddPerformanceItem(rowNbExecution, slotStartTime, slotEndTime, requestType + " - Success", nbExecSuccess.Value, ref nbPerf);
                        // Converted from milliseconds to seconds: 2500 ms becomes 2.5 on the
                        // duration row.
                        if (currentExecutionWaitInMS.HasValue) AddPerformanceItem(rowCumulativeExecutionDuration, slotStartTime, slotEndTime, requestType, currentExecutionWaitInMS.Value / 1000d, ref nbPerf);

                        // may be null if no execution during slot period
                        if (storageMemoryRequired.HasValue) AddPerformanceItem(rowMemoryRequired, slotStartTime, slotEndTime, requestType, storageMemoryRequired.Value, ref nbPerf);
                    }
                }
            }
            #endregion

            #region Finalize

            // With no item at all, the Performance category stays detached and its child rows are
            // discarded.
            if (nbPerf > 0)
            {
                // Legend maxima are taken from the values loaded above.
                rowNbDistinctUser.SetLegendMaxValueFromDynamicValues(true);
                rowNbDistinctObject.SetLegendMaxValueFromDynamicValues(true);
                rowNbExecution.SetLegendMaxValueFromDynamicValues(true);
                rowCumulativeExecutionDuration.SetLegendMaxValueFromDynamicValues(true);
                rowMemoryRequired.SetLegendMaxValueFromDynamicValues();

                if (rowPerformance != null)
                {
                    // Attached only here, after all items exist.
                    HeaderRow.Children.Add(rowPerformance.Key, rowPerformance);
                }
            }

            #endregion
        }

        /// <summary>
        /// Returns the mirror item of the row for the slot starting at RunStartDate, creating it
        /// and advancing Cpt when missing, then adds ItemValue under SeriesName. Interactive series
        /// go over the line and Refresh Cache series under it.
        /// </summary>
        private MirrorStackedAreaItem AddPerformanceItem(MirrorStackedAreaRow Row, DateTime RunStartDate, DateTime RunEndDate, string SeriesName, double ItemValue, ref int Cpt)
        {
            // The slot start text is the item key, so all series of one slot land in the same
            // item.
            string
                dateRef = RunStartDate.ToString("yyyy/MM/dd HH:mm:ss.fff");
            DataModel.Generic.Item
                item;
            MirrorStackedAreaItem
                mirrorItem;

            // Cpt is only advanced for new items, so it ends up counting items rather than values.
            if (!Row.Items.TryGetValue(dateRef, out item))
            {
                // Both sides share the row legends, so colors and maxima are the same for every
                // slot.
                item = mirrorItem = new MirrorStackedAreaItem()
                {
                    DbConnection = _DbConnection,
                    Start = RunStartDate,
                    End = RunEndDate,
                    Duration = RunEndDate - RunStartDate,
                    Row = Row,
                    RunStatus = RunStatus.Success,
                    Id = Cpt++,
                    LegendOverWater = Row.LegendOverWater,
                    LegendUnderWater = Row.LegendUnderWater,
                };

                Row.Items.Add(dateRef, mirrorItem);
            }
            else
            {
                // Existing items in these rows were made by this method, so the cast yields a
                // mirror item.
                mirrorItem = item as MirrorStackedAreaItem;
            }

            // A series name not listed here adds no value and no legend entry, but the item
            // created above stays in the row.
            switch (SeriesName)
            {
                case "Interactive":
                    // Interactive values go over the line with a coral color.
                    mirrorItem.ValuesOverWater.Add(SeriesName, ItemValue);
                    Row.LegendOverWater.AddNewSeries(SeriesName, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Coral));
                    break;

                case "Refresh Cache":
                    // Refresh Cache values go under the line with a purple color.
                    mirrorItem.ValuesUnderWater.Add(SeriesName, ItemValue);
                    Row.LegendUnderWater.AddNewSeries(SeriesName, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Purple));
                    break;

                case "Interactive - Success":
                    mirrorItem.ValuesOverWater.Add(SeriesName, ItemValue);
                    Row.LegendOverWater.AddNewSeries(SeriesName, System.Drawing.Color.FromArgb(192, System.Drawing.Color.LimeGreen));
                    break;

                case "Refresh Cache - Success":
                    mirrorItem.ValuesUnderWater.Add(SeriesName, ItemValue);
                    Row.LegendUnderWater.AddNewSeries(SeriesName, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Green));
                    break;

                case "Interactive - Failure":
                    mirrorItem.ValuesOverWater.Add(SeriesName, ItemValue);
                    Row.LegendOverWater.AddNewSeries(SeriesName, System.Drawing.Color.FromArgb(192, System.Drawing.Color.OrangeRed));
                    break;

                case "Refresh Cache - Failure":
                    mirrorItem.ValuesUnderWater.Add(SeriesName, ItemValue);
                    Row.LegendUnderWater.AddNewSeries(SeriesName, System.Drawing.Color.FromArgb(192, System.Drawing.Color.Red));
                    break;
            }

            return mirrorItem;
        }

        /// <summary>
        /// Stacked counterpart of the mirror overload: it finds or creates the item for the slot
        /// and adds ItemValue under SeriesName. LoadPerformance and LoadMemory both use it, and Cpt
        /// counts new items only.
        /// </summary>
        private StackedAreaItem AddPerformanceItem(StackedAreaRow Row, DateTime RunStartDate, DateTime RunEndDate, string SeriesName, double ItemValue, ref int Cpt)
        {
            string
                dateRef = RunStartDate.ToString("yyyy/MM/dd HH:mm:ss.fff");
            DataModel.Generic.Item
                item;
            StackedAreaItem
                stackedItem;

            // Items are keyed by the slot start text, so values of the same slot add to one stack.
            if (!Row.Items.TryGetValue(dateRef, out item))
            {
                item = stackedItem = new StackedAreaItem()
                {
                    DbConnection = _DbConnection,
                    Start = RunStartDate,
                    End = RunEndDate,
                    Duration = RunEndDate - RunStartDate,
                    Row = Row,
                    RunStatus = RunStatus.Success,
                    Id = Cpt++,
                    Legend = Row.Legend,
                };

                Row.Items.Add(dateRef, stackedItem);
            }
            else
            {
                stackedItem = item as StackedAreaItem;
            }
            // The series is added, not summed, so each slot holds at most one value per series.
            stackedItem.Values.Add(SeriesName, ItemValue);
            // Unlike the mirror overload, the series keeps whatever color the legend gives it.
            Row.Legend.AddNewSeries(SeriesName);

            return stackedItem;
        }

        /// <summary>
        /// Creates a mirror stacked area row under ParentRow with an Interactive legend over the
        /// line and a Refresh Cache legend under it, sharing unit and decimal settings. The row is
        /// added to the parent immediately under the key order-name.
        /// </summary>
        private MirrorStackedAreaRow AddPerformanceRowMirror(int RowOrder, DataModel.Generic.Row ParentRow, string RowName, string UnitName, int HeightFactor, bool IncludeDecimals, System.Drawing.Image IconImage = default(System.Drawing.Image))
        {
            PowerBICategoryKey
                categoryKey = new PowerBICategoryKey(string.Format("{0}-{1}", RowOrder, RowName));
            MirrorStackedAreaRow
                row = new MirrorStackedAreaRow()
                {
                    DbConnection = _DbConnection,
                    Key = categoryKey,
                    RowType = categoryKey.RowType,
                    Name = RowName,

                    PaintSubItems = false,
                    Expanded = _ExpandedMemory.Add(categoryKey, false),
                    Parent = ParentRow,
                    ParentKey = ParentRow.Key,
                    Enabled = true,
                    LegendOverWater = new Legend("Interactive", IncludeDecimals, UnitName, 0, 0),
                    LegendUnderWater = new Legend("Refresh Cache", IncludeDecimals, UnitName, 0, 0),
                    IconImage = IconImage,
                };
            // The performance rows pass 12, making them twelve times the default height.
            row.DisplayHeight *= HeightFactor;
            ParentRow.Children.Add(categoryKey, row);

            return row;
        }

        /// <summary>
        /// Returns the stacked row with the key order-name under ParentRow, creating it only if
        /// absent. LoadMemory relies on this reuse: every snapshot of server S1 maps to key 0-S1,
        /// so one row per server collects all its snapshots.
        /// </summary>
        private StackedAreaRow AddPerformanceRow(int RowOrder, DataModel.Generic.Row ParentRow, string RowName, string UnitName, int HeightFactor, bool IncludeDecimals, System.Drawing.Image IconImage = default(System.Drawing.Image))
        {
            PowerBICategoryKey
                categoryKey = new PowerBICategoryKey(string.Format("{0}-{1}", RowOrder, RowName));
            StackedAreaRow
                row;
            DataModel.Generic.Row
                existingRow;

            // When the row already exists, the unit, height and icon passed in are ignored.
            if (ParentRow.Children.TryGetValue(categoryKey, out existingRow))
            {
                // The cast gives null if the existing child is not a stacked area row.
                return existingRow as StackedAreaRow;
            }

            row = new StackedAreaRow()
            {
                DbConnection = _DbConnection,
                Key = categoryKey,
                RowType = categoryKey.RowType,
                Name = RowName,

                PaintSubItems = false,
                Expanded = _ExpandedMemory.Add(categoryKey, false),
                Parent = ParentRow,
                ParentKey = ParentRow.Key,
                Enabled = true,
                Legend = new Legend(RowName, IncludeDecimals, UnitName, 0, 0),
                IconImage = IconImage,
            };
            // Height is scaled only once, when the row is created.
            row.DisplayHeight *= HeightFactor;
            ParentRow.Children.Add(categoryKey, row);

            return row;
        }
        /// <summary>
        /// Builds the SSAS Memory category from the monitor snapshot tables: one stacked row per
        /// server, one item per snapshot, and one series per report path. Each snapshot is then
        /// stretched until the next one. If the snapshot table cannot be queried, nothing is added.
        /// </summary>
        private void LoadMemory(IDbConnection Connection)
        {
            // The monitor tables are optional, so a failed probe just skips this category.
            if (!Connection.TryExecuteNonQuery("SELECT TOP 1 1 FROM monitor.PowerBiSsasSnapshot", 0))
            {
                return;
            }

            // Counts the snapshot items created; the category is attached only if it ends above
            // zero.
            int
                nbPerf = 0;
            PowerBICategoryKey
                categoryKey = new PowerBICategoryKey("SSAS Memory");
            DataModel.Generic.Row
                rowPerformance = new DataModel.Generic.Row()
                {
                    DbConnection = _DbConnection,
                    Key = categoryKey,
                    RowType = categoryKey.RowType,
                    Name = "SSAS Memory",

                    PaintSubItems = false,
                    Expanded = _ExpandedMemory.Add(categoryKey, false),
                    Parent = HeaderRow,
                    ParentKey = HeaderRow.Key,
                    Enabled = true,
                    IconImage = _ImagePowerBIMemory,
                };

            #region Retrieve SSAS memory snapshots
            // Memory is summed per server, snapshot start and report label, converted to MB, for
            // complete snapshots without an error message that started in the window.
            using (
                IDbCommand
                    cmd = Connection.CreateCommand()
                )
            {
                // Same timeout as the other queries.
                cmd.CommandTimeout = this.Timeout;

                cmd.CommandText = @"
SELECT
	s.ServerName,
	s.StartDate,
	IIF(d.DatabaseGuid IS NULL, 'Service Base', ISNULL(d.ReportPath, 'Unknown Report')) AS Report,
	SUM(m.MemoryAllocated) / (1024 * 1024) AS MemoryAllocatedInMB
FROM monitor.PowerBiSsasSnapshot s
INNER JOIN monitor.PowerBiSsasMemory m ON m.SnapshotId = s.SnapshotId
LEFT JOIN monitor.PowerBiSsasDatabase d ON d.SnapshotId = s.SnapshotId AND d.DatabaseId = m.DatabaseId
WHERE s.EndDate IS NOT NULL
AND s.ErrorMessage IS NULL
AND d.DatabaseGuid IS NOT NULL
AND s.StartDate BETWEEN @StartDate AND @EndDate
GROUP BY
	s.ServerName,
	s.StartDate,
	IIF(d.DatabaseGuid IS NULL, 'Service Base', ISNULL(d.ReportPath, 'Unknown Report'))
ORDER BY 1, 2, 3
";

                // Only the snapshot start time is filtered by the window.
                Helper.AddParameter(cmd, "StartDate", _StartDate);
                Helper.AddParameter(cmd, "EndDate", _EndDate);

                // Rows come back ordered by server, then snapshot start, then report, so each
                // server row receives its items in time order.
                using (IDataReader
                        reader = cmd.ExecuteReader())
                {
                    // Each row adds one report value to the snapshot item of its server.
                    while (reader.Read())
                    {
                        int
                            pos = -1;
                        string
                            serverName = Convert.ToString(reader[++pos]);
                        DateTime
                            timeRequest = Convert.ToDateTime(reader[++pos]);
                        string
                            reportPath = Convert.ToString(reader[++pos]);
                        long
                            currentMemoryInMB = Convert.ToInt64(reader[++pos]);

                        // Fetches or creates the row of this server; order 0 with the server name
                        // as key, MB as the unit and eight times the default height.
                        StackedAreaRow
                            reportRow = AddPerformanceRow(0, rowPerformance, serverName, "MB", 8, false, null);
                        // The item starts and ends at the snapshot time; the pass below gives it a
                        // real end.
                        AddPerformanceItem(reportRow, timeRequest, timeRequest, reportPath, currentMemoryInMB, ref nbPerf);
                    }
                }
            }
            #endregion

            #region Finaliser la dernière valeur avec NOW

            // Without any snapshot item the category is not attached.
            if (nbPerf > 0)
            {
                if (rowPerformance != null)
                {
                    // Every child here was created by AddPerformanceRow, so each is a stacked area
                    // row.
                    foreach (StackedAreaRow row in rowPerformance.Children.Values)
                    {
                        StackedAreaItem
                            prevItem = null;

                        // The walk assumes Items yields items in ascending start time. The query
                        // order gives that insertion order.
                        foreach (StackedAreaItem item in row.Items.Values)
                        {
                            if (prevItem != null)
                            {
                                // Each snapshot lasts until the next one starts: snapshots at
                                // 10:00 and 10:15 make the first one end at 10:15.
                                prevItem.End = item.Start;
                            }

                            prevItem = item;
                        }

                        if (prevItem != null)
                        {
                            // The newest snapshot of each server lasts until the local time when
                            // the load ran.
                            prevItem.End = DateTime.Now;
                        }

                        // Computed after the loop, so the legend reflects all series of the server
                        // row.
                        row.SetLegendMaxValueFromDynamicValues();
                    }

                    // Attached last, after every server row is finished.
                    HeaderRow.Children.Add(rowPerformance.Key, rowPerformance);
                }
            }

            #endregion
        }
        #endregion
    }
}
