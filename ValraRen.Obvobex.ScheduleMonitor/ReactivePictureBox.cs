/*
 * Shows a rendered ReactiveImage and turns mouse input over it into hover overlays, item click
 * handlers, context menus and time-range menus. Rendering happens in two phases.
 * PrepareNewRendering stores the row height and frame times and creates two blank images, and
 * callers draw into PaintingImage. RenderPicture then merges that drawing into the displayed image
 * and swaps in its ReactiveMap, which the mouse handlers use to find the item under a point. The
 * Handle* methods let another control forward its mouse events and report whether this box took
 * them, and the frame start and end map an x coordinate linearly onto time across the control
 * width.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    public class ReactivePictureBox: PictureBox
    {
        /// <summary>
        /// Accumulates the merged drawing and supplies both the displayed Image and the row
        /// rectangles used to locate sub-keys in stacked areas.
        /// </summary>
        private ReactiveImage _ReactiveImage;
        /// <summary>
        /// These three handlers are passed unchanged to an item's context menu when it pops up.
        /// </summary>
        public System.EventHandler<DataModel.Generic.ViewRunningQueriesEventArgs> ViewRunningQueriesHandler;
        public System.EventHandler RefreshHandler;
        public System.EventHandler LiveQueryMonitorHandler;

        /// <summary>
        /// Visible time frame: an x coordinate maps to FrameStart plus x/Width of the span. Null
        /// turns off time lookups in the right-click and region menus.
        /// </summary>
        private System.DateTime? _FrameStart;
        private System.DateTime? _FrameEnd;

        /// <summary>
        /// Hit-test map of the image on screen; it is replaced only in RenderPicture, so lookups
        /// keep matching the display between renders. It is null before the first render, and then
        /// every lookup yields no item.
        /// </summary>
        private ReactiveMap _CurrentlyVisibleReactiveMap;

        private int _RowHeight;
        private int _NbRows;
        private PaintingCache _PaintingCache;

        public Rectangle PaintingArea { get; private set; }
        /// <summary>
        /// Drawing target for the next render; RenderPicture merges it into _ReactiveImage and then
        /// disposes it.
        /// </summary>
        public ReactiveImage PaintingImage { get; private set; }

        public IPlexiContainer PlexiContainer { get; set; }

        public DataModel.Loaders.LiveQueryMonitorLoader LiveQueryMonitorLoader { get; set; }

        private int _HeightUnit = 16;

        public ReactivePictureBox() : base()
        {
            this.MouseMove += ReactivePictureBox_MouseMove;
            this.MouseClick += ReactivePictureBox_MouseClick;
        }

        /// <summary>
        /// The screen point only decides whether this box takes the event; the handler recomputes
        /// the position from Sender and e. A false return lets the caller offer the event to
        /// another box.
        /// </summary>
        public bool HandleMouseMove(Control Sender, MouseEventArgs e, Point MouseLocationOnScreen)
        {
            var loc = this.PointToClient(MouseLocationOnScreen);
            if (this.ClientRectangle.Contains(loc))
            {
                ReactivePictureBox_MouseMove(Sender, e);
                return true;
            }
            return false;
        }
        public bool HandleMouseClick(Control Sender, MouseEventArgs e, Point MouseLocationOnScreen)
        {
            var loc = this.PointToClient(MouseLocationOnScreen);
            if (this.ClientRectangle.Contains(loc))
            {
                ReactivePictureBox_MouseClick(Sender, e);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Both drag ends must fall inside this box; otherwise nothing happens and false is
        /// returned.
        /// </summary>
        public bool HandleMouseRegionClick(Control Sender, MouseEventArgs e, Point MouseLocationOnScreenStart, Point MouseLocationOnScreenEnd, Connection.DatabaseConnection DbConnection)
        {
            var locStart = this.PointToClient(MouseLocationOnScreenStart);
            var locEnd = this.PointToClient(MouseLocationOnScreenEnd);
            if (this.ClientRectangle.Contains(locStart))
            {
                if (this.ClientRectangle.Contains(locEnd))
                {
                    ReactivePictureBox_MouseRegionClick(Sender, e, locStart, locEnd, DbConnection);
                    return true;
                }
            }
            return false;
        }


        public void ReactivePictureBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Any exception during hover handling is swallowed, so a failed lookup or overlay
            // update does not stop the UI.
            try
            {
                // The position goes from sender client to screen to this client, so the same code
                // serves events raised on this box and events forwarded from other controls.
                Control c = sender as Control;
                if (c == null)
                {
                    return;
                }
                var Sc = c.PointToScreen(new Point(e.X, e.Y));
                var loc = this.PointToClient(Sc);
                var item = _CurrentlyVisibleReactiveMap == null ? null : _CurrentlyVisibleReactiveMap.GetItem(loc);
                // No item under the cursor resets the cursor and updates the overlay with nothing.

                // Update cursor
                var c_cursor = item != null ? item.Cursor : Cursors.Default;
                // The cursor is set on the sender, which can be a different control from this box
                // when the event was forwarded.
                if (c_cursor != c.Cursor)
                {
                    c.Cursor = c_cursor;
                }

                // Get memory rectangle
                string SenderKey = null;
                if(_ReactiveImage != null && item != null && item.Item != null)
                {
                    if ((item.Item is DataModel.Specific.StackedAreaItem) || (item.Item is DataModel.Specific.MirrorStackedAreaItem))
                    {
                        // For stacked areas, the code finds the row rectangle containing the point
                        // and makes the point relative to it before asking for the sub-key: with a
                        // row at (0, 32) and the cursor at (50, 40), the item receives (50, 8).
                        foreach (var TupLocRowRunning in _ReactiveImage.RowLocations)
                        {
                            if (TupLocRowRunning.Item1.Contains(loc))
                            {
                                if (item.Item is DataModel.Specific.StackedAreaItem) {
                                    SenderKey = (item.Item as DataModel.Specific.StackedAreaItem).GetSubKeyAtLocation(new Point(loc.X - TupLocRowRunning.Item1.Location.X, loc.Y - TupLocRowRunning.Item1.Location.Y));
                                } else if (item.Item is DataModel.Specific.MirrorStackedAreaItem) {
                                    SenderKey = (item.Item as DataModel.Specific.MirrorStackedAreaItem).GetSubKeyAtLocation(new Point(loc.X - TupLocRowRunning.Item1.Location.X, loc.Y - TupLocRowRunning.Item1.Location.Y));
                                }
                                break;
                            }
                        }
                    }
                }

                // Show plexi
                if (PlexiContainer != null)
                {
                    if (item != null)
                    {
                        PlexiContainer.Plexi_Show(Sc, loc, this, item.Row, item.Item, SenderKey);
                    }
                    else
                    {
                        PlexiContainer.Plexi_Show(Sc, loc, this, null, null, null);
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }


        private void ReactivePictureBox_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                Control c = sender as Control;
                if (c == null)
                {
                    return;
                }
                var Sc = c.PointToScreen(new Point(e.X, e.Y));
                var loc = this.PointToClient(Sc);

                var item = _CurrentlyVisibleReactiveMap == null ? null : _CurrentlyVisibleReactiveMap.GetItem(loc);
                // The left button runs LeftClick only when one is set. The right button tries
                // RightClick first and then ContextMenu.
                if (item != null)
                {
                    if (e.Button.HasFlag(MouseButtons.Left) && item.LeftClick != null)
                    {
                        // Get memory rectangle
                        string SenderKey = null;
                        // Swapping in a live query needs the loader; without it, LeftClick
                        // receives the clicked item as it is.
                        if (LiveQueryMonitorLoader != null && _ReactiveImage != null && item.Item != null)
                        {
                            if ((item.Item is DataModel.Specific.StackedAreaItem) || (item.Item is DataModel.Specific.MirrorStackedAreaItem))
                            {
                                foreach (var TupLocRowRunning in _ReactiveImage.RowLocations)
                                {
                                    if (TupLocRowRunning.Item1.Contains(loc))
                                    {
                                        if (item.Item is DataModel.Specific.StackedAreaItem) {
                                            SenderKey = (item.Item as DataModel.Specific.StackedAreaItem).GetSubKeyAtLocation(new Point(loc.X - TupLocRowRunning.Item1.Location.X, loc.Y - TupLocRowRunning.Item1.Location.Y));
                                        } else if (item.Item is DataModel.Specific.MirrorStackedAreaItem) {
                                            SenderKey = (item.Item as DataModel.Specific.MirrorStackedAreaItem).GetSubKeyAtLocation(new Point(loc.X - TupLocRowRunning.Item1.Location.X, loc.Y - TupLocRowRunning.Item1.Location.Y));
                                        }
                                        break;
                                    }
                                }
                                if (SenderKey != null)
                                {
                                    // The sub-key must be numeric: int.Parse throws otherwise, and
                                    // the outer catch then drops the whole click.
                                    var q = LiveQueryMonitorLoader.GetQuery(item.Item.Start, int.Parse(SenderKey));
                                    if (q != null)
                                    {
                                        // The new ReactiveItem keeps the original handlers, cursor
                                        // and menu but points at the query and its row, so
                                        // LeftClick sees the specific query under the cursor.
                                        item = new ReactiveItem
                                        {
                                            ContextMenu = item.ContextMenu,
                                            Cursor = item.Cursor,
                                            Item = q,
                                            Row = q.Row,
                                            LeftClick = item.LeftClick,
                                            RightClick = item.RightClick
                                        };
                                    }
                                }
                            }
                        }
                        item.LeftClick(sender, new ReactiveItemEventArgs
                        {
                            ReactiveItem = item,
                            MouseLocation = loc
                        });
                    }
                    else if(e.Button.HasFlag(MouseButtons.Right))
                    {
                        // A RightClick handler takes precedence; the context menu is used only
                        // when no handler is set.
                        if (item.RightClick != null)
                        {
                            item.RightClick(sender, new ReactiveItemEventArgs
                            {
                                ReactiveItem = item,
                                MouseLocation = loc
                            });
                        }
                        else if (item.ContextMenu != null)
                        {
                            System.DateTime? ClickedTime = null;
                            if (_FrameStart.HasValue && _FrameEnd.HasValue)
                            {
                                // A clicked time is offered only for frames of at least one
                                // second: a 3600 s frame, Width 1200 and X 300 give FrameStart
                                // plus 900 s.
                                if ((_FrameEnd.Value - _FrameStart.Value).TotalSeconds >= 1.0)
                                {
                                    ClickedTime = _FrameStart.Value.AddSeconds(loc.X * (_FrameEnd.Value - _FrameStart.Value).TotalSeconds / this.Width);
                                }
                            }
                            item.ContextMenu.Popup(Sc, ClickedTime, ViewRunningQueriesHandler, RefreshHandler, LiveQueryMonitorHandler);
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void ReactivePictureBox_MouseRegionClick(object sender, MouseEventArgs e, Point StartLocation, Point EndLocation, Connection.DatabaseConnection DbConnection)
        {
            try
            {
                Control c = sender as Control;
                // Unlike the right-click menu, the region menu needs both frame bounds and does
                // nothing without them.
                if (c == null 
                    || !_FrameStart.HasValue || !_FrameEnd.HasValue
                )
                {
                    return;
                }
                System.DateTime RegionStart = _FrameStart.Value.AddSeconds(StartLocation.X * (_FrameEnd.Value - _FrameStart.Value).TotalSeconds / this.Width);
                System.DateTime RegionEnd = _FrameStart.Value.AddSeconds(EndLocation.X * (_FrameEnd.Value - _FrameStart.Value).TotalSeconds / this.Width);
                // The swap gives a right-to-left drag the same range as a left-to-right one.
                if (RegionStart > RegionEnd)
                {
                    System.DateTime Swap = RegionStart;
                    RegionStart = RegionEnd;
                    RegionEnd = Swap;
                }
                // PlexiContainer is passed as a ScheduleControl, and the cast gives null when it
                // is another type. The menu opens at the drag end, in screen coordinates.
                RegionClickContextMenu menu = new RegionClickContextMenu(PlexiContainer as ScheduleControl, DbConnection, RegionStart, RegionEnd);
                menu.Show(this.PointToScreen(EndLocation));
            }
            catch (System.Exception)
            {
            }
        }

        public void PrepareNewRendering(PaintingCache PaintingCache, int RowHeight, Size NewSize, System.DateTime? FrameStart = null, System.DateTime? FrameEnd = null)
        {
            PrepareNewRendering(PaintingCache, RowHeight, NewSize.Width, NewSize.Height, FrameStart, FrameEnd);
        }

        public void PrepareNewRendering(PaintingCache PaintingCache, int RowHeight, int NewWidth, int NewHeight, System.DateTime? FrameStart = null, System.DateTime? FrameEnd = null)
        {
            _PaintingCache = PaintingCache;
            _RowHeight = RowHeight;
            _FrameStart = FrameStart;
            _FrameEnd = FrameEnd;
            // Integer division outside any try, so RowHeight must be nonzero.
            _NbRows = NewHeight / _RowHeight;
            PaintingArea = new Rectangle(0, 0, NewWidth, NewHeight);
            // Both images start white and full size, and PaintingArea at (0, 0) later places
            // PaintingImage exactly over _ReactiveImage.
            PaintingImage = new ReactiveImage(NewWidth, NewHeight, Brushes.White, _HeightUnit);
            _ReactiveImage = new ReactiveImage(NewWidth, NewHeight, Brushes.White, _HeightUnit);
        }

        public void RenderPicture(bool ReSizeContainer = true)
        {
            try
            {
                if (Image != null)
                {
                    // The previously displayed image is disposed before it is replaced.
                    Image.Dispose();
                }
                if (PaintingImage != null)
                {
                    // The merge must come before Image is taken from _ReactiveImage so the
                    // displayed bitmap includes the new drawing. PaintingImage is disposed right
                    // after, so each render needs a fresh PrepareNewRendering.
                    _ReactiveImage.Merge(PaintingImage, PaintingArea.Location);
                    PaintingImage.Dispose();
                }
                if (_ReactiveImage != null) {
                    Image = _ReactiveImage.Image;
                    // The control resizes to the image, which keeps the Width used in x-to-time
                    // conversions equal to the rendered width.
                    this.Size = Image.Size;
                    // The map and the image are updated together, so hover and clicks resolve
                    // against what is shown.
                    _CurrentlyVisibleReactiveMap = _ReactiveImage.ReactiveMap;
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
} 
