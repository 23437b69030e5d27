/*
 * Run states of a scheduled item; PaintHeader treats a lower numeric value as a worse status.
 */
namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic
{
    public enum RunStatus
    {
        Failure = 0,
        Warning,
        Running,
        Retry,
        Canceled,
        Created,
        Pending,
        EndedUnexpectedly,
        Stopping,
        Completed,
        Success,
        Unkown
    }
}
