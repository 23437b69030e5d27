/*
 * Reads the SQL Server AlwaysOn_health extended-event files for a date range and turns each event
 * into an item in a three-level row tree: an "Error Logs" header, one row per availability group,
 * and one row per error message text or event name. Load stores its arguments in fields and calls
 * LoadAlwaysOnEvents. That method finds the trace files, fills _AgDico with id-to-name lookups,
 * then reads the events and parses each one's XML. The lookups are loaded before any event is read
 * because every event's values are decorated with them during parsing. The tree hangs off
 * ErrorRow, while Errors is left null when no trace file path is found.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data.SqlClient;
using System.Drawing;

using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.ErrorLog
{
    public class AlwaysOnEventsLoader : IErrorLogLoader
    {
        #region Private members
        private DatabaseConnection _DbConnection;
        private ExpandedMemory _ExpandedMemory;
        private DateTime _StartDate;
        private DateTime _EndDate;
        private ExpectedTasks _ExpectedTasks;
        private ErrorMessageLoader _ErrorMessageLoader;
        /// <summary>
        /// Maps a data element's name attribute as it appears in the event XML (group_id,
        /// replica_id, ag_database_id, database_id) to a lookup from id text to display name.
        /// </summary>
        private IDictionary<string, IDictionary<string, string>> _AgDico;
        /// <summary>
        /// Counts the events turned into items during one read; it becomes each item's Id and part
        /// of its key.
        /// </summary>
        private int _MsgId;
        #endregion
        #region Construction
        /// <summary>
        /// ErrorLogBigLoader passes the same ErrorMessageLoader to every log loader, so error
        /// numbers here resolve against the same messages as the text logs.
        /// </summary>
        public AlwaysOnEventsLoader(ErrorMessageLoader ErrorMessageLoader)
        {
            _ErrorMessageLoader = ErrorMessageLoader;
        }
        #endregion
        #region Public members
        public override IDictionary<AbstractKey, Row> Load
        (
            DatabaseConnection DbConnection,
            ExpandedMemory ExpandedMemory,
            ExpectedTasks ExpectedTasks,
            DateTime StartDate,
            DateTime EndDate
        )
        {
            _DbConnection = DbConnection;
            _ExpandedMemory = ExpandedMemory;
            _ExpectedTasks = ExpectedTasks;
            _StartDate = StartDate;
            _EndDate = EndDate;
            // A fresh dictionary is needed on each call because LoadDico adds the four names with
            // Add, which throws if a name is already present.
            _AgDico = new Dictionary<string, IDictionary<string, string>>();
            LoadAlwaysOnEvents();
            return Errors;
        }

        private void LoadAlwaysOnEvents()
        {
            try
            {
                using (var Connection = _DbConnection.GetConnection())
                {
                    // A null or empty path, including the null that GetAlwaysOnTraceFile returns
                    // on any exception, skips all reading and leaves Errors null.
                    // ErrorLogBigLoader then merges nothing from this loader.
                    var TraceFile = GetAlwaysOnTraceFile(Connection);

                    if (string.IsNullOrEmpty(TraceFile))
                        Errors = null;
                    else
                    {
                        // Each query casts the id to text so it can be matched against the text of
                        // a data element's value node; the dictionary name must equal that
                        // element's name attribute for the lookup to apply.
                        LoadDico(Connection, "group_id", "SELECT CAST(group_id AS VARCHAR(36)), name FROM sys.availability_groups");
                        LoadDico(Connection, "replica_id", "SELECT CAST(replica_id AS VARCHAR(36)), replica_server_name FROM sys.availability_replicas");
                        LoadDico(Connection, "ag_database_id", "SELECT CAST(group_database_id AS VARCHAR(36)), database_name FROM sys.availability_databases_cluster");
                        LoadDico(Connection, "database_id", "SELECT CAST(database_id AS VARCHAR(12)), name FROM sys.databases");
                        
                        // Nothing is ever added to this list here; only its being non-null
                        // matters, because ErrorLogBigLoader merges a loader's ErrorRow only when
                        // its Errors is not null.
                        Errors = new SortedList<AbstractKey, Row>();
                        var ErrorLogHeaderKey = new ErrorLogHeaderKey();
                        // The header uses the same ErrorLogHeaderKey type and name as the header
                        // each ErrorLogLoader builds.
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
                            IconImage = _ImageAlwaysOnLog
                        };

                        using (var Command = Connection.CreateCommand())
                        {
                            Command.CommandTimeout = Timeout;
                            // have to do the TZ computation manually because SQL SERVER has - *sometimes* - TZ issues with target files in UTC
                            Command.CommandText = @"
DECLARE @utc_adjustment INT = DATEDIFF(HOUR, getutcdate(), getdate());

SELECT
	DATEADD(HOUR, @utc_adjustment, CONVERT(XML, event_data).value('(event/@timestamp)[1]', 'datetime')) AS event_date,
    event_data
FROM sys.fn_xe_file_target_read_file(@TraceFile, null, null, null)
WHERE DATEADD(HOUR, @utc_adjustment, CONVERT(XML, event_data).value('(event/@timestamp)[1]', 'datetime')) BETWEEN @StartDate AND @EndDate
";
                            // The path holds a wildcard file name, so the file-reading function
                            // covers every AlwaysOn_health file in that folder and not just the
                            // current one.
                            AddParameter(Command, "@TraceFile", TraceFile);
                            // Dates are sent as dates, so neither the client culture nor the
                            // session's date format changes how the server reads them.
                            AddParameter(Command, "@StartDate", _StartDate);
                            AddParameter(Command, "@EndDate", _EndDate);

                            // BETWEEN is inclusive at both ends, so an event stamped exactly at
                            // _EndDate is kept.
                            using (var Reader = Command.ExecuteReader())
                            {
                                _MsgId = 0;

                                while (Reader.Read())
                                {
                                    // Column 0 is the event time, already shifted by the hour
                                    // offset in the query; column 1 is the raw event XML, which is
                                    // kept whole in EventDataXml.
                                    var LogDate = Convert.ToDateTime(Reader[0]);
                                    var LogText = Convert.ToString(Reader[1]);

                                    string EventName = null;
                                    // This placeholder stays when no group_id value resolves
                                    // through _AgDico, so all such events collect under one
                                    // "Always On Group ???" row.
                                    var EventGroupName = "???";
                                    var EventMessageId = -1;
                                    SqlServerErrorMessage ErrorMessage = null;
                                    IDictionary<string, string> EventData = new Dictionary<string, string>();

                                    var Document = new XmlDocument();
                                    // LoadXml throws on malformed text, and that exception ends
                                    // the whole read.
                                    Document.LoadXml(LogText);

                                    if (Document.ChildNodes != null)
                                    {
                                        foreach (XmlNode ChildNode in Document.ChildNodes)
                                        {
                                            // Only a top-level event element is read; its name
                                            // attribute is the label used when no error message is
                                            // found.
                                            if (ChildNode.Name == "event")
                                            {
                                                EventName = ChildNode.Attributes["name"].Value;

                                                if (ChildNode.ChildNodes != null)
                                                {
                                                    foreach (XmlNode GrandChildNode in ChildNode.ChildNodes)
                                                    {
                                                        if (GrandChildNode.Name == "data")
                                                        {
                                                            // This name selects the _AgDico lookup and also the
                                                            // special handling for group_id and error_number.
                                                            string name = GrandChildNode.Attributes["name"].Value;
                                                            string value = null;

                                                            foreach (XmlNode DataNode in GrandChildNode.ChildNodes)
                                                            {
                                                                if (DataNode.Name == "value")
                                                                {
                                                                    value = DataNode.InnerText;

                                                                    // Example: a group_id value "abc" that _AgDico maps
                                                                    // to "AG1" is stored as "AG1 (abc)", and "AG1"
                                                                    // becomes the group row's name.
                                                                    if (_AgDico.TryGetValue(name, out var Dico) && Dico.TryGetValue(value, out var DicoText))
                                                                    {
                                                                        value = DicoText + " (" + value + ")";
                                                                        if (name == "group_id")
                                                                            EventGroupName = DicoText;
                                                                    }

                                                                    // The number is parsed from the raw node text, not
                                                                    // from the decorated value, and the message is
                                                                    // looked up only when the parse succeeds. The
                                                                    // resulting ErrorMessage then sets the row key, the
                                                                    // row name and the run status.
                                                                    if (name == "error_number" && int.TryParse(DataNode.InnerText, out EventMessageId))
                                                                    {
                                                                        ErrorMessage = _ErrorMessageLoader.GetErrorMessage(EventMessageId);
                                                                    }
                                                                }
                                                                else if (DataNode.Name == "text")
                                                                {
                                                                    // A text node wraps the value read before it, so
                                                                    // value "2" followed by text "RESOLVING" gives
                                                                    // "RESOLVING (2)". A value node that comes after the
                                                                    // text node replaces the text.
                                                                    value = value == null ? DataNode.InnerText : DataNode.InnerText + " (" + value + ")";
                                                                }
                                                            }

                                                            // Data elements with neither a value nor a text
                                                            // child are dropped, and when a name repeats, only
                                                            // its first value is kept.
                                                            if (value != null && !EventData.ContainsKey(name))
                                                            {
                                                                EventData.Add(name, value);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    // XML with no top-level event element produces no item and
                                    // does not advance _MsgId.
                                    if (EventName != null)
                                    {
                                        // Group rows are looked up by key under ErrorRow and
                                        // created only once, so every event from one group shares
                                        // one row.
                                        var ErrorLogAlwaysOnAvailabilityGroupKey = new ErrorLogAlwaysOnAvailabilityGroupKey(EventGroupName);

                                        if (!ErrorRow.Children.TryGetValue(ErrorLogAlwaysOnAvailabilityGroupKey, out Row ErrorLogAlwaysOnAvailabilityGroupRow))
                                        {
                                            ErrorLogAlwaysOnAvailabilityGroupRow = new Row()
                                            {
                                                DbConnection = _DbConnection,
                                                Enabled = true,
                                                Key = ErrorLogAlwaysOnAvailabilityGroupKey,
                                                Name = string.Format("Always On Group {0}", ErrorLogAlwaysOnAvailabilityGroupKey.AvailabilityGroupName),
                                                Expanded = _ExpandedMemory.Add(ErrorLogAlwaysOnAvailabilityGroupKey, false),
                                                Parent = ErrorRow,
                                                ParentKey = ErrorRow.Key,
                                                RowType = ErrorLogAlwaysOnAvailabilityGroupKey.RowType,
                                                PaintSubItems = true,
                                                IconImage = _ImageAlwaysOnLog
                                            };
                                            ErrorRow.Children.Add(ErrorLogAlwaysOnAvailabilityGroupKey, ErrorLogAlwaysOnAvailabilityGroupRow);
                                        }

                                        // Events with a resolved message are grouped by message
                                        // text and all others by event name. Two events with the
                                        // same name but different error numbers can therefore land
                                        // in different rows.
                                        var ErrorLogAlwaysOnKey = new ErrorLogAlwaysOnKey(ErrorMessage == null ? EventName : ErrorMessage.Text);

                                        if (!ErrorLogAlwaysOnAvailabilityGroupRow.Children.TryGetValue(ErrorLogAlwaysOnKey, out Row ErrorLogAlwaysOnRow))
                                        {
                                            ErrorLogAlwaysOnRow = new ErrorLogAlwaysOnRow
                                            {
                                                DbConnection = _DbConnection,
                                                Enabled = true,
                                                EventName = EventName,
                                                Expanded = _ExpandedMemory.Add(ErrorLogAlwaysOnKey, false),
                                                Key = ErrorLogAlwaysOnKey,
                                                Name = ErrorMessage == null ? EventName : ErrorMessage.Text,
                                                Parent = ErrorLogAlwaysOnAvailabilityGroupRow,
                                                ParentKey = ErrorLogAlwaysOnAvailabilityGroupKey,
                                                RowType = ErrorLogAlwaysOnKey.RowType,
                                                SqlServerErrorMessage = ErrorMessage,
                                                IconImage = _ImageAlwaysOnLog
                                            };
                                            ErrorLogAlwaysOnAvailabilityGroupRow.Children.Add(ErrorLogAlwaysOnKey, ErrorLogAlwaysOnRow);
                                        }

                                        // Each event becomes a zero-length item whose Start and
                                        // End are both the event time. Without an error message
                                        // its status is EndedUnexpectedly; otherwise the message
                                        // decides it.
                                        var ErrorLogAlwaysOnItem = new ErrorLogAlwaysOnItem()
                                        {
                                            ErrorMessage = ErrorMessage,
                                            EventData = EventData,
                                            EventDataXml = LogText,
                                            DbConnection = _DbConnection,
                                            Start = LogDate,
                                            End = LogDate,
                                            Duration = (LogDate - LogDate),
                                            Id = _MsgId,
                                            Row = ErrorLogAlwaysOnRow,
                                            Messages = new List<Message>() { new Message(LogDate, EventName) },
                                            RunStatus = ErrorMessage == null ? RunStatus.EndedUnexpectedly : ErrorMessage.GetRunStatus()
                                        };
                                        // The key joins the time's default string form with
                                        // _MsgId, so events with the same timestamp still get
                                        // distinct keys within one read.
                                        ErrorLogAlwaysOnRow.Items.Add(string.Format("{0} - {1}", LogDate, _MsgId), ErrorLogAlwaysOnItem);
                                        _MsgId++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Threading.ThreadAbortException) { }
            catch (Exception) { throw; }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Finds the file path of the AlwaysOn_health session's event_file target and swaps the
        /// file name for a wildcard. Example: for "C:\X\a.xel" (length 10), the first backslash in
        /// the reversed string is at position 6, so LEFT keeps 4 characters, "C:\X", and the result
        /// is "C:\X\AlwaysOn_health*.xel". Any exception is turned into null.
        /// </summary>
        private string GetAlwaysOnTraceFile(System.Data.IDbConnection Connection)
        {
            try
            {
                return Helper.ExecuteScalar<string>(Connection, @"
WITH OneTraceFile AS
(
	SELECT convert(xml, target_data).value('(EventFileTarget/File/@name)[1]', 'varchar(1024)') AS FullPath
	FROM sys.dm_xe_sessions s
	INNER JOIN sys.dm_xe_session_targets st ON s.address = st.event_session_address
	WHERE s.name = 'AlwaysOn_health'
	AND st.target_name = 'event_file'
)
SELECT LEFT(FullPath, LEN(FullPath) - CHARINDEX('\', REVERSE(FullPath))) + '\AlwaysOn_health*.xel'
FROM OneTraceFile
", 0);
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Runs a two-column query and stores the resulting id-to-name map under DicoName.
        /// </summary>
        private void LoadDico(System.Data.IDbConnection Connection, string DicoName, string DicoQuery)
        {
            _AgDico.Add(DicoName, Helper.ExecuteDictionary<string, string>(Connection, DicoQuery, 0));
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
        /// A single static image serves as the icon for the header, group and event rows of every
        /// instance.
        /// </summary>
        private static System.Drawing.Image _ImageAlwaysOnLog = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.AlwaysOnLog;
        #endregion
    }
}
