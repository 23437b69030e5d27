/*
 * Adds start and end dates to RunningQueryGroupRow, with no behavior of its own.
 */
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using System;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class RunningQueryDetailRow : RunningQueryGroupRow
    {
        public DateTime StartDate;
        public DateTime EndDate;
    }
}
