/*
 * Describes a clickable area of the painted schedule: the row and optional item it stands for, the
 * cursor, click handlers and context menu. Key is the row key alone for a whole row, or the row
 * key and item Id joined by a fixed separator.
 */
using System.Windows.Forms;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic
{
    public class ReactiveItem
    {
        public Row Row;
        public Item Item;

        public Cursor Cursor;
        public System.EventHandler<ReactiveItemEventArgs> LeftClick;
        public System.EventHandler<ReactiveItemEventArgs> RightClick;
        
        public ReactiveContextMenuStrip ContextMenu; // uses a programme specific class

        public virtual string Key
        {
            get
            {                
                if (Item == null) // rendering whole row for a date
                {
                    return Row.Key.Key;
                }
                else // rendering an item
                {
                    return string.Format ("{0}#¤!#{1}", Row.Key.Key, Item.Id);
                }
            }
        }
    }

    public class ReactiveItemEventArgs : System.EventArgs
    {
        public ReactiveItem ReactiveItem;
        public System.Drawing.Point MouseLocation;
    }
   
}
