/*
 * Gives keys a string identity: equality, hashing and both orderings use only Key, and saving
 * writes Key with the row type that each subclass supplies.
 */
using System;
using System.Collections.Generic;
using System.Xml;
namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic
{
    public abstract class AbstractKey: IComparable, IComparer<AbstractKey>, IXml
    {
        public string Key { get; private set; }
        public abstract string RowType { get; }
        public AbstractKey(string Key)
        {
            this.Key = Key;
        }

        public override bool Equals(object other)
        {
            // RowType is ignored, so keys of different subclasses with the same Key string count
            // as equal.
            return other is AbstractKey && this.Key.Equals((other as AbstractKey).Key);
        }

        public int CompareTo(object other)
        {
            if(other is AbstractKey)
            {
                return this.Key.CompareTo((other as AbstractKey).Key);
            }
            else
            {
                // Any non-key argument, null included, makes this key sort first.
                return -1;
            }
        }

        public override int GetHashCode()
        {
            return this.Key.GetHashCode();
        }

        public int Compare(AbstractKey x, AbstractKey y)
        {
            if(x == null)
            {
                // A null x sorts first even when y is also null, so two nulls never compare as
                // equal.
                return -1;
            }
            else if (y == null)
            {
                return 1;
            }
            return x.Key.CompareTo(y.Key);
        }

        public XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode)
        {
            var node= Doc.CreateNode(XmlNodeType.Element, "Key", null);
            ParentNode.AppendChild(node);
            // Append returns the added attribute, so its value can be set in the same statement.
            node.Attributes.Append(Doc.CreateAttribute("Key")).Value = this.Key;
            node.Attributes.Append(Doc.CreateAttribute("RowType")).Value = this.RowType;
            return node;
        }
    }
}
