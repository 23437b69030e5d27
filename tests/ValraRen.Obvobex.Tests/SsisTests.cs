/*
 * Loads agent jobs together with their SSIS packages, and optionally the packages' tasks, from the
 * StandInServer answers, and checks where package and task rows hang and which statuses they get.
 * Load switches the agent and SSIS package sources on, sets SSIS tasks as asked, and runs against
 * the given catalogue. A catalogue without SSIS data must abort only the SSIS part of the load.
 */
using System;
using System.Linq;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class SsisTests
    {
        private static LoadResult Load(bool Tasks, string Database = "master")
        {
            return LoadResult.OfFeatures(() => { CustomRegistry.IncludeAgent = CustomRegistry.IncludeSsisPackage = true; CustomRegistry.IncludeSsisTasks = Tasks; }, Database);
        }

        [Fact]
        public void PackagesHangUnderTheStepsThatRunThem()
        {
            var Result = Load(false);
            // Each package row hangs under the step that runs it; a package with no such step goes
            // under [Orphan SSIS Packages], as Ledger.dtsx does below.
            var LoadSales = Result.Named("Sales / SalesProject / LoadSales.dtsx");
            Assert.Equal("Load Sales", LoadSales.Parent.Name);
            var Runs = LoadSales.Items.Values.OrderBy(i => i.Start).ToList();
            Assert.Equal(new[] { RunStatus.Success, RunStatus.Failure }, Runs.Select(i => i.RunStatus).ToArray());
            Assert.Contains(Runs[1].Messages, m => m.ToString().Contains("Violation of UNIQUE KEY constraint"));
            Assert.Contains(Result.Named("Stock / StockProject / SyncStock.dtsx").Items.Values, i => i.RunStatus == RunStatus.Running);
            Assert.Equal("[Orphan SSIS Packages]", Result.Named("Finance / FinanceProject / Ledger.dtsx").Parent.Name);
            Assert.DoesNotContain(Result.All(), r => r.Name == "Truncate Staging");
            Assert.Equal(new[] { "MITMAS", "OCUSMA" }, Result.Named("Stage M3").Children.Values.Select(r => r.Name).ToArray());
        }

        [Fact]
        public void TasksAppearUnderTheirPackageWithSsisTasks()
        {
            var Result = Load(true);
            var DataFlow = Result.Named("Load Sales Data Flow").Items.Values.OrderBy(i => i.Start).ToList();
            Assert.Equal(new[] { RunStatus.Warning, RunStatus.Failure }, DataFlow.Select(i => i.RunStatus).ToArray());
            // Items are ordered by Start: yesterday's run is the warning one, ending at 02:39:40.
            Assert.Equal(DateTime.Today.AddDays(-1).AddHours(2).AddMinutes(39).AddSeconds(40), DataFlow[0].End);
            // Today's run has no post-execute event: the task ends with its failed package.
            Assert.Equal(DateTime.Today.AddHours(2).AddMinutes(19).AddSeconds(50), DataFlow[1].End);
            Assert.Equal(ExpectedTasks.Status.Done, Result.Tasks.GetStatus(TaskDefinition.SsisTaskExecutionLoad));
        }

        [Fact]
        public void NoSsisCatalogueAbortsSsisAndKeepsAgentRows()
        {
            // In the NoSsis catalogue the package load is marked Aborted instead of failing the
            // whole load, so agent rows such as ETL DAILY Load Sales still appear.
            var Result = Load(true, "NoSsis");
            Assert.Equal(ExpectedTasks.Status.Aborted, Result.Tasks.GetStatus(TaskDefinition.SsisPackageExecutionLoad));
            Assert.DoesNotContain(Result.All(), r => r.Name.EndsWith(".dtsx"));
            Assert.NotNull(Result.Named("ETL DAILY Load Sales"));
        }
    }
}
