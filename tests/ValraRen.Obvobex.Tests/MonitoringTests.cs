using System;
using System.Collections.Generic;
using System.Linq;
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
        private class MonitoringDatabaseProbe : AbstractLoader
        {
            public MonitoringDatabaseProbe() : base(null) { }
            public string Find(DatabaseConnection Connection) { return GetMonitoringDatabase(Connection); }
            public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate) { throw new NotSupportedException(); }
        }

        [Fact]
        public void MonitoringDatabaseIsTheOneWithTheProperty()
        {
            Assert.Equal("Obvobex", new MonitoringDatabaseProbe().Find(StandInServer.Connection()));
        }

        [Fact]
        public void DiskRowsPerDriveAndFileWithTheirSizes()
        {
            var Result = LoadResult.OfFeatures(() => CustomRegistry.IncludeDiskUsage = true);
            Assert.Equal(new[] { "D:", "L:" }, Result.Named("By Drive").Children.Values.Select(r => r.Name).ToArray());
            var SalesData = Result.All().Single(r => r.Name == "Sales" && r.Parent?.Name == "DATA" && r.Parent.Parent?.Name == "Sales");
            var First = (DiskUsageItem)SalesData.Items.Values.OrderBy(i => i.Start).First();
            Assert.Equal(DateTime.Today.AddDays(-1), First.Start);
            Assert.Equal(51200, First.TotalSizeInMB);
            Assert.Equal(20480, First.AvailableSpaceInMB);
        }

        [Fact]
        public void MemoryAndCpuChartsHoldTheirSeries()
        {
            var Result = LoadResult.OfFeatures(() => CustomRegistry.IncludeSqlMemory = true);
            Func<string, StackedAreaItem> AtFirstSnapshot = Name => (StackedAreaItem)Result.Named(Name).Items.Values.OrderBy(i => i.Start).First();
            Assert.Equal(72.0, AtFirstSnapshot("Memory").Values["Memory Usage %"]);
            var Cpu = AtFirstSnapshot("CPU Usage").Values;
            Assert.Equal(new[] { "1. SQL Server Process", "2. Other Process" }, Cpu.Keys.ToArray());
            Assert.Equal(45.0, Cpu["1. SQL Server Process"]);
            Assert.Equal(3, AtFirstSnapshot("Memory Clerks").Values.Count);
            Assert.Contains(Result.All(), r => r.Name == "Page Life Expectancy");
            Assert.Equal(ExpectedTasks.Status.Done, Result.Tasks.GetStatus(TaskDefinition.SqlMemoryCpuLoad));
        }

        [Fact]
        public void IoRowsPerFileWithReadsAndWrites()
        {
            var Result = LoadResult.OfFeatures(() => CustomRegistry.IncludeIo = true);
            var SalesRows = Result.All().Single(r => r.Name == "Sales" && r.Parent?.Name == "ROWS");
            var First = (IoItem)SalesRows.Items.Values.OrderBy(i => i.Start).First();
            Assert.Equal(48000, First.ReadInMB);
            Assert.Equal(40360, First.WriteInMB);
            Assert.Equal(48000.0 / 7200, First.ReadInMBBySecond, 6);
        }

        [Fact]
        public void MissingDiskTableAbortsDiskUsageAndKeepsRefreshWorking()
        {
            var Result = LoadResult.OfFeatures(() => CustomRegistry.IncludeDiskUsage = true, "NoDiskUsage");
            Assert.Empty(Result.Rows);
            Assert.Equal(ExpectedTasks.Status.Aborted, Result.Tasks.GetStatus(TaskDefinition.DiskUsageLoad));
        }
    }
}
