/*
 * Extends the base Message with a numeric message id and an SSIS message type, both set by the
 * constructor alongside the date and text that the base stores. ToString formats all of them as
 * one log line.
 */
using System;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class SsisTaskMessage : Message
    {
        // https://docs.microsoft.com/en-us/sql/integration-services/integration-services-ssis-package-execution-messages
        public SsisTaskMessage(DateTime MessageDate, string MessageText, long MessageId, MessageTypeEnum MessageType) : base(MessageDate, MessageText)
        {
            this.MessageId = MessageId;
            this.MessageType = MessageType;
        }
        public MessageTypeEnum MessageType { get; set; }
        /// <summary>
        /// Members carry explicit numbers that do not follow declaration order, so casting a stored
        /// number gives the matching type; Unknown is -1.
        /// </summary>
        public enum MessageTypeEnum
        {
            Unknown = -1,
            Error = 120,
            Warning = 110,
            Information = 70,
            PreValidate = 10,
            PostValidate = 20,
            PreExecute = 30,
            PostExecute = 40,
            Progress = 60,
            StatusChange = 50,
            QueryCancel = 100,
            TaskFailed = 130,
            Diagnostic = 90,
            Custom = 200,
            DiagnosticEx = 140,
            NonDiagnostic = 400,
            VariableValueChanged = 80
        }
        public long MessageId { get; set; }
        /// <summary>
        /// Prints the date, then the type padded to 20 characters so the texts line up, then the
        /// text; the format places argument 2 before argument 1.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0:yyyy/MM/dd HH:mm:ss} - [{2}] - {1}", this.MessageDate, this.MessageText, this.MessageType.ToString().PadRight(20));
        }
    }
}
