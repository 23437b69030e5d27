using System;
using System.Drawing;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic
{
    /// <summary>
    /// A byte[,] for representing reactive areas to be used on a picture
    /// This Map simply get the reactif item on a X,Y over the pixture (no touchage flag here)
    /// </summary>
    public class ReactiveMap
    {
        // Properties
        private readonly int _Width;
        /// <summary>
        /// The map stores one cell per HeightUnit pixels vertically, so the height is assumed to be
        /// a multiple of HeightUnit.
        /// </summary>
        private readonly int _Height;
        private readonly int _HeightUnit;

        private ReactiveItem[,] _Map;

        /// <summary>
        ///     ctor
        /// </summary>
        /// <param name="Width">Width in pixels of the map</param>
        /// <param name="Height">Height in pixels of the map</param>
        /// <param name="HeightUnit">Height of a logic row [each x rows are stored inside a byte as flag bits]</param>
        public ReactiveMap(int Width, int Height, int HeightUnit)
        {
            _Width = Width;
            _Height = Height;
            _HeightUnit = HeightUnit;
            _Map = new ReactiveItem[_Width, _Height / _HeightUnit];
        }

        public ReactiveMap(Size Size, int HeightUnit) : this (Size.Width, Size.Height, HeightUnit)
        {
        }

        public void Register(int Left, int Top, int Width, int Height, ReactiveItem Item)
        {
            // Handles negative widths by ordering the edges and clamps them to the map. The extra
            // +1 widens the region by one column, so a 10-pixel region from x 0 covers columns 0
            // to 10.
            int x = Math.Min(_Width, Math.Max(0, Math.Min(Left, Left + Width + 1)));
            int x2 = Math.Min(_Width, Math.Max(0, Math.Max(Left, Left + Width + 1)));

            // Vertical edges are turned into row units after clamping; a region shorter than one
            // unit inside a single row registers nothing.
            int y = Math.Min(_Height, Math.Max(0, Math.Min(Top, Top + Height))) / _HeightUnit;
            int y2 = Math.Min(_Height, Math.Max(0, Math.Max(Top, Top + Height))) / _HeightUnit;

            int y3 = y;
            // Later registrations overwrite earlier ones, so registration order decides which item
            // wins where regions overlap.
            while (y3 < y2)
            {
                int x3 = x;
                while (x3 < x2)
                {
                    _Map[x3, y3] = Item;
                    x3++;
                }
                y3++;
            }
        }

        public void Register(Rectangle Bounds, ReactiveItem Item)
        {
            Register(Bounds.Left, Bounds.Top, Bounds.Width, Bounds.Height, Item);
        }

        /// <summary>
        ///     Merge with another reactive image
        /// </summary>
        /// <param name="Rhs"></param>
        public void Merge(ReactiveMap Rhs, Point Location)
        {
            // Copies cells from Rhs offset by Location, dropping any that fall past the right or
            // bottom edge; Location.Y is turned into row units.
            for (int y = 0; y < Rhs._Height / _HeightUnit; y++)
            {
                if (y + Location.Y / _HeightUnit < _Map.GetLength(1))
                {
                    for (int x = 0; x < Rhs._Width; x++)
                    {
                        if (x + Location.X < _Map.GetLength(0))
                        {
                            try
                            {
                                _Map[x + Location.X, y + Location.Y / _HeightUnit] = Rhs._Map[x, y];
                            }
                            catch (Exception)
                            {
                                throw;
                            }
                        }
                    }
                }
            }
        }

        public ReactiveItem GetItem (int X, int Y)
        {
            if (X >= 0 && X < _Width && Y >= 0 && Y < _Height)
            {
                lock (_Map)
                {
                    // Y is in pixels and is divided by HeightUnit here; out-of-range points return
                    // null.
                    return _Map[X, Y / _HeightUnit];
                }
            }
            else
            {
                return null;
            }
        }

        public ReactiveItem GetItem(Point Location)
        {
            return GetItem(Location.X, Location.Y);
        }
    }
}
