/*
 * Draws one row into the shared header and schedule images of two picture boxes. For each side it
 * builds a cache key from the row, frame width, row display height, alternating background colour
 * and the drawing context's date frame. On a cache miss it renders a new image and stores it under
 * that key. The schedule side gets the time grid before the row content. The image, cached or new,
 * is then merged into the box's painting image, offset by the frame's position relative to that
 * box's painting area.
 */
using System.Drawing;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor
{
	public class MonoThreadPainter
	{
		private int _HeightUnit;
		private DrawingContext _DrawingContext;
		private ReactivePictureBox _HeaderPictureBox;
		private ReactivePictureBox _SchedulePictureBox;
		private ReactivePictureBox _HeaderTitlePictureBox;
		private ReactivePictureBox _ScheduleTitlePictureBox;

		public MonoThreadPainter(DrawingContext DrawingContext, 
		ReactivePictureBox HeaderPictureBox, 
		ReactivePictureBox SchedulePictureBox,
		ReactivePictureBox HeaderTitlePictureBox,
		ReactivePictureBox ScheduleTitlePictureBox,
		int HeightUnit
		)
		{
			_DrawingContext = DrawingContext;
			_HeaderPictureBox =HeaderPictureBox;
			_HeaderTitlePictureBox =HeaderTitlePictureBox;
			_ScheduleTitlePictureBox =ScheduleTitlePictureBox;
			_SchedulePictureBox =SchedulePictureBox;
			_HeightUnit = HeightUnit;
		}
		
		
		
		public void Paint( Row Row,  int RowCounter, Rectangle HeaderFrame, Rectangle ScheduleFrame, int Depth)
		{
			var rowToPaint = new RowToPaint(){HeaderFrame = HeaderFrame, ScheduleFrame= ScheduleFrame, Row =Row, Depth = Depth};
			
			var PaintingHeaderImage = _HeaderPictureBox.PaintingImage;
			var PaintingScheduleImage = _SchedulePictureBox.PaintingImage;
			var PaintingHeaderArea = _HeaderPictureBox.PaintingArea;
			var PaintingScheduleArea = _SchedulePictureBox.PaintingArea;
						

			var WhiteColor = Color.White;
			// Despite the name, this is a light gray used as the background for odd rows.
			var BlackColor = Color.FromArgb(224,224,224);
			
			using (Brush WhiteBrush = new SolidBrush(WhiteColor))
			using (Brush BlackBrush = new SolidBrush(BlackColor))
			{
				var ScheduleGrid = new TimeGrid(PaintingScheduleArea.Width, _DrawingContext);
				
				// Row parity picks the band: rows 0, 2, 4 are white and rows 1, 3, 5 are gray.
				var BackColor= RowCounter % 2 == 0 ? WhiteColor : BlackColor;
				var TransparentBrush = RowCounter % 2 == 0 ? WhiteBrush : BlackBrush;
				
				// The key carries the background colour and the frame start and end dates along
				// with the row and size, so the cache lookup is made per these values.
				var HeaderKey = new DataModel.Generic.PaintingKey(DataModel.Generic.PaintingKey.ImageType.Header, rowToPaint.Row, new System.Drawing.Size(rowToPaint.HeaderFrame.Width, rowToPaint.Row.DisplayHeight), BackColor, _DrawingContext.FrameStartDate, _DrawingContext.FrameEndDate);
				var HeaderImage = _DrawingContext.PaintingCache.Get(HeaderKey);
				if (HeaderImage == null)
				{
					HeaderImage = new ReactiveImage(HeaderKey.Size, TransparentBrush, _HeightUnit);
					rowToPaint.Row.PaintHeader(HeaderImage, _DrawingContext, rowToPaint.Depth);
					_DrawingContext.PaintingCache.Add(HeaderKey, HeaderImage);
				}
				// The offset is relative to the painting area, not absolute: a frame at X=300 with
				// the area at X=100 is merged at x=200.
				PaintingHeaderImage.Merge(HeaderImage, new Point(rowToPaint.HeaderFrame.X - PaintingHeaderArea.X, rowToPaint.HeaderFrame.Y - PaintingHeaderArea.Y));
				
				var ScheduleKey = new DataModel.Generic.PaintingKey(DataModel.Generic.PaintingKey.ImageType.Schedule, rowToPaint.Row, new System.Drawing.Size(rowToPaint.ScheduleFrame.Width, rowToPaint.Row.DisplayHeight), BackColor, _DrawingContext.FrameStartDate, _DrawingContext.FrameEndDate);
				var ScheduleImage = _DrawingContext.PaintingCache.Get(ScheduleKey);
				if (ScheduleImage == null)
				{
					ScheduleImage = new ReactiveImage(ScheduleKey.Size, TransparentBrush, _HeightUnit);
					
					// The grid is drawn first so the row's own schedule content lands on top of
					// it.
					ScheduleGrid.PaintSchedule(ScheduleImage);
					rowToPaint.Row.PaintSchedule(ScheduleImage, _DrawingContext, true, false);
					_DrawingContext.PaintingCache.Add(ScheduleKey, ScheduleImage);
				}
				PaintingScheduleImage.Merge(ScheduleImage, new Point(rowToPaint.ScheduleFrame.X - PaintingScheduleArea.X, rowToPaint.ScheduleFrame.Y - PaintingScheduleArea.Y));
			}
		}
		
		class RowToPaint {
			public Row Row;
			public Rectangle HeaderFrame;
			public Rectangle ScheduleFrame;
			public int Depth;
		}
	}
}
