/*
 * Builds a job-history tree grouped by day. The base loader fills _Rows with top-level rows whose
 * children include job runs, and each run is then moved under a synthetic day row for its run
 * date. The day rows come back as a sorted dictionary. Progress of this regrouping step is
 * reported through ExpectedTasks as its own task, next to whatever the base load reports.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class JobHistoryLoader : BigLoader
    {
        public JobHistoryLoader(string JobNameFilter) : base(JobNameFilter, true) { }

        /// <summary>
        /// Regrouping output keyed by HistoryDayKey. The SortedList keeps days in key order and is
        /// replaced on every Load call.
        /// </summary>
        IDictionary<AbstractKey, Row> _Days;

        public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
        {
            // Registered as Pending before base.Load so the regrouping task is listed while the
            // base load is still running.
            ExpectedTasks?.Add(TaskDefinition.HistoryPivot, ExpectedTasks.Status.Pending);
            base.Load(DbConnection, ExpandedMemory, ExpectedTasks, StartDate, EndDate);
            try
            {
                _Days = new SortedList<AbstractKey, Row>();
                ExpectedTasks?.SetStatus(TaskDefinition.HistoryPivot, ExpectedTasks.Status.Running);
                // Walks two levels: top rows, then their children. Only AgentJobRow children are
                // regrouped; rows without children are skipped.
                foreach (Row wDimensionAA in _Rows.Values)
                {
                    if (wDimensionAA.Children == null) continue;
                    foreach (Row wDimensionAB in wDimensionAA.Children.Values)
                    {
                        if (!(wDimensionAB is Specific.AgentJobRow)) continue;
                        AgentJobRow wDimensionJob = wDimensionAB as AgentJobRow;
                        HistoryDayKey wHistoryDayKey = new HistoryDayKey(wDimensionJob.RunDate);
                        Row wDimensionDay;
                        // The first job seen for a run date creates that day's row, and later jobs
                        // with an equal key reuse it.
                        if (!_Days.TryGetValue(wHistoryDayKey, out wDimensionDay))
                        {
                            wDimensionDay = new HistoryDayRow()
                            {
                                DbConnection = DbConnection,
                                Enabled = true,
                                Expanded = ExpandedMemory.Add(wHistoryDayKey, false),
                                Key = wHistoryDayKey,
                                RowType = wHistoryDayKey.RowType,
                                Parent = null,
                                ParentKey = null,
                                RunDate = wDimensionJob.RunDate,
                                Name = $"{wDimensionJob.RunDate:yyyy/MM/dd} ({wDimensionJob.RunDate:ddd})"
                            };
                            _Days.Add(wHistoryDayKey, wDimensionDay);
                        }
                        // The job now points at the day row as its parent, so the day becomes its
                        // visible ancestor.
                        wDimensionJob.Parent = wDimensionDay;
                        wDimensionJob.ParentKey = wHistoryDayKey;
                        wDimensionDay.Children.Add(wDimensionJob.Key, wDimensionJob);

                        if (wDimensionJob.Items != null)
                        {
                            foreach (Generic.Item wJobStep in wDimensionJob.Items.Values)
                            {
                                // Each step item is also copied onto the day row, keyed by its
                                // start time formatted to milliseconds.
                                wDimensionDay.Items.Add(wJobStep.Start.ToString("yyyy/MM/dd HH:mm:ss.fff"), wJobStep);
                            }
                        }
                    }
                }
                // Drops the original top-level rows, leaving the day rows as the only roots that
                // are returned.
                _Rows.Clear();

                ExpectedTasks?.SetStatus(TaskDefinition.HistoryPivot, ExpectedTasks.Status.Done);
            }
            catch (ThreadAbortException)
            {
                // The runtime rethrows ThreadAbortException at the end of this block, so this only
                // records the Aborted status.
                ExpectedTasks?.SetStatus(TaskDefinition.HistoryPivot, ExpectedTasks.Status.Aborted);
            }
            catch (Exception)
            {
                ExpectedTasks?.SetStatus(TaskDefinition.HistoryPivot, ExpectedTasks.Status.Error);
                // Any other failure is marked Error and rethrown unchanged to the caller.
                throw;
            }
            return _Days;
        }
    }
}
