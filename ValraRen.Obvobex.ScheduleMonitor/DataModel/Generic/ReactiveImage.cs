using System;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Forms;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic {
    /// <summary>
    /// Owns a bitmap and its Graphics, so Dispose must be called when the image leaves use or the
    /// GDI handles stay alive.
    /// </summary>
    public class ReactiveImage : IDisposable {
        public Rectangle Bounds { get; private set; }  // Bounds are used for fast and easy painting.
        public Size Size { get; private set; }        // Size of the image. To avoids asking for bounds.Width and bounds.Height separately.
        public Int32 Width { get; private set; }      // Width of the the image.
        public Int32 Height { get; private set; }     // Height of the image.

        public Image Image { get; private set; }          // Image.
        public Graphics Graphics { get; private set; }    // Image for drawing elements.

        public ReactiveMap ReactiveMap { get; private set; }  // The map with all reactive boxes.

        public List<Tuple<Rectangle, Row>> RowLocations { get; private set; } // Contains the rectangle of all special rows (all rows but normal shared rows).

        public ReactiveImage(Int32 Width, Int32 Height, Brush Background, Int32 HeightUnit) : this(new Size(Width, Height), Background, HeightUnit) { }
        public ReactiveImage(Size Size, Brush Background, Int32 HeightUnit) {
            this.Size = Size;

            // Size keeps the requested value, possibly zero, while Width, Height and the bitmap
            // are at least 1 pixel, because a Bitmap cannot be 0 wide or high. The reactive map is
            // built from the raw Size.
            this.Width = Math.Max(Size.Width, 1);
            this.Height = Math.Max(Size.Height, 1);
            this.Bounds = new Rectangle(0, 0, Width, Height);

            Image = new Bitmap(Width, Height);
            Graphics = Graphics.FromImage(Image);

            // The whole bitmap is filled first, so unpainted areas show Background, not
            // transparency.
            Graphics.FillRectangle(Background, Bounds);

            this.ReactiveMap = new ReactiveMap(Size, HeightUnit);

            RowLocations = new List<Tuple<Rectangle, Row>>();
        }

        /// <summary>
        /// May be called twice; the null checks make a second call do nothing. Merge on a disposed
        /// image returns at once.
        /// </summary>
        public void Dispose() {
            if (Graphics != null) {
                Graphics.Dispose();
                Graphics = null;
            }
            if (Image != null) {
                Image.Dispose();
                Image = null;
            }
            ReactiveMap = null;
        }

        /// <summary>
        /// Copies Rhs at Location without scaling and shifts its hit areas and row rectangles by
        /// the same offset, so clicks still hit the merged drawing.
        /// </summary>
        public void Merge(ReactiveImage Rhs, Point Location) {
            if (Rhs.Image == null)
                return;

            Graphics.DrawImageUnscaled(Rhs.Image, Location);
            this.ReactiveMap.Merge(Rhs.ReactiveMap, Location);
            
            foreach (Tuple<Rectangle, Row> Tuple in Rhs.RowLocations)
                RowLocations.Add(new Tuple<Rectangle, Row>(new Rectangle(Location.X + Tuple.Item1.X, Location.Y + Tuple.Item1.Y, Tuple.Item1.Width, Tuple.Item1.Height), Tuple.Item2));
        }
    }
}
