/*
 * Exercises ScheduleControl on its own, with RecordingLoader supplying known rows and recording
 * each frame it is asked to load. Host docks the control in a 900 by 500 form and shows it. With
 * SelfLoading false a test starts each load through LoadAndPaint; with it true the control starts
 * loading by itself and the test polls. Layout checks read the private _ScheduleBox and _HeaderBox
 * picture boxes, whose heights follow the rows laid out.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using Xunit;
using Menu = ValraRen.Obvobex.ScheduleMonitor.Menu;

namespace ValraRen.Obvobex.Tests
{
    public class ScheduleControlTests
    {
        /// <summary>
        /// Gives the rows it is handed and records each frame it is asked for.
        /// </summary>
        private class RecordingLoader : ILoader
        {
            /// <summary>
            /// Called on every Load, so a test can change the answer, or throw, between loads.
            /// </summary>
            public Func<IDictionary<AbstractKey, Row>> Rows;
            /// <summary>
            /// One entry per Load call, in call order, holding the frame start and end it was
            /// given.
            /// </summary>
            public List<Tuple<DateTime, DateTime>> Calls = new List<Tuple<DateTime, DateTime>>();

            public IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
            {
                Calls.Add(Tuple.Create(StartDate, EndDate));
                return Rows();
            }

            public XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode) { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Builds a row keyed by a MaintenancePlanDbKey of its name with a height of 16, and links
        /// each child both ways, through Parent on the child and an entry in Children. Keys come
        /// from names, so two siblings with the same name would collide on Add.
        /// </summary>
        private static Row NewRow(string Name, bool Expanded, params Row[] Children)
        {
            var Row = new Row { Key = new MaintenancePlanDbKey(Name), Name = Name, DisplayHeight = 16, Expanded = Expanded };
            foreach (var Child in Children)
            {
                Child.Parent = Row;
                Row.Children.Add(Child.Key, Child);
            }
            return Row;
        }

        /// <summary>
        /// Builds new Row objects on every call, so each load gets its own tree. Only the expanded
        /// parent's child is laid out, giving expanded, shown and collapsed; hidden 1 and hidden 2
        /// stay out.
        /// </summary>
        private static IDictionary<AbstractKey, Row> Tree()
        {
            var Expanded = NewRow("expanded", true, NewRow("shown", false));
            var Collapsed = NewRow("collapsed", false, NewRow("hidden 1", false), NewRow("hidden 2", false));
            return new Dictionary<AbstractKey, Row> { { Expanded.Key, Expanded }, { Collapsed.Key, Collapsed } };
        }

        private static ScheduleControl Host(Form Form, ILoader Loader, bool SelfLoading)
        {
            // The control's first frame runs from today to tomorrow; SelfLoading decides whether
            // it starts loading by itself.
            var Control = new ScheduleControl(StandInServer.Connection(), Loader, DateTime.Today, DateTime.Today.AddDays(1), ScheduleType.Normal, null, SelfLoading) { Dock = DockStyle.Fill };
            Form.Size = new System.Drawing.Size(900, 500);
            Form.Controls.Add(Control);
            Form.Show();
            // Processes pending window messages so the control is sized and shown before a test
            // reads its boxes.
            Application.DoEvents();
            return Control;
        }

        private static PictureBox Schedule(ScheduleControl Control)
        {
            return TestSupport.Field<PictureBox>(Control, "_ScheduleBox");
        }

        [Fact]
        public void LoadLaysOutExpandedRowsAndPaintsThem()
        {
            using (var Form = new Form())
            {
                var Control = Host(Form, new RecordingLoader { Rows = Tree }, false);
                Control.LoadAndPaint(true, true, true);
                // expanded, shown, collapsed: three rows of 16 pixels.
                Assert.Equal(48, Schedule(Control).Height);
                // The header column must match the schedule height row for row.
                Assert.Equal(48, TestSupport.Field<PictureBox>(Control, "_HeaderBox").Height);
                Assert.NotNull(Schedule(Control).Image);
            }
        }

        [Fact]
        public void ZoomChangesDrawnWidthOverTheSameFrame()
        {
            using (var Form = new Form())
            {
                var Loader = new RecordingLoader { Rows = Tree };
                var Control = Host(Form, Loader, false);
                Control.LoadAndPaint(true, true, true);
                int Fit = Schedule(Control).Width;
                // Trace: Fit, zoom in to 2 × Fit, out to Fit, out again stays at Fit, in to 2 ×
                // Fit, then ZoomFit back to Fit.
                Control.MonitorMenu_ZoomPlusHandler(this, EventArgs.Empty);
                Assert.Equal(2 * Fit, Schedule(Control).Width);
                Control.MonitorMenu_ZoomMinusHandler(this, EventArgs.Empty);
                Control.MonitorMenu_ZoomMinusHandler(this, EventArgs.Empty);
                Assert.Equal(Fit, Schedule(Control).Width);
                Control.MonitorMenu_ZoomPlusHandler(this, EventArgs.Empty);
                Control.MonitorMenu_ZoomFitHandler(this, EventArgs.Empty);
                Assert.Equal(Fit, Schedule(Control).Width);
                // Zooming redraws from the rows already loaded; only the first LoadAndPaint
                // reached the loader.
                Assert.Single(Loader.Calls);
            }
        }

        [Fact]
        public void FrameChangeThenRefreshReloadsTheNewFrame()
        {
            using (var Form = new Form())
            {
                var Loader = new RecordingLoader { Rows = Tree };
                DateTime? Refreshed = null;
                var Control = Host(Form, Loader, true);
                // The handler records the refresh time the control reports, which is one of the
                // conditions waited on below.
                Control.LastRefreshDateChanged += (s, e) => Refreshed = e.LastRefreshDate;
                // With SelfLoading true the first load runs without a call from the test, so the
                // test waits for it.
                Assert.True(TestSupport.WaitFor(() => Loader.Calls.Count == 1));

                var Start = new DateTime(2026, 1, 1);
                // Changing the frame alone does not load; the refresh that follows loads the new
                // six-hour frame, as the second recorded call shows.
                Control.MonitorMenu_FrameDateChangeHandler(this, new Menu.DateChangeEventArgs { StartDate = Start, EndDate = Start.AddHours(6) });
                Assert.Single(Loader.Calls);
                Control.MonitorMenu_RefreshHandler(this, EventArgs.Empty);
                Assert.True(TestSupport.WaitFor(() => Refreshed != null && Loader.Calls.Count == 2));
                Assert.Equal(Tuple.Create(Start, Start.AddHours(6)), Loader.Calls[1]);
                Assert.True(TestSupport.WaitFor(() => Schedule(Control).Height == 48));
            }
        }

        [Fact]
        public void LoaderErrorIsShownAndControlStaysUsable()
        {
            using (var Form = new Form())
            {
                bool Fail = true;
                // The lambda captures Fail, so flipping it later changes what the same loader
                // does.
                var Loader = new RecordingLoader { Rows = () => { if (Fail) throw new InvalidOperationException("no server today"); return Tree(); } };
                var Control = Host(Form, Loader, false);
                // Set up before the failing load; calling the result gives the text of the message
                // box the error produces.
                var Shown = TestSupport.CatchMessageBox();
                Control.LoadAndPaint(true, true, true);
                Assert.Contains("no server today", Shown());

                Fail = false;
                // The same control loads again after the error and lays out its three rows.
                Control.LoadAndPaint(true, true, true);
                Assert.Equal(48, Schedule(Control).Height);
            }
        }
    }
}
