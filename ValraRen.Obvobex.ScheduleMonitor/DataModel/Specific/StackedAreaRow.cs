/*
 * A schedule row drawn as a stacked area chart, with a value scale taken from its Legend. Ticks
 * turns the row height and the legend's range into label values and pixel heights. PaintHeader
 * draws those ticks as marks and labels at the header's right edge, and PaintSchedule draws them
 * as faint lines across the schedule before the base row paints. SaveToXml writes the row with its
 * key, legend, items and child rows, and the XmlNode constructor reads that same shape back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class StackedAreaRow : Row
    {
        public Legend Legend;
        public bool SortSeriesInSummary;

        /// <summary>
        /// Filled on the first read of Ticks and kept after that; later changes to DisplayHeight or
        /// Legend do not change it.
        /// </summary>
        private IDictionary<double, int> _Ticks;

        public IDictionary<double, int> Ticks
        {
            get
            {
                if (_Ticks == null)
                {
                    int tickHeight = 16;
                    // There is one tick per 16 pixels, from the bottom up. Example: DisplayHeight
                    // 64 and a legend range of 0 to 100 give 4 ticks: 25 at y 49, 50 at y 33, 75
                    // at y 17 and 100 at y 1.
                    int nbTicks = DisplayHeight / tickHeight;
                    // nbTicks is 0 when the height is under 16, so the capacity is kept at least
                    // 1.
                    _Ticks = new Dictionary<double, int>(Math.Max(1, nbTicks));
                    // A height of 16 or less, no legend, or an empty or inverted range leaves the
                    // dictionary empty, so nothing is drawn.
                    if (DisplayHeight > tickHeight && Legend != null && Legend.MinValue < Legend.MaxValue)
                    {
                        for (int i = 1; i <= nbTicks; ++i)
                        {
                            double value = Legend.MinValue + (i * (Legend.MaxValue - Legend.MinValue)) / nbTicks;
                            // A value already present keeps its first height.
                            if (!_Ticks.ContainsKey(value))
                            {
                                _Ticks.Add(value, DisplayHeight - i * tickHeight + 1);
                            }
                        }
                    }
                }
                return _Ticks;
            }
        }

        public StackedAreaRow()
        {
        }

        public override void PaintHeader(ReactiveImage ReactiveImage, DrawingContext DrawingContext, int Depth)
        {
            base.PaintHeader(ReactiveImage, DrawingContext, Depth);

            Pen pen = new Pen(Color.Black);
            Font font = new Font("Consolas", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            Brush brush = new SolidBrush(Color.Black);
            foreach (KeyValuePair<double, int> tick in Ticks)
            {
                string valueString = FormatDouble(tick.Key);
                if (Legend != null && !string.IsNullOrEmpty(Legend.Unit))
                {
                    valueString += " " + Legend.Unit;
                }
                // The mark fills the rightmost 12 pixels. The label ends left of the mark, its
                // start moves 6 pixels left per character, and its top sits 2 pixels above the
                // tick height.
                ReactiveImage.Graphics.DrawLine(pen, ReactiveImage.Width - 12, tick.Value, ReactiveImage.Width, tick.Value);
                ReactiveImage.Graphics.DrawString(valueString, font, brush, ReactiveImage.Width - 18 - valueString.Length * 6, tick.Value - 2);
            }
            pen.Dispose();
            font.Dispose();
            brush.Dispose();
        }

        public override void PaintSchedule(ReactiveImage ReactiveImage, DrawingContext DrawingContext, bool RegisterBackgroundRow, bool IsPaintingForParent)
        {
            Pen pen = new Pen(Color.FromArgb(64, Color.Black));
            // The lines are drawn before base.PaintSchedule, so the row's own drawing lies over
            // them.
            if (Ticks != null)
            {
                foreach (int tick in Ticks.Values)
                {
                    ReactiveImage.Graphics.DrawLine(pen, 0, tick, ReactiveImage.Width, tick);
                }
            }
            pen.Dispose();
            base.PaintSchedule(ReactiveImage, DrawingContext, RegisterBackgroundRow, IsPaintingForParent);
        }

        private string FormatDouble(double Value)
        {
            // Spaces in the pattern are literal separators, and Trim removes any left before the
            // first digit. IncludeDecimals adds two fixed decimals, so 1234 shows as 1 234.00;
            // otherwise it shows as 1 234.
            return Value.ToString("# ### ### ### ### ##" + (Legend != null && Legend.IncludeDecimals ? "0.00" : "0")).Trim();
        }

        public void SetLegendMaxValueFromDynamicValues()
        {
            if (Legend != null)
            {
                if (Items != null)
                {
                    // The result is the largest DynamicMaxValue over the StackedAreaItem items,
                    // and other item kinds are skipped. With no such items, MaxValue becomes
                    // double.MinValue. No legend or no items leaves MaxValue unchanged.
                    double maxValue = double.MinValue;
                    foreach (Item item in Items.Values)
                    {
                        if (item is StackedAreaItem)
                        {
                            maxValue = Math.Max(maxValue, (item as StackedAreaItem).DynamicMaxValue);
                        }
                    }
                    Legend.MaxValue = maxValue;
                }
            }
        }

        public override XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
        {
            XmlNode rowNode = Doc.CreateNode(XmlNodeType.Element, "StackedAreaRow", null);
            ParentNode.AppendChild(rowNode);
            if (DbConnection != null)
            {
                // The connection name is written but not read back; the XmlNode constructor takes
                // the connection from its caller.
                rowNode.Attributes.Append(Doc.CreateAttribute("DbConnection")).Value = DbConnection.Name;
            }
            rowNode.Attributes.Append(Doc.CreateAttribute("Name")).Value = Name;
            rowNode.Attributes.Append(Doc.CreateAttribute("RowType")).Value = RowType;
            rowNode.Attributes.Append(Doc.CreateAttribute("Enabled")).Value = Enabled.ToString();
            rowNode.Attributes.Append(Doc.CreateAttribute("Expanded")).Value = Expanded.ToString();
            rowNode.Attributes.Append(Doc.CreateAttribute("PaintSubItems")).Value = PaintSubItems.ToString();
            rowNode.Attributes.Append(Doc.CreateAttribute("PaintStatusIcon")).Value = PaintStatusIcon.ToString();
            rowNode.Attributes.Append(Doc.CreateAttribute("DisplayHeight")).Value = DisplayHeight.ToString();
            rowNode.Attributes.Append(Doc.CreateAttribute("SortSeriesInSummary")).Value = SortSeriesInSummary.ToString();

            XmlNode keyNode = Doc.CreateNode(XmlNodeType.Element, "Key", null);
            rowNode.AppendChild(keyNode);
            Key.SaveToXml(Doc, keyNode);
            if (ParentKey != null)
            {
                XmlNode parentKeyNode = Doc.CreateNode(XmlNodeType.Element, "ParentKey", null);
                rowNode.AppendChild(parentKeyNode);
                ParentKey.SaveToXml(Doc, parentKeyNode);
            }
            // Legend, items and child rows are appended in that order after Key and ParentKey, and
            // the constructor accepts them in any order.
            Legend?.SaveToXml(Doc, rowNode);
            if (Items != null)
            {
                foreach (Item item in Items.Values)
                {
                    item.SaveToXml(Doc, rowNode);
                }
            }
            if (Children != null)
            {
                foreach (Row child in Children.Values)
                {
                    child.SaveToXml(Doc, rowNode);
                }
            }
            return rowNode;
        }

        public StackedAreaRow(XmlNode Node, DatabaseConnection DbConnection, Row ParentRow)
        {
            if (Node.Name != "StackedAreaRow")
            {
                throw new XmlException(string.Format("Expected StackedAreaRow, read {0}", Node.Name));
            }
            this.DbConnection = DbConnection;
            Parent = ParentRow;
            // ParentKey comes from the parent row first and is replaced if the node has its own
            // ParentKey element.
            ParentKey = ParentRow != null ? ParentRow.Key : null;
            // Every attribute read here is required, and a missing one makes the read fail.
            Name = Node.Attributes["Name"].Value;
            RowType = Node.Attributes["RowType"].Value;
            Enabled = bool.Parse(Node.Attributes["Enabled"].Value);
            Expanded = bool.Parse(Node.Attributes["Expanded"].Value);
            PaintSubItems = bool.Parse(Node.Attributes["PaintSubItems"].Value);
            PaintStatusIcon = bool.Parse(Node.Attributes["PaintStatusIcon"].Value);
            DisplayHeight = int.Parse(Node.Attributes["DisplayHeight"].Value);
            SortSeriesInSummary = bool.Parse(Node.Attributes["SortSeriesInSummary"].Value);
            foreach (XmlNode child in Node.ChildNodes)
            {
                Item item = null;
                // Any child element other than those handled below throws, so the node may hold
                // only Legend, Key, ParentKey, items and child rows.
                if (child.Name == "Legend")
                {
                    Legend = new Legend(child);
                }
                else if (child.Name == "Key")
                {
                    if (child.ChildNodes != null && child.ChildNodes.Count == 1)
                    {
                        Key = new XmlKey(child.ChildNodes[0]);
                    }
                    else
                    {
                        throw new XmlException("Malformed Key");
                    }
                }
                else if (child.Name == "ParentKey")
                {
                    if (child.ChildNodes != null && child.ChildNodes.Count == 1)
                    {
                        ParentKey = new XmlKey(child.ChildNodes[0]);
                    }
                    else
                    {
                        throw new XmlException("Malformed ParentKey");
                    }
                }
                else if (child.Name == "StackedAreaItem")
                {
                    item = new StackedAreaItem(child, this);
                }
                else if (child.Name == "StackedAreaRow" || child.Name == "MirrorStackedAreaRow")
                {
                    // Child rows, as SaveToXml writes them.
                    Row childRow = child.Name == "StackedAreaRow" ? (Row)new StackedAreaRow(child, DbConnection, this) : new MirrorStackedAreaRow(child, DbConnection, this);
                    // Children are keyed by the child's own Key, read from its Key element.
                    Children.Add(childRow.Key, childRow);
                }
                else
                {
                    throw new XmlException(string.Format("Did not expect {0} under StackedAreaRow", child.Name));
                }
                if (item != null)
                {
                    // Items are keyed by the text of their End value.
                    Items.Add(item.End.ToString(), item);
                }
            }
        }
    }
}
