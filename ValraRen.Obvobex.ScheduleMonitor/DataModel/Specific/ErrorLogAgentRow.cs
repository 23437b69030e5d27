/*
 * Defines the error-log row types, each adding its own source fields to the shared base. It also
 * defines an item type whose details text lists the parsed error message, the event's key/value
 * data and the raw event XML.
 */
using System.Collections.Generic;
using System.Text;

using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.ErrorLog;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class ErrorLogAlwaysOnRow : ErrorLogAbstractRow
    {
        public string EventName { get; set; }
        public SqlServerErrorMessage SqlServerErrorMessage { get; set; }
    }

    /// <summary>
    /// Item for one logged event; ErrorMessage and EventData are optional, while EventDataXml is
    /// always printed.
    /// </summary>
    public class ErrorLogAlwaysOnItem : Item 
    { 
        public SqlServerErrorMessage ErrorMessage;
        public IDictionary<string, string> EventData;
        public string EventDataXml;
        /// <summary>
        /// Starts from the base details. It adds message fields when ErrorMessage is set and one
        /// "key : value" line per EventData entry, then a blank line and the raw XML. A MessageId
        /// of 0 or less prints as "???", and a null EventDataXml prints as an empty value.
        /// </summary>
        public override string DetailsLeft
        {
            get
            {
                var Text = new StringBuilder();
                Text.AppendLine(base.DetailsLeft);

                if (this.ErrorMessage != null)
                {
                    Text.AppendLine().AppendFormat("Category:       {0}", this.ErrorMessage.Category);
                    Text.AppendLine().AppendFormat("MessageId:      {0}", this.ErrorMessage.MessageId > 0 ? this.ErrorMessage.MessageId.ToString() : "???");
                    Text.AppendLine().AppendFormat("Severity:       {0} ({1})", this.ErrorMessage.SeverityCategory, this.ErrorMessage.Severity);
                }
                if (this.EventData != null)
                {
                    foreach (var Event in this.EventData)
                        Text.AppendLine().AppendFormat("{0} : {1}", Event.Key, Event.Value);
                }
                Text.AppendLine();
                Text.AppendLine().AppendFormat("Raw XML : {0}", this.EventDataXml);
                return Text.ToString();
            }
        }
    }

    ///======================================================

    public class ErrorLogMssqlGroupedRow : ErrorLogAbstractRow
    {
        public SqlServerErrorMessage SqlServerErrorMessage { get; set; }
    }

    public class ErrorLogMssqlDetailRow : ErrorLogAbstractRow
    {
        public string ProcessInfo { get; set; }
        public SqlServerErrorMessage ErrorMessage { get; set; }
    }

    public class ErrorLogAgentRow : ErrorLogAbstractRow
    {
        public AgentLogErrorLevel ErrorLevel { get; set; }
    }
}
