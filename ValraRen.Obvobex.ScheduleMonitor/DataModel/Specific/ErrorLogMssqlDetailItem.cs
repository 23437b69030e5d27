/*
 * Schedule item for one SQL Server error log entry. It carries the parsed message and the raw log
 * text, and adds the message's category, id and severity to the base details.
 */
using System.Text;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.ErrorLog;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class ErrorLogMssqlDetailItem : Item
    {

        public SqlServerErrorMessage ErrorMessage = null;
        public string LogText = null;

        public override string DetailsLeft
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(base.DetailsLeft);
                // ErrorMessage is read without a null check, so it must be assigned before
                // DetailsLeft is requested.
                sb.AppendLine().AppendFormat("Category:       {0}", ErrorMessage.Category);
                // An id of zero or less is shown as "???".
                sb.AppendLine().AppendFormat("MessageId:      {0}", (ErrorMessage.MessageId > 0 ? ErrorMessage.MessageId.ToString() : "???"));
                sb.AppendLine().AppendFormat("Severity:       {0} ({1})", ErrorMessage.SeverityCategory, ErrorMessage.Severity);

                return sb.ToString();
            }
        }

    }
}
