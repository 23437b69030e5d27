/*
 * Draws a timeline of rows: names and a tree in a fixed-width left pane, and their runs against
 * time in a scrollable right pane, each pane topped by a title strip. Rows come from an ILoader,
 * either on a worker thread whose results return through BeginInvoke or synchronously when the
 * owner drives loading. In both cases LoadCompleted keeps the rows and the expanded-state memory
 * and repaints. Repaint flattens the expanded rows into _Layout, sizes four picture boxes and has
 * a MonoThreadPainter fill them. Plexi_Show, given the row and item under the mouse, places three
 * translucent overlay windows and an optional details preview, and those overlays pass their own
 * mouse events back to the box beneath. Each load can be written to an XML or zip trace, and
 * LoadFromXml replays a trace.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using Message = System.Windows.Forms.Message;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    /// <summary>
    /// The timeline every view is drawn on: row names on the left, their runs against time on the
    /// right, each with its title ruler. It loads its rows through its loader, lays out the
    /// expanded ones and has them painted, and shows the overlays that follow the mouse.
    /// </summary>
    public class ScheduleControl : UserControl, IPlexiContainer
    {
        #region Event arguments
        public class TimeCursorEventArgs : EventArgs { public DateTime? TimeCursor; }
        public class LastRefreshEventArgs : EventArgs { public DateTime LastRefreshDate; }
        public class ObjectUnderMouseEventArgs : EventArgs { public Row Row; public Item Item; public string ItemSubKey; }
        #endregion

        /// <summary>
        /// Raised only when the time cursor actually changes; null means there is no cursor.
        /// </summary>
        public event EventHandler<TimeCursorEventArgs> TimeCursorChanged;
        /// <summary>
        /// Raised after each successful load, with the local time it completed.
        /// </summary>
        public event EventHandler<LastRefreshEventArgs> LastRefreshDateChanged;
        /// <summary>
        /// Raised on every Plexi_Show call, before the checks that may keep the overlays hidden.
        /// </summary>
        public event EventHandler<ObjectUnderMouseEventArgs> ObjectUnderMouseChanged;

        /// <summary>
        /// Every row and image cell is a multiple of this height.
        /// </summary>
        private const int HeightUnit = 16;
        /// <summary>
        /// Widest time line, so that a zoomed bitmap stays reasonable.
        /// </summary>
        private const int MaxScheduleWidth = 16384;

        /// <summary>
        /// A displayed row: where it stands in the bodies and how deep in the tree.
        /// </summary>
        private class LayoutRow
        {
            public Row Row;
            public int Depth;
            /// <summary>
            /// Top of the row in the body boxes, in pixels; rows touch, so Y plus Height of one row
            /// is the Y of the next.
            /// </summary>
            public int Y;
            public int Height;
        }

        #region Fields
        private DatabaseConnection _DbConnection;
        private ILoader _Loader;
        /// <summary>
        /// True: the control loads by itself, on a worker thread behind PleaseWait. False: its owner
        /// drives every load synchronously through LoadAndPaint and LoadFromXml.
        /// </summary>
        private readonly bool _SelfLoading;
        private DrawingContext _DrawingContext;
        /// <summary>
        /// Expanded state kept across loads; each load works on a copy, and the copy replaces this
        /// only when the load succeeds.
        /// </summary>
        private ExpandedMemory _ExpandedMemory = new ExpandedMemory(null);
        /// <summary>
        /// Top-level rows only; children hang off each Row and are reached through LayOut.
        /// </summary>
        private IDictionary<AbstractKey, Row> _Rows = new Dictionary<AbstractKey, Row>();
        /// <summary>
        /// Flat list of the rows shown, rebuilt by every Repaint and used to find the row under the
        /// mouse.
        /// </summary>
        private List<LayoutRow> _Layout = new List<LayoutRow>();
        /// <summary>
        /// Multiplier on the width that fits the panel, kept between 1 and 1024 by the zoom
        /// handlers.
        /// </summary>
        private double _Zoom = 1;

        private readonly SplitContainer _SplitContainer;
        private readonly Panel _HeaderPanel;
        private readonly Panel _ScheduleTitlePanel;
        private readonly Panel _SchedulePanel;
        private readonly ReactivePictureBox _HeaderTitleBox;
        private readonly ReactivePictureBox _HeaderBox;
        private readonly ReactivePictureBox _ScheduleTitleBox;
        private readonly ReactivePictureBox _ScheduleBox;
        private readonly PleaseWait _PleaseWait;

        /// <summary>
        /// Set once a load has been asked for, so FirstLoad starts at most one load and Resized
        /// knows there is something to paint.
        /// </summary>
        private bool _FirstLoadRequested;
        /// <summary>
        /// Read and written on the UI thread only; the worker reports back through BeginInvoke.
        /// </summary>
        private bool _Loading;
        private bool _ReloadPending;
        private Thread _LoadThread;

        /// <summary>
        /// Host form for the overlays, set by the host's calls; Plexi_Show falls back to FindForm
        /// while it is null.
        /// </summary>
        private Form _ParentForm;
        private Plexiglass _RowPlexi;
        private Plexiglass _TimePlexi;
        private Plexiglass _HighlightPlexi;
        private PreviewDetailsForm _PreviewDetailsForm;
        private bool _PreviewDetails;
        private bool _HighlightSelectedItems;
        private DateTime? _TimeCursor;
        /// <summary>
        /// Screen point of the last mouse down, cleared by EndDrag.
        /// </summary>
        private Point? _DragStart;
        #endregion

        public ScheduleControl(DatabaseConnection DbConnection, ILoader Loader, DateTime StartDate, DateTime EndDate, ScheduleType ScheduleType, Menu MonitorMenu, bool SelfLoading)
        {
            _DbConnection = DbConnection;
            _Loader = Loader;
            this.MonitorMenu = MonitorMenu;
            _SelfLoading = SelfLoading;
            _DrawingContext = new DrawingContext
            {
                ScheduleType = ScheduleType,
                RowHeaderHeight = HeightUnit,
                DateInterval = Menu.DateChangeEventArgs.PredifinedDateInterval.None
            };
            _DrawingContext.FrameStartDate = StartDate;
            _DrawingContext.FrameEndDate = EndDate;
            // Cached header images keep this handler, so it is set before anything is painted.
            _DrawingContext.EventCollapseExpand = Row_CollapseExpand;
            // The live query monitor shows its details in its own panels.
            _PreviewDetails = ScheduleType != ScheduleType.LiveQueryMonitor && CustomRegistry.PreviewDetails;

            _HeaderTitleBox = NewBox();
            _HeaderBox = NewBox();
            _ScheduleTitleBox = NewBox();
            _ScheduleBox = NewBox();
            // Set only when the loader is a LiveQueryMonitorLoader, null otherwise.
            _ScheduleBox.LiveQueryMonitorLoader = Loader as LiveQueryMonitorLoader;
            _ScheduleBox.MouseDown += ScheduleBox_MouseDown;
            _ScheduleBox.MouseUp += ScheduleBox_MouseUp;

            // Both title strips are two height units tall, matching TitleHeight in Repaint.
            var HeaderTitlePanel = new Panel { Dock = DockStyle.Top, Height = 2 * HeightUnit };
            HeaderTitlePanel.Controls.Add(_HeaderTitleBox);
            _HeaderPanel = new Panel { Dock = DockStyle.Fill };
            _HeaderPanel.Controls.Add(_HeaderBox);
            _ScheduleTitlePanel = new Panel { Dock = DockStyle.Top, Height = 2 * HeightUnit };
            _ScheduleTitlePanel.Controls.Add(_ScheduleTitleBox);
            // Only the schedule body scrolls; SyncScroll moves the header body and the ruler to
            // follow it.
            _SchedulePanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            _SchedulePanel.Controls.Add(_ScheduleBox);
            _SchedulePanel.Scroll += (s, e) => SyncScroll();
            _SchedulePanel.MouseWheel += (s, e) => SyncScroll();

            // Panel1 keeps its width when the control is resized, so any extra width goes to the
            // timeline.
            _SplitContainer = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1, Size = new Size(1000, 600), SplitterDistance = 250 };
            _SplitContainer.Panel1.Controls.Add(_HeaderPanel);
            _SplitContainer.Panel1.Controls.Add(HeaderTitlePanel);
            _SplitContainer.Panel2.Controls.Add(_SchedulePanel);
            _SplitContainer.Panel2.Controls.Add(_ScheduleTitlePanel);
            _SplitContainer.SplitterMoved += (s, e) => Repaint();

            // Added first, so it sits in front of the split container in z-order.
            _PleaseWait = new PleaseWait { Visible = false };
            Controls.Add(_PleaseWait);
            Controls.Add(_SplitContainer);
        }

        /// <summary>
        /// All four boxes share these handlers. Refresh records every row's expanded state and
        /// repaints without reloading. The running-queries view opens with start and end both at
        /// the time cursor, a zero-length frame that LoadCompleted widens around what it loaded.
        /// </summary>
        private ReactivePictureBox NewBox()
        {
            return new ReactivePictureBox
            {
                Location = Point.Empty,
                PlexiContainer = this,
                ViewRunningQueriesHandler = (s, e) => new RunningQueriesForm(_DbConnection, e.TimeCursor, e.TimeCursor, e.RunningQueryGrouping).Show(),
                RefreshHandler = (s, e) => { foreach (var Row in _Rows.Values) RememberExpanded(Row); Repaint(); },
                LiveQueryMonitorHandler = (s, e) => new LiveQueryMonitorForm(_DbConnection).Show()
            };
        }

        #region Properties
        public Menu MonitorMenu { get; private set; }
        public ILoader Loader { get { return _Loader; } }
        /// <summary>
        /// When set, each load writes everything it shows to this file (.zip compressed).
        /// </summary>
        public string TraceFile { get; set; }
        #endregion

        #region Control life
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // PleaseWait reports tasks through BeginInvoke, which needs its handle even while it
            // is hidden.
            var PleaseWaitHandle = _PleaseWait.Handle;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Once the host has finished wiring its events, a self-loading control loads by itself.
            if (_SelfLoading)
                BeginInvoke((Action)FirstLoad);
        }

        /// <summary>
        /// Both OnLoad and Shown may call this; the flag lets only the first call start a load.
        /// </summary>
        private void FirstLoad()
        {
            if (_FirstLoadRequested) return;
            _FirstLoadRequested = true;
            StartLoad();
        }

        /// <summary>
        /// The overlays are registered as application message filters, so they are taken off the
        /// filter list before being closed. A running load thread is aborted, and its
        /// ThreadAbortException handler returns without posting results back.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var Plexi in new[] { _RowPlexi, _TimePlexi, _HighlightPlexi })
                {
                    if (Plexi != null)
                    {
                        Application.RemoveMessageFilter(Plexi);
                        Plexi.Close();
                    }
                }
                if (_PreviewDetailsForm != null)
                {
                    Application.RemoveMessageFilter(_PreviewDetailsForm);
                    _PreviewDetailsForm.Close();
                }
                if (_LoadThread != null && _LoadThread.IsAlive)
                    _LoadThread.Abort();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Loading
        /// <summary>
        /// Loads on a worker thread behind PleaseWait. A load asked for while one runs is queued
        /// and starts when the current one ends.
        /// </summary>
        private void StartLoad()
        {
            if (_Loading)
            {
                // Requests made during a load collapse into one: however many arrive, a single
                // reload follows.
                _ReloadPending = true;
                return;
            }
            _Loading = true;
            _PleaseWait.Open();
            _PleaseWait.BringToFront();
            var Tasks = _PleaseWait.ExpectedTasks;
            Tasks.Clear();
            // The worker fills a copy, so a failed or aborted load leaves _ExpandedMemory
            // unchanged.
            var Memory = new ExpandedMemory(_ExpandedMemory);
            // Loader and frame are captured now, so a frame change or a trace replay during the
            // load doesn't change what this load asks for.
            var Loader = _Loader;
            DateTime Start = _DrawingContext.FrameStartDate, End = _DrawingContext.FrameEndDate;
            _LoadThread = new Thread(() =>
            {
                IDictionary<AbstractKey, Row> Rows = null;
                Exception Error = null;
                try { Rows = Loader.Load(_DbConnection, Memory, Tasks, Start, End); }
                catch (ThreadAbortException) { return; }
                catch (Exception Ex) { Error = Ex; }
                // Results go back to the UI thread; once the control's handle is gone, BeginInvoke
                // throws InvalidOperationException and the results are dropped.
                try { BeginInvoke((Action)(() => LoadCompleted(Rows, Memory, Error, true))); }
                catch (InvalidOperationException) { }
            }) { IsBackground = true, Name = "ScheduleControl load" };
            _LoadThread.Start();
        }

        /// <summary>
        /// Runs on the UI thread for both load paths. On error the previous rows and memory stay
        /// and only a message is shown; in either case a queued reload then starts.
        /// </summary>
        private void LoadCompleted(IDictionary<AbstractKey, Row> Rows, ExpandedMemory Memory, Exception Error, bool Paint)
        {
            _Loading = false;
            if (Error != null)
            {
                _PleaseWait.Close();
                MessageBox.Show(Error.ToString(), "Failed to load", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                var Tasks = _PleaseWait.ExpectedTasks;
                Tasks.Add(TaskDefinition.RefreshDisplay, ExpectedTasks.Status.Running);
                _ExpandedMemory = Memory;
                _Rows = Rows ?? new Dictionary<AbstractKey, Row>();
                // Cleared so that nothing drawn for the old rows is reused.
                _DrawingContext.PaintingCache.Clear();
                // A view of one instant (the running queries at a time cursor) shows the span of
                // what it loaded, with a minute on either side.
                if (_DrawingContext.FrameTotalSeconds < 1)
                {
                    var Items = _Rows.Values.SelectMany(r => r.Items.Values).ToList();
                    var At = _DrawingContext.FrameStartDate;
                    UpdateStartDateEndDate((Items.Count > 0 ? Items.Min(i => i.Start) : At).AddMinutes(-1), (Items.Count > 0 ? Items.Max(i => i.End) : At).AddMinutes(1));
                }
                if (Paint)
                    Repaint();
                Tasks.SetStatus(TaskDefinition.RefreshDisplay, ExpectedTasks.Status.Done);
                _PleaseWait.Close();
                // Written after painting, from the rows just kept.
                if (TraceFile != null)
                    SaveTrace(TraceFile);
                LastRefreshDateChanged?.Invoke(this, new LastRefreshEventArgs { LastRefreshDate = DateTime.Now });
            }
            if (_ReloadPending)
            {
                _ReloadPending = false;
                StartLoad();
            }
        }

        /// <summary>
        /// Owner-driven and synchronous: reloads through the loader when ReloadData is set, or
        /// reuses the rows it has, and paints them when Paint is set.
        /// </summary>
        public void LoadAndPaint(bool ReloadData, bool Paint, bool Synchronous)
        {
            // With Synchronous false, the other two flags are ignored and a background load is
            // queued.
            if (!Synchronous)
            {
                StartLoad();
                return;
            }
            // Without a reload there is only a repaint, if asked for; rows, memory and frame stay
            // as they are.
            if (!ReloadData)
            {
                if (Paint) Repaint();
                return;
            }
            var Tasks = _PleaseWait.ExpectedTasks;
            Tasks.Clear();
            var Memory = new ExpandedMemory(_ExpandedMemory);
            IDictionary<AbstractKey, Row> Rows = null;
            Exception Error = null;
            // Blocks the calling thread until the loader returns; errors reach LoadCompleted just
            // as the worker's do.
            try { Rows = _Loader.Load(_DbConnection, Memory, Tasks, _DrawingContext.FrameStartDate, _DrawingContext.FrameEndDate); }
            catch (Exception Ex) { Error = Ex; }
            LoadCompleted(Rows, Memory, Error, Paint);
        }

        /// <summary>
        /// Changes only the frame; nothing is reloaded or repainted until the next load or Repaint.
        /// </summary>
        public void UpdateStartDateEndDate(DateTime StartDate, DateTime EndDate)
        {
            _DrawingContext.FrameStartDate = StartDate;
            _DrawingContext.FrameEndDate = EndDate;
        }
        #endregion

        #region Layout and painting
        /// <summary>
        /// Pre-order walk: each row, then its children when it is expanded, with Y carried through
        /// the recursion. Rows A (16 px, expanded, with children B of 16 and C of 32) and D (16)
        /// get Y 0, 16, 32 and 64, Depth 0, 1, 1 and 0, and Y ends at 80.
        /// </summary>
        private void LayOut(IEnumerable<Row> Rows, int Depth, ref int Y)
        {
            foreach (var Row in Rows)
            {
                _Layout.Add(new LayoutRow { Row = Row, Depth = Depth, Y = Y, Height = Row.DisplayHeight });
                Y += Row.DisplayHeight;
                if (Row.Expanded && Row.Children != null)
                    LayOut(Row.Children.Values, Depth + 1, ref Y);
            }
        }

        /// <summary>
        /// In History mode TimeToX folds every day onto today, and no frame is passed to the boxes.
        /// </summary>
        private bool IsHistory { get { return _DrawingContext.ScheduleType == ScheduleType.History; } }

        /// <summary>
        /// Lays out the expanded rows and has them painted into the four boxes.
        /// </summary>
        private void Repaint()
        {
            if (IsDisposed) return;
            // The boxes are resized below, which can move the scroll, so the position is restored
            // at the end; AutoScrollPosition reads back negative and is set positive, hence the
            // negation there.
            var Scroll = _SchedulePanel.AutoScrollPosition;
            _Layout = new List<LayoutRow>();
            int Height = 0;
            LayOut(_Rows.Values, 0, ref Height);
            _DrawingContext.NbVisibleRows = _Layout.Count;
            _DrawingContext.DisplayHeight = Height;
            // DisplayHeight keeps the true height, which may be 0; the boxes get at least one
            // height unit, so no bitmap is empty and the width cap below never divides by zero.
            Height = Math.Max(Height, HeightUnit);

            int HeaderWidth = Math.Max(_HeaderPanel.ClientSize.Width, HeightUnit);
            // Width the panel offers, less a vertical scrollbar when the rows are taller than the
            // panel.
            int Fit = _SchedulePanel.ClientSize.Width - (Height > _SchedulePanel.ClientSize.Height ? SystemInformation.VerticalScrollBarWidth : 0);
            // Zoom scales the fitting width, capped at 16384 px and so that width × height × 4
            // stays within 256 MiB. With Fit 883 and zoom 4 the width is 3532 px; at a height of
            // 40000 the memory cap allows 268435456 / 4 / 40000 = 1677 px.
            int ScheduleWidth = (int)Math.Min(Math.Max(Fit, HeightUnit) * _Zoom, Math.Min(MaxScheduleWidth, (256L << 20) / 4 / Height));
            int TitleHeight = 2 * _DrawingContext.RowHeaderHeight;
            DateTime? FrameStart = IsHistory ? (DateTime?)null : _DrawingContext.FrameStartDate;
            DateTime? FrameEnd = IsHistory ? (DateTime?)null : _DrawingContext.FrameEndDate;
            var Cache = _DrawingContext.PaintingCache;

            _HeaderBox.PrepareNewRendering(Cache, HeightUnit, HeaderWidth, Height);
            _ScheduleBox.PrepareNewRendering(Cache, HeightUnit, ScheduleWidth, Height, FrameStart, FrameEnd);
            _HeaderTitleBox.PrepareNewRendering(Cache, _DrawingContext.RowHeaderHeight, HeaderWidth, TitleHeight);
            _ScheduleTitleBox.PrepareNewRendering(Cache, _DrawingContext.RowHeaderHeight, ScheduleWidth, TitleHeight, FrameStart, FrameEnd);

            // Rows are painted in layout order, and i is each row's position among the visible
            // rows.
            var Painter = new MonoThreadPainter(_DrawingContext, _HeaderBox, _ScheduleBox, _HeaderTitleBox, _ScheduleTitleBox, HeightUnit);
            for (int i = 0; i < _Layout.Count; i++)
            {
                var Displayed = _Layout[i];
                Painter.Paint(Displayed.Row, i, new Rectangle(0, Displayed.Y, HeaderWidth, Displayed.Height), new Rectangle(0, Displayed.Y, ScheduleWidth, Displayed.Height), Displayed.Depth);
            }
            // The time ruler is drawn once, after all rows.
            new TimeGrid(ScheduleWidth, _DrawingContext).PaintTitle(_ScheduleTitleBox, _HeaderTitleBox);

            _HeaderTitleBox.RenderPicture();
            _ScheduleTitleBox.RenderPicture();
            _HeaderBox.RenderPicture();
            _ScheduleBox.RenderPicture();

            _SchedulePanel.AutoScrollPosition = new Point(-Scroll.X, -Scroll.Y);
            SyncScroll();
            // The overlays were placed for the old layout, so they stay hidden until the mouse
            // moves again.
            Plexi_Hide();
        }

        /// <summary>
        /// The header follows the schedule vertically, the ruler horizontally.
        /// </summary>
        private void SyncScroll()
        {
            // AutoScroll moves the schedule box to a negative Left and Top; copying them keeps the
            // header rows and the ruler aligned with it.
            _HeaderBox.Top = _ScheduleBox.Top;
            _ScheduleTitleBox.Left = _ScheduleBox.Left;
        }

        /// <summary>
        /// Sets an absolute factor, not a relative one; the cache is cleared because its images
        /// were drawn at the old width.
        /// </summary>
        private void Zoom(double Factor)
        {
            _Zoom = Factor;
            _DrawingContext.PaintingCache.Clear();
            Repaint();
        }

        public void SetSplitterDistance(int Distance)
        {
            // Clamped between Panel1MinSize and the width left after Panel2's minimum and the
            // splitter: a Width of 1000, a Panel2MinSize of 25 and a SplitterWidth of 4 give at
            // most 971.
            _SplitContainer.SplitterDistance = Math.Max(_SplitContainer.Panel1MinSize, Math.Min(Distance, _SplitContainer.Width - _SplitContainer.Panel2MinSize - _SplitContainer.SplitterWidth));
            Repaint();
        }

        /// <summary>
        /// X of a time in the schedule box; History folds every day onto today.
        /// </summary>
        private int TimeToX(DateTime Time)
        {
            // Scales the seconds from the frame start to box pixels, with no clamping, so earlier
            // times give a negative X. History example: 14:00 yesterday moves to 14:00 today with
            // Start today and a span of 86400 s, so in a 1000 px box X = 50400 × 1000 / 86400 =
            // 583.
            DateTime Start = _DrawingContext.FrameStartDate;
            double Seconds = _DrawingContext.FrameTotalSeconds;
            if (IsHistory)
            {
                Time = Time.AddDays((DateTime.Today - Time.Date).Days);
                Start = DateTime.Today;
                Seconds = 86400;
            }
            return (int)((Time - Start).TotalSeconds * _ScheduleBox.Width / Seconds);
        }

        /// <summary>
        /// Set as the drawing context's collapse-expand handler. It toggles the row, records the
        /// new state so the next load keeps it, and repaints from the rows in hand without
        /// reloading.
        /// </summary>
        private void Row_CollapseExpand(object Sender, ReactiveItemEventArgs Args)
        {
            var Row = Args.ReactiveItem.Row;
            Row.Expanded = !Row.Expanded;
            _ExpandedMemory.Update(Row);
            Repaint();
        }

        /// <summary>
        /// Records this row and its whole subtree, depth first.
        /// </summary>
        private void RememberExpanded(Row Row)
        {
            _ExpandedMemory.Update(Row);
            foreach (var Child in Row.Children.Values)
                RememberExpanded(Child);
        }
        #endregion

        #region Menu handlers
        /// <summary>
        /// A self-loading control queues a background load and marks the first load as requested,
        /// so a later Shown or OnLoad doesn't load again; an owner-driven control reloads
        /// synchronously and paints.
        /// </summary>
        public void MonitorMenu_RefreshHandler(object Sender, EventArgs e)
        {
            if (_SelfLoading)
            {
                _FirstLoadRequested = true;
                StartLoad();
            }
            else
                LoadAndPaint(true, true, true);
        }

        /// <summary>
        /// Stores the new frame only; the refresh that follows reloads it.
        /// </summary>
        public void MonitorMenu_FrameDateChangeHandler(object Sender, Menu.DateChangeEventArgs e)
        {
            UpdateStartDateEndDate(e.StartDate, e.EndDate);
            _DrawingContext.DateInterval = e.DateInterval;
        }

        public void MonitorMenu_ZoomFitHandler(object Sender, EventArgs e) { Zoom(1); }
        /// <summary>
        /// Doubles the factor up to 16384 / 16 = 1024; the minus handler halves it down to 1.
        /// </summary>
        public void MonitorMenu_ZoomPlusHandler(object Sender, EventArgs e) { Zoom(Math.Min(_Zoom * 2, MaxScheduleWidth / HeightUnit)); }
        public void MonitorMenu_ZoomMinusHandler(object Sender, EventArgs e) { Zoom(Math.Max(_Zoom / 2, 1)); }

        /// <summary>
        /// Turning highlighting off hides only the highlight overlay; turning it on takes effect at
        /// the next Plexi_Show.
        /// </summary>
        public void MonitorMenu_HighlightSelectedItemsHandler(object Sender, Menu.HighlightSelectedItemsEventArgs e)
        {
            _HighlightSelectedItems = e.DoHighlight;
            if (!_HighlightSelectedItems)
                Plexi_Hide(false, false, true);
        }

        /// <summary>
        /// The preview form's item is cleared rather than the form closed, so the form can be
        /// reused.
        /// </summary>
        public void MonitorMenu_PreviewDetailsHandler(object Sender, Menu.PreviewDetailsEventArgs e)
        {
            _PreviewDetails = e.DoPreview;
            if (!_PreviewDetails && _PreviewDetailsForm != null)
                _PreviewDetailsForm.ShowItem(null, null);
        }
        #endregion

        #region Host form
        /// <summary>
        /// Only records the host.
        /// </summary>
        public void SmoothActivate(Form ParentForm) { _ParentForm = ParentForm; }

        public void FormActivated(Form ParentForm) { _ParentForm = ParentForm; }

        /// <summary>
        /// Keeps the overlays while focus moves to one of them; any other deactivation hides them,
        /// empties the preview and clears the time cursor.
        /// </summary>
        public void FormDeactivated(Form ParentForm)
        {
            // The overlays hand activation straight back to the host.
            var Active = Form.ActiveForm;
            if (Active != null && (Active == _RowPlexi || Active == _TimePlexi || Active == _HighlightPlexi || Active == _PreviewDetailsForm))
                return;
            HideOverlays();
        }

        /// <summary>
        /// Hides the overlays, then repaints at the new size once there are rows to lay out: after
        /// the first load request for a self-loading control, and always for an owner-driven one.
        /// </summary>
        public void Resized(Form ParentForm)
        {
            Plexi_Hide();
            if (_FirstLoadRequested || !_SelfLoading)
                Repaint();
        }

        /// <summary>
        /// Without a handle, the load is left to the FirstLoad that OnLoad queues.
        /// </summary>
        public void Shown(Form ParentForm, bool HideOtherFeatures)
        {
            _ParentForm = ParentForm;
            if (_SelfLoading && IsHandleCreated)
                FirstLoad();
        }

        public void Hidden(Form ParentForm) { HideOverlays(); }

        /// <summary>
        /// Returns true for the keys it handles, so the host stops processing them; Keys.Add and
        /// Keys.Subtract are the keypad plus and minus, and D0 is the main-row zero.
        /// </summary>
        public bool ProcessCmdKey(Form ParentForm, ref Message Msg, Keys KeyData)
        {
            switch (KeyData)
            {
                case Keys.F5: MonitorMenu_RefreshHandler(this, EventArgs.Empty); return true;
                case Keys.Control | Keys.Add: MonitorMenu_ZoomPlusHandler(this, EventArgs.Empty); return true;
                case Keys.Control | Keys.Subtract: MonitorMenu_ZoomMinusHandler(this, EventArgs.Empty); return true;
                case Keys.Control | Keys.D0: MonitorMenu_ZoomFitHandler(this, EventArgs.Empty); return true;
                case Keys.Escape: HideOverlays(); return true;
                default: return false;
            }
        }

        /// <summary>
        /// Hides all three overlays, empties the preview and clears the time cursor, which raises
        /// TimeCursorChanged if a cursor was set.
        /// </summary>
        private void HideOverlays()
        {
            Plexi_Hide();
            if (_PreviewDetailsForm != null)
                _PreviewDetailsForm.ShowItem(null, null);
            SetTimeCursor(null);
        }
        #endregion

        #region Overlays
        private void SetTimeCursor(DateTime? TimeCursor)
        {
            if (_TimeCursor == TimeCursor) return;
            _TimeCursor = TimeCursor;
            TimeCursorChanged?.Invoke(this, new TimeCursorEventArgs { TimeCursor = TimeCursor });
        }

        /// <summary>
        /// Each overlay starts hidden and routes its mouse events back through this control, since
        /// it covers the boxes under the mouse.
        /// </summary>
        private Plexiglass NewPlexi(Form Parent, Color Color, double Opacity)
        {
            var Plexi = new Plexiglass(Parent, Color, Opacity);
            Plexi.Update(false);
            Plexi.MouseMove += Plexi_MouseMove;
            Plexi.MouseDown += Plexi_MouseDown;
            Plexi.MouseUp += Plexi_MouseUp;
            Plexi.MouseWheel += Plexi_MouseWheel;
            return Plexi;
        }

        /// <summary>
        /// Hides any chosen subset; overlays not yet created are skipped.
        /// </summary>
        public void Plexi_Hide(bool HideHorizontal = true, bool HideVertical = true, bool HideHighlight = true)
        {
            if (HideHorizontal && _RowPlexi != null) _RowPlexi.Update(false);
            if (HideVertical && _TimePlexi != null) _TimePlexi.Update(false);
            if (HideHighlight && _HighlightPlexi != null) _HighlightPlexi.Update(false);
        }

        public void Plexi_Show(Point MouseScreenLocation, Point MousePictureBoxLocation, ReactivePictureBox RPB, Row Row, Item Item, string ItemSubKey)
        {
            ObjectUnderMouseChanged?.Invoke(this, new ObjectUnderMouseEventArgs { Row = Row, Item = Item, ItemSubKey = ItemSubKey });
            var Parent = _ParentForm ?? FindForm();
            // The overlays appear only while the control is visible and its host is the active
            // form.
            if (Parent == null || !Visible || Form.ActiveForm != Parent) return;
            // All three overlays are created together, so testing one is enough.
            if (_RowPlexi == null)
            {
                _RowPlexi = NewPlexi(Parent, Color.SkyBlue, 0.2);
                _TimePlexi = NewPlexi(Parent, Color.Red, 0.6);
                _HighlightPlexi = NewPlexi(Parent, Color.Yellow, 0.3);
            }

            var ScheduleClip = _SchedulePanel.RectangleToScreen(_SchedulePanel.ClientRectangle);
            // The row band spans both body panes, clipped to their visible areas.
            var BodyClip = Rectangle.Union(_HeaderPanel.RectangleToScreen(_HeaderPanel.ClientRectangle), ScheduleClip);
            // Hit test in box coordinates; it gives null below the last row.
            var Displayed = _Layout.FirstOrDefault(l => MousePictureBoxLocation.Y >= l.Y && MousePictureBoxLocation.Y < l.Y + l.Height);
            if (Displayed != null)
                _RowPlexi.Update(true, BodyClip, BodyClip.Left, RPB.PointToScreen(new Point(0, Displayed.Y)).Y, BodyClip.Width, Displayed.Height);
            else
                _RowPlexi.Update(false);

            if (RPB == _ScheduleBox && !IsHistory)
            {
                _TimePlexi.Update(true, ScheduleClip, MouseScreenLocation.X, ScheduleClip.Top, 1, ScheduleClip.Height);
                // Cursor example: X 300 in a 1200 px box over a 3600 s frame gives the frame start
                // plus 900 s.
                SetTimeCursor(_DrawingContext.FrameStartDate.AddSeconds(MousePictureBoxLocation.X * (double)_DrawingContext.FrameTotalSeconds / _ScheduleBox.Width));
            }
            else
            {
                _TimePlexi.Update(false);
                SetTimeCursor(null);
            }

            // The highlight covers the item from start to end in its row, at least 1 px wide.
            if (_HighlightSelectedItems && Item != null && Displayed != null)
            {
                int Left = TimeToX(Item.Start);
                _HighlightPlexi.Update(true, ScheduleClip, _ScheduleBox.PointToScreen(new Point(Left, 0)).X, _ScheduleBox.PointToScreen(new Point(0, Displayed.Y)).Y, Math.Max(1, TimeToX(Item.End) - Left), Displayed.Height);
            }
            else
                _HighlightPlexi.Update(false);

            if (_PreviewDetails)
            {
                // Created on first use; its wheel scrolls the schedule the same way the overlays'
                // wheel does.
                if (_PreviewDetailsForm == null)
                {
                    _PreviewDetailsForm = new PreviewDetailsForm(Parent);
                    _PreviewDetailsForm.MouseWheel += Plexi_MouseWheel;
                }
                _PreviewDetailsForm.ShowItem(Item, ItemSubKey);
            }
        }

        /// <summary>
        /// The overlays lie under the mouse, so their mouse events go on to the box below.
        /// </summary>
        public void Plexi_MouseMove(object Sender, MouseEventArgs e)
        {
            // Converted to screen coordinates because the overlay and the box have different
            // origins; when no box is under the point, or the box's handler doesn't return true,
            // the overlays and the cursor are cleared.
            var Control = (Control)Sender;
            var Screen = Control.PointToScreen(e.Location);
            if (BoxUnder(Screen)?.HandleMouseMove(Control, e, Screen) != true)
            {
                Plexi_Hide();
                SetTimeCursor(null);
            }
        }

        public void Plexi_MouseDown(object Sender, MouseEventArgs e)
        {
            _DragStart = ((Control)Sender).PointToScreen(e.Location);
        }

        public void Plexi_MouseUp(object Sender, MouseEventArgs e)
        {
            var Control = (Control)Sender;
            var Screen = Control.PointToScreen(e.Location);
            // A drag of 4 px or more across goes to the region handler; anything shorter is a
            // click on the box below.
            if (!EndDrag(Control, e, Screen))
                BoxUnder(Screen)?.HandleMouseClick(Control, e, Screen);
        }

        public void Plexi_MouseWheel(object Sender, MouseEventArgs e)
        {
            // Scrolls the schedule vertically by Delta pixels, so one notch up (Delta 120) moves
            // the view 120 px up; the overlays hide because the rows move under them.
            var Position = _SchedulePanel.AutoScrollPosition;
            _SchedulePanel.AutoScrollPosition = new Point(-Position.X, -Position.Y - e.Delta);
            SyncScroll();
            Plexi_Hide();
        }

        /// <summary>
        /// The box whose visible panel holds the screen point, if any.
        /// </summary>
        private ReactivePictureBox BoxUnder(Point Screen)
        {
            // The header is checked first; a point over the title strips or outside both panes
            // gives null.
            if (_HeaderPanel.RectangleToScreen(_HeaderPanel.ClientRectangle).Contains(Screen)) return _HeaderBox;
            if (_SchedulePanel.RectangleToScreen(_SchedulePanel.ClientRectangle).Contains(Screen)) return _ScheduleBox;
            return null;
        }

        /// <summary>
        /// A horizontal drag over the schedule opens the region menu; true when it was one.
        /// </summary>
        private bool EndDrag(Control Sender, MouseEventArgs e, Point Screen)
        {
            // The start is always cleared, so each mouse down serves a single mouse up. Example:
            // down at X 500 and up at X 502 is a click, while up at X 510 is a region.
            var Start = _DragStart;
            _DragStart = null;
            if (Start == null || Math.Abs(Screen.X - Start.Value.X) < 4)
                return false;
            return _ScheduleBox.HandleMouseRegionClick(Sender, e, Start.Value, Screen, _DbConnection);
        }

        private void ScheduleBox_MouseDown(object Sender, MouseEventArgs e) { Plexi_MouseDown(Sender, e); }

        /// <summary>
        /// The box itself shares the drag state with the overlays, so a drag may start on either
        /// one and end on the other.
        /// </summary>
        private void ScheduleBox_MouseUp(object Sender, MouseEventArgs e)
        {
            EndDrag((Control)Sender, e, ((Control)Sender).PointToScreen(e.Location));
        }
        #endregion

        #region Trace files
        /// <summary>
        /// Writes the frame, the connection (without its password), the loader and the rows.
        /// </summary>
        private void SaveTrace(string FileName)
        {
            // Sections in order: drawing context, connection, loader, then a Rows element holding
            // each top-level row, which LoadFromXml reads back by element name.
            var Doc = new XmlDocument();
            var Root = Doc.AppendChild(Doc.CreateElement("ObvobexTrace"));
            _DrawingContext.SaveToXml(Doc, Root);
            _DbConnection.SaveToXml(Doc, Root).Attributes["Password"].Value = string.Empty;
            _Loader.SaveToXml(Doc, Root);
            var RowsNode = Root.AppendChild(Doc.CreateElement("Rows"));
            foreach (var Row in _Rows.Values)
                Row.SaveToXml(Doc, RowsNode);

            // Any other extension gets plain XML.
            if (FileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
            {
                // Each trace overwrites the file: the loader holds the whole history.
                using (var Archive = new ZipArchive(File.Create(FileName), ZipArchiveMode.Create))
                using (var Stream = Archive.CreateEntry("trace.xml").Open())
                    Doc.Save(Stream);
            }
            else
                Doc.Save(FileName);
        }

        /// <summary>
        /// Replays a trace: its frame, connection, loader and rows replace the current ones,
        /// without contacting the server.
        /// </summary>
        public void LoadFromXml(string FileName)
        {
            var Doc = new XmlDocument();
            using (var File = System.IO.File.OpenRead(FileName))
            {
                // Files that begin with the ZIP signature "PK" are read as archives; the position
                // is reset because the check consumed one or two bytes.
                bool Zipped = File.ReadByte() == 'P' && File.ReadByte() == 'K';
                File.Position = 0;
                if (Zipped)
                {
                    using (var Archive = new ZipArchive(File, ZipArchiveMode.Read))
                    using (var Stream = Archive.Entries[0].Open())
                        Doc.Load(Stream);
                }
                else
                    Doc.Load(File);
            }
            var Root = Doc.DocumentElement;
            // The new drawing context replaces the old one and its cache, so the collapse-expand
            // handler must be set again.
            _DrawingContext = new DrawingContext(Root["DrawingContext"]) { EventCollapseExpand = Row_CollapseExpand };
            _DbConnection = new DatabaseConnection(Root["DatabaseConnection"]);
            // The loader is always read as a LiveQueryMonitorLoader, whichever loader wrote the
            // trace.
            var Loader = new LiveQueryMonitorLoader(Root["LiveQueryMonitorLoader"]);
            _Loader = Loader;
            _ScheduleBox.LiveQueryMonitorLoader = Loader;
            var Rows = new Dictionary<AbstractKey, Row>();
            foreach (XmlNode Node in Root["Rows"].ChildNodes)
            {
                // The element name picks the row type: any name other than MirrorStackedAreaRow
                // becomes a StackedAreaRow. A repeated key makes Dictionary.Add throw before _Rows
                // is replaced, though by then the context, connection and loader have already been
                // replaced.
                Row Row = Node.Name == "MirrorStackedAreaRow" ? (Row)new MirrorStackedAreaRow(Node, _DbConnection, null) : new StackedAreaRow(Node, _DbConnection, null);
                Rows.Add(Row.Key, Row);
            }
            _Rows = Rows;
            // Zoom returns to fit and the expanded memory is kept; without a handle, painting
            // waits for the next Repaint.
            _Zoom = 1;
            if (IsHandleCreated)
                Repaint();
        }
        #endregion
    }
}
