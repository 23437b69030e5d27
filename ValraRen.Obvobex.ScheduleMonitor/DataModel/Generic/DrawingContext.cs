/*
 * Holds the settings one schedule drawing pass needs: the schedule type, row and display heights,
 * the visible time frame and a fresh painting cache. It writes them to, or reads them from, one
 * DrawingContext XML element. Each frame date setter recomputes FrameTotalSeconds from both stored
 * dates, so the total is right once both are set. Item.PaintSchedule reads the frame and its total
 * to turn times into pixel positions.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Linq;

using System.Xml;

using static ValraRen.Obvobex.ScheduleMonitor.Menu;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic {
    public class DrawingContext : IXml {
        public ScheduleType ScheduleType;
        public int RowHeaderHeight;
        public int DisplayHeight;
        public int NbVisibleRows;
        public PaintingCache PaintingCache;
        public EventHandler<ReactiveItemEventArgs> EventCollapseExpand;

        private DateTime _FrameStartDate;
        /// <summary>
        /// Each setter uses the other date as it currently stands, so after setting only the start
        /// the total is measured from the default end; set both dates before reading
        /// FrameTotalSeconds. A frame from midnight to the next midnight gives 86400.
        /// </summary>
        public DateTime FrameStartDate { get { return _FrameStartDate; } set { _FrameStartDate = value; FrameTotalSeconds = (long)(_FrameEndDate - _FrameStartDate).TotalSeconds; } }
        private DateTime _FrameEndDate;
        public DateTime FrameEndDate { get { return _FrameEndDate; } set { _FrameEndDate = value; FrameTotalSeconds = (long)(_FrameEndDate - _FrameStartDate).TotalSeconds; } }
        private DateChangeEventArgs.PredifinedDateInterval _DateInterval;
        public DateChangeEventArgs.PredifinedDateInterval DateInterval { get { return _DateInterval; } set { _DateInterval = value; } }
        /// <summary>
        /// The setter is private because the value follows only from the two frame dates.
        /// </summary>
        public long FrameTotalSeconds { get; private set; }

        public DrawingContext() {
            this.PaintingCache = new PaintingCache();
        }

        #region IXml
        /// <summary>
        /// Writes one element with six attributes under ParentNode and returns it; NbVisibleRows,
        /// PaintingCache and EventCollapseExpand are not written.
        /// </summary>
        public XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode) {
            XmlNode Node = Doc.CreateNode(XmlNodeType.Element, "DrawingContext", null);
            ParentNode.AppendChild(Node);

            XmlAttribute ScheduleTypeAttrib = Doc.CreateAttribute("ScheduleType"); Node.Attributes.Append(ScheduleTypeAttrib);
            ScheduleTypeAttrib.Value = ScheduleType.ToString();

            XmlAttribute RowHeaderHeightAttrib = Doc.CreateAttribute("RowHeaderHeight"); Node.Attributes.Append(RowHeaderHeightAttrib);
            RowHeaderHeightAttrib.Value = RowHeaderHeight.ToString();

            XmlAttribute DisplayHeightAttrib = Doc.CreateAttribute("DisplayHeight"); Node.Attributes.Append(DisplayHeightAttrib);
            DisplayHeightAttrib.Value = DisplayHeight.ToString();

            //! NbVisibleRows is just computed by passing the information DisplayHeight / Row Height.

            XmlAttribute FrameStartAttrib = Doc.CreateAttribute("FrameStartDate"); Node.Attributes.Append(FrameStartAttrib);
            // Dates are written and read back in the invariant culture, so a file moved between
            // cultures loads the same dates.
            FrameStartAttrib.Value = FrameStartDate.ToString(CultureInfo.InvariantCulture);
            XmlAttribute FrameEndAttrib = Doc.CreateAttribute("FrameEndDate"); Node.Attributes.Append(FrameEndAttrib);
            FrameEndAttrib.Value = FrameEndDate.ToString(CultureInfo.InvariantCulture);
            XmlAttribute DateIntervalAttrib = Doc.CreateAttribute("DateInterval"); Node.Attributes.Append(DateIntervalAttrib);
            DateIntervalAttrib.Value = DateInterval.ToString();
            return Node;
        }

        /// <summary>
        /// Rebuilds a context from an element written by SaveToXml. A missing attribute makes the
        /// indexer return null, and reading its Value then throws; an enum name that does not match
        /// makes Enum.Parse throw.
        /// </summary>
        public DrawingContext(XmlNode Node) {
            // Type.
            if (Node.Name != "DrawingContext")
                throw new XmlException(string.Format("Expected DrawingContext, read {0}", Node.Name));

            // Load all parameters from the XML.
            ScheduleType = (ScheduleType)System.Enum.Parse(typeof(ScheduleType), Node.Attributes["ScheduleType"].Value);
            RowHeaderHeight = Int32.Parse(Node.Attributes["RowHeaderHeight"].Value);
            DisplayHeight = Int32.Parse(Node.Attributes["DisplayHeight"].Value);

            // Start is set before end, so FrameTotalSeconds is briefly measured from the default
            // end date and is correct only after the next line.
            FrameStartDate = DateTime.Parse(Node.Attributes["FrameStartDate"].Value, CultureInfo.InvariantCulture);
            FrameEndDate = DateTime.Parse(Node.Attributes["FrameEndDate"].Value, CultureInfo.InvariantCulture);
            DateInterval = (DateChangeEventArgs.PredifinedDateInterval)System.Enum.Parse(typeof(DateChangeEventArgs.PredifinedDateInterval), Node.Attributes["DateInterval"].Value);

            // The cache is not stored in the XML, so a loaded context starts with an empty one.
            PaintingCache = new PaintingCache();
        }
        #endregion
    }
}
