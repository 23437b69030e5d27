/*
 * Builds a string that names one rendered image, so PaintingCache can look images up by value.
 * Equality, hashing and ordering all compare that string alone.
 */
using System;

using System.Drawing;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic {
    public class PaintingKey : IComparable {
        public enum ImageType { Header, Schedule, TimeLine }
        public ImageType ImgType { get; private set; }   // 0 -> Header, 1 -> Schedule, 2 -> TimeLine

        public Row Row { get; private set; }
        public Size Size { get; private set; }      // Expected size of the generated bitmap.
        public Color BackColor { get; private set; }    // Back color.

        public DateTime FrameStart { get; private set; }
        public DateTime FrameEnd { get; private set; }

        public String Key { get; private set; }

        public PaintingKey(ImageType ImgType, Row Row, Size Size, Color BackColor, DateTime FrameStart, DateTime FrameEnd) {
            this.ImgType = ImgType;
            this.Row = Row;
            this.Size = Size;
            this.BackColor = BackColor;
            this.FrameStart = FrameStart;
            this.FrameEnd = FrameEnd;
            // Joins the fields with a separator, writing dates to the second, so frames that
            // differ only in milliseconds share a key. Row.Expanded counts only for headers, so
            // schedule and timeline images keep the same key when a row is expanded or collapsed.
            // Row must not be null.
            Key = String.Format("{0}#¤!#{1}#¤!#{2}#¤!#{3}#¤!#{4}#¤!#{5}#¤!#{6}#¤!#{7}",
                ImgType, Row.Key.Key, Size.Width, Size.Height, BackColor, FrameStart.ToString("yyyy/MM/dd HH:mm:ss"), FrameEnd.ToString("yyyy/MM/dd HH:mm:ss"),
                ImgType == ImageType.Header ? Row.Expanded : false);
        }

        public override bool Equals(Object other) {
            return other is PaintingKey && Key.Equals((other as PaintingKey).Key);
        }

        /// <summary>
        /// Returns -1 for any object that is not a PaintingKey, including null.
        /// </summary>
        public Int32 CompareTo(Object other) {
            if (other is PaintingKey)
                return Key.CompareTo((other as PaintingKey).Key);
            else
                return -1;
        }

        public override int GetHashCode() {
            return Key.GetHashCode();
        }
    }
}
