/*
 * Reads one SQL Server error log file, either the server log or the Agent log, through
 * master.dbo.xp_readerrorlog for a date range, and groups its lines into rows under an "Error
 * Logs" header and a per-type row. Load stores its arguments and calls LoadErrorLog, which runs
 * the query and hands each non-blank line to FeedAgentLog or FeedMssqlLog according to the log
 * type. Agent lines are grouped by their exact text. Server lines are grouped by message category
 * and then by matched message pattern, using the shared ErrorMessageLoader. Errors holds the rows
 * directly under the type row, and ErrorRow holds the whole tree.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;

using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.ErrorLog
{
    public class ErrorLogLoader : IErrorLogLoader
    {
		#region Private members
		private DatabaseConnection  _DbConnection;
        private ExpandedMemory      _ExpandedMemory;
        private DateTime            _StartDate;
        private DateTime            _EndDate;
        private ExpectedTasks       _ExpectedTasks;
        private ErrorMessageLoader  _ErrorMessageLoader;
        /// <summary>
        /// The file number passed as the query's first argument (ErrorLogBigLoader uses 0 to 6); it
        /// also feeds item keys and Ids.
        /// </summary>
        private int                 _FileId;
        private LogFileType         _LogFileType;
        /// <summary>
        /// Counts the non-blank lines kept from this file.
        /// </summary>
        private int                 _MsgId;
        #endregion
        #region enum LogFileType
        /// <summary>
        /// These numbers are sent unchanged as the query's log-type argument and are folded into
        /// item Ids, so changing them changes both.
        /// </summary>
        public enum LogFileType
        {
            MssqlLog = 1,
            AgentLog = 2
        }
        #endregion
        #region Construction

        public ErrorLogLoader(LogFileType LogFileType, int FileId, ErrorMessageLoader ErrorMessageLoader)
        {
            _FileId             = FileId;
            _LogFileType        = LogFileType;
            _ErrorMessageLoader = ErrorMessageLoader;
        }

        #endregion
        #region Public members

        public override IDictionary<AbstractKey, Row> Load
        (
              DatabaseConnection    DbConnection
            , ExpandedMemory        ExpandedMemory
            , ExpectedTasks         ExpectedTasks
            , DateTime              StartDate
            , DateTime              EndDate
        )
        {
            _DbConnection   = DbConnection;
            _ExpandedMemory = ExpandedMemory;
            _ExpectedTasks  = ExpectedTasks;
            _StartDate      = StartDate;
            _EndDate        = EndDate;

            LoadErrorLog();

            return Errors;
        }

        private void LoadErrorLog()
        {
            try
            {
                // Errors is created first thing in the try, so it is non-null even when the read
                // later fails, and ErrorLogBigLoader then merges this ErrorRow.
                Errors = new SortedList<AbstractKey, Row>();
                var ErrorLogHeaderKey = new ErrorLogHeaderKey();
                ErrorRow = new Row()
                {
                    DbConnection = _DbConnection,
                    Enabled = true,
                    Key = ErrorLogHeaderKey,
                    Name = "Error Logs",
                    Expanded = _ExpandedMemory.Add(ErrorLogHeaderKey, false),
                    Parent = null,
                    ParentKey = null,
                    RowType = ErrorLogHeaderKey.RowType,
                    PaintSubItems = true,
                    IconImage = _ImageErrorLog
                };

                // The type row is built now but attached to ErrorRow only when the first non-blank
                // line is read.
                var ErrorLogTypeKey = new ErrorLogTypeKey(_LogFileType);
                var ErrorLogTypeRow = new Row()
                {
                    DbConnection = _DbConnection,
                    Enabled = true,
                    Key = ErrorLogTypeKey,
                    Name = ErrorLogTypeKey.LogFileType == LogFileType.MssqlLog ? "MSSQL" : "Agent",
                    Expanded = _ExpandedMemory.Add(ErrorLogTypeKey, false),
                    Parent = ErrorRow,
                    ParentKey = ErrorRow.Key,
                    RowType = ErrorLogTypeKey.RowType,
                    PaintSubItems = true,
                    IconImage = ErrorLogTypeKey.LogFileType == LogFileType.MssqlLog ? _ImageErrorLog : _ImageAgentLog
                };

                using (var Connection = _DbConnection.GetConnection())
                {
                    using (var Command = Connection.CreateCommand())
                    {
                        Command.CommandTimeout = Timeout;
                        // Reads the chosen file and type with no search strings, limited to the
                        // date range and sorted oldest first.
                        Command.CommandText = "EXEC master.dbo.xp_readerrorlog @FileId, @LogFileType, NULL, NULL, @StartDate, @EndDate, N'asc'";
                        AddParameter(Command, "@FileId", _FileId);
                        AddParameter(Command, "@LogFileType", (int)_LogFileType);
                        // The dates are sent as text in year/month/day order with a 24-hour clock
                        // and no fractions of a second.
                        AddParameter(Command, "@StartDate", _StartDate.ToString("yyyy/MM/dd HH:mm:ss"));
                        AddParameter(Command, "@EndDate", _EndDate.ToString("yyyy/MM/dd HH:mm:ss"));

                        using (var Reader = Command.ExecuteReader())
                        {
                            _MsgId = 0;

                            while (Reader.Read())
                            {
                                // Column 0 is the line time and column 2 the text; column 1 is
                                // read by the feed methods, as the Agent error level or as the
                                // server process info.
                                var LogDate = Convert.ToDateTime(Reader[0]);
                                var LogText = Convert.ToString(Reader[2]).Trim();

                                // Blank lines are skipped and use no _MsgId, so the kept lines get
                                // consecutive numbers.
                                if (!string.IsNullOrEmpty(LogText))
                                {
                                    if (_LogFileType == LogFileType.AgentLog)
                                        FeedAgentLog(ErrorLogTypeRow, Reader, LogText, LogDate);
                                    else // mssqllog
                                        FeedMssqlLog(ErrorLogTypeRow, Reader, LogText, LogDate);

                                    // _MsgId is zero only for the first kept line, so the type row
                                    // is added once, and a file with no kept lines adds no type
                                    // row.
                                    if (_MsgId == 0)
                                        ErrorRow.Children.Add(ErrorLogTypeKey, ErrorLogTypeRow);

                                    _MsgId++;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception Exception)
            {
                // A SqlException numbered 22004 is swallowed and leaves the rows built so far;
                // every other exception is rethrown.
                if (!(Exception is SqlException) || (Exception as SqlException).Number != 22004)
                    throw;
            }
        }

        private void FeedAgentLog(Row ErrorLogTypeRow, System.Data.IDataReader Reader, string LogText, DateTime LogDate)
        {
            // The level column is cast directly to the enum, and a value outside it falls to the
            // default branch of GetAgentRunStatus.
            ErrorLogAbstractRow.AgentLogErrorLevel EL = (ErrorLogAbstractRow.AgentLogErrorLevel)Convert.ToInt32(Reader[1]);
            var ErrorLogAgentKey = new ErrorLogAgentKey(LogText);

            // Agent rows are keyed by the full line text, so identical lines become items of one
            // row, and that row keeps the level of the first such line.
            if (!Errors.TryGetValue(ErrorLogAgentKey, out Row ErrorLogAgentRow))
            {
                ErrorLogAgentRow = new ErrorLogAgentRow()
                {
                    DbConnection = _DbConnection,
                    Key = ErrorLogAgentKey,
                    RowType = ErrorLogAgentKey.RowType,
                    Name = LogText,
                    Expanded = _ExpandedMemory.Add(ErrorLogAgentKey, false),
                    Parent = null,
                    ParentKey = null,
                    Enabled = true,
                    ErrorLevel = EL,
                    IconImage = _ImageAgentLog
                };
                Errors.Add(ErrorLogAgentKey, ErrorLogAgentRow);
                ErrorLogTypeRow.Children.Add(ErrorLogAgentKey, ErrorLogAgentRow);
            }

            // The key joins the time to the millisecond, the type name, the file id and _MsgId;
            // _MsgId keeps it distinct even when two lines share a time.
            var ChildKey = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}-{1}-{2}-{3}", LogDate, _LogFileType, _FileId, _MsgId);

            var Item = new Item()
            {
                DbConnection = _DbConnection,
                Messages = new List<Message>() { new Message(LogDate, LogText) },
                Start = LogDate,
                End = LogDate,
                Duration = LogDate - LogDate,
                Row = ErrorLogAgentRow,
                RunStatus = GetAgentRunStatus(EL),
                Id = _MsgId * 100 + (int)_LogFileType * 10 + _FileId
            };
            ErrorLogAgentRow.Items.Add(ChildKey, Item);
        }

        private void FeedMssqlLog(Row ErrorLogTypeRow, System.Data.IDataReader Reader, string LogText, DateTime LogDate)
        {
            var ProcessInfo = Convert.ToString(Reader[1]);
            // A line with no matching message becomes an Unknown-category message whose text is
            // the line itself and whose pattern is null.
            var ErrorMessage = _ErrorMessageLoader.GetErrorMessage(LogText) ?? new SqlServerErrorMessage(SeverityCategory.Unknown, LogText, null);
            // The detail key uses the pattern's text when a pattern exists, so all lines matched
            // by one pattern share a row; without a pattern, the literal line is the key.
            var ErrorLogMssqlDetailKey = new ErrorLogMssqlDetailKey(ErrorMessage.Category, ErrorMessage.Pattern == null ? LogText : ErrorMessage.Pattern.ToString());

            // Errors holds the category rows, while detail rows sit only in their category row's
            // Children, where the inner lookup finds repeats.
            if (!Errors.TryGetValue(ErrorLogMssqlDetailKey, out Row ErrorLogMssqlDetailRow))
            {
                var ErrorLogMssqlGroupedKey = new ErrorLogMssqlGroupedKey(ErrorMessage.Category);
                if (!Errors.TryGetValue(ErrorLogMssqlGroupedKey, out Row ErrorLogMssqlGroupedRow))
                {
                    // A category row keeps the message of the first line that fell into that
                    // category.
                    ErrorLogMssqlGroupedRow = new ErrorLogMssqlGroupedRow()
                    {
                        DbConnection = _DbConnection,
                        Enabled = true,
                        Name = ErrorMessage.Category,
                        RowType = ErrorLogMssqlGroupedKey.RowType,
                        Key = ErrorLogMssqlGroupedKey,
                        PaintSubItems = true,
                        SqlServerErrorMessage = ErrorMessage,
                        IconImage = _ImageErrorLog
                    };
                    Errors.Add(ErrorLogMssqlGroupedKey, ErrorLogMssqlGroupedRow);
                    ErrorLogTypeRow.Children.Add(ErrorLogMssqlGroupedKey, ErrorLogMssqlGroupedRow);
                }

                if (!ErrorLogMssqlGroupedRow.Children.TryGetValue(ErrorLogMssqlDetailKey, out ErrorLogMssqlDetailRow))
                {
                    ErrorLogMssqlDetailRow = new ErrorLogMssqlDetailRow()
                    {
                        DbConnection = _DbConnection,
                        Key = ErrorLogMssqlDetailKey,
                        RowType = ErrorLogMssqlDetailKey.RowType,
                        Name = ErrorMessage.Text,
                        Expanded = _ExpandedMemory.Add(ErrorLogMssqlDetailKey, false),
                        Parent = ErrorLogMssqlGroupedRow,
                        ParentKey = ErrorLogMssqlGroupedKey,
                        Enabled = true,
                        ProcessInfo = ProcessInfo,
                        ErrorMessage = ErrorMessage,
                        IconImage = _ImageErrorLog
                    };
                    ErrorLogMssqlGroupedRow.Children.Add(ErrorLogMssqlDetailKey, ErrorLogMssqlDetailRow);
                }
            }

            var ChildKey = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff}-{1}-{2}-{3}", LogDate, _LogFileType, _FileId, _MsgId);

            // The item keeps the raw line in LogText and in its message, while the row's name
            // shows the matched message text.
            var Item = new ErrorLogMssqlDetailItem()
            {
                DbConnection = _DbConnection,
                Messages = new List<Message>() { new Message(LogDate, LogText) },
                Start = LogDate,
                End = LogDate,
                Duration = LogDate - LogDate,
                Row = ErrorLogMssqlDetailRow,
                RunStatus = ErrorMessage.GetRunStatus(),
                ErrorMessage = ErrorMessage,
                LogText = LogText,
                Id = _MsgId * 100 + (int)_LogFileType * 10 + _FileId
            };
            ErrorLogMssqlDetailRow.Items.Add(ChildKey, Item);
        }

        /// <summary>
        /// Maps Agent levels to statuses: Info to Success, Warning to Retry, Error to Failure, and
        /// any other value to EndedUnexpectedly.
        /// </summary>
        private RunStatus GetAgentRunStatus(ErrorLogAbstractRow.AgentLogErrorLevel EL)
        {
            switch (EL)
            {
                case ErrorLogAbstractRow.AgentLogErrorLevel.Info: return RunStatus.Success;
                case ErrorLogAbstractRow.AgentLogErrorLevel.Warning: return RunStatus.Retry;
                case ErrorLogAbstractRow.AgentLogErrorLevel.Error: return RunStatus.Failure;
                default: return RunStatus.EndedUnexpectedly;
            }
        }

        /// <summary>
        /// Creates the parameter through the command's own factory, so it works with any IDbCommand
        /// the connection returns.
        /// </summary>
        private static void AddParameter(System.Data.IDbCommand Command, string Name, object Value)
        {
            var Parameter = Command.CreateParameter();
            Parameter.ParameterName = Name;
            Parameter.Value = Value;
            Command.Parameters.Add(Parameter);
        }
        #endregion

        #region Static members
        /// <summary>
        /// Static icons shared by all instances; the Agent icon also marks the Agent type row.
        /// </summary>
        private static Image _ImageErrorLog = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.ErrorLog;
        private static Image _ImageAgentLog = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.AgentLog;
        #endregion
    }
}
