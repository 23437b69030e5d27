/*
 * Drives the main ObvobexForm against StandInServer connections: it must build its menu and
 * monitor, load through BigLoader, report each refresh back to the menu, and rebuild both controls
 * when another connection is chosen. Private fields are reached by name through TestSupport.Field,
 * so renaming those fields breaks these tests. NoFeatures, also called from the other test
 * classes, turns every feature and plug-in switch off so loads here do not depend on optional
 * sources.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using ValraRen.ObvobexJobViewer;
using Xunit;
using Menu = ValraRen.Obvobex.ScheduleMonitor.Menu;

namespace ValraRen.Obvobex.Tests
{
    public class ProgramStartTests
    {
        /// <summary>
        /// Each switch is a static CustomRegistry setting that outlives a single test, so any test
        /// whose result depends on which sources are on calls this first and then turns on only
        /// what it needs.
        /// </summary>
        internal static void NoFeatures()
        {
            CustomRegistry.IncludeAgent = CustomRegistry.IncludeSsisPackage = CustomRegistry.IncludeSsisTasks = CustomRegistry.IncludeErrorLogs = false;
            CustomRegistry.IncludeDiskUsage = CustomRegistry.IncludeSqlMemory = CustomRegistry.IncludeIo = CustomRegistry.IncludeMaintenancePlanLog = false;
            CustomRegistry.IncludeAttunity = CustomRegistry.IncludePowerBI = CustomRegistry.IncludeTesseract = CustomRegistry.IncludeNovitchok = CustomRegistry.IncludeTalend = false;
            CustomRegistry.SetIncludePlugIn("Backups", false);
            CustomRegistry.SetIncludePlugIn("Strict Backups", false);
        }

        private static ScheduleControl ScheduleOf(MonitorControl Monitor)
        {
            return TestSupport.Field<ScheduleControl>(Monitor, "_ScheduleControl");
        }

        [Fact]
        public void MainWindowHostsMenuAndMonitorAndRefreshReachesTheLoader()
        {
            NoFeatures();
            using (var Form = new ObvobexForm(StandInServer.Connection()))
            {
                Form.Show();
                Application.DoEvents();
                var Menu = TestSupport.Field<Menu>(Form, "_Menu");
                var Monitor = TestSupport.Field<MonitorControl>(Form, "_MonitorControl");
                Assert.Contains(Monitor, Form.Controls.Cast<Control>());
                Assert.IsType<BigLoader>(ScheduleOf(Monitor).Loader);
                Assert.True(Menu.StartDate < Menu.EndDate);

                // The first load, then the menu's refresh: each reports back to the menu.
                Assert.True(TestSupport.WaitFor(() => Menu.LastRefreshDate > DateTime.Now.AddSeconds(-20) && !TestSupport.Field<bool>(ScheduleOf(Monitor), "_Loading")));
                // The wait above accepts only a refresh time from the last 20 seconds with no load
                // in progress, so First is the first load's time and the click below starts a
                // second load instead of overlapping the first.
                var First = Menu.LastRefreshDate;
                // The pause lets the second refresh time be strictly later than First even when
                // the clock ticks coarsely.
                System.Threading.Thread.Sleep(20);
                TestSupport.Field<ToolStripButton>(Menu, "RefreshToolStripButton").PerformClick();
                Assert.True(TestSupport.WaitFor(() => Menu.LastRefreshDate > First));
            }
        }

        [Fact]
        public void ManageConnectionsRebuildsMenuAndMonitorForTheNewChoice()
        {
            NoFeatures();
            // A Guid in the name keeps this connection from matching any stored one, and Delete in
            // the finally block removes its registry entry even when an assertion fails.
            var Other = StandInServer.Connection("Other stand-in " + Guid.NewGuid().ToString("N"));
            Other.PushToRegistry();
            try
            {
                using (var Form = new ObvobexForm(StandInServer.Connection()))
                {
                    Form.Show();
                    Application.DoEvents();
                    var OldMenu = TestSupport.Field<Menu>(Form, "_Menu");
                    var OldMonitor = TestSupport.Field<MonitorControl>(Form, "_MonitorControl");

                    // The selector opened by the click below is answered from a timer on the UI
                    // thread: each 50 ms tick looks for an open ConnectionSelectorForm and, once
                    // one is found, stops the timer, selects Other by name and saves.
                    var Timer = new Timer { Interval = 50 };
                    Timer.Tick += (s, e) =>
                    {
                        var Selector = Application.OpenForms.OfType<ConnectionSelectorForm>().FirstOrDefault();
                        if (Selector == null) return;
                        Timer.Stop();
                        var Combo = TestSupport.Field<ComboBox>(Selector, "DatabaseConnectionComboBox");
                        Combo.SelectedItem = Combo.Items.Cast<DatabaseConnection>().Single(c => c.Name == Other.Name);
                        TestSupport.Field<Button>(Selector, "SaveButton").PerformClick();
                    };
                    Timer.Start();
                    // The assertions follow this click directly, so the new menu and monitor must
                    // already be in place when it returns.
                    TestSupport.Field<ToolStripButton>(OldMenu, "ManageConnectionsToolStripButton").PerformClick();

                    var NewMonitor = TestSupport.Field<MonitorControl>(Form, "_MonitorControl");
                    Assert.NotSame(OldMonitor, NewMonitor);
                    Assert.NotSame(OldMenu, TestSupport.Field<Menu>(Form, "_Menu"));
                    // The replaced controls must be disposed, not merely taken off the form.
                    Assert.True(OldMonitor.IsDisposed && OldMenu.IsDisposed);
                    Assert.Equal(Other.Name, NewMonitor.DbConnection.Name);
                    Assert.Contains(Other.Name, Form.Text);
                }
            }
            finally
            {
                Other.Delete();
            }
        }
    }
}
