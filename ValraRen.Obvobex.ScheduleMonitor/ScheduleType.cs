/*
 * Distinguishes the three schedule modes the program can run in.
 */
namespace ValraRen.Obvobex.ScheduleMonitor
{
    public enum ScheduleType
    {
        Normal,
        History,
        LiveQueryMonitor
    }
}
