/*
 * Checks that plug-in row sources switched on through CustomRegistry build the expected row trees
 * from the StandInServer answers, and that the Features menu both shows and changes those
 * switches. Loads go through LoadResult.OfFeatures, which is handed a lambda that sets the
 * switches for that load. The switches are static state shared with the other test classes, so
 * where the exact set matters a test first clears them with ProgramStartTests.NoFeatures.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using Xunit;
using Menu = ValraRen.Obvobex.ScheduleMonitor.Menu;

namespace ValraRen.Obvobex.Tests
{
    public class PlugInTests
    {
        /// <summary>
        /// Database sets the catalogue the load runs against, so a test can ask for a different
        /// answer while keeping the same switch.
        /// </summary>
        private static LoadResult Load(string PlugIn, string Database = "master")
        {
            return LoadResult.OfFeatures(() => CustomRegistry.SetIncludePlugIn(PlugIn, true), Database);
        }

        [Fact]
        public void StatementRowsMakeATreeUnderTheHeader()
        {
            var Result = Load("Backups");
            var Header = Result.Rows.Values.Single();
            Assert.Equal("Backups", Header.Name);
            Assert.True(Header.PaintSubItems);
            Assert.Equal(new[] { "Sales", "Stock" }, Header.Children.Values.Select(r => r.Name).ToArray());
            var Sales = Result.Named("Sales");
            Assert.Equal(new[] { "Full backups", "Log backups" }, Sales.Children.Values.Select(r => r.Name).ToArray());
            // Items are ordered by Start so the check does not depend on dictionary order; the
            // earlier run, at 04:00 today, is the failed one.
            var Logs = Sales.Children.Values.Single(r => r.Name == "Log backups").Items.Values.OrderBy(i => i.Start).ToList();
            Assert.Equal(new[] { RunStatus.Failure, RunStatus.Success }, Logs.Select(i => i.RunStatus).ToArray());
            Assert.Equal(DateTime.Today.AddHours(4), Logs[0].Start);
            Assert.Contains("BACKUP LOG failed", Logs[0].Messages.Single().ToString());
            Assert.Equal(RunStatus.Running, Result.Named("Stock").Children.Values.Single().Items.Values.Single().RunStatus);
        }

        [Fact]
        public void DisabledPlugInGivesNoRows()
        {
            // The Backups switch is still on here, so the empty result comes from what the
            // PlugInDisabled catalogue answers, not from the switch.
            Assert.Empty(Load("Backups", "PlugInDisabled").Rows);
        }

        [Fact]
        public void FailingStatementFailsTheRefreshOnlyWithAbortOnError()
        {
            // Runs BigLoader directly over a fixed frame in 2001 with whatever switches are set
            // when it is called, so the same call can be repeated under two switch settings.
            Func<LoadResult> Failing = () => { var Result = new LoadResult(); Result.Rows = new BigLoader(null, false).Load(StandInServer.Connection(), new ExpandedMemory(null), Result.Tasks, new DateTime(2001, 1, 1), new DateTime(2001, 1, 2)); return Result; };
            // Only the switch it sets matters; the loaded result is discarded.
            LoadResult.OfFeatures(() => CustomRegistry.SetIncludePlugIn("Backups", true));
            Assert.Empty(Failing().Rows);

            // Clears every switch, Backups included, so the second call runs with Strict Backups
            // alone and its failure is raised as an exception naming that plug-in.
            ProgramStartTests.NoFeatures();
            CustomRegistry.SetIncludePlugIn("Strict Backups", true);
            var Error = Assert.Throws<Exception>(() => Failing());
            Assert.StartsWith("Failed to load plugin Strict Backups", Error.Message);
        }

        [Fact]
        public void FeaturesListsEachPlugInWithItsSwitch()
        {
            ProgramStartTests.NoFeatures();
            CustomRegistry.SetIncludePlugIn("Backups", true);
            using (var Host = new Form())
            {
                var Menu = new Menu { Dock = DockStyle.Top };
                Host.Controls.Add(Menu);
                Host.Show();
                Application.DoEvents();
                // ToDictionary keys the feature entries by their caption, so it throws if two
                // entries share the same text.
                var Items = TestSupport.Field<ToolStripDropDownButton>(Menu, "FeaturesToolStripDropDownButton").DropDownItems.OfType<ToolStripMenuItem>().ToDictionary(i => i.Text);
                Assert.True(Items["Backups"].Checked);
                Assert.False(Items["Strict Backups"].Checked);
                // The click changes the stored switch in CustomRegistry, not only the check mark
                // on the menu item.
                Items["Strict Backups"].PerformClick();
                Assert.True(CustomRegistry.GetIncludePlugIn("Strict Backups"));
            }
        }
    }
}
