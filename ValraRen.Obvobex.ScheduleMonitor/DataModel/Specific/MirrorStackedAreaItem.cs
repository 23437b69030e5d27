/*
 * Holds two sets of named values for one schedule item and draws them as two stacks of colored
 * bands: one grows up from the middle of the image and the other grows down. PaintSchedule works
 * out the horizontal position from the frame and paints the bands. It also records each band's
 * vertical span in _LastDisplayItemsLocations, which GetSubKeyAtLocation later reads to find the
 * key under the mouse. GetRtfDetails can take that key to bold its row. StatusSummary gives the
 * values as plain text, and SaveToXml and the XML constructor write and read the same element
 * layout. The legends are never stored in the XML; the constructor takes them from the parent row.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Text;
using System.Xml;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    /// <summary>
    /// The dictionaries below are created empty, so an item built by either constructor starts with
    /// no values rather than null.
    /// </summary>
    public class MirrorStackedAreaItem : Item
    {
        /// <summary>
        /// Maps a series name to its value. The order in which the dictionary enumerates its pairs
        /// sets the stacking order from the middle outward, the color-table order and the order of
        /// the text rows.
        /// </summary>
        public IDictionary<string, double> ValuesOverWater = new Dictionary<string, double>();
        public IDictionary<string, double> ValuesUnderWater = new Dictionary<string, double>();
        /// <summary>
        /// Supplies the color for each key, the scale (MaxValue minus MinValue), the number
        /// formatting, the unit and the title. Without it, the stack on that side is not painted.
        /// </summary>
        public Legend LegendOverWater;
        public Legend LegendUnderWater;
        /// <summary>
        /// Sum of all values on this side, which is the top of the stack in legend units. It is 0
        /// when the dictionary is empty, and negative values lower it.
        /// </summary>
        public double DynamicMaxValueOverWater { get { double m = 0; foreach (double d in ValuesOverWater.Values) m += d; return m; } }
        public double DynamicMaxValueUnderWater { get { double m = 0; foreach (double d in ValuesUnderWater.Values) m += d; return m; } }

        /// <summary>
        /// One tuple per painted band, holding the top Y, the bottom Y and the key, in image
        /// pixels. It stays null until the first paint.
        /// </summary>
        private List<Tuple<float, float, string>> _LastDisplayItemsLocations;

        public override void PaintSchedule(ReactiveImage ReactiveImage, DrawingContext DrawingContext, bool IsPaintingForParent)
        {
            // Rebuilt on every paint so that hit tests never match bands from an earlier layout.
            _LastDisplayItemsLocations = new List<Tuple<float, float, string>>();
            
            long FrameTotalSeconds;
            DateTime FrameStartDate, FrameEndDate, ItemStartNormalizedToFunctionalStartDate;
            switch (DrawingContext.ScheduleType)
            {
                // History maps the item's time of day onto today. For example, a Start three days
                // ago at 14:30 becomes today at 14:30. The frame is one day: 86400.001 seconds
                // truncated by the long cast gives 86400.
                case ScheduleType.History:
                    FrameStartDate = DateTime.Today;
                    FrameEndDate = DateTime.Today.AddDays(1);
                    FrameTotalSeconds = (long)(FrameEndDate.AddMilliseconds(1) - FrameStartDate).TotalSeconds;
                    ItemStartNormalizedToFunctionalStartDate = Start.AddDays((DateTime.Today - Start.Date).Days);
                    break;
                default:
                    FrameStartDate = DrawingContext.FrameStartDate;
                    FrameEndDate = DrawingContext.FrameEndDate;
                    FrameTotalSeconds = DrawingContext.FrameTotalSeconds;
                   ItemStartNormalizedToFunctionalStartDate = Start;
                    break;
            }
            
            // Pixel offset of the item in the frame. For example, with an image 1440 wide, a 86400
            // s frame and a start at 06:00: 21600 * 1440 / 86400 = 360.
            float PaintingStart = (float)(ItemStartNormalizedToFunctionalStartDate - FrameStartDate).TotalSeconds * ReactiveImage.Width / FrameTotalSeconds;
            // The width uses the real Start and End, so normalizing for History moves the band
            // without changing its width. A 30 s item gives 0.5 px, which is raised to 1.
            float PaintingWidth = (float)Math.Max(1, (End - Start).TotalSeconds * ReactiveImage.Width / FrameTotalSeconds);

            // The stack is drawn only when its legend has series and a positive range, which also
            // keeps the division below from being by zero or a negative number.
            if (ValuesOverWater != null && LegendOverWater != null && LegendOverWater.Series != null && LegendOverWater.MinValue < LegendOverWater.MaxValue)
            {
                float Bottom = ReactiveImage.Height / 2;
                foreach (KeyValuePair<string,double> KVP in ValuesOverWater)
                {
                    LegendSeriesColor LegendSeriesColor;
                    if (!LegendOverWater.Series.TryGetValue(KVP.Key, out LegendSeriesColor)) LegendSeriesColor = new LegendSeriesSolidColor(Color.Black);
                    // The value itself, not its offset from MinValue, is scaled so that the
                    // legend's range fills half the image. For example, with Height 200, range 50
                    // and value 10: 10 * 100 / 50 = 20 px.
                    float PaintingHeight = (float)(KVP.Value * ReactiveImage.Height / 2 / (LegendOverWater.MaxValue - LegendOverWater.MinValue));
                    // Bands of 0.1 px or less, including negative ones, are neither painted nor
                    // recorded. The baseline still moves by their height, so a negative value
                    // shifts the later bands back down.
                    if (PaintingWidth > 0.1 && PaintingHeight > 0.1)
                    {
                        using (var BandBrush = new SolidBrush(LegendSeriesColor.GetColor(KVP.Value)))
                            ReactiveImage.Graphics.FillRectangle(BandBrush, new RectangleF(PaintingStart, Bottom - PaintingHeight, PaintingWidth, PaintingHeight));
                        // Stored as top then bottom, the order GetSubKeyAtLocation compares
                        // against.
                        _LastDisplayItemsLocations.Add(new Tuple<float, float, string>(Bottom - PaintingHeight, Bottom, KVP.Key));
                    }
                    Bottom -= PaintingHeight;
                }
            }

            if (ValuesUnderWater != null && LegendUnderWater != null && LegendUnderWater.Series != null && LegendUnderWater.MinValue < LegendUnderWater.MaxValue)
            {
                // Mirror of the over-water stack: it starts at the middle and grows downward, with
                // Top moving down after each band.
                float Top = ReactiveImage.Height / 2;
                foreach (KeyValuePair<string, double> KVP in ValuesUnderWater)
                {
                    LegendSeriesColor LegendSeriesColor;
                    if (!LegendUnderWater.Series.TryGetValue(KVP.Key, out LegendSeriesColor)) LegendSeriesColor = new LegendSeriesSolidColor(Color.Black);
                    float PaintingHeight = (float)(KVP.Value * ReactiveImage.Height / 2 / (LegendUnderWater.MaxValue - LegendUnderWater.MinValue));
                    if (PaintingWidth > 0.1 && PaintingHeight > 0.1)
                    {
                        using (var BandBrush = new SolidBrush(LegendSeriesColor.GetColor(KVP.Value)))
                            ReactiveImage.Graphics.FillRectangle(BandBrush, new RectangleF(PaintingStart, Top, PaintingWidth, PaintingHeight));
                        // Recorded as top then bottom, like the upper stack, so one hit test
                        // serves both sides.
                        _LastDisplayItemsLocations.Add(new Tuple<float, float, string>(Top, Top + PaintingHeight, KVP.Key));
                    }
                    Top += PaintingHeight;
                }
            }

            // The whole column, at full height, is registered as one reactive region even when no
            // band was painted. Which key lies under the pointer is left to GetSubKeyAtLocation.
            ReactiveImage.ReactiveMap.Register((int)PaintingStart, 0, (int)PaintingWidth, ReactiveImage.Height, GetScheduleReactiveItem(DrawingContext));
        }

        /// <summary>
        /// Builds an RTF document that lists every key with a color swatch, an aligned value and
        /// the unit. The color table has one entry per key, upper stack first. Because the table
        /// opens with an empty entry, the Nth key overall maps to \highlightN.
        /// </summary>
        public override string GetRtfDetails(string ItemSubKey)
        {
            StringBuilder ret = new StringBuilder();
            ret.Append("{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang1036{\\fonttbl{\\f0\\fnil\\fcharset0 Consolas;}}{\\colortbl;");
            // The longest key and the largest value across both stacks set the column widths for
            // alignment.
            int KeyMaxLength = 0;
            double ValuesMax = 0;
            foreach (KeyValuePair<string, double> KVP in ValuesOverWater)
            {
                KeyMaxLength = Math.Max(KeyMaxLength, KVP.Key.Length);
                ValuesMax = Math.Max(ValuesMax, KVP.Value);
                LegendSeriesColor LegendSeriesColor;
                // A key with no legend, no series or no entry in the series falls back to black,
                // the same fallback PaintSchedule uses.
                if (LegendOverWater == null || LegendOverWater.Series == null || !LegendOverWater.Series.TryGetValue(KVP.Key, out LegendSeriesColor)) LegendSeriesColor = new LegendSeriesSolidColor(Color.Black);
                Color color = LegendSeriesColor.GetColor(KVP.Value);
                ret.AppendFormat("\\red{0}\\green{1}\\blue{2};", color.R, color.G, color.B);
            }
            foreach (KeyValuePair<string, double> KVP in ValuesUnderWater)
            {
                KeyMaxLength = Math.Max(KeyMaxLength, KVP.Key.Length);
                ValuesMax = Math.Max(ValuesMax, KVP.Value);
                LegendSeriesColor LegendSeriesColor;
                if (LegendUnderWater == null || LegendUnderWater.Series == null || !LegendUnderWater.Series.TryGetValue(KVP.Key, out LegendSeriesColor)) LegendSeriesColor = new LegendSeriesSolidColor(Color.Black);
                Color color = LegendSeriesColor.GetColor(KVP.Value);
                ret.AppendFormat("\\red{0}\\green{1}\\blue{2};", color.R, color.G, color.B);
            }

            // Width of the widest formatted value, used to right-align the numbers. ValuesMax is
            // the largest value across both stacks and is formatted with each legend; a stack
            // without a legend shows its values as plain text, so the widest of those is used.
            int ValuesMaxLength = Math.Max(LegendOverWater == null ? ValuesOverWater.Values.Select(v => v.ToString().Length).DefaultIfEmpty().Max() : LegendOverWater.FormatDouble(ValuesMax).Length, LegendUnderWater == null ? ValuesUnderWater.Values.Select(v => v.ToString().Length).DefaultIfEmpty().Max() : LegendUnderWater.FormatDouble(ValuesMax).Length);

            int ItemIndex = 0;
            // Closes the color table and sets a small monospaced font, so that space padding lines
            // up the columns.
            ret.Append("}{\\*\\generator Msftedit 5.41.21.2510;}\\viewkind4\\uc1\\pard\\sa200\\sl276\\slmult1\\lang12\\f0\\fs16 ");
            // The title is underlined with as many dashes as it has characters.
            if (LegendOverWater != null && !string.IsNullOrEmpty(LegendOverWater.Name)) ret.AppendFormat(@"{0}\line {1}\line", LegendOverWater.Name, new string('-', LegendOverWater.Name.Length));
            foreach (KeyValuePair<string, double> KVP in ValuesOverWater)
            {
                // The key passed in, usually from GetSubKeyAtLocation, marks its row bold and adds
                // a second swatch after the unit.
                bool IsHighlighted = ItemSubKey == KVP.Key;
                // The count carries on into the under-water loop, so those rows use the color
                // entries that follow the over-water ones.
                ItemIndex++;
                string value = LegendOverWater == null ? KVP.Value.ToString() : LegendOverWater.FormatDouble(KVP.Value);
                // Each row is a swatch, the key and a colon, padding up to the longest key plus
                // one, then the value right-aligned to ValuesMaxLength. For example, key "CPU"
                // with KeyMaxLength 6 gets 4 spaces.
                ret.AppendFormat("\\highlight{0}    \\highlight0  {6}{1}:{2}{3}{4} {5}{7}{8}\\line", ItemIndex, KVP.Key, new string(' ', 1 + KeyMaxLength - KVP.Key.Length), new string(' ', 1 + ValuesMaxLength - value.Length), value, LegendOverWater != null && !string.IsNullOrEmpty(LegendOverWater.Unit) ? LegendOverWater.Unit : string.Empty, IsHighlighted ? @"\b " : string.Empty, IsHighlighted ? @"\b0" : string.Empty, IsHighlighted ? string.Format(@"  \highlight{0}    \highlight0", ItemIndex) : string.Empty);
            }
            ret.Append(@"\line ");
            // The lower title is preceded by an extra line break, which separates it from the
            // upper list.
            if (LegendUnderWater != null && !string.IsNullOrEmpty(LegendUnderWater.Name)) ret.AppendFormat(@"\line {0}\line {1}\line", LegendUnderWater.Name, new string('-', LegendUnderWater.Name.Length));
            foreach (KeyValuePair<string, double> KVP in ValuesUnderWater)
            {
                bool IsHighlighted = ItemSubKey == KVP.Key;
                ItemIndex++;
                string value = LegendUnderWater == null ? KVP.Value.ToString() : LegendUnderWater.FormatDouble(KVP.Value);
                ret.AppendFormat("\\highlight{0}    \\highlight0  {6}{1}:{2}{3}{4} {5}{7}{8}\\line", ItemIndex, KVP.Key, new string(' ', 1 + KeyMaxLength - KVP.Key.Length), new string(' ', 1 + ValuesMaxLength - value.Length), value, LegendUnderWater != null && !string.IsNullOrEmpty(LegendUnderWater.Unit) ? LegendUnderWater.Unit : string.Empty, IsHighlighted ? @"\b " : string.Empty, IsHighlighted ? @"\b0" : string.Empty, IsHighlighted ? string.Format(@"  \highlight{0}    \highlight0", ItemIndex) : string.Empty);
            }
            ret.Append(@"\line ");
            ret.Append(@"\par }");
            return ret.ToString();
        }

        public override string StatusSummary
        {
            get
            {
                // Counts both stacks. Values on a side without a legend are not printed below but
                // are still counted, so the line-break position depends on the total.
                int ItemsCount = (ValuesOverWater == null ? 0 : ValuesOverWater.Count) + (ValuesUnderWater == null ? 0 : ValuesUnderWater.Count);
                // With no values at all, the item falls back to the base summary.
                if (ItemsCount > 0)
                {
                    int ItemIndex = 0;
                    StringBuilder ret = new StringBuilder();
                    if (ValuesOverWater != null && LegendOverWater != null)
                        foreach (KeyValuePair<string, double> KVP in ValuesOverWater)
                        {
                            if (ItemIndex > 0)
                            {
                                // A line break, instead of a comma, goes before the item whose
                                // index is half the count. For example, with 5 items the break
                                // comes before the third (index 2).
                                if (ItemIndex == ItemsCount / 2) ret.AppendLine();
                                else ret.Append(", ");
                            }
                            ret.AppendFormat("{0}: {1}{2}", KVP.Key, LegendOverWater.FormatDouble(KVP.Value), !string.IsNullOrEmpty(LegendOverWater.Unit) ? " " + LegendOverWater.Unit : string.Empty);
                            ItemIndex++;
                        }
                    if (ValuesUnderWater != null && LegendUnderWater != null)
                        foreach (KeyValuePair<string, double> KVP in ValuesUnderWater)
                        {
                            if (ItemIndex > 0)
                            {
                                if (ItemIndex == ItemsCount / 2) ret.AppendLine();
                                else ret.Append(", ");
                            }
                            ret.AppendFormat("{0}: {1}{2}", KVP.Key, LegendUnderWater.FormatDouble(KVP.Value), !string.IsNullOrEmpty(LegendUnderWater.Unit) ? " " + LegendUnderWater.Unit : string.Empty);
                            ItemIndex++;
                        }
                    return ret.ToString();
                }
                else return base.StatusSummary;
            }
        }

        /// <summary>
        /// Returns the key of the first recorded band whose vertical span contains the pointer Y,
        /// with both ends included. X is not checked. A Y on the boundary between two bands returns
        /// the one recorded first. It returns null before any paint or when Y falls in a gap.
        /// </summary>
        public string GetSubKeyAtLocation(Point MousePictureBoxLocation)
        {
            if (_LastDisplayItemsLocations != null)
                foreach (var Bounds in _LastDisplayItemsLocations)
                    if (MousePictureBoxLocation.Y <= Bounds.Item2 && MousePictureBoxLocation.Y >= Bounds.Item1) return Bounds.Item3;
            return null;
        }

        /// <summary>
        /// Leaves the value dictionaries empty and both legends null.
        /// </summary>
        public MirrorStackedAreaItem() { }
        /// <summary>
        /// Appends one MirrorStackedAreaItem element to the parent, with attributes that the XML
        /// constructor reads back. Optional text attributes are omitted when null, and the color
        /// override is omitted when it is Transparent.
        /// </summary>
        public override XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
        {
            XmlNode MirrorStackedAreaItemNode = Doc.CreateNode(XmlNodeType.Element, "MirrorStackedAreaItem", null);
            ParentNode.AppendChild(MirrorStackedAreaItemNode);

            MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("Id")).Value = Id.ToString();
            // Uses the same pattern as ParseExact in the XML constructor, both in the invariant
            // culture, so a file reads back whatever the date separator of the machine.
            MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("Start")).Value = Start.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("End")).Value = End.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            // TimeSpan.ToString output is read back by TimeSpan.Parse in the constructor.
            MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("Duration")).Value = Duration.ToString();
            MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("RunStatus")).Value = RunStatus.ToString();
            if (SubSystem != null) MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("SubSystem")).Value = SubSystem;
            if (Command != null) MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("Command")).Value = Command;
            if (SsisFolder != null) MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("SsisFolder")).Value = SsisFolder;
            if (SsisProject != null) MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("SsisProject")).Value = SsisProject;
            if (SsisPackage != null) MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("SsisPackage")).Value = SsisPackage;
            if (SsisServer != null) MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("SsisServer")).Value = SsisServer;
            // ColorTranslator.ToHtml writes a color name or a #RRGGBB string, and
            // ColorTranslator.FromHtml reads it back.
            if (ScheduleColorOverride != Color.Transparent) MirrorStackedAreaItemNode.Attributes.Append(Doc.CreateAttribute("ScheduleColorOverride")).Value = ColorTranslator.ToHtml(ScheduleColorOverride);

            if (Messages != null)
            {
                XmlNode MessagesNode = Doc.CreateNode(XmlNodeType.Element, "Messages", null);
                MirrorStackedAreaItemNode.AppendChild(MessagesNode);
                foreach (Message Message in Messages) Message.SaveToXml(Doc, MessagesNode);
            }
            // Each value becomes a V element holding the key in S and the number in V.
            if (ValuesOverWater != null)
            {
                XmlNode ValuesOverWaterNode = Doc.CreateNode(XmlNodeType.Element, "ValuesOverWater", null);
                MirrorStackedAreaItemNode.AppendChild(ValuesOverWaterNode);
                foreach (KeyValuePair<string, double> KVP in ValuesOverWater)
                {
                    XmlNode VNode = Doc.CreateNode(XmlNodeType.Element, "V", null);
                    ValuesOverWaterNode.AppendChild(VNode);
                    VNode.Attributes.Append(Doc.CreateAttribute("S")).Value = KVP.Key;
                    // The number uses the current culture both here, with ToString, and in the
                    // constructor, with double.Parse, so it reads back only under a culture with
                    // the same decimal separator.
                    VNode.Attributes.Append(Doc.CreateAttribute("V")).Value = KVP.Value.ToString();
                }
            }
            if (ValuesUnderWater != null)
            {
                XmlNode ValuesUnderWaterNode = Doc.CreateNode(XmlNodeType.Element, "ValuesUnderWater", null);
                MirrorStackedAreaItemNode.AppendChild(ValuesUnderWaterNode);
                foreach (KeyValuePair<string, double> KVP in ValuesUnderWater)
                {
                    XmlNode VNode = Doc.CreateNode(XmlNodeType.Element, "V", null);
                    ValuesUnderWaterNode.AppendChild(VNode);
                    VNode.Attributes.Append(Doc.CreateAttribute("S")).Value = KVP.Key;
                    VNode.Attributes.Append(Doc.CreateAttribute("V")).Value = KVP.Value.ToString();
                }
            }
            return MirrorStackedAreaItemNode;
        }
        /// <summary>
        /// Rebuilds an item from the element that SaveToXml writes. Id, Start, End, Duration and
        /// RunStatus must be present, because a missing one fails on .Value. Every other attribute
        /// is optional.
        /// </summary>
        public MirrorStackedAreaItem(XmlNode Node, MirrorStackedAreaRow ParentRow)
        {
            // Rejects any element other than MirrorStackedAreaItem, so a wrong node fails fast
            // instead of being partly read.
            if (Node.Name != "MirrorStackedAreaItem") throw new XmlException(string.Format("Expected MirrorStackedAreaItem, read {0}", Node.Name));
            Row = ParentRow;
            // The legends come from the parent row. With no row they stay null, and PaintSchedule
            // then draws neither stack.
            LegendOverWater = ParentRow == null ? null : ParentRow.LegendOverWater;
            LegendUnderWater = ParentRow == null ? null : ParentRow.LegendUnderWater;
            Id = long.Parse(Node.Attributes["Id"].Value);
            Start = DateTime.ParseExact(Node.Attributes["Start"].Value, "yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            End = DateTime.ParseExact(Node.Attributes["End"].Value, "yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            Duration = TimeSpan.Parse(Node.Attributes["Duration"].Value);
            RunStatus = (RunStatus)Enum.Parse(typeof(RunStatus), Node.Attributes["RunStatus"].Value);
            SubSystem = Node.Attributes["SubSystem"] == null ? null : Node.Attributes["SubSystem"].Value;
            Command = Node.Attributes["Command"] == null ? null : Node.Attributes["Command"].Value;
            SsisFolder = Node.Attributes["SsisFolder"] == null ? null : Node.Attributes["SsisFolder"].Value;
            SsisProject = Node.Attributes["SsisProject"] == null ? null : Node.Attributes["SsisProject"].Value;
            SsisPackage = Node.Attributes["SsisPackage"] == null ? null : Node.Attributes["SsisPackage"].Value;
            SsisServer = Node.Attributes["SsisServer"] == null ? null : Node.Attributes["SsisServer"].Value;
            // A missing override becomes Transparent, the same value SaveToXml leaves out.
            ScheduleColorOverride = Node.Attributes["ScheduleColorOverride"] == null ? Color.Transparent : ColorTranslator.FromHtml(Node.Attributes["ScheduleColorOverride"].Value);

            // Any child other than the three known ones throws, so an unexpected element is never
            // silently ignored.
            foreach (XmlNode ChildNode in Node.ChildNodes)
            {
                switch (ChildNode.Name)
                {
                    case "Messages":
                        // The message list is replaced, not appended to, and every child of
                        // Messages must be a Message element.
                        Messages = new List<Message>();
                        foreach (XmlNode MessageNode in ChildNode.ChildNodes) if (MessageNode.Name == "Message") Messages.Add(new Message(MessageNode)); else throw new XmlException(string.Format("Did not expect {0} under Messages", MessageNode.Name));
                        break;
                    case "ValuesOverWater":
                        foreach (XmlNode SubSystemNode in ChildNode.ChildNodes)
                            if (SubSystemNode.Name == "V")
                                ValuesOverWater.Add(SubSystemNode.Attributes["S"].Value, double.Parse(SubSystemNode.Attributes["V"].Value));
                            else
                                throw new XmlException(string.Format("Did not expect {0} under ValuesOverWater", SubSystemNode.Name));
                        break;
                    case "ValuesUnderWater":
                        foreach (XmlNode SubSystemNode in ChildNode.ChildNodes)
                            if (SubSystemNode.Name == "V")
                                ValuesUnderWater.Add(SubSystemNode.Attributes["S"].Value, double.Parse(SubSystemNode.Attributes["V"].Value));
                            else
                                throw new XmlException(string.Format("Did not expect {0} under ValuesUnderWater", SubSystemNode.Name));
                        break;
                    default:
                        throw new XmlException(string.Format("Did not expect {0} under MirrorStackedAreaItem", ChildNode.Name));
                }
            }
        }
    }
}
