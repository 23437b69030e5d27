/*
 * Holds one timestamped line of text for an item, formats it for display, and writes it to or
 * reads it from a Message XML element. The write and the read use the same fixed format, so dates
 * round-trip to the millisecond.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Diagnostics;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic {
    [DebuggerDisplay("{ToString()}")]
    public class Message : IXml {
        public DateTime MessageDate { get; set; }
        public String MessageText { get; set; }

        public Message(DateTime MessageDate, String MessageText) {
            this.MessageDate = MessageDate;
            this.MessageText = MessageText;
        }

        /// <summary>
        /// DateTime.MinValue and MaxValue mark a message with no date, so only the text is shown;
        /// any other date appears in brackets before the text, to the second.
        /// </summary>
        public override string ToString() {
            if (MessageDate == DateTime.MinValue || MessageDate == DateTime.MaxValue)
                return MessageText;
            else
                return String.Format("[{0:yyyy/MM/dd HH:mm:ss}] {1}", MessageDate, MessageText);
        }

        #region IXml
        public XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode) {
            XmlNode Node = Doc.CreateNode(XmlNodeType.Element, "Message", null);
            ParentNode.AppendChild(Node);

            XmlAttribute DateAttribute = Doc.CreateAttribute("Date"); Node.Attributes.Append(DateAttribute);
            DateAttribute.Value = MessageDate.ToString("yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

            XmlAttribute TextAttribute = Doc.CreateAttribute("Text"); Node.Attributes.Append(TextAttribute);
            TextAttribute.Value = MessageText;

            return Node;
        }

        /// <summary>
        /// Expects the element that SaveToXml writes. ParseExact throws unless the Date attribute
        /// matches the exact written format, and a missing attribute makes the indexer return null,
        /// so reading its Value throws.
        /// </summary>
        public Message(XmlNode Node) {
            // Type.
            if (Node.Name != "Message")
                throw new XmlException(String.Format("Expected Message, read {0}", Node.Name));

            // Load all parameters from the XML.
            MessageDate = DateTime.ParseExact(Node.Attributes["Date"].Value, "yyyy/MM/dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            MessageText = Node.Attributes["Text"].Value;
        }

        #endregion
    }
}
