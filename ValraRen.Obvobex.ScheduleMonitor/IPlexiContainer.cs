/*
 * Contract for a form that hosts the plexi. The form shows it for a row, item and sub-key at given
 * screen and picture-box points, hides chosen parts of it, and receives forwarded mouse events.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using System.Windows.Forms;
using System.Drawing;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    public interface IPlexiContainer
    {
        void Plexi_Hide(bool HideHorizontal = true, bool HideVertical = true, bool HideHighlight = true);
        
        void Plexi_Show(Point MouseScreenLocation, Point MousePictureBoxLocation, ReactivePictureBox RPB, Row Row, Item Item, string ItemSubKey);

        void Plexi_MouseMove(object Sender, MouseEventArgs e);

        void Plexi_MouseDown(object Sender, MouseEventArgs e);

        void Plexi_MouseUp(object Sender, MouseEventArgs e);

        void Plexi_MouseWheel(object Sender, MouseEventArgs e);
    }
}
