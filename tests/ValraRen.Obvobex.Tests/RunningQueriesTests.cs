/*
 * Loads running queries through RunningQueryBigLoader from the StandInServer answers and checks
 * each grouping, the per-query detail rows, SQL formatting in the run report, and the
 * RunningQueriesForm window. Each call to Load first clears the feature switches with NoFeatures,
 * so switches left on by other tests do not change what it loads. Results are read through
 * LoadResult helpers such as Rows, All and Named.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class RunningQueriesTests
    {
        private static LoadResult Load(RunningQueryGrouping Grouping)
        {
            ProgramStartTests.NoFeatures();
            return LoadResult.Of(new RunningQueryBigLoader(Grouping));
        }

        [Fact]
        public void EachGroupingGivesItsGroupRowsWithTheQueriesBeneath()
        {
            Assert.Equal(new[] { "Sales", "Stock" }, Load(RunningQueryGrouping.DatabaseName).Rows.Values.Select(r => r.Name).ToArray());
            Assert.Equal(new[] { "Session 55", "Session 61", "Session 72" }, Load(RunningQueryGrouping.SessionId).Rows.Values.Select(r => r.Name).ToArray());
            Assert.Equal(new[] { "DOMAIN\\analyst", "DOMAIN\\etl" }, Load(RunningQueryGrouping.NtUserName).Rows.Values.Select(r => r.Name).ToArray());
            // The program-name grouping is only counted: three group rows.
            Assert.Equal(3, Load(RunningQueryGrouping.ProgramName).Rows.Count);

            var Result = Load(RunningQueryGrouping.DatabaseName);
            // The first database group's children are per-query rows; this one is picked by the
            // start of its name only.
            var Chain = Result.Rows.Values.First().Children.Values.Single(r => r.Name.StartsWith("55 - 02:02:00 - 02:05:00"));
            Assert.Equal(3, Chain.Items.Count);
            // Items are ordered by Start and the last one is taken; it must be a StackedAreaItem
            // whose Values carry some CPU time.
            var Cpu = (StackedAreaItem)Chain.Children.Values.Single(r => r.Name == "Cpu Time").Items.Values.OrderBy(i => i.Start).Last();
            Assert.True(Cpu.Values.Values.Sum() > 0);
            Assert.Contains(Chain.Children.Values, r => r.Name == "TempDb Allocation");

            // A memory grant costed over a day shows the days before its time.
            var Costly = Load(RunningQueryGrouping.SessionId).All().SelectMany(r => r.Items.Values).OfType<RunningQueryItem>().First(i => i.MemoryGrantQueryCost == 90061);
            Assert.Contains("Query Cost:          1 01:01:01", Costly.DetailsRight);
        }

        [Fact]
        public void FailedLoaderFailsThatLoadOnly()
        {
            ProgramStartTests.NoFeatures();
            CustomRegistry.IncludeDiskUsage = true;
            var Loader = new RunningQueryBigLoader(RunningQueryGrouping.DatabaseName);
            var Failing = StandInServer.Connection();
            // With disk usage on, pointing the connection at the DiskUsageFails catalogue makes
            // this load throw; the next load reuses the same loader instance with the default
            // connection and must still give its rows.
            Failing.InitialCatalog = "DiskUsageFails";
            Assert.Throws<Exception>(() => LoadResult.Of(Loader, Failing));
            Assert.Contains(LoadResult.Of(Loader).Rows.Values, r => r.Name == "Sales");
        }

        [Fact]
        public void RunReportOfARunningQueryShowsItsSqlFormattedAndRaw()
        {
            // Takes the first item of the first RunningQueryDetailRow found under the session
            // grouping.
            var Query = (RunningQueryItem)Load(RunningQueryGrouping.SessionId).All().First(r => r is RunningQueryDetailRow).Items.Values.First();
            using (var Report = new RunReportForm(Query))
            {
                Report.Show();
                Application.DoEvents();
                Assert.Equal(Query.SqlQuery, TestSupport.Field<RichTextBox>(Report, "RawQueryTextBox").Text);
                var Formatted = TestSupport.Field<RichTextBox>(Report, "QueryStatementTextBox").Text;
                // The formatted text starts with a success comment and separates its lines with
                // "\n", so FROM must stand alone on its own line.
                Assert.StartsWith("/* Sql Query successfully formatted */\nSELECT", Formatted);
                Assert.Contains("\nFROM\n", Formatted);
            }
        }

        [Fact]
        public void RunningQueriesWindowShowsTheQueriesOfItsSpan()
        {
            ProgramStartTests.NoFeatures();
            using (var Form = new RunningQueriesForm(StandInServer.Connection(), DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1), RunningQueryGrouping.DatabaseName))
            {
                Form.Show();
                // The form starts its own load once shown, so the schedule height is polled until
                // it reaches the two collapsed rows.
                var Control = TestSupport.Field<ScheduleControl>(Form, "_ScheduleControl");
                // Sales and Stock, collapsed.
                Assert.True(TestSupport.WaitFor(() => TestSupport.Field<PictureBox>(Control, "_ScheduleBox").Height == 32));
            }
        }

        [Fact]
        public void RunningQueriesAtATimeCursorShowTheSpanTheyLoaded()
        {
            ProgramStartTests.NoFeatures();
            var At = DateTime.Today.AddHours(2).AddMinutes(10);
            // Start and end are the same instant; the frame checked below shows the control loaded
            // a span around that instant instead of an empty one.
            using (var Form = new RunningQueriesForm(StandInServer.Connection(), At, At, RunningQueryGrouping.SessionId))
            {
                Form.Show();
                var Control = TestSupport.Field<ScheduleControl>(Form, "_ScheduleControl");
                // Waits until no load is running and the schedule has grown past a single 16-pixel
                // row.
                Assert.True(TestSupport.WaitFor(() => !TestSupport.Field<bool>(Control, "_Loading") && TestSupport.Field<PictureBox>(Control, "_ScheduleBox").Height > 16));
                var Frame = TestSupport.Field<DrawingContext>(Control, "_DrawingContext");
                Assert.True(Frame.FrameStartDate < At && Frame.FrameEndDate > At);
            }
        }
    }
}
