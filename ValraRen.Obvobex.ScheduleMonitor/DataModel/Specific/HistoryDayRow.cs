/*
 * Shows one history day as a row that paints no bars of its own. It registers its own click area
 * and lets each child draw onto the same image.
 */
using System;
using System.Drawing.Drawing2D;

using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    public class HistoryDayRow : Row
    {
        public DateTime RunDate {get; set;}

        public override void PaintSchedule(ReactiveImage ReactiveImage, DrawingContext DrawingContext, bool RegisterBackgroundRow, bool IsPaintingForParent)
        {
            // The children paint with background registration off and the parent flag on, so the
            // day row's item is the only background one registered.
            ReactiveImage.ReactiveMap.Register(ReactiveImage.Bounds, this.GetScheduleReactiveItem(DrawingContext));
            foreach (var Child in Children.Values)
                Child.PaintSchedule(ReactiveImage, DrawingContext, false, true);
        }
    }
}
