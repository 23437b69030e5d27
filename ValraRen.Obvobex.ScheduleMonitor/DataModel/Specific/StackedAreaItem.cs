/*
 * Represents one time slot of a stacked area chart: named series values painted as a column of
 * coloured bands stacked up from the bottom of the row image. PaintSchedule turns the slot's start
 * and end into a horizontal position and width for the current frame and scales each value by the
 * legend range. It also records each band's vertical span, so GetSubKeyAtLocation can later map a
 * mouse Y back to a series name. GetRtfDetails and StatusSummary format the same values as a
 * colour-keyed RTF table and a two-line text summary. SaveToXml and the XML constructor round-trip
 * the item.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Drawing;

using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class StackedAreaItem : Item
    {

        #region Public fields

        /// <summary>
        /// Maps series name to value. Enumeration order is the stacking order from the bottom and
        /// the order of every listing below.
        /// </summary>
        public IDictionary<string, double> Values = new QuickSortedList<string, double>();

        #endregion

        #region Public properties (!READ ONLY!)

        /// <summary>
        /// Sum of all series values, that is, the height of the full stack in value units; values
        /// 3, 5 and 2 give 10, and no values give 0.
        /// </summary>
        public double DynamicMaxValue
        {
            get
            {
                double Sum = 0;
                foreach (double Value in Values.Values)
                {
                    Sum += Value;
                }
                return Sum;
            }
        }

        #endregion

        #region Constructor

        public StackedAreaItem()
        {

        }

        #endregion

        #region Public functions

        /// <summary>
        /// Supplies the scale and series colours; PaintSchedule draws nothing without it.
        /// </summary>
        public Legend Legend;
        /// <summary>
        /// Holds the top Y, bottom Y and series name of each band drawn by the last PaintSchedule
        /// call, lowest band first.
        /// </summary>
        private List<Tuple<float, float, string>> _LastDisplayItemsLocations;

        /// <summary>
        /// Draws this slot's stacked bands and registers the whole column as one reactive region. A
        /// missing legend or series map, or a MinValue not below MaxValue, returns before anything
        /// is drawn or registered.
        /// </summary>
        public override void PaintSchedule(ReactiveImage ReactiveImage, DrawingContext DrawingContext, bool IsPaintingForParent)
        {
            // Cleared first, so a skipped paint leaves no stale hit areas for GetSubKeyAtLocation.
            _LastDisplayItemsLocations = new List<Tuple<float, float, string>>();

            if (Values == null || Legend == null || Legend.Series == null || Legend.MinValue >= Legend.MaxValue)
            {
                return;
            }

            long FrameSeconds;
            DateTime FrameStart;
            DateTime RefDate;
            switch (DrawingContext.ScheduleType)
            {
                // History folds every day onto today: the frame runs from today's midnight to the
                // next midnight.
                case ScheduleType.History:
                    FrameStart = DateTime.Today;
                    DateTime LeftDateTime = FrameStart.AddDays(1);

                    // One day plus 1 ms truncates to 86400 seconds.
                    FrameSeconds = (long)(LeftDateTime.AddMilliseconds(1) - FrameStart).TotalSeconds;
                    LeftDateTime = Start;
                    // Moves Start forward by whole days to the same time of day today. A Start
                    // yesterday at 14:00 becomes today at 14:00, which gives X = 50400 / 86400 of
                    // the width, about 58%.
                    RefDate = LeftDateTime.AddDays((DateTime.Today - Start.Date).Days);
                    break;
                default:
                    FrameStart = DrawingContext.FrameStartDate;
                    DateTime FrameEnd = DrawingContext.FrameEndDate;

                    FrameSeconds = DrawingContext.FrameTotalSeconds;
                    RefDate = Start;
                    break;
            }

            float X, W, Y;
            // X is the offset from the frame start and W the slot length, both scaled from seconds
            // to pixels. W is held to at least 1 px so very short slots stay visible.
            X = (float)((RefDate - FrameStart).TotalSeconds) * (float)ReactiveImage.Width / FrameSeconds;
            W = (float)Math.Max(1, (End - Start).TotalSeconds * ReactiveImage.Width / FrameSeconds);
            Y = ReactiveImage.Height;

            foreach (KeyValuePair<string, double> Pair in Values)
            {
                if (!Legend.Series.TryGetValue(Pair.Key, out LegendSeriesColor Color))
                {
                    Color = new LegendSeriesSolidColor(System.Drawing.Color.Black);
                }

                // Each band's height is its value over the legend range. With Height 100 and a
                // range of 0 to 50, values 10 and 20 give bands from Y 80 to 100 and from 40 to
                // 80.
                float H = (float)((Pair.Value) * ReactiveImage.Height / (Legend.MaxValue - Legend.MinValue));

                // Bands under a tenth of a pixel are neither drawn nor recorded, but Y still moves
                // by H below.
                if (W > 0.1 && H > 0.1)
                {
                    using (var BandBrush = new SolidBrush(Color.GetColor(Pair.Value)))
                        ReactiveImage.Graphics.FillRectangle(BandBrush, new RectangleF(X, Y - H, W, H));
                    _LastDisplayItemsLocations.Add(new Tuple<float, float, string>(Y - H, Y, Pair.Key));
                }

                Y -= H;
            }

            // The region spans the full image height, with X and W truncated to whole pixels.
            ReactiveImage.ReactiveMap.Register((int)X, 0, (int)W, ReactiveImage.Height, GetScheduleReactiveItem(DrawingContext));
        }

        /// <summary>
        /// Returns the series whose band, as recorded by the last paint, spans the given Y, or null
        /// when none does or nothing has been painted. Only Y is compared and both edges count, so
        /// on a shared edge the lower band, recorded first, wins.
        /// </summary>
        public string GetSubKeyAtLocation(Point MousePictureBoxLocation)
        {
            if (_LastDisplayItemsLocations != null)
            {
                foreach (Tuple<float, float, string> Item in _LastDisplayItemsLocations)
                {
                    if (MousePictureBoxLocation.Y <= Item.Item2 && MousePictureBoxLocation.Y >= Item.Item1)
                    {
                        return Item.Item3;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Builds an RTF table with one line per series: a swatch in the series colour, the name,
        /// the right-aligned value and the unit. The line whose key equals ItemSubKey is bold and
        /// gets a second swatch at its end.
        /// </summary>
        public override string GetRtfDetails(string ItemSubKey)
        {
            System.Text.StringBuilder Result = new System.Text.StringBuilder();

            Result.Append(@"{\rtf1\ansi\ansicpg1252\deff0\deflang1036{\fonttbl{\f0\fnil\fcharset0 Consolas;}}{\colortbl;");

            int Width = 0;
            double MaxValue = 0;
            // Each series adds one colour table entry in order. Entry 0 is the empty one right
            // after the colour table keyword, so the nth series is colour n for its row's
            // highlight swatch, while highlight 0 turns it off.
            foreach (KeyValuePair<String, double> Value in Values)
            {
                // Width becomes the longest series name and MaxValue the largest value seen (never
                // below 0), used to pad the columns.
                Width = Math.Max(Width, Value.Key.Length);
                MaxValue = Math.Max(MaxValue, Value.Value);
                if (Legend == null || Legend.Series == null || !Legend.Series.TryGetValue(Value.Key, out LegendSeriesColor Color))
                {
                    Color = new LegendSeriesSolidColor(System.Drawing.Color.Black);
                }
                System.Drawing.Color C = Color.GetColor(Value.Value);
                Result.AppendFormat(@"\red{0}\green{1}\blue{2};",
                        C.R,
                        C.G,
                        C.B);
            }
            // Without a legend the values are shown as plain text, so the widest of those is used.
            int ValueWidth = Legend == null ? Values.Values.Select(v => v.ToString().Length).DefaultIfEmpty().Max() : Legend.FormatDouble(MaxValue).Length;

            Result.Append(@"}{\*\generator Msftedit 5.41.21.2510;}\viewkind4\uc1\pard\sa200\sl276\slmult1\lang12\f0\fs16 ");

            // A legend name is printed as a title, underlined with the same number of dashes.
            if (Legend != null && !string.IsNullOrEmpty(Legend.Name))
            {
                Result.AppendFormat(@"{0}\line {1}\line", Legend.Name, new string('-', Legend.Name.Length));
            }

            int n = 0;
            foreach (KeyValuePair<String, double> Row in Values)
            {
                bool HighLight = ItemSubKey == Row.Key;
                n++;
                string Value = Legend == null ? Row.Value.ToString() : Legend.FormatDouble(Row.Value);
                // Placeholders 2 and 3 pad after the colon to the name width plus one, then to the
                // value width plus one, so names align left and values right. With a name width of
                // 4, the name A gets 4 spaces after its colon before the value padding.
                Result.AppendFormat(@"\highlight{0}    \highlight0  {6}{1}:{2}{3}{4} {5}{7}{8}\line"
                    , n
                    , Row.Key
                    , new string(' ', Width + 1 - Row.Key.Length)
                    , new string(' ', ValueWidth + 1 - Value.Length)
                    , Value
                    , Legend != null && !string.IsNullOrEmpty(Legend.Unit) ? Legend.Unit : string.Empty
                    , HighLight ? @"\b " : string.Empty
                    , HighLight ? @"\b0" : string.Empty
                    , HighLight ? $@"  \highlight{n}    \highlight0" : string.Empty);
            }
            Result.Append(@"\par }");
            return Result.ToString();
        }

        /// <summary>
        /// Lists every series as name, value and unit, breaking the line before the entry at index
        /// n / 2 and separating the rest with commas. An item with no values falls back to the base
        /// summary.
        /// </summary>
        public override string StatusSummary
        {
            get
            {
                if (Values != null && Values.Count > 0)
                {
                    int n = Values.Count;
                    int i = 0;
                    System.Text.StringBuilder Res = new System.Text.StringBuilder();
                    List<KeyValuePair<string, double>> SortedList = new List<KeyValuePair<string, double>>();
                    // When the owning StackedAreaRow asks for sorted series, keys are grouped by
                    // ascending value and each is inserted at the front, which gives descending
                    // order with equal values reversed. A 3, B 7, C 3 becomes B, C, A and prints
                    // as B: 7, a line break, then C: 3, A: 3.
                    if (Row is StackedAreaRow && ((StackedAreaRow)Row).SortSeriesInSummary)
                    {
                        SortedList<double, List<string>> SortedValues = new SortedList<double, List<string>>();
                        foreach (KeyValuePair<string, double> Value in Values)
                        {
                            if (!SortedValues.TryGetValue(Value.Value, out List<string> InnerList))
                            {
                                InnerList = new List<string>();
                                SortedValues.Add(Value.Value, InnerList);
                            }
                            InnerList.Add(Value.Key);
                        }
                        foreach (KeyValuePair<double, List<string>> InnerValue in SortedValues)
                        {
                            foreach (string Key in InnerValue.Value)
                            {
                                SortedList.Insert(0, new KeyValuePair<string, double>(Key, InnerValue.Key));
                            }
                        }
                    }
                    else
                    {
                        foreach (KeyValuePair<string, double> Value in Values)
                        {
                            SortedList.Add(Value);
                        }
                    }
                    foreach (KeyValuePair<string, double> Value in SortedList)
                    {
                        if (i > 0)
                        {
                            if (i == n / 2)
                            {
                                Res.AppendLine();
                            }
                            else
                            {
                                Res.Append(", ");
                            }
                        }
                        Res.AppendFormat("{0}: {1}{2}", Value.Key, Legend == null ? Value.Value.ToString() : Legend.FormatDouble(Value.Value), Legend != null && !string.IsNullOrEmpty(Legend.Unit) ? " " + Legend.Unit : string.Empty);
                        i++;
                    }
                    return Res.ToString();
                }
                else
                {
                    return base.StatusSummary;
                }
            }
        }

        #endregion

        #region Xml Serializers
        /// <summary>
        /// Writes the item as a StackedAreaItem element under ParentNode and returns it. Start and
        /// End use a fixed invariant millisecond format that the XML constructor parses exactly.
        /// Optional texts are written only when not null, and the colour override only when not
        /// Transparent. Series values become V elements, with the name in S and the value in V.
        /// </summary>
        public override XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
        {
            XmlNode ItemNode = Doc.CreateNode(XmlNodeType.Element, "StackedAreaItem", null);
            ParentNode.AppendChild(ItemNode);
            ItemNode.Attributes.Append(Doc.CreateAttribute("Id")).Value = Id.ToString();
            ItemNode.Attributes.Append(Doc.CreateAttribute("Start")).Value = Start.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            ItemNode.Attributes.Append(Doc.CreateAttribute("End")).Value = End.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            ItemNode.Attributes.Append(Doc.CreateAttribute("Duration")).Value = Duration.ToString();
            ItemNode.Attributes.Append(Doc.CreateAttribute("RunStatus")).Value = RunStatus.ToString();
            if (SubSystem != null)
            {
                ItemNode.Attributes.Append(Doc.CreateAttribute("SubSystem")).Value = SubSystem;
            }
            if (Command != null)
            {
                ItemNode.Attributes.Append(Doc.CreateAttribute("Command")).Value = Command;
            }
            if (SsisFolder != null)
            {
                ItemNode.Attributes.Append(Doc.CreateAttribute("SsisFolder")).Value = SsisFolder;
            }
            if (SsisProject != null)
            {
                ItemNode.Attributes.Append(Doc.CreateAttribute("SsisProject")).Value = SsisProject;
            }
            if (SsisPackage != null)
            {
                ItemNode.Attributes.Append(Doc.CreateAttribute("SsisPackage")).Value = SsisPackage;
            }
            if (SsisServer != null)
            {
                ItemNode.Attributes.Append(Doc.CreateAttribute("SsisServer")).Value = SsisServer;
            }
            if (ScheduleColorOverride != Color.Transparent)
            {
                ItemNode.Attributes.Append(Doc.CreateAttribute("ScheduleColorOverride")).Value = System.Drawing.ColorTranslator.ToHtml(ScheduleColorOverride);
            }
            // MessageStack
            if (Messages != null)
            {
                XmlNode MessagesNode = Doc.CreateNode(XmlNodeType.Element, "Messages", null);
                ItemNode.AppendChild(MessagesNode);
                foreach (Message Message in Messages)
                {
                    Message.SaveToXml(Doc, MessagesNode);
                }
            }

            if (Values != null)
            {
                XmlNode SeriesNode = Doc.CreateNode(XmlNodeType.Element, "Values", null);
                ItemNode.AppendChild(SeriesNode);
                foreach (KeyValuePair<string, double> Serie in Values)
                {
                    XmlNode SerieNode = Doc.CreateNode(XmlNodeType.Element, "V", null);
                    SeriesNode.AppendChild(SerieNode);
                    SerieNode.Attributes.Append(Doc.CreateAttribute("S")).Value = Serie.Key;
                    SerieNode.Attributes.Append(Doc.CreateAttribute("V")).Value = Serie.Value.ToString();
                }
            }

            return ItemNode;
        }

        /// <summary>
        /// Rebuilds an item in the SaveToXml layout, taking the row and its legend from ParentRow;
        /// a null ParentRow leaves Legend null, so the item paints nothing. Id, Start, End,
        /// Duration and RunStatus are required. Absent optional texts become null and an absent
        /// colour becomes Transparent. Only Messages and Values children are accepted.
        /// </summary>
        public StackedAreaItem(XmlNode Node, StackedAreaRow ParentRow)
        {
            if (Node.Name != "StackedAreaItem")
            {
                throw new XmlException(string.Format("Expected StackedAreaItem, read {0}", Node.Name));
            }

            Row = ParentRow;
            Legend = ParentRow != null ? ParentRow.Legend : null;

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
            ScheduleColorOverride = Node.Attributes["ScheduleColorOverride"] == null ? Color.Transparent : System.Drawing.ColorTranslator.FromHtml(Node.Attributes["ScheduleColorOverride"].Value);

            foreach (XmlNode ChildNode in Node.ChildNodes)
            {
                if (ChildNode.Name == "Messages")
                {
                    // Each Messages element starts a new list that may hold only Message children.
                    Messages = new List<Message>();
                    foreach (XmlNode MessageNode in ChildNode.ChildNodes)
                    {
                        if (MessageNode.Name == "Message")
                        {
                            Messages.Add(new Message(MessageNode));
                            continue;
                        }
                        else
                        {
                            throw new XmlException(string.Format("Did not expect {0} under Messages", MessageNode.Name));
                        }
                    }
                    continue;
                }
                else if (ChildNode.Name == "Values")
                {
                    foreach (XmlNode ValueNode in ChildNode.ChildNodes)
                    {
                        if (ValueNode.Name == "V")
                        {
                            // Series values are added in document order, which becomes their
                            // stacking order.
                            Values.Add(ValueNode.Attributes["S"].Value, double.Parse(ValueNode.Attributes["V"].Value));
                            continue;
                        }
                        else
                        {
                            throw new XmlException(string.Format("Did not expect {0} under Values", ValueNode.Name));
                        }
                    }
                    continue;
                }
                // Reached only for names that match neither branch, since both branches end with
                // continue.
                throw new XmlException(string.Format("Did not expect {0} under StackedAreaItem", ChildNode.Name));
            }
        }
        #endregion
    }
}
