/*
 * Tests the SQL Agent data the loaders produce. Most tests go through the Load helper, which turns
 * the agent flag on in CustomRegistry and picks the database, and then look rows up by name. They
 * check each row's children, its runs with their status, times and messages, and the status of the
 * AgentJobLoad task. The other tests build BigLoader or JobHistoryLoader directly, after calling
 * ProgramStartTests.NoFeatures. Expected times are taken relative to DateTime.Today, so they hold
 * on any day the tests run.
 */
using System;
using System.Linq;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class AgentTests
    {
        /// <summary>
        /// The lambda handed to OfFeatures sets the static agent flag. The database defaults to
        /// master; the NoAccess test passes another name to get the aborted case.
        /// </summary>
        private static LoadResult Load(string Database = "master")
        {
            return LoadResult.OfFeatures(() => CustomRegistry.IncludeAgent = true, Database);
        }

        [Fact]
        public void JobsRunsAndStepsHangUnderTheirCategories()
        {
            var Result = Load();
            var Etl = Result.Named("ETL");
            Assert.Equal(new[] { "ETL DAILY Load Sales", "ETL HOURLY Sync Stock" }, Etl.Children.Values.Select(r => r.Name));
            var LoadSales = (AgentJobRow)Result.Named("ETL DAILY Load Sales");
            Assert.Equal(new[] { "CheckDependencies", "Load Sales", "Update Stats" }, LoadSales.Children.Values.Select(r => r.Name));

            // Runs are sorted by start time, so index 1 is the later run. It is the failed one,
            // starting today at 02:00 and ending 20 minutes later at 02:20.
            var Runs = LoadSales.Items.Values.OrderBy(i => i.Start).ToList();
            Assert.Equal(new[] { RunStatus.Success, RunStatus.Failure }, Runs.Select(i => i.RunStatus).ToArray());
            Assert.Equal(DateTime.Today.AddHours(2), Runs[1].Start);
            Assert.Equal(DateTime.Today.AddHours(2).AddMinutes(20), Runs[1].End);
            // The failed step's message is copied into the job's run.
            Assert.Contains(Runs[1].Messages, m => m.ToString().Contains("Cannot insert duplicate key row"));

            var SyncStock = Result.Named("ETL HOURLY Sync Stock");
            Assert.Contains(SyncStock.Items.Values, i => i.RunStatus == RunStatus.Retry);
            // The running instance must have started today at 00:05, not merely exist.
            Assert.Contains(SyncStock.Items.Values, i => i.RunStatus == RunStatus.Running && i.Start == DateTime.Today.AddMinutes(5));
            Assert.Equal(new[] { RunStatus.Canceled }, Result.Named("DBA Old Cleanup").Items.Values.Select(i => i.RunStatus).ToArray());
            Assert.Equal(ExpectedTasks.Status.Done, Result.Tasks.GetStatus(TaskDefinition.AgentJobLoad));
        }

        [Fact]
        public void AgentOffGivesNoAgentRows()
        {
            ProgramStartTests.NoFeatures();
            // The loader here is built directly rather than through Load, and after NoFeatures it
            // must give an empty row set.
            var Result = LoadResult.Of(new BigLoader(null, false));
            Assert.Empty(Result.Rows);
        }

        [Fact]
        public void NoAccessToMsdbAbortsAgentAndKeepsRefreshWorking()
        {
            var Result = Load("NoAccess");
            Assert.Empty(Result.Rows);
            Assert.Equal(ExpectedTasks.Status.Aborted, Result.Tasks.GetStatus(TaskDefinition.AgentJobLoad));
        }

        [Fact]
        public void HistoryPivotGivesOneRowPerDay()
        {
            ProgramStartTests.NoFeatures();
            // The history window opens from a job's menu, which exists with SQL Agent ticked.
            CustomRegistry.IncludeAgent = true;
            // The window runs from five days back at midnight to the last second of today, so it
            // spans six calendar days. Only five day rows are expected, each holding one child.
            var Rows = new JobHistoryLoader("ETL DAILY Load Sales").Load(StandInServer.Connection(), new ExpandedMemory(null), new ExpectedTasks(), DateTime.Today.AddDays(-5), DateTime.Today.AddDays(1).AddSeconds(-1));
            Assert.Equal(5, Rows.Count);
            Assert.All(Rows.Values, Day => Assert.Single(Day.Children));
            // Range(0, 5) gives offsets of -4 through 0, so the runs are expected at 02:00 on each
            // of the last five days, today included, once they are sorted.
            Assert.Equal(Enumerable.Range(0, 5).Select(d => DateTime.Today.AddDays(d - 4).AddHours(2)), Rows.Values.Select(Day => Day.Items.Values.Single().Start).OrderBy(d => d));

            // Split by day, each daily run of a one-step job stays under its own day.
            var Backups = LoadResult.Of(new BigLoader(null, true)).All().Where(r => r.Name == "Backup").ToList();
            // Exactly two Backup rows must come back, and each must hold exactly one run.
            Assert.Equal(2, Backups.Count);
            Assert.All(Backups, Step => Assert.Single(Step.Items));
        }
    }
}
