/*
 * Holds one query memory grant, shown as a bar whose height and colour come from requested memory
 * divided by max server memory. PaintSchedule draws either a full-height bar for aggregated items
 * or a proportional bar with marker lines for max-used and used memory. GetScheduleColor maps the
 * same ratio through GetGradient. DetailsLeft, StatusSummary and ShortStatus format the numbers
 * with FormatInt's space grouping.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;

using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class SqlMemoryGrantItem : Item
    {
        /// <summary>
        /// When true, PaintSchedule draws a full-height bar and skips the ratio bar and marker
        /// lines.
        /// </summary>
        public bool IsAggregated;
        public double QueryCost;
        /// <summary>
        /// Divisor for every ratio in this class; at 0, PaintSchedule draws nothing and ShortStatus
        /// falls back to the base text.
        /// </summary>
        public long MaxServerMemoryInMB;
        public long MemoryGrantMaxUsedMemoryInMB, MemoryGrantRequestedMemoryInMB, MemoryGrantRequireMemoryInMB,
            MemoryGrantUsedMemoryInMB, MemoryGrantIdealMemoryInMB, MemoryGrantGrantedMemoryInMB;

        /// <summary>
        /// Copies the base fields and the memory fields into a new item attached to NewParent
        /// instead of the current row.
        /// </summary>
        public override Item Clone(Row NewParent)
        {
            return new SqlMemoryGrantItem
            {
                DbConnection = DbConnection,
                Start = Start,
                End = End,
                Duration = Duration,
                Command = Command,
                Messages = Messages,
                SsisFolder = SsisFolder,
                SsisPackage = SsisPackage,
                SsisProject = SsisProject,
                SsisServer = SsisServer,
                SubSystem = SubSystem,
                Row = NewParent,
                RunStatus = RunStatus,
                Id = Id,
                IsAggregated = IsAggregated,
                QueryCost = QueryCost,
                MaxServerMemoryInMB = MaxServerMemoryInMB,
                MemoryGrantMaxUsedMemoryInMB = MemoryGrantMaxUsedMemoryInMB,
                MemoryGrantRequestedMemoryInMB = MemoryGrantRequestedMemoryInMB,
                MemoryGrantRequireMemoryInMB = MemoryGrantRequireMemoryInMB,
                MemoryGrantUsedMemoryInMB = MemoryGrantUsedMemoryInMB,
                MemoryGrantIdealMemoryInMB = MemoryGrantIdealMemoryInMB,
                MemoryGrantGrantedMemoryInMB = MemoryGrantGrantedMemoryInMB,
            };
        }

        /// <summary>
        /// Appends a "Memory Grants" block under the base details; QueryCost is cast to long, so
        /// 12.7 shows as 12.
        /// </summary>
        public override string DetailsLeft
        {
            get
            {
                var Text = new StringBuilder();
                Text.AppendLine(base.DetailsLeft).AppendLine();
                Text.Append("Memory Grants");
                Text.AppendLine().Append("-------------");
                Text.AppendLine().AppendFormat("Query Cost:        {0}", FormatInt((long)QueryCost));
                Text.AppendLine().AppendFormat("Max Server Memory: {0} MB", FormatInt(MaxServerMemoryInMB));
                Text.AppendLine().AppendFormat("Grant Request:     {0} MB", FormatInt(MemoryGrantRequestedMemoryInMB));
                Text.AppendLine().AppendFormat("Granted:           {0} MB", FormatInt(MemoryGrantGrantedMemoryInMB));
                Text.AppendLine().AppendFormat("Required:          {0} MB", FormatInt(MemoryGrantRequireMemoryInMB));
                Text.AppendLine().AppendFormat("Max Used:          {0} MB", FormatInt(MemoryGrantMaxUsedMemoryInMB));
                Text.AppendLine().AppendFormat("Used:              {0} MB", FormatInt(MemoryGrantUsedMemoryInMB));
                Text.AppendLine().AppendFormat("Ideal:             {0} MB", FormatInt(MemoryGrantIdealMemoryInMB));
                Text.AppendLine();
                return Text.ToString();
            }
        }

        /// <summary>
        /// Groups digits in threes with spaces, using # digit placeholders, e.g. 12345 gives "12
        /// 345" and 1234567 gives "1 234 567". Values below 1000, negatives included, use plain
        /// ToString.
        /// </summary>
        private string FormatInt(long Value)
        {
            if (Value < 1000)
                return Value.ToString();
            if (Value < 1000000)
                return Value.ToString("# ###");
            if (Value < 1000000000)
                return Value.ToString("# ### ###");
            if (Value < 1000000000000)
                return Value.ToString("# ### ### ###");
            return Value.ToString("# ### ### ### ###");
        }

        /// <summary>
        /// Placeholders are out of order: {0} is requested, {3} max server memory, {1} max used and
        /// {2} used.
        /// </summary>
        public override string StatusSummary
        {
            get
            {
                return string.Format("Requested {0} MB, Max Server Memory {3} MB\nMax Used {1} MB, Used {2} MB",
                    FormatInt(MemoryGrantRequestedMemoryInMB), FormatInt(MemoryGrantMaxUsedMemoryInMB), FormatInt(MemoryGrantUsedMemoryInMB),
                    FormatInt(MaxServerMemoryInMB));
            }
        }

        /// <summary>
        /// Integer percentage that rounds down, e.g. 3000 MB requested of 16000 gives 300000 /
        /// 16000 = 18, shown as "18 %".
        /// </summary>
        public override string ShortStatus
        {
            get
            {
                if (MaxServerMemoryInMB > 0)
                    return string.Format("{0} %", 100L * MemoryGrantRequestedMemoryInMB / MaxServerMemoryInMB);
                else
                    return base.ShortStatus;
            }
        }

        public override void PaintSchedule(ReactiveImage ReactiveImage, DrawingContext DrawingContext, bool IsPaintingForParent)
        {
            // Returning here avoids every division by MaxServerMemoryInMB below, and also skips
            // registering a click area.
            if (MaxServerMemoryInMB == 0)
                return;
            // The ratio is clamped to [0, 1], so a request larger than max server memory fills the
            // row and no more.
            var MemoryRatio = Math.Min(1.0, Math.Max(0.0, (double)MemoryGrantRequestedMemoryInMB / MaxServerMemoryInMB));

            // Holds a span in seconds; History mode folds runs onto today, as in
            // AgentJobRow.PaintSchedule.
            long FrameMilliseconds;
            DateTime FrameStart, RunStart;
            switch (DrawingContext.ScheduleType)
            {
                case ScheduleType.History:
                    FrameStart = DateTime.Today;
                    FrameMilliseconds = (long)((FrameStart.AddDays(1).AddMilliseconds(1) - FrameStart).TotalSeconds);
                    RunStart = Start.AddDays((DateTime.Today - Start.Date).Days);
                    break;
                default:
                    FrameStart = DrawingContext.FrameStartDate;
                    FrameMilliseconds = DrawingContext.FrameTotalSeconds;
                    RunStart = Start;
                    break;
            }

            // Only the seconds are cast to float, so the scaling runs in float; W has a floor of 1
            // px.
            var X = (float)(RunStart - FrameStart).TotalSeconds * ReactiveImage.Width / FrameMilliseconds;
            var W = (float)Math.Max(1, (End - Start).TotalSeconds * ReactiveImage.Width / FrameMilliseconds);

            if (IsAggregated)
            {
                ///green thin bar on the entire height
                if ((W > 0.1) && (ReactiveImage.Height > 2))
                    using (var BarBrush = new SolidBrush(GetScheduleColor()))
                        ReactiveImage.Graphics.FillRectangle(BarBrush, new RectangleF(X, 1, W, ReactiveImage.Height - 2));
            }
            else
            {
                ///color in a gradient from green to red depending on ratio of Requested memory over maximum Server memory
                var Y = (int)(ReactiveImage.Height - ReactiveImage.Height * MemoryRatio);
                // The bar grows up from the bottom, e.g. height 40 and ratio 0.25 give Y = 30 and
                // H = 10.
                var H = (int)(ReactiveImage.Height * MemoryRatio);
                if ((W > 0.1) && (H > 0.1))
                    using (var BarBrush = new SolidBrush(GetScheduleColor()))
                        ReactiveImage.Graphics.FillRectangle(BarBrush, new RectangleF(X, Y, W, H));

                ///draw a line at ratio [Max Used Memory] / [Max Server Memory]
                var MaxUsedRatio = (double)MemoryGrantMaxUsedMemoryInMB / MaxServerMemoryInMB;
                // This ratio is not clamped, so max used above max server memory gives a Y above
                // the top edge.
                var MaxUsedY = (int)(ReactiveImage.Height - ReactiveImage.Height * MaxUsedRatio);
                if (W > 0.1)
                    using (var MaxUsedPen = new Pen(Color.Black))
                        ReactiveImage.Graphics.DrawLine(MaxUsedPen, X, MaxUsedY, X + W, MaxUsedY);

                ///draw a line at ratio [Used Memory] / [Max Server Memory]
                var UsedRatio = (double)MemoryGrantUsedMemoryInMB / MaxServerMemoryInMB;
                // Same mapping for current used memory, drawn in grey so it differs from the black
                // max-used line.
                var UsedY = (int)(ReactiveImage.Height - ReactiveImage.Height * UsedRatio);
                if (W > 0.1)
                    using (var UsedPen = new Pen(Color.Gray))
                        ReactiveImage.Graphics.DrawLine(UsedPen, X, UsedY, X + W, UsedY);

                ///draw horizontal lines at the aggregated ticks levels
                if (Row is StackedAreaRow)
                {
                    // Tick values are used directly as pixel rows for faint separator lines across
                    // this bar's width.
                    var Ticks = (Row as StackedAreaRow).Ticks;
                    if (Ticks != null)
                    {
                        using (var PenRowSeparator = new Pen(Color.FromArgb(64, Color.Black)))
                            foreach (int Tick in Ticks.Values)
                                ReactiveImage.Graphics.DrawLine(PenRowSeparator, X, Tick, X + W, Tick);
                    }
                }
            }
            // The click area spans the full row height whatever the bar's height, so short bars
            // remain easy to click.
            ReactiveImage.ReactiveMap.Register((int)X, 0, (int)W, ReactiveImage.Height, GetScheduleReactiveItem(DrawingContext));
        }

        /// <summary>
        /// The ratio is clamped to [0, 100], and with no max server memory it is 1, which is red.
        /// Below 0.5 the colour is green, and 0.9 and above is red. In between it blends
        /// green→yellow and then yellow→red; e.g. 0.6 is halfway in the first band and gives (169,
        /// 195, 33).
        /// </summary>
        public override Color GetScheduleColor()
        {
            var Ratio = Math.Min(100.0, Math.Max(0.0, MaxServerMemoryInMB > 0 ? 1.0 * MemoryGrantRequestedMemoryInMB / MaxServerMemoryInMB : 1));
            var COLOR_GREEN = Color.FromArgb(93, 219, 39);
            var COLOR_YELLOW = Color.FromArgb(245, 172, 27);
            var COLOR_RED = Color.FromArgb(255, 0, 0);
            const float P1 = 0.5f, P2 = 0.7f, P3 = 0.9f;
            if (Ratio < P1) return COLOR_GREEN;
            if (Ratio < P2) return GetGradient(COLOR_GREEN, COLOR_YELLOW, (Ratio - P1) / (P2 - P1));
            if (Ratio < P3) return GetGradient(COLOR_YELLOW, COLOR_RED, (Ratio - P2) / (P3 - P2));
            return COLOR_RED;
        }

        /// <summary>
        /// Blends each channel linearly from From to To and clamps it to 0–255. A ratio outside [0,
        /// 1] returns the nearer endpoint unchanged, with its own alpha.
        /// </summary>
        public Color GetGradient(Color From, Color To, double Ratio, int Alpha = 255)
        {
            if (Ratio < 0.0)
                return From;
            if (Ratio > 1.0)
                return To;
            return Color.FromArgb(Alpha,
                              Math.Min(255, Math.Max(0, (int)(From.R * (1.0 - Ratio) + To.R * Ratio))),
                              Math.Min(255, Math.Max(0, (int)(From.G * (1.0 - Ratio) + To.G * Ratio))),
                              Math.Min(255, Math.Max(0, (int)(From.B * (1.0 - Ratio) + To.B * Ratio))));
        }
    }
}
