/*
 * Hosts the schedule monitor's Menu in a form. It checks that the menu reads its date preset and
 * feature flags from CustomRegistry when loaded, and that choosing a preset writes it back, sets
 * the range and raises both events. Each test sets the registry values it depends on before
 * showing the menu.
 */
using System;
using System.Windows.Forms;
using ValraRen.Obvobex.ScheduleMonitor;
using Xunit;
using Menu = ValraRen.Obvobex.ScheduleMonitor.Menu;
using Interval = ValraRen.Obvobex.ScheduleMonitor.Menu.DateChangeEventArgs.PredifinedDateInterval;

namespace ValraRen.Obvobex.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Docks the menu in Host, shows it and pumps messages so its load handler has run before
        /// the caller reads it.
        /// </summary>
        private static Menu ShowMenu(Form Host)
        {
            var Menu = new Menu { Dock = DockStyle.Top };
            Host.Controls.Add(Menu);
            Host.Show();
            Application.DoEvents();
            return Menu;
        }

        [Fact]
        public void LoadRestoresSavedPresetAndFeatures()
        {
            // The Today preset and the Agent and Io flags are stored before the menu is shown, so
            // the menu's state must come from them.
            CustomRegistry.DateInterval = Interval.Today;
            CustomRegistry.IncludeAgent = true;
            CustomRegistry.IncludeIo = false;
            using (var Host = new Form())
            {
                var Menu = ShowMenu(Host);
                Assert.Equal(DateTime.Today, Menu.StartDate);
                // With the Today preset, the range runs from midnight to one second before the
                // next midnight.
                Assert.Equal(DateTime.Today.AddDays(1).AddSeconds(-1), Menu.EndDate);
                Assert.True(TestSupport.Field<ToolStripMenuItem>(Menu, "AgentToolStripMenuItem").Checked);
                Assert.False(TestSupport.Field<ToolStripMenuItem>(Menu, "IoToolStripMenuItem").Checked);
            }
        }

        [Fact]
        public void PresetStoresItsIntervalSetsItsRangeAndRefreshes()
        {
            // None is stored first, so the FromLastWeekEnd checked below can only come from the
            // click.
            CustomRegistry.DateInterval = Interval.None;
            using (var Host = new Form())
            {
                var Menu = ShowMenu(Host);
                Menu.DateChangeEventArgs Changed = null;
                int Refreshes = 0;
                Menu.FrameDateChangeHandler += (s, e) => Changed = e;
                Menu.RefreshHandler += (s, e) => Refreshes++;

                TestSupport.Field<ToolStripMenuItem>(Menu, "fromLastWeekEndToolStripMenuItem").PerformClick();

                // The expected start is the last Saturday strictly before today. On a Saturday
                // that is a week earlier, and on a Sunday it is yesterday.
                DateTime Saturday = DateTime.Today.AddDays(-1);
                while (Saturday.DayOfWeek != DayOfWeek.Saturday) Saturday = Saturday.AddDays(-1);
                Assert.Equal(Saturday, Menu.StartDate);
                Assert.Equal(Interval.FromLastWeekEnd, CustomRegistry.DateInterval);
                Assert.Equal(Interval.FromLastWeekEnd, Changed.DateInterval);
                // One click raises exactly one refresh.
                Assert.Equal(1, Refreshes);
            }
        }

    }
}
