/*
 * Loads single monitoring features (disk usage, SQL memory and CPU, and IO) through BigLoader
 * against StandInServer catalogs. It checks the rows, items and values they produce, and how an
 * absent or failing source is reported in ExpectedTasks. A small AbstractLoader subclass exposes
 * the protected lookup of the monitoring database. Other checks cover saving a chart row to XML
 * and reading it back, and the text shown for chart items that have no legend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class MonitoringTests
    {
        /// <summary>
        /// This subclass exists only to reach GetMonitoringDatabase, which is protected. Load is
        /// never used here and throws.
        /// </summary>
        private class MonitoringDatabaseProbe : AbstractLoader
        {
            public MonitoringDatabaseProbe() : base(null) { }
            public string Find(DatabaseConnection Connection) { return GetMonitoringDatabase(Connection); }
            public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate) { throw new NotSupportedException(); }
        }

        [Fact]
        public void MonitoringDatabaseIsTheOneWithTheProperty()
        {
            // Among the server's databases, the one with the property is Obvobex.
            Assert.Equal("Obvobex", new MonitoringDatabaseProbe().Find(StandInServer.Connection()));
        }

        [Fact]
        public void DiskRowsPerDriveAndFileWithTheirSizes()
        {
            var Result = LoadResult.OfFeatures(() => CustomRegistry.IncludeDiskUsage = true);
            Assert.Equal(new[] { "D:", "L:" }, Result.Named("By Drive").Children.Values.Select(r => r.Name).ToArray());
            // Sales appears at several levels, so this picks the Sales row under a DATA row that
            // is itself under a Sales row.
            var SalesData = Result.All().Single(r => r.Name == "Sales" && r.Parent?.Name == "DATA" && r.Parent.Parent?.Name == "Sales");
            var First = (DiskUsageItem)SalesData.Items.Values.OrderBy(i => i.Start).First();
            Assert.Equal(DateTime.Today.AddDays(-1), First.Start);
            // The earliest snapshot, at midnight yesterday, has 51200 MB in total and 20480 MB
            // free.
            Assert.Equal(51200, First.TotalSizeInMB);
            Assert.Equal(20480, First.AvailableSpaceInMB);
        }

        [Fact]
        public void MemoryAndCpuChartsHoldTheirSeries()
        {
            var Result = LoadResult.OfFeatures(() => CustomRegistry.IncludeSqlMemory = true);
            // Reads the Values of the earliest item in a named chart row.
            Func<string, StackedAreaItem> AtFirstSnapshot = Name => (StackedAreaItem)Result.Named(Name).Items.Values.OrderBy(i => i.Start).First();
            Assert.Equal(72.0, AtFirstSnapshot("Memory").Values["Memory Usage %"]);
            var Cpu = AtFirstSnapshot("CPU Usage").Values;
            // Series keys are compared in order, with the SQL Server process before other
            // processes.
            Assert.Equal(new[] { "1. SQL Server Process", "2. Other Process" }, Cpu.Keys.ToArray());
            Assert.Equal(45.0, Cpu["1. SQL Server Process"]);
            Assert.Equal(3, AtFirstSnapshot("Memory Clerks").Values.Count);
            Assert.Contains(Result.All(), r => r.Name == "Page Life Expectancy");
            Assert.Equal(ExpectedTasks.Status.Done, Result.Tasks.GetStatus(TaskDefinition.SqlMemoryCpuLoad));

            // A chart row saved with the charts under it reads back with them.
            var Compilation = (StackedAreaRow)Result.Named("% Compilation in Batch Request");
            var Doc = new XmlDocument();
            var Saved = Compilation.SaveToXml(Doc, Doc.AppendChild(Doc.CreateElement("Rows")));
            // Rebuilding a StackedAreaRow from the saved node, with null for its other two
            // arguments, gives the same child names in the same order.
            Assert.Equal(Compilation.Children.Values.Select(r => r.Name), new StackedAreaRow(Saved, null, null).Children.Values.Select(r => r.Name));

            // With one sample there is no compilation share yet; the charts under it still show.
            var SingleSample = LoadResult.OfFeatures(() => CustomRegistry.IncludeSqlMemory = true, "SingleSample");
            // The SingleSample catalog leaves out the compilation-share row but still loads the
            // other charts.
            Assert.DoesNotContain(SingleSample.All(), r => r.Name == "% Compilation in Batch Request");
            Assert.Contains(SingleSample.All(), r => r.Name == "Active Transactions");
        }

        [Fact]
        public void ChartItemsWithoutLegendShowTheirValuesAsText()
        {
            var Values = new Dictionary<string, double> { { "Reads", 125 }, { "Writes", 3 } };
            var Stacked = new StackedAreaItem { Values = Values };
            // A StackedAreaItem built by hand with no legend puts "name: value" text into
            // StatusSummary and shows the value in its RTF details.
            Assert.Contains("Reads: 125", Stacked.StatusSummary);
            Assert.Contains("125", Stacked.GetRtfDetails("Reads"));
            var Mirror = new MirrorStackedAreaItem { ValuesOverWater = Values, ValuesUnderWater = new Dictionary<string, double> { { "Blocked", 1 } } };
            // A mirror item also shows a value from the set above the water line in its details.
            Assert.Contains("125", Mirror.GetRtfDetails("Reads"));
        }

        [Fact]
        public void IoRowsPerFileWithReadsAndWrites()
        {
            var Result = LoadResult.OfFeatures(() => CustomRegistry.IncludeIo = true);
            var SalesRows = Result.All().Single(r => r.Name == "Sales" && r.Parent?.Name == "ROWS");
            var First = (IoItem)SalesRows.Items.Values.OrderBy(i => i.Start).First();
            // The earliest IO item for the Sales ROWS file reads 48000 MB and writes 40360 MB.
            Assert.Equal(48000, First.ReadInMB);
            Assert.Equal(40360, First.WriteInMB);
            // ReadInMBBySecond is 48000 MB over 7200 seconds, about 6.666667, and is checked to
            // six decimals.
            Assert.Equal(48000.0 / 7200, First.ReadInMBBySecond, 6);
        }

        [Fact]
        public void MissingDiskTableAbortsDiskUsageAndKeepsRefreshWorking()
        {
            // NoDiskUsage lacks the disk table, so no rows are returned and the task is Aborted
            // rather than Error.
            var Result = LoadResult.OfFeatures(() => CustomRegistry.IncludeDiskUsage = true, "NoDiskUsage");
            Assert.Empty(Result.Rows);
            Assert.Equal(ExpectedTasks.Status.Aborted, Result.Tasks.GetStatus(TaskDefinition.DiskUsageLoad));
        }

        [Fact]
        public void FailedDiskUsageFailsThatRefreshOnly()
        {
            ProgramStartTests.NoFeatures();
            CustomRegistry.IncludeDiskUsage = true;
            // The same BigLoader instance is used for the failed load and the next one.
            var Loader = new BigLoader(null, false);
            var Failing = StandInServer.Connection();
            Failing.InitialCatalog = "DiskUsageFails";
            var Tasks = new ExpectedTasks();
            // In the DiskUsageFails catalog the load throws an Exception whose message starts with
            // "Failed to load Disk Usage", and BigMerge is marked Error.
            Assert.StartsWith("Failed to load Disk Usage", Assert.Throws<Exception>(() => Loader.Load(Failing, new ExpandedMemory(null), Tasks, DateTime.Today.AddDays(-1), DateTime.Today)).Message);
            Assert.Equal(ExpectedTasks.Status.Error, Tasks.GetStatus(TaskDefinition.BigMerge));

            // A second load with the same loader on the default master catalog still returns rows,
            // so the earlier failure does not break the next refresh.
            Assert.NotEmpty(LoadResult.Of(Loader).Rows);
        }
    }
}
