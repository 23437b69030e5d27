/*
 * A Generic.Row that adds only a string grouping value.
 */
namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class RunningQueryGroupRow : Generic.Row
    {
        public string GroupingValue;

        public RunningQueryGroupRow()
        {

        }
    }
}
