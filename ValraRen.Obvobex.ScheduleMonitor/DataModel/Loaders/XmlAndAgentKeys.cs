/*
 * Key types for the schedule tree: each builds its key string from a row-type prefix and names
 * joined by a fixed separator and reports that row type, while XmlKey takes both its key and row
 * type from given values or from an XML Key element.
 */
using System;
using System.Xml;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class XmlKey : AbstractKey
    {
        string _RowType;
        public XmlKey(string Key, string RowType)
            : base(Key)
        {
            _RowType = RowType;
        }

        /// <summary>
        /// The base call reads the Key attribute before the node name is checked, so a node without
        /// that attribute fails before the XmlException is thrown.
        /// </summary>
        public XmlKey(XmlNode Node)
            : base(Node.Attributes["Key"].Value)
        {
            if (Node.Name != "Key")
            {
                throw new XmlException(string.Format("Expected Key, read {0}", Node.Name));
            }
            _RowType = Node.Attributes["RowType"].Value;
        }

        public override string RowType
        {
            get { return _RowType; }
        }
    }

    public class CategoryKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Agent Category";

        public CategoryKey(string CategoryName)
            : base(ROW_TYPE + "#@¤/!" + CategoryName)
        {
        }

        public override string RowType
        {
            get { return ROW_TYPE; }
        }
    }

    public class JobKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Agent Job";

        public JobKey(string CategoryName, string JobName)
            : base(ROW_TYPE + "#@¤/!" + CategoryName + "#@¤/!" + JobName)
        {
        }

        public override string RowType
        {
            get { return ROW_TYPE; }
        }
    }

    public class JobHistoryKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Agent Job";

        /// <summary>
        /// Shares JobKey's row type; the date has no time part, so two runs of a job on the same
        /// day get the same key.
        /// </summary>
        public JobHistoryKey(string CategoryName, string JobName, DateTime RunDate)
            : base(ROW_TYPE + "#@¤/!" + CategoryName + "#@¤/!" + JobName + "#@¤/!" + RunDate.ToString("yyyy/MM/dd"))
        {
        }

        public override string RowType
        {
            get { return ROW_TYPE; }
        }
    }
}
