/*
 * Draws the time axis of a schedule view: day titles, hour and minute labels and vertical tick
 * lines, scaled so that the frame's duration fills a given pixel width. The constructor fixes the
 * frame (today for History schedules, otherwise the DrawingContext's start and end dates), the
 * pixel width of a day and of an hour, and a tick step in minutes chosen from the hour width.
 * PaintTitle draws on the two title picture boxes and PaintSchedule draws matching lines on the
 * schedule image. Both start from the same iterator and use the same step and x formula, so their
 * ticks line up.
 */
using System;
using System.Drawing;

using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    public class TimeGrid
    {
        private int _Width;
        private double _HourWidth;
        private double _DayWidth;
        /// <summary>
        /// Minutes between ticks, chosen so that narrow hours get fewer ticks.
        /// </summary>
        private int _MinuteIncrement;

        private DateTime _StartIterator;
        private DateTime _EndIterator;
        private DateTime _StartFrame;
        private Int64 _FrameTotalSeconds;
        
        private DrawingContext _DrawingContext;

        public TimeGrid(int Width, DrawingContext DrawingContext)
        {
            _Width = Width;
            _DrawingContext = DrawingContext;

            // History always shows today; the extra millisecond lets the loops reach the following
            // midnight, while the seconds cast back to 86400.
            if (_DrawingContext.ScheduleType == ScheduleType.History)
            {
                _DayWidth = _Width;
                _StartIterator = this._StartFrame = DateTime.Today;
                _EndIterator = _StartIterator.AddDays(1).AddMilliseconds(1);
                _FrameTotalSeconds = (Int64)(_EndIterator - _StartIterator).TotalSeconds;
            }
            else
            {
                // Pixels per day, e.g. 900 px over a 36-hour frame (1.5 days) gives 600 px per
                // day.
                _DayWidth = _Width / (_DrawingContext.FrameEndDate - _DrawingContext.FrameStartDate).TotalDays;
                // Ticks start at the whole hour of the frame start, e.g. 09:40 gives 09:00, which
                // lies before the frame and gets a negative x.
                _StartIterator = _DrawingContext.FrameStartDate.Date.AddHours(_DrawingContext.FrameStartDate.Hour);
                _EndIterator = _DrawingContext.FrameEndDate;
                _StartFrame = _DrawingContext.FrameStartDate;
                _FrameTotalSeconds = _DrawingContext.FrameTotalSeconds;
            }

            _HourWidth = _DayWidth / 24;

            // E.g. 1200 px over 2 days is 600 px per day and 25 px per hour, so the 60-minute step
            // is chosen and ticks fall 25 px apart.
            if (_HourWidth < 2) _MinuteIncrement = 1440;
            else if (_HourWidth < 4) _MinuteIncrement = 720;
            else if (_HourWidth < 8) _MinuteIncrement = 360;
            else if (_HourWidth < 16) _MinuteIncrement = 180;
            else if (_HourWidth < 24) _MinuteIncrement = 120;
            else if (_HourWidth < 48) _MinuteIncrement = 60;
            else if (_HourWidth < 96) _MinuteIncrement = 30;
            else if (_HourWidth < 192) _MinuteIncrement = 15;
            else if (_HourWidth < 960) _MinuteIncrement = 5;
            else _MinuteIncrement = 1;
        }

        /// <summary>
        /// Creates its font and pens on each call and disposes them at the end.
        /// </summary>
        public virtual void PaintTitle(ReactivePictureBox ScheduleTitleTimeLineBox, ReactivePictureBox HeaderTitleTimeLineBox)
        {
            Font _FFont = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            Pen _BottomLinePen = new Pen(Color.Gray);
            Pen _HourPen = new Pen(Color.Black);
            Pen _HalfHourPen = new Pen(Color.Gray);
            Pen _QuarterPen = new Pen(Color.Silver);
            Pen _FiveMinutesPen = new Pen(Color.LightGray);
            Pen _MinutePen = new Pen(Color.WhiteSmoke);

            if (_DrawingContext.ScheduleType != ScheduleType.History)
            {
                // Frames that are not History get one date title per calendar day; the first day
                // is pinned at x 0 even when the frame starts mid-day, and later days sit at their
                // offset from the frame start.
                for (DateTime _D = _DrawingContext.FrameStartDate.Date; _D < _DrawingContext.FrameEndDate; _D = _D.AddDays(1))
                {
                    var _Position = _D == _DrawingContext.FrameStartDate.Date ? 0 : (int)((_D - _DrawingContext.FrameStartDate).TotalSeconds * _Width / _DrawingContext.FrameTotalSeconds);
                    string _Title = String.Empty;

                    // The title widens as days get wider: date only below 120 px, short day name
                    // below 300 px, full day name otherwise.
                    if (_DayWidth < 120)
                    {
                        _Title = string.Format("{0:yyyy/MM/dd}", _D);
                    }
                    else if (_DayWidth < 300)
                    {
                        _Title = string.Format("{0:yyyy/MM/dd (ddd)}", _D);
                    }
                    else
                    {
                        _Title = string.Format("{0:yyyy/MM/dd (dddd)}", _D);
                    }

                    ScheduleTitleTimeLineBox.PaintingImage.Graphics.DrawString(_Title, _FFont, Brushes.Black, _Position, 0);
                }
            }

            // Both boxes get a bottom line one pixel above twice the row header height.
            HeaderTitleTimeLineBox.PaintingImage.Graphics.DrawLine(_BottomLinePen, 0, 2 * _DrawingContext.RowHeaderHeight - 1, HeaderTitleTimeLineBox.PaintingImage.Width, 2 * _DrawingContext.RowHeaderHeight - 1);
            ScheduleTitleTimeLineBox.PaintingImage.Graphics.DrawLine(_BottomLinePen, 0, 2 * _DrawingContext.RowHeaderHeight - 1, ScheduleTitleTimeLineBox.PaintingImage.Width, 2 * _DrawingContext.RowHeaderHeight - 1);

            for (DateTime _D = _StartIterator; _D < _EndIterator; _D = _D.AddMinutes(_MinuteIncrement))
            {
                // The minute picks the pen: 0 for hours, 30 for half hours, 15 or 45 for quarters,
                // other multiples of 5, then single minutes.
                Pen _Pen = _D.Minute == 0 ? _HourPen : _D.Minute == 30 ? _HalfHourPen : _D.Minute % 30 == 15 ? _QuarterPen : _D.Minute % 5 == 0 ? _FiveMinutesPen : _MinutePen;
                // x is the offset from the frame start scaled by width over frame seconds; e.g.
                // 12:00 in an 86400 s frame 1200 px wide gives 600.
                var _Position = (int)((_D - _StartFrame).TotalSeconds * _Width / _FrameTotalSeconds);
                // Midnight lines start at the top, other hours at one row height and the rest at
                // two; a line starting at two rows is not drawn here, so the title box shows only
                // day and hour lines.
                var _VPos = _D.Hour == 0 && _D.Minute == 0 ? 0 : _D.Minute == 0 ? _DrawingContext.RowHeaderHeight : _DrawingContext.RowHeaderHeight * 2;

                if (_VPos < 2 * _DrawingContext.RowHeaderHeight)
                {
                    ScheduleTitleTimeLineBox.PaintingImage.Graphics.DrawLine(_Pen, new Point(_Position, _VPos), new Point(_Position, ScheduleTitleTimeLineBox.PaintingImage.Height));
                }

                string _Title;
                Brush _Brush = null;

                // Hours are labelled like 09h; other ticks show their minute after an apostrophe,
                // in paler brushes for finer steps.
                if (_D.Minute == 0)
                {
                    _Title = String.Format("{0:HH}h", _D);
                    _Brush = Brushes.Black;
                }
                else if (_D.Minute % 30 == 0)
                {
                    _Title = String.Format("'{0:mm}", _D);
                    _Brush = Brushes.Gray;
                }
                else if (_D.Minute % 15 == 0)
                {
                    _Title = String.Format("'{0:mm}", _D);
                    _Brush = Brushes.Silver;
                }
                else if (_D.Minute % 5 == 0)
                {
                    _Title = String.Format("'{0:mm}", _D);
                    _Brush = Brushes.LightGray;
                }
                else
                {
                    _Title = String.Format("'{0:mm}", _D);
                    _Brush = Brushes.Gainsboro;
                }

                if (!String.IsNullOrEmpty(_Title))
                {
                    // When the first tick lies at or left of x 0 and an hour is wider than half
                    // the box (integer half), its label is moved to x 0 so it stays visible.
                    if (_D == _DrawingContext.FrameStartDate.Date.AddHours(_StartFrame.Hour)
                        && _Position <= 0
                        && _HourWidth > _Width / 2)
                    {
                        _Position = 0;
                    }

                    ScheduleTitleTimeLineBox.PaintingImage.Graphics.DrawString(_Title, _FFont, _Brush, _Position, _DrawingContext.RowHeaderHeight);
                }
            }
            _FFont.Dispose();
            foreach (Pen _Disposed in new[] { _BottomLinePen, _HourPen, _HalfHourPen, _QuarterPen, _FiveMinutesPen, _MinutePen })
                _Disposed.Dispose();
        }

        /// <summary>
        /// Draws the same ticks as PaintTitle's loop, over the full image height, with the same
        /// step, pens and x formula, so the grid lines up with the header.
        /// </summary>
        public virtual void PaintSchedule(ReactiveImage ReactiveImage)
        {
            Pen _HourPen = new Pen(Color.Black);
            Pen _HalfHourPen = new Pen(Color.Gray);
            Pen _QuarterPen = new Pen(Color.Silver);
            Pen _FiveMinutesPen = new Pen(Color.LightGray);
            Pen _MinutePen = new Pen(Color.WhiteSmoke);

            for (DateTime _D = _StartIterator; _D < _EndIterator; _D = _D.AddMinutes(_MinuteIncrement))
            {
                var _Position = (int)((_D - _StartFrame).TotalSeconds * _Width / _FrameTotalSeconds);
                Pen _Pen = _D.Minute == 0 ? _HourPen : _D.Minute == 30 ? _HalfHourPen : _D.Minute % 30 == 15 ? _QuarterPen : _D.Minute % 5 == 0 ? _FiveMinutesPen : _MinutePen;

                ReactiveImage.Graphics.DrawLine(_Pen, new Point(_Position, 0), new Point(_Position, ReactiveImage.Height));
            }
            foreach (Pen _Disposed in new[] { _HourPen, _HalfHourPen, _QuarterPen, _FiveMinutesPen, _MinutePen })
                _Disposed.Dispose();
        }
    }
}
