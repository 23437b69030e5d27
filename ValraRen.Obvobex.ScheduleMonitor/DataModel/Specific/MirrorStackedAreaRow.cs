/*
 * Models a chart row with two value scales mirrored about its horizontal centre line: one legend
 * grows upward from the centre and the other downward. Tick positions for each half are built
 * lazily from the row's DisplayHeight and legend range. PaintHeader reuses them for the scale
 * labels at the right edge, and PaintSchedule for faint grid lines behind whatever the base row
 * paints. SetLegendMaxValueFromDynamicValues sets both legend maxima from the row's mirror items.
 * SaveToXml and the XML constructor round-trip the row with its legends, keys, items and nested
 * child rows.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class MirrorStackedAreaRow : Row
    {
        #region Public fields

        /// <summary>
        /// Scale for the upper half; on load it is filled from the first Legend element.
        /// </summary>
        public Legend LegendOverWater;

        /// <summary>
        /// Scale for the lower half; on load it is filled from the second Legend element.
        /// </summary>
        public Legend LegendUnderWater;

        private IDictionary<double, int> _TicksOverWater;

        /// <summary>
        /// Maps each tick value to its pixel Y, from the centre line (the minimum) up to the top
        /// edge (the maximum). It is built on first read and then kept, so later changes to
        /// DisplayHeight or the legend range do not move the ticks. It stays empty when
        /// DisplayHeight is 20 px or less, when the legend is missing, or when MinValue is not
        /// below MaxValue.
        /// </summary>
        public IDictionary<double, int> TicksOverWater
        {
            get
            {
                if (_TicksOverWater == null)
                {
                    int stepInPixels = 20;
                    // Ticks every 20 px over the upper half, one extra so the centre line carries
                    // the minimum; e.g. height 200 gives 6 ticks at Y 100, 80 ... 0 (the maximum).
                    int TippingStep = DisplayHeight / (2 * stepInPixels) + 1;
                    _TicksOverWater = new Dictionary<double, int>(Math.Max(1, TippingStep));
                    if (DisplayHeight > stepInPixels && LegendOverWater != null && LegendOverWater.MinValue < LegendOverWater.MaxValue)
                    {
                        for (int i = 0; i < TippingStep; i++)
                        {
                            // Spreads the range evenly so the last tick lands exactly on MaxValue.
                            // When only one tick fits (heights 21 to 39), the divisor is clamped
                            // to 1 and the single tick is MinValue at the centre.
                            double d = LegendOverWater.MinValue + i * (LegendOverWater.MaxValue - LegendOverWater.MinValue) / Math.Max(1, TippingStep - 1);
                            // Keys are the tick values themselves, so an equal value keeps its
                            // first pixel position and is not added twice.
                            if (!_TicksOverWater.ContainsKey(d))
                            {
                                _TicksOverWater.Add(d, DisplayHeight / 2 - i * stepInPixels);
                            }
                        }
                    }
                }
                return _TicksOverWater;
            }
        }

        private IDictionary<double, int> _TicksUnderWater;

        /// <summary>
        /// Maps tick values of the lower half to pixel Y, moving down from the centre line in 20 px
        /// steps. Like the upper half, it is built once on first read and stays empty under the
        /// same conditions.
        /// </summary>
        public IDictionary<double, int> TicksUnderWater
        {
            get
            {
                if (_TicksUnderWater == null)
                {
                    int stepInPixels = 20;
                    // There is no extra tick here, so the lower half never labels MaxValue. Height
                    // 200 gives 5 ticks at Y 100, 120 ... 180, with values Min, Min + 0.2 range
                    // ... Min + 0.8 range. Heights 21 to 39 give 0, so the loop below never runs
                    // and never divides.
                    int TippingStep = DisplayHeight / (2 * stepInPixels);
                    _TicksUnderWater = new Dictionary<double, int>(Math.Max(1, TippingStep));
                    if (DisplayHeight > stepInPixels && LegendUnderWater != null && LegendUnderWater.MinValue < LegendUnderWater.MaxValue)
                    {
                        for (int i = 0; i < TippingStep; i++)
                        {
                            double d = LegendUnderWater.MinValue + i * (LegendUnderWater.MaxValue - LegendUnderWater.MinValue) / TippingStep;
                            if (!_TicksUnderWater.ContainsKey(d))
                            {
                                _TicksUnderWater.Add(d, DisplayHeight / 2 + i * stepInPixels);
                            }
                        }
                    }
                }
                return _TicksUnderWater;
            }
        }
        #endregion

        #region Constructor

        public MirrorStackedAreaRow()
        {

        }

        /// <summary>
        /// Draws both scales at the right edge of the header image: a 12 px mark per tick, with its
        /// label to the left, sized by an estimate of 6 px per character. Upper-half labels sit 11
        /// px above their tick and lower-half labels start at it, so the two MinValue labels on the
        /// centre line appear one above the other. Legend names and a centre line are then drawn
        /// left of the widest label.
        /// </summary>
        public override void PaintHeader(ReactiveImage ReactiveImage, DrawingContext DrawingContext, int Depth)
        {
            base.PaintHeader(ReactiveImage, DrawingContext, Depth);
            System.Drawing.Pen Pen = new System.Drawing.Pen(System.Drawing.Color.Black);
            System.Drawing.Font Font = new System.Drawing.Font("Consolas", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            System.Drawing.Brush Brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);

            // MinYOverWater collects the largest label Y of the upper half, and MaxYUnderWater the
            // smallest of the lower half; both end up beside the centre line. MinX tracks the
            // leftmost label start.
            int MinYOverWater = 0, MaxYUnderWater = ReactiveImage.Height, MinX = ReactiveImage.Width;

            string TextOverWater, TextUnderWater;
            foreach (KeyValuePair<double, int> Tick in TicksOverWater)
            {
                TextOverWater = LegendOverWater != null ? LegendOverWater.FormatDouble(Tick.Key) : Tick.Key.ToString();
                if (LegendOverWater != null && !string.IsNullOrEmpty(LegendOverWater.Unit))
                {
                    TextOverWater = TextOverWater + " " + LegendOverWater.Unit;
                }
                ReactiveImage.Graphics.DrawLine(Pen, ReactiveImage.Width - 12, Tick.Value, ReactiveImage.Width, Tick.Value);
                // Right-aligns the label before the tick mark with a 6 px gap; a 7-character text
                // such as "12.5 MB" starts 12 + 6 + 42 = 60 px from the right edge.
                int X = ReactiveImage.Width - (12 + 6 + TextOverWater.Length * 6);
                int Y = Tick.Value - 11;
                ReactiveImage.Graphics.DrawString(TextOverWater, Font, Brush, X, Y);
                MinX = Math.Min(MinX, X);
                MinYOverWater = Math.Max(MinYOverWater, Y);
            }

            foreach (KeyValuePair<double, int> Tick in TicksUnderWater)
            {
                TextUnderWater = LegendUnderWater != null ? LegendUnderWater.FormatDouble(Tick.Key) : Tick.Key.ToString();
                if (LegendUnderWater != null && !string.IsNullOrEmpty(LegendUnderWater.Unit))
                {
                    TextUnderWater = TextUnderWater + " " + LegendUnderWater.Unit;
                }
                ReactiveImage.Graphics.DrawLine(Pen, ReactiveImage.Width - 12, Tick.Value, ReactiveImage.Width, Tick.Value);
                int X = ReactiveImage.Width - (12 + 6 + TextUnderWater.Length * 6);
                int Y = Tick.Value;
                ReactiveImage.Graphics.DrawString(TextUnderWater, Font, Brush, X, Y);
                MinX = Math.Min(MinX, X);
                MaxYUnderWater = Math.Min(MaxYUnderWater, Y);
            }

            // Places the names left of the leftmost label, far enough for the longer of the two. A
            // half without label positions or without a name contributes the image width and so
            // never moves LegendX. If neither qualifies, LegendX stays at the width and nothing
            // below is drawn.
            int LegendX = Math.Min(
                MinYOverWater > 0 && LegendOverWater != null && !string.IsNullOrEmpty(LegendOverWater.Name) ? MinX - (12 + LegendOverWater.Name.Length * 6) : ReactiveImage.Width,
                MaxYUnderWater < ReactiveImage.Height && LegendUnderWater != null && !string.IsNullOrEmpty(LegendUnderWater.Name) ? MinX - (12 + LegendUnderWater.Name.Length * 6) : ReactiveImage.Width);

            if (LegendX < ReactiveImage.Width)
            {
                if (MinYOverWater > 0 && LegendOverWater != null && !string.IsNullOrEmpty(LegendOverWater.Name))
                {
                    // Each name shares the row of its half's centre label, so it reads as the
                    // caption of that scale.
                    ReactiveImage.Graphics.DrawString(LegendOverWater.Name, Font, Brush, LegendX, MinYOverWater);
                }
                if (MaxYUnderWater < ReactiveImage.Height && LegendUnderWater != null && !string.IsNullOrEmpty(LegendUnderWater.Name))
                {
                    ReactiveImage.Graphics.DrawString(LegendUnderWater.Name, Font, Brush, LegendX, MaxYUnderWater);
                }

                ReactiveImage.Graphics.DrawLine(Pen, LegendX, ReactiveImage.Height / 2, ReactiveImage.Width, ReactiveImage.Height / 2);
            }
            Pen.Dispose();
            Font.Dispose();
            Brush.Dispose();
        }

        /// <summary>
        /// Draws a grid line across the full width at every tick of both halves before calling the
        /// base painter, so whatever the base paints lands over the grid.
        /// </summary>
        public override void PaintSchedule(ReactiveImage ReactiveImage, DrawingContext DrawingContext, bool RegisterBackgroundRow, bool IsPaintingForParent)
        {
            // An alpha of 64 out of 255 keeps the grid at about a quarter opacity.
            System.Drawing.Pen MyBlackPen64 = new System.Drawing.Pen(System.Drawing.Color.FromArgb(64, System.Drawing.Color.Black));
            if (TicksOverWater != null)
            {
                foreach (int Y in TicksOverWater.Values)
                {
                    ReactiveImage.Graphics.DrawLine(MyBlackPen64, 0, Y, ReactiveImage.Width, Y);
                }
            }
            if (TicksUnderWater != null)
            {
                foreach (int Y in TicksUnderWater.Values)
                {
                    ReactiveImage.Graphics.DrawLine(MyBlackPen64, 0, Y, ReactiveImage.Width, Y);
                }
            }
            MyBlackPen64.Dispose();
            base.PaintSchedule(ReactiveImage, DrawingContext, RegisterBackgroundRow, IsPaintingForParent);
        }

        #endregion

        #region Public functions

        /// <summary>
        /// Sets each legend's MaxValue to the largest dynamic maximum among the row's
        /// MirrorStackedAreaItem entries, upper and lower halves separately; other item types are
        /// ignored. With MakeOverAndUnderSameMax both legends get the larger of the two, so maxima
        /// of 30 above and 50 below give 50 and 50 instead of 30 and 50. Nothing changes unless
        /// both legends and Items exist, and tick dictionaries already built keep their values.
        /// </summary>
        public void SetLegendMaxValueFromDynamicValues(bool MakeOverAndUnderSameMax)
        {
            if (LegendOverWater != null && LegendUnderWater != null && Items != null)
            {
                double DynamicMaxValue = Double.MinValue;
                // Despite its name, this holds the largest lower-half maximum. Both trackers start
                // at Double.MinValue, so with no mirror items that value is what the legends
                // receive.
                double DynamicMinValue = Double.MinValue;
                foreach (Item item in Items.Values)
                {
                    if (item is MirrorStackedAreaItem)
                    {
                        DynamicMaxValue = Math.Max(DynamicMaxValue, ((MirrorStackedAreaItem)item).DynamicMaxValueOverWater);
                        DynamicMinValue = Math.Max(DynamicMinValue, ((MirrorStackedAreaItem)item).DynamicMaxValueUnderWater);
                    }
                }
                LegendOverWater.MaxValue = MakeOverAndUnderSameMax ? Math.Max(DynamicMaxValue, DynamicMinValue) : DynamicMaxValue;
                LegendUnderWater.MaxValue = MakeOverAndUnderSameMax ? Math.Max(DynamicMaxValue, DynamicMinValue) : DynamicMinValue;
            }
        }
        #endregion

        #region Xml Serializers
        /// <summary>
        /// Writes the row as a MirrorStackedAreaRow element under ParentNode, with its settings as
        /// attributes. Key, ParentKey, legends, items and child rows follow as child elements, and
        /// the new element is returned.
        /// </summary>
        public override XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
        {
            XmlNode RowNode = Doc.CreateNode(XmlNodeType.Element, "MirrorStackedAreaRow", null);
            ParentNode.AppendChild(RowNode);
            if (DbConnection != null)
            {
                RowNode.Attributes.Append(Doc.CreateAttribute("DbConnection")).Value = DbConnection.Name;
            }
            RowNode.Attributes.Append(Doc.CreateAttribute("Name")).Value = Name;
            RowNode.Attributes.Append(Doc.CreateAttribute("RowType")).Value = RowType;
            RowNode.Attributes.Append(Doc.CreateAttribute("Enabled")).Value = Enabled.ToString();
            RowNode.Attributes.Append(Doc.CreateAttribute("Expanded")).Value = Expanded.ToString();
            RowNode.Attributes.Append(Doc.CreateAttribute("PaintSubItems")).Value = PaintSubItems.ToString();
            RowNode.Attributes.Append(Doc.CreateAttribute("PaintStatusIcon")).Value = PaintStatusIcon.ToString();
            RowNode.Attributes.Append(Doc.CreateAttribute("DisplayHeight")).Value = DisplayHeight.ToString();
            RowNode.Attributes.Append(Doc.CreateAttribute("IconImage")).Value = IconImage.ToString();

            //KeyNode
            XmlNode KeyNode = Doc.CreateNode(XmlNodeType.Element, "Key", null);
            RowNode.AppendChild(KeyNode);
            Key.SaveToXml(Doc, KeyNode);

            //ParentKey
            if (ParentKey != null)
            {
                XmlNode ParentKeyNode = Doc.CreateNode(XmlNodeType.Element, "ParentKey", null);
                RowNode.AppendChild(ParentKeyNode);
                ParentKey.SaveToXml(Doc, ParentKeyNode);
            }

            //Legend
            if (LegendOverWater != null)
            {
                // The loader assigns the first Legend element to the upper half and the second to
                // the lower, so this order decides which scale is which on reload.
                LegendOverWater.SaveToXml(Doc, RowNode);
            }
            if (LegendUnderWater != null)
            {
                LegendUnderWater.SaveToXml(Doc, RowNode);
            }

            //Items
            if (Items != null)
            {
                foreach (Item Item in Items.Values)
                {
                    Item.SaveToXml(Doc, RowNode);
                }
            }

            //Children
            if (Children != null)
            {
                foreach (Row Row in Children.Values)
                {
                    Row.SaveToXml(Doc, RowNode);
                }
            }
            return RowNode;
        }

        /// <summary>
        /// Rebuilds a row from an element in the SaveToXml layout. The element name must match, and
        /// Name, RowType, Enabled, Expanded, PaintSubItems, PaintStatusIcon and DisplayHeight must
        /// be present and parse, or an exception is thrown. ParentKey comes from ParentRow unless
        /// the element has its own ParentKey child. Any other unexpected child element throws
        /// XmlException.
        /// </summary>
        public MirrorStackedAreaRow(XmlNode Node, DatabaseConnection DbConnection, Row ParentRow)
        {
            if (Node.Name != "MirrorStackedAreaRow")
            {
                throw new XmlException(string.Format("Expected MirrorStackedAreaRow, read {0}", Node.Name));
            }

            this.DbConnection = DbConnection;
            Parent = ParentRow;
            ParentKey = ParentRow != null ? ParentRow.Key : null;

            Name = Node.Attributes["Name"].Value;
            RowType = Node.Attributes["RowType"].Value;
            Enabled = bool.Parse(Node.Attributes["Enabled"].Value);
            Expanded = bool.Parse(Node.Attributes["Expanded"].Value);
            PaintSubItems = bool.Parse(Node.Attributes["PaintSubItems"].Value);
            PaintStatusIcon = bool.Parse(Node.Attributes["PaintStatusIcon"].Value);
            DisplayHeight = int.Parse(Node.Attributes["DisplayHeight"].Value);

            foreach (XmlNode ChildNode in Node.ChildNodes)
            {
                Item NewItem = null;

                if (ChildNode.Name == "Legend")
                {
                    // A third Legend element throws, since the row holds exactly two scales.
                    if (LegendOverWater == null)
                    {
                        LegendOverWater = new Legend(ChildNode);
                    }
                    else if (LegendUnderWater == null)
                    {
                        LegendUnderWater = new Legend(ChildNode);
                    }
                    else
                    {
                        throw new Exception("Too many legends in here !");
                    }
                }
                else if (ChildNode.Name == "Key")
                {
                    // Key must wrap exactly one element, which XmlKey reads; an empty or
                    // multi-child Key throws.
                    if (ChildNode.ChildNodes != null && ChildNode.ChildNodes.Count == 1)
                    {
                        Key = new XmlKey(ChildNode.ChildNodes[0]);
                    }
                    else
                    {
                        throw new XmlException("Malformed Key");
                    }
                }
                else if (ChildNode.Name == "ParentKey")
                {
                    if (ChildNode.ChildNodes != null && ChildNode.ChildNodes.Count == 1)
                    {
                        ParentKey = new XmlKey(ChildNode.ChildNodes[0]);
                    }
                    else
                    {
                        throw new XmlException("Malformed ParentKey");
                    }
                }
                else if (ChildNode.Name == "MirrorStackedAreaItem")
                {
                    NewItem = new MirrorStackedAreaItem(ChildNode, this);
                }
                else if (ChildNode.Name == "StackedAreaRow" || ChildNode.Name == "MirrorStackedAreaRow")
                {
                    // Child rows, as SaveToXml writes them.
                    Row ChildRow = ChildNode.Name == "StackedAreaRow" ? (Row)new StackedAreaRow(ChildNode, DbConnection, this) : new MirrorStackedAreaRow(ChildNode, DbConnection, this);
                    // Child rows are indexed by the key their own constructor read.
                    Children.Add(ChildRow.Key, ChildRow);
                }
                else
                {
                    throw new XmlException(string.Format("Did not expect {0} under MirrorStackedAreaRow", ChildNode.Name));
                }
                if (NewItem != null)
                {
                    // Items are indexed by their End time as text.
                    Items.Add(NewItem.End.ToString(), NewItem);
                }
            }
        }
        #endregion
    }
}
