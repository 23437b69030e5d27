/*
 * Drives the live query monitor in two ways. The first check invokes LiveQueryMonitorForm's
 * private timer handler by reflection, reads the resulting rows from its ScheduleControl's private
 * _Rows, and opens the hover pane on a session. It then calls LiveQueryMonitorLoader directly for
 * a window that lies past every poll. The second check polls a ScheduleControl that records a
 * trace zip under a German culture. It then replays that file under en-US through a connection to
 * an unreachable port and expects the same rows and item counts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class LiveQueryMonitorTests
    {
        private static IDictionary<AbstractKey, Row> Rows(ScheduleControl Control)
        {
            return TestSupport.Field<IDictionary<AbstractKey, Row>>(Control, "_Rows");
        }

        [Fact]
        public void PollsChainTheSessionsAndTheHoverPaneShowsTheQuery()
        {
            using (var Form = new LiveQueryMonitorForm(StandInServer.Connection()))
            {
                Form.Show();
                Application.DoEvents();
                // Before the first tick there is nothing to take a key.
                var Key = new System.Windows.Forms.Message();
                // With no timeline yet, ProcessCmdKey does not handle F5 and returns false.
                Assert.False(Form.ProcessCmdKey(Form, ref Key, Keys.F5));
                // The monitor box is ticked before the timer handler is invoked by hand.
                TestSupport.Field<CheckBox>(Form, "MonitorCheckBox").Checked = true;
                var Tick = typeof(LiveQueryMonitorForm).GetMethod("RefreshTimer_Tick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // The first tick builds the timeline; each later one polls.
                for (int Poll = 0; Poll < 3; Poll++)
                {
                    Tick.Invoke(Form, new object[] { null, EventArgs.Empty });
                    // The 1.1 s pause keeps successive polls at distinct times.
                    Thread.Sleep(1100);
                }
                var Control = TestSupport.Field<ScheduleControl>(Form, "_ScheduleControl");
                var Cpu = Rows(Control).Values.Single(r => r.Name == "Cpu");
                // After three ticks, the Cpu row holds two items ordered by End. The later item
                // spans a real interval and holds values for three keys.
                var Items = Cpu.Items.Values.Cast<StackedAreaItem>().OrderBy(i => i.End).ToList();
                Assert.Equal(2, Items.Count);
                Assert.True(Items[1].End > Items[1].Start);
                Assert.Equal(3, Items[1].Values.Count);
                Assert.Contains(Rows(Control).Values, r => r.Name == "Blocked Queries");

                var Session = Items[1].Values.Keys.First();
                // Calls Plexi_Show as a hover over the later Cpu item for its first key, with
                // empty points. The form's query box then shows a formatted statement.
                Control.Plexi_Show(System.Drawing.Point.Empty, System.Drawing.Point.Empty, TestSupport.Field<ReactivePictureBox>(Control, "_ScheduleBox"), Cpu, Items[1], Session);
                Assert.StartsWith("/* Sql Query successfully formatted */", TestSupport.Field<RichTextBox>(Form, "QueryStatementTextBox").Text);
            }

            // A window that has moved past every earlier poll starts again from a new one.
            var Loader = new LiveQueryMonitorLoader();
            // The loader is called without ExpectedTasks, first for the last 15 minutes and then
            // for a window that starts a minute ahead. Both calls must return a dictionary.
            Assert.NotNull(Loader.Load(StandInServer.Connection(), new ExpandedMemory(null), null, DateTime.Now.AddMinutes(-15), DateTime.Now));
            Assert.NotNull(Loader.Load(StandInServer.Connection(), new ExpandedMemory(null), null, DateTime.Now.AddMinutes(1), DateTime.Now.AddMinutes(16)));
        }

        [Fact]
        public void TraceWrittenWhilePollingReplaysWithoutServer()
        {
            // The unique temp name ends in .obvobextrace.zip. The file is deleted in finally,
            // where the thread culture is also restored.
            var Trace = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".obvobextrace.zip");
            var Culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // Written where dates read day first with dots, replayed where they read month first.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                List<string> Polled;
                using (var Form = new Form())
                {
                    // The control is built directly with the live-monitor loader and type.
                    // TraceFile is set after Show, and the polls below are recorded to that file.
                    var Control = new ScheduleControl(StandInServer.Connection(), new LiveQueryMonitorLoader(), DateTime.Now.AddMinutes(-15), DateTime.Now, ScheduleType.LiveQueryMonitor, null, false) { Dock = DockStyle.Fill };
                    Form.Controls.Add(Control);
                    Form.Show();
                    Control.TraceFile = Trace;
                    for (int Poll = 0; Poll < 2; Poll++)
                    {
                        // Each poll first moves the window to end now, then loads and paints.
                        Control.UpdateStartDateEndDate(DateTime.Now.AddMinutes(-15), DateTime.Now);
                        Control.LoadAndPaint(true, true, true);
                        Thread.Sleep(1100);
                    }
                    // The row names with their item counts are kept as the expected result of the
                    // replay.
                    Polled = Rows(Control).Values.Select(r => r.Name + ":" + r.Items.Count).ToList();
                }
                Assert.True(File.Exists(Trace));
                // The culture switches to en-US before the replay, so the trace must read back the
                // dates written under de-DE.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                using (var Form = new Form())
                {
                    var Offline = StandInServer.Connection();
                    // Port 1 is not the server's port, so the rows can come only from the trace
                    // file.
                    Offline.DataSource = "127.0.0.1,1";
                    var Control = new ScheduleControl(Offline, new LiveQueryMonitorLoader(), DateTime.Now, DateTime.Now, ScheduleType.LiveQueryMonitor, null, false) { Dock = DockStyle.Fill };
                    Form.Controls.Add(Control);
                    Form.Show();
                    Control.LoadFromXml(Trace);
                    Assert.Equal(Polled, Rows(Control).Values.Select(r => r.Name + ":" + r.Items.Count).ToList());
                    // After the replay the control holds a LiveQueryMonitorLoader, and its picture
                    // box grows taller than 16 pixels to hold the rows.
                    Assert.IsType<LiveQueryMonitorLoader>(Control.Loader);
                    Assert.True(TestSupport.Field<PictureBox>(Control, "_ScheduleBox").Height > 16);
                }
            }
            finally
            {
                // Restores the original culture so that later tests on this thread do not run
                // under en-US.
                Thread.CurrentThread.CurrentCulture = Culture;
                File.Delete(Trace);
            }
        }
    }
}
