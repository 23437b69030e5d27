/*
 * Row is a node of the schedule tree. It holds its own Items and keyed child rows, and paints its
 * header label and schedule strip into a ReactiveImage. It also registers ReactiveItems in the
 * image's ReactiveMap so that mouse positions resolve back to the row. PaintHeader draws the
 * status and icon images, the name coloured by the worst item status, and the expand/collapse
 * glyph; PaintSchedule hands each item its own drawing and may recurse into children. GetNodeCount
 * walks the visible rows to size the display, Merge folds another tree into this one by key, and
 * ExpandAll opens every branch that has children.
 */
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.Resources;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic
{
    /// <summary>
    ///     Base class for rows that have sub-rows
    /// </summary>
    [DebuggerDisplay ("{ToString()}")]
    public class Row : IXml
    {
        // Fields
        public static Bitmap __CollapseImage = Resources.Resources.Collapse;
        public static Bitmap __ExpandImage = Resources.Resources.Expand;

        /// <summary>
        /// Status bitmaps are static and shared by every row; PaintHeader locks each one while
        /// drawing it.
        /// </summary>
        public static Bitmap __RunningImage = Resources.Resources.StatusRunning;
        public static Bitmap __FailureImage = Resources.Resources.StatusFailure;
        public static Bitmap __SuccessImage = Resources.Resources.StatusSuccess;
        public static Bitmap __WarningImage = Resources.Resources.StatusWarning;

        /// <summary>
        /// Cached hash of Name, where 0 means not yet computed.
        /// </summary>
        private int _HashKey;
        public DatabaseConnection DbConnection { get; set; }
        public AbstractKey Key { get; set; }
        public string Name { get; set; }
        public string RowType { get; set; }
        /// <summary>
        /// Merge and GetNodeCount dereference this without a null check, so it must stay non-null.
        /// </summary>
        public IDictionary<AbstractKey, Row> Children { get; set; } = new QuickSortedList<AbstractKey, Row>();
        public IDictionary<string, Item> Items { get; set; } = new QuickSortedList<string, Item>();
        /// <summary>
        /// Merge sets both ParentKey and Parent on a child it adopts from another tree.
        /// </summary>
        public AbstractKey ParentKey { get; set; } // denormalized data, requested by plexi
        public Row Parent { get; set; } // denormalized data, requested by plexi
        public bool Enabled { get; set; }
        public bool Expanded { get; set; }
        public bool PaintSubItems { get; set; }
        public bool PaintStatusIcon { get; set; }
        /// <summary>
        /// Pixel height that GetNodeCount adds for this row; 16 unless changed after construction.
        /// </summary>
        public int DisplayHeight { get; set; }
        public Image IconImage { get; set; }

        /// <summary>
        ///     ctor
        /// </summary>
        public Row()
        {
            DisplayHeight = 16;
        }

        public int HashKey
        {
            get
            {
                // Name must be set before the first read. If Name hashes to 0, the hash is
                // recomputed on every read, because 0 marks an empty cache.
                if (_HashKey == 0)
                {
                    _HashKey = Name.GetHashCode();
                }

                return _HashKey;
            }
        }

        /// <summary>
        ///     To string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0} ({1} children, {2} items)", Name, Children?.Count ?? 0, Items?.Count ?? 0);
        }

        /// <summary>
        ///     Save as XML tag
        /// </summary>
        /// <param name="Doc"></param>
        /// <param name="ParentNode"></param>
        /// <returns></returns>
        public virtual XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
        {
            // The base row always throws; only an override can produce XML.
            throw new System.NotSupportedException();
        }

        /// <summary>
        ///     Paint row header (with children navit)
        /// </summary>
        /// <param name="ReactiveMap"></param>
        /// <param name="ReactiveImage"></param>
        /// <param name="Depth"></param>
        public virtual void PaintHeader(ReactiveImage ReactiveImage, DrawingContext DrawingContext, int Depth)
        {
            SolidBrush Brush;
            var Running = false;
            // Status of the item with the latest Start, which selects the status icon. It stays
            // Unkown when there are no items, so no icon is drawn.
            RunStatus IconSuccess = RunStatus.Unkown;
            var LastStartTime = DateTime.MinValue; // Used for tracking last time execute.
            var Style = FontStyle.Regular;
        
            if (Items != null && Items.Count > 0)
            {
                // Starts from Success and keeps the lowest enum value among non-running items, so
                // the colour reflects the worst status. Example: items with Success (10), Warning
                // (1) and Running (2) give Warning, since Running is skipped here and 1 is lowest.
                RunStatus Status = RunStatus.Success;

                foreach (var Item in Items.Values)
                {
                    if (Item.RunStatus != RunStatus.Running)
                    {
                        if (Status > Item.RunStatus)
                        {
                            Status = Item.RunStatus;
                        }
                    }

                    if (Item.RunStatus == RunStatus.Running)
                    {
                        // A running item makes the name bold but does not affect its colour.
                        Running = true;
                    }

                    // Strict comparison, so among items sharing the latest Start, the first one
                    // enumerated supplies the icon status.
                    if (LastStartTime < Item.Start)
                    {
                        LastStartTime = Item.Start;
                        IconSuccess = Item.RunStatus;
                    }
                }

                Brush = new SolidBrush(StatusColor.GetColor(Status));
                if (Running)
                {
                    Style |= FontStyle.Bold;
                }
            }
            else
            {
                Brush = new SolidBrush(Color.Black);
            }

            // Layout is 16 px per depth level plus a 16 px glyph column, and each drawn icon
            // shifts the name 18 px right. Example: depth 2 with both a status icon and IconImage
            // puts the name at 16 + 32 + 18 + 18 = 84.
            int x = 16 + (Depth * 16);

            if (PaintStatusIcon)
            {
                try
                {
                    Image ImageToDraw = null;

                    // Created, Pending, Completed and Unkown have no case here, so they draw no
                    // icon and leave x unchanged.
                    switch (IconSuccess)
                    {
                        case RunStatus.Running:
                            ImageToDraw = __RunningImage;
                            break;
                        case RunStatus.Success:
                            ImageToDraw = __SuccessImage;
                            break;
                        case RunStatus.Warning:
                            ImageToDraw = __WarningImage;
                            break;
                        case RunStatus.Failure:
                        case RunStatus.Retry:
                        case RunStatus.Canceled:
                        case RunStatus.EndedUnexpectedly:
                        case RunStatus.Stopping:
                            ImageToDraw = __FailureImage;
                            break;
                    }

                    if (ImageToDraw != null)
                    {
                        // Locks the image object itself, which is a static bitmap shared with
                        // every other row, for the duration of the draw.
                        lock (ImageToDraw)
                        {
                            ReactiveImage.Graphics.DrawImage(ImageToDraw, x, 0);
                        }
                        x += 18;
                    }
                }
                catch (Exception)
                {

                }
            }

            if (IconImage != null)
            {
                try
                {
                    lock (IconImage)
                    {
                        ReactiveImage.Graphics.DrawImage(IconImage, x, 0);
                    }
                }
                catch (Exception)
                {

                }
                // Unlike the status icon, x advances even when drawing IconImage throws.
                x += 18;
            }

            using (var font = new Font("Segoe UI", 8.25F, Style, GraphicsUnit.Point, 0))
                ReactiveImage.Graphics.DrawString(Name, font, Brush, x, 0);
            Brush.Dispose();
            
            // The whole header area is registered first. The glyph registered below overwrites its
            // own part of the map, so clicks there reach collapse/expand instead of the row's
            // menu.
            ReactiveImage.ReactiveMap.Register(0, 0, ReactiveImage.Size.Width, ReactiveImage.Size.Height, GetHeaderReactiveItem(DrawingContext));

            if (Children != null && Children.Count > 0)
            {
                Image image = Expanded ? __CollapseImage : __ExpandImage;

                // The glyph sits in the 16 px column just left of the name at this depth; x2 is
                // its vertical offset and is always 0.
                int pos2 = Depth * 0x10;
                int x2 = 0;
                lock (image)
                {
                    try
                    {
                        ReactiveImage.Graphics.DrawImage(image, pos2, x2);
                    }
                    catch (Exception)
                    {
                    }
                }
                ReactiveImage.ReactiveMap.Register(pos2, x2, image.Width, image.Height, GetCollapseExpandReactiveItem(DrawingContext));
            }
        }

        /// <summary>
        ///     Paint schedule.
        ///     This method can invoke itself to paint sub-rows if PaintSubItems is also True
        /// </summary>
        /// <param name="ReactiveImage"></param>
        public virtual void PaintSchedule(ReactiveImage ReactiveImage, DrawingContext DrawingContext, bool RegisterBackgroundRow, bool IsPaintingForParent)
        {
            // Nothing is painted or registered when Items is null or the visible frame spans one
            // second or less.
            if (Items == null || DrawingContext.FrameTotalSeconds <= 1)
            {
                return;
            }

            // Registering the background first lets later registrations over the same pixels
            // replace it in the map.
            if (RegisterBackgroundRow)
            {
               ReactiveImage.ReactiveMap.Register(ReactiveImage.Bounds, GetScheduleReactiveItem(DrawingContext));
            }

            // Every painted row is recorded with the image bounds, including children painted into
            // a parent's strip.
            ReactiveImage.RowLocations.Add(new Tuple<Rectangle, Row> (ReactiveImage.Bounds, this));

            foreach (var Item in Items.Values)
            {
                Item.PaintSchedule(ReactiveImage, DrawingContext, IsPaintingForParent);
            }

            if (PaintSubItems && Children != null)
            {
                foreach (var Child in Children.Values)
                {
                    // Children draw into the same image and bounds as this row, with
                    // IsPaintingForParent true and without registering their own background.
                    Child.PaintSchedule(ReactiveImage, DrawingContext, false, true);
                }
            }
        }

        /// <summary>
        ///     Compute the number of row that will be displayed
        /// </summary>
        /// <param name="CountHiddenRows"></param>
        /// <param name="NbVisibleRow"></param>
        public void GetNodeCount(bool CountHiddenRows, ref int NbVisibleRow, ref int DisplayHeight)
        {
            // Counts this row and its height. Children are visited only when CountHiddenRows is
            // true or this row is expanded; a collapsed row with default height adds 1 row and 16
            // px no matter how many children it has.
            NbVisibleRow++;
            DisplayHeight += this.DisplayHeight;
            
            if (Children.Values != null)
            {
                if (CountHiddenRows || Expanded)
                {
                    foreach (Row it in Children.Values)
                    {
                        it.GetNodeCount(CountHiddenRows, ref NbVisibleRow, ref DisplayHeight);
                    }
                }
            }
        }

        /// <summary>
        /// A reactive item to show on header
        /// </summary>
        /// <param name="DrawingContext"></param>
        /// <returns></returns>
        public virtual ReactiveItem GetHeaderReactiveItem(DrawingContext DrawingContext)
        {
            return new ReactiveItem()
            {
                Row = this,
                ContextMenu = new ReactiveContextMenuStrip(this) // overriden by the instance in the main/graph form
            };
        }

        /// <summary>
        /// A reactive item to show on the collapse/expend button
        /// </summary>
        /// <param name="DrawingContext"></param>
        /// <returns></returns>
        public virtual ReactiveItem GetCollapseExpandReactiveItem(DrawingContext DrawingContext)
        {
            return new ReactiveItem()
            {
                Cursor = System.Windows.Forms.Cursors.Hand,
                LeftClick = DrawingContext.EventCollapseExpand,
                Row = this
            };
        }

        /// <summary>
        /// A reactive item to show when mouse over row
        /// </summary>
        /// <param name="DrawingContext"></param>
        /// <returns></returns>
        public virtual ReactiveItem GetScheduleReactiveItem(DrawingContext DrawingContext)
        {
            return new ReactiveItem()
            {
                Row = this,
                ContextMenu = new ReactiveContextMenuStrip(this) // overriden by the instance in the main/graph form
            };
        }

        /// <summary>
        ///     Merge two rows and their children
        /// </summary>
        /// <param name="Rhs"></param>
        public void Merge(Row Rhs)
        {
            // Children found under the same key in both trees are merged recursively. The others
            // are added here by reference and given this row as parent.
            foreach (var c1 in Rhs.Children.Values)
            {
                if (Children.TryGetValue(c1.Key, out Row c2))
                {
                    c2.Merge(c1);
                }
                else
                {
                    Children.Add(c1.Key, c1);
                    c1.Parent = this;
                    c1.ParentKey = Key;
                }
            }
            foreach (var it in Rhs.Items)
            {
                // On a duplicate item key, this row's existing item is kept and the one from Rhs
                // is dropped.
                if (!Items.ContainsKey(it.Key))
                {
                    Items.Add(it);

                    // The adopted item is pointed back at this row.
                    it.Value.Row = this;
                }
            }
        }
        
        public virtual string StatusSummary
        {
            get
            {
                // By default the summary is just the row name.
                return Name;
            }
        }

        /// <summary>
        /// Expand the tree
        /// </summary>
        public virtual void ExpandAll()
        {
            // Only expand a parent if it has at least 1 child
            if (Children != null && Children.Count > 0)
            {
                Expanded = true;

                // Recursion stops at leaves, so a leaf's Expanded flag is left as it was.
                foreach (Row child in Children.Values)
                {
                    child.ExpandAll();
                }
            }
        }
    }
}
