/*
 * Lets a type write itself as an XML node under a given parent.
 */
using System.Xml;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic
{
    public interface IXml
    {
        XmlNode SaveToXml(XmlDocument Doc, XmlNode ParentNode);
    }
}
