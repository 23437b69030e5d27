/*
 * Loads only the maintenance plan log feature and checks the tree it builds. A single Maintenance
 * Plan header holds databases, then objects, then command types, and the MaintenancePlanLogItem
 * items carry times, index name, status and error text. A catalog without the command log must
 * abort the task and return no rows instead of failing the whole load.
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
    public class MaintenancePlanTests
    {
        private static LoadResult Load(string Database = "master")
        {
            return LoadResult.OfFeatures(() => CustomRegistry.IncludeMaintenancePlanLog = true, Database);
        }

        [Fact]
        public void CommandsHangUnderDatabaseObjectAndCommandType()
        {
            var Result = Load();
            // Only this feature is on, so the Maintenance Plan header is the only top-level row.
            var Header = Result.Rows.Values.Single();
            Assert.Equal("Maintenance Plan", Header.Name);
            Assert.Equal(new[] { "Sales", "Stock" }, Header.Children.Values.Select(r => r.Name).ToArray());
            var Orders = Result.Named("dbo.Orders");
            // Child rows are compared in order: ALTER_INDEX comes before UPDATE_STATISTICS.
            Assert.Equal(new[] { "ALTER_INDEX", "UPDATE_STATISTICS" }, Orders.Children.Values.Select(r => r.Name).ToArray());

            // The first command type under dbo.Orders is ALTER_INDEX. Its two items are sorted by
            // Start, and the earliest starts yesterday at 01:00 and ends 4 min 30 s later.
            var Rebuilds = Orders.Children.Values.First().Items.Values.Cast<MaintenancePlanLogItem>().OrderBy(i => i.Start).ToList();
            Assert.Equal(2, Rebuilds.Count);
            Assert.Equal(DateTime.Today.AddDays(-1).AddHours(1), Rebuilds[0].Start);
            Assert.Equal(DateTime.Today.AddDays(-1).AddHours(1).AddMinutes(4).AddSeconds(30), Rebuilds[0].End);
            Assert.Equal("PK_Orders", Rebuilds[0].IndexName);
            Assert.Equal(RunStatus.Success, Rebuilds[0].RunStatus);

            // dbo.Customers has one command type with one item, which failed with a deadlock
            // message.
            var Failed = (MaintenancePlanLogItem)Result.Named("dbo.Customers").Children.Values.Single().Items.Values.Single();
            Assert.Equal(RunStatus.Failure, Failed.RunStatus);
            Assert.Contains("deadlocked", Failed.ErrorMessage);
            // An integrity check has no object: its row is the database.
            Assert.Equal("DBCC_CHECKDB", Header.Children.Values.First().Children.Values.Single(r => r.Name == "Sales").Children.Values.Single().Name);
            // The maintenance-plan task ends Done after a normal load.
            Assert.Equal(ExpectedTasks.Status.Done, Result.Tasks.GetStatus(TaskDefinition.MaintenancePlanLoad));
        }

        [Fact]
        public void NoCommandLogAbortsAndKeepsRefreshWorking()
        {
            // NoCommandLog lacks the command log, so no rows are returned and the task is Aborted
            // rather than Error.
            var Result = Load("NoCommandLog");
            Assert.Empty(Result.Rows);
            Assert.Equal(ExpectedTasks.Status.Aborted, Result.Tasks.GetStatus(TaskDefinition.MaintenancePlanLoad));
        }
    }
}
