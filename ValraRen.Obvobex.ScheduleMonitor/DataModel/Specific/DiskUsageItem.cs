/*
 * Turns one database file's size sample into a schedule item. It derives used space and an
 * effective maximum size from the file's growth unit, maximum size and free disk space, and maps
 * the ratio of used space to that maximum onto a green, orange and red color and a bar on the
 * schedule image. DetailsLeft, StatusSummary and ShortStatus show the same figures as text.
 * PaintSchedule and GetScheduleColor share the cached ActualUsedRatio, and whichever runs first
 * fills it in. Clone copies every data field but marks the copy as an aggregation.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using System;
using System.Drawing;
using System.Text;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class DiskUsageItem : Item
    {

        /// <summary>
        /// A value of -1 means the ratio has not been computed yet.
        /// </summary>
        private double ActualUsedRatio = -1;

        public DateTime FlashDate;
        public string DatabaseName;
        public string FileName;
        public string FileType;
        public string DiskName;

        public long TotalSizeInMB;
        /// <summary>
        /// UsedInMB is TotalSizeInMB minus this value.
        /// </summary>
        public long AvailableSpaceInMB;

        public string PhysicalName;
        public string GrowthUnits;
        /// <summary>
        /// Null means no size cap, which is shown as "Unlimited" in the details.
        /// </summary>
        public long? MaxFileSizeInMB;
        /// <summary>
        /// Null means the free disk space is unknown, and ActualMaxSizeInMB then falls back to the
        /// current file size.
        /// </summary>
        public long? DiskAvailableInMB;

        /// <summary>
        /// Only Clone sets this to true; PaintSchedule then skips the gray bar that shows file
        /// usage.
        /// </summary>
        private bool IsAggregation = false;


        /// <summary>
        /// ActualUsedRatio is not copied, so the clone computes its own on first use. The clone is
        /// attached to NewParent.
        /// </summary>
        public override Item Clone(Row NewParent)
        {
            return new DiskUsageItem()
            {
                DbConnection = this.DbConnection,
                Start = this.Start,
                End = this.End,
                Duration = this.Duration,
                Command = this.Command,
                Messages = this.Messages,
                SsisFolder = this.SsisFolder,
                SsisPackage = this.SsisPackage,
                SsisProject = this.SsisProject,
                SsisServer = this.SsisServer,
                SubSystem = this.SubSystem,
                Row = NewParent,
                RunStatus = this.RunStatus,
                Id = this.Id,
                FlashDate = this.FlashDate,
                DatabaseName = this.DatabaseName,
                FileName = this.FileName,
                FileType = this.FileType,
                DiskName = this.DiskName,
                TotalSizeInMB = this.TotalSizeInMB,
                AvailableSpaceInMB = this.AvailableSpaceInMB,
                PhysicalName = this.PhysicalName,
                GrowthUnits = this.GrowthUnits,
                MaxFileSizeInMB = this.MaxFileSizeInMB,
                DiskAvailableInMB = this.DiskAvailableInMB,
                IsAggregation = true,
            };
        }

        public override string DetailsLeft
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(base.DetailsLeft);
                sb.AppendLine().AppendFormat("Flash:            {0:yyyy/MM/dd HH:mm:ss}", FlashDate);
                sb.AppendLine().AppendFormat("Database:         {0}", DatabaseName);
                sb.AppendLine().AppendFormat("File Type:        {0}", FileType);
                sb.AppendLine().AppendFormat("File Name:        {0}", FileName);
                sb.AppendLine().AppendFormat("Disk Name:        {0}", DiskName);
                sb.AppendLine().AppendFormat("Physical Name:    {0}", PhysicalName);
                sb.AppendLine();
                sb.AppendLine().AppendFormat("File Total Size:  {0} MB", FormatInt(TotalSizeInMB));
                // The percentages use integer division, so they are truncated; for example, 333 MB
                // used of 1000 MB shows as 33 %.
                if (TotalSizeInMB > 0)
                {
                    sb.AppendLine().AppendFormat("File Used:        {0} MB ({1} %)", FormatInt(UsedInMB), (TotalSizeInMB == 0 ? 0 : ((UsedInMB * 100) / TotalSizeInMB)));
                    sb.AppendLine().AppendFormat("File Available:   {0} MB ({1} %)", FormatInt(AvailableSpaceInMB), (TotalSizeInMB == 0 ? 0 : ((AvailableSpaceInMB * 100) / TotalSizeInMB)));
                }
                sb.AppendLine();
                sb.AppendLine().AppendFormat("Growth Unit:      {0}", GrowthUnits ?? "none");
                if (MaxFileSizeInMB.HasValue)
                {
                    sb.AppendLine().AppendFormat("Max File Size:    {0} MB", FormatInt(MaxFileSizeInMB.Value));
                }
                else
                {
                    sb.AppendLine().Append("Max File Size:    Unlimited");
                }
                if (DiskAvailableInMB.HasValue)
                {
                    sb.AppendLine().AppendFormat("Disk Available:   {0} MB", FormatInt(DiskAvailableInMB.Value));
                }
                else
                {
                    sb.AppendLine().Append("Disk Available:   Unknown");
                }

                sb.AppendLine();
                sb.AppendLine().Append("### Combining Growth Unit, File Available, Max File Size, Disk Available...");
                sb.AppendLine().AppendFormat("Actual Max Size:  {0} MB", FormatInt(ActualMaxSizeInMB));
                // Percentages here are taken against ActualMaxSizeInMB, not against the current
                // file size.
                if (ActualMaxSizeInMB > 0)
                {
                    sb.AppendLine().AppendFormat("Actual Used:      {0} %", (TotalSizeInMB == 0 ? 0 : ((UsedInMB * 100) / ActualMaxSizeInMB)));
                    sb.AppendLine().AppendFormat("Actual Available: {0} %", (TotalSizeInMB == 0 ? 0 : ((AvailableSpaceInMB * 100) / ActualMaxSizeInMB)));
                }

                sb.AppendLine();
                return sb.ToString();
            }
        }

        /// <summary>
        /// Picks a custom format with just enough space-separated groups for the value, so 1234567
        /// becomes "1 234 567" and 1000 becomes "1 000". Values below 1000, negatives included, are
        /// printed plainly.
        /// </summary>
        private string FormatInt(long Value)
        {
            if (Value < 1000)
            {
                return Value.ToString();
            }
            if (Value < 1000 * 1000)
            {
                return Value.ToString("# ###");
            }
            if (Value < 1000 * 1000 * 1000)
            {
                return Value.ToString("# ### ###");
            }
            if (Value < ((long)1000) * 1000 * 1000 * 1000)
            {
                return Value.ToString("# ### ### ###");
            }
            return Value.ToString("# ### ### ### ###");
        }
        public override string StatusSummary
        {
            get
            {
                // The physical file name goes on the first line, and the sizes follow on the
                // second.
                return string.Format("{3}\nFile {0} MB used on {1} MB, File Actual Max Size {2} MB", FormatInt(UsedInMB), FormatInt(TotalSizeInMB), FormatInt(ActualMaxSizeInMB), PhysicalName);
            }
        }

        public override string ShortStatus
        {
            get
            {
                // A total size of zero reports 0 % rather than dividing by zero.
                return string.Format("File Used {0} %", (TotalSizeInMB == 0 ? 0 : ((UsedInMB * 100) / TotalSizeInMB)));
            }
        }

        private long UsedInMB
        {
            get
            {
                return this.TotalSizeInMB - this.AvailableSpaceInMB;
            }
        }

        /// <summary>
        /// This is how large the file can get. With no growth unit or unknown disk space, it is the
        /// current size. Otherwise it is the current size plus free disk space, capped by
        /// MaxFileSizeInMB. For example, with Total 1000, DiskAvailable 4000 and Max 3000, the
        /// result is min(3000, 5000) = 3000; without a max it is 5000.
        /// </summary>
        public long ActualMaxSizeInMB
        {
            get
            {
                if (string.IsNullOrEmpty(GrowthUnits) || !DiskAvailableInMB.HasValue)
                {
                    return TotalSizeInMB;
                }
                else
                {
                    if (MaxFileSizeInMB.HasValue)
                    {
                        return Math.Min(MaxFileSizeInMB.Value, TotalSizeInMB + DiskAvailableInMB.Value);
                    }
                    else
                    {
                        return TotalSizeInMB + DiskAvailableInMB.Value;
                    }
                }
            }
        }

        public override void PaintSchedule(ReactiveImage ReactiveImage, DrawingContext DrawingContext, bool IsPaintingForParent)
        {
            // Nothing is drawn or registered when either size is zero, which also keeps the
            // divisions below away from zero.
            if (ActualMaxSizeInMB == 0 || TotalSizeInMB == 0 )
            {
                return;
            }
            if ( ActualUsedRatio == -1)
            {
                ActualUsedRatio = ((double)UsedInMB) / ((double)ActualMaxSizeInMB);
            }
            long DrawingTotalSeconds;
            DateTime DrawingStart;
            DateTime BarStart;
            // In History mode the frame is today only, and the bar is moved by whole days onto
            // today at the same time of day. For example, a sample taken three days ago at 14:00
            // is drawn at 14:00 today, 14/24 of the way across a 86400-second frame.
            if (DrawingContext.ScheduleType == ScheduleType.History)
            {
                DateTime CurrentDay = DateTime.Today;
                DateTime DrawingEnd = CurrentDay.AddDays(1).AddMilliseconds(1);
                TimeSpan GlobalTime = DrawingEnd - CurrentDay;
                DrawingTotalSeconds = (long)GlobalTime.TotalSeconds;
                DrawingStart = CurrentDay;
                BarStart = Start.AddDays((DateTime.Today - Start.Date).Days);
            }
            else
            {
                // Otherwise the bar is placed on the caller's frame at its real start time.
                DrawingStart = DrawingContext.FrameStartDate;
                DateTime DrawingEnd = DrawingContext.FrameEndDate;
                DrawingTotalSeconds = DrawingContext.FrameTotalSeconds;
                BarStart = Start;
            }
            float DrawingBarStart = (float)(BarStart - DrawingStart).TotalSeconds * ReactiveImage.Width / DrawingTotalSeconds;
            // The width is proportional to End minus Start but never less than one pixel, so short
            // samples stay visible.
            float DrawingBarWidth = (float)Math.Max(1, (End - Start).TotalSeconds * ReactiveImage.Width / DrawingTotalSeconds);
            float DrawingBarTop, DrawingBarHeight;

            if (!IsAggregation)
            {
                // The gray bar rises from the bottom in proportion to used space over the current
                // file size. For example, Height 40 with 250 of 1000 MB used gives a bar 10 high
                // with its top at 30.
                DrawingBarTop = ReactiveImage.Height - ReactiveImage.Height * UsedInMB / TotalSizeInMB;
                DrawingBarHeight = (ReactiveImage.Height * UsedInMB) / TotalSizeInMB;
                using (var UsedBrush = new SolidBrush(Color.FromArgb(128, Color.Gray)))
                    ReactiveImage.Graphics.FillRectangle(UsedBrush, DrawingBarStart, DrawingBarTop, DrawingBarWidth, DrawingBarHeight);
            }

            // Header rows fill the height except a one-pixel margin top and bottom. Other rows
            // rise in proportion to ActualUsedRatio, truncated to whole pixels; for example,
            // Height 40 and ratio 0.25 give top 30 and height 10.
            DrawingBarTop = Row.Key is DiskUsageHeaderKey ? 1 : (int)(ReactiveImage.Height - ReactiveImage.Height * ActualUsedRatio);
            DrawingBarHeight = Row.Key is DiskUsageHeaderKey ? (ReactiveImage.Height - 2) : (int)(ReactiveImage.Height * ActualUsedRatio);

            // Bars under a tenth of a pixel are not filled, but the area is still registered
            // below.
            if (DrawingBarWidth > 0.1 && DrawingBarHeight > 0.1)
            {
                using (var BarBrush = new SolidBrush(GetScheduleColor()))
                    ReactiveImage.Graphics.FillRectangle(BarBrush, new RectangleF(DrawingBarStart, DrawingBarTop, DrawingBarWidth, DrawingBarHeight));
            }
            // The registered area spans the bar's horizontal extent over the full image height,
            // whatever height the bar has.
            ReactiveImage.ReactiveMap.Register((int)DrawingBarStart, 0, (int)DrawingBarWidth, ReactiveImage.Height, GetScheduleReactiveItem(DrawingContext));
        }

        /// <summary>
        /// Below 0.5 the color is green, from 0.5 to 0.7 it blends green into orange, from 0.7 to
        /// 0.9 it blends orange into red, and at 0.9 or above it is red. For example, 0.6 gives a
        /// blend ratio of about 0.5, which is (169, 195, 33). If the ratio was never computed, it
        /// stays -1 and the color is green.
        /// </summary>
        public override Color GetScheduleColor()
        {
            if (ActualUsedRatio == -1 && ActualMaxSizeInMB > 0)
            {
                ActualUsedRatio = ((double)UsedInMB) / ((double)ActualMaxSizeInMB);
            }

            Color ColorGreen = Color.FromArgb(93,219,39);
            Color ColorOrange = Color.FromArgb(245, 172, 27);
            Color ColorRed = Color.FromArgb(255, 0, 0);

            const float RatioOrange = 0.5f;
            const float RatioRed = 0.7f;
            const float RatioRedMax = 0.9f;

            if (ActualUsedRatio < RatioOrange)
            {
                return ColorGreen;
            }
            else if (ActualUsedRatio < RatioRed)
            {
                return GetGradient(ColorGreen, ColorOrange, (ActualUsedRatio - RatioOrange) / (RatioRed - RatioOrange), 255);
            }
            else if (ActualUsedRatio < RatioRedMax)
            {
                return GetGradient(ColorOrange, ColorRed, (ActualUsedRatio - RatioRed) / (RatioRedMax - RatioRed), 255);
            }
            else
            {
                return ColorRed;
            }
        }
        /// <summary>
        /// Blends each channel linearly, truncates it and clamps it to 0–255. Ratios outside 0..1
        /// return the nearer endpoint color unchanged.
        /// </summary>
        public Color GetGradient(Color From, Color To, double Ratio, int Alpha = 255)
        {
            if (Ratio < 0)
            {
                return From;
            }
            if (Ratio > 1)
            {
                return To;
            }
            return Color.FromArgb(Alpha,
                Math.Min(255, Math.Max(0, (int)((From.R * (1 - Ratio)) + To.R * Ratio))),
                 Math.Min(255, Math.Max(0, (int)((From.G * (1 - Ratio)) + To.G * Ratio))),
                  Math.Min(255, Math.Max(0, (int)((From.B * (1 - Ratio)) + To.B * Ratio)))
                );
        }
    }
}
