/*
 * Abstract base for error-log rows; AgentLogErrorLevel numbers Error 1, Warning 2, Info 3, so
 * lower values are more severe.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.ErrorLog;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public abstract class ErrorLogAbstractRow : Row
    {
        protected ErrorLogAbstractRow() : base()
        {
        }
        public enum AgentLogErrorLevel { Info = 3, Warning = 2, Error = 1 }
    }
}
