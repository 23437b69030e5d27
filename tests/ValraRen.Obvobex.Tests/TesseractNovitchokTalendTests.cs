/*
 * Switches on the Tesseract, Novitchok and Talend sources together and checks the rows and run
 * statuses each one builds from the StandInServer answers. LoadAll runs against master by default.
 * The NoSources catalogue gives the case where none of their tables exist: each source's load must
 * then be marked Aborted in ExpectedTasks and no rows may be built.
 */
using System;
using System.Linq;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class TesseractNovitchokTalendTests
    {
        private static LoadResult LoadAll(string Database = "master")
        {
            return LoadResult.OfFeatures(() => CustomRegistry.IncludeTesseract = CustomRegistry.IncludeNovitchok = CustomRegistry.IncludeTalend = true, Database);
        }

        [Fact]
        public void EachSourceBuildsItsRowsAndStatuses()
        {
            var Result = LoadAll();
            var Nightly = Result.Named("Nightly Regression");
            Assert.Equal(RunStatus.Failure, Nightly.Items.Values.Single().RunStatus);
            Assert.Equal(new[] { "Sales", "Stock" }, Nightly.Children.Values.Select(r => r.Name).ToArray());
            var Failed = Result.Named("No order without customer").Items.Values.Single();
            Assert.Equal(RunStatus.Failure, Failed.RunStatus);
            Assert.Contains(Failed.Messages, m => m.ToString().Contains("Expected 0 rows, found 12."));

            // Items are ordered by Start: the earlier PROD run is the failed one, and its message
            // names the failed script.
            var Prod = Result.Named("PROD").Items.Values.OrderBy(i => i.Start).ToList();
            Assert.Equal(new[] { RunStatus.Failure, RunStatus.Success }, Prod.Select(i => i.RunStatus).ToArray());
            Assert.Contains(Prod[0].Messages, m => m.ToString().Contains("0042_AddIndex.sql failed"));
            Assert.Equal(RunStatus.Success, Result.Named("UAT").Items.Values.Single().RunStatus);

            Assert.Equal(RunStatus.Failure, Result.Named("LoadCustomers").Items.Values.Single().RunStatus);
            // The running item's last message gives its project name, and the Talend row groups
            // its children under the project names in upper case.
            var Running = Result.Named("SyncItems").Items.Values.Single();
            Assert.Equal(RunStatus.Running, Running.RunStatus);
            Assert.Contains(Running.Messages, m => m.ToString().EndsWith("Project Name = STOCK"));
            Assert.Equal(new[] { "SALES", "STOCK" }, Result.Named("Talend").Children.Values.Select(r => r.Name).ToArray());
        }

        [Fact]
        public void ServerWithoutTheirTablesAbortsEach()
        {
            var Result = LoadAll("NoSources");
            Assert.Empty(Result.Rows);
            // Each of the three load tasks must be marked Aborted on its own.
            foreach (var Task in new[] { TaskDefinition.TesseractLoad, TaskDefinition.NovitchokLoad, TaskDefinition.TalendLoad })
                Assert.Equal(ExpectedTasks.Status.Aborted, Result.Tasks.GetStatus(Task));
        }
    }
}
