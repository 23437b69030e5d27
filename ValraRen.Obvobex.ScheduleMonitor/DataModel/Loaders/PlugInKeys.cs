/*
 * Builds plug-in row keys from a PlugIn object's definition name instead of a ROW_TYPE label. The
 * header key is "plugin", the separator and that name; a row key adds the parent row id and the
 * row id. Both keep the PlugIn object, and RowType still reports the class label.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class PlugInHeaderKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "PlugIn Header";


        /// <summary>
        /// Reads PlugIn.Definition.Name, so a null PlugIn or Definition throws
        /// NullReferenceException before any key string exists.
        /// </summary>
        public PlugInHeaderKey(ScheduleMonitor.DataModel.PlugIn.PlugIn PlugIn) : base("plugin#@¤/!" + PlugIn.Definition.Name)
        {
            this.PlugIn = PlugIn;
        }

        public ScheduleMonitor.DataModel.PlugIn.PlugIn PlugIn { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class PlugInRowKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "PlugIn Row";


        public PlugInRowKey(ScheduleMonitor.DataModel.PlugIn.PlugIn PlugIn, string ParentRowId, string RowId) : base("plugin#@¤/!" + PlugIn.Definition.Name + "#@¤/!" + ParentRowId + "#@¤/!" + RowId)
        {
            this.PlugIn = PlugIn;
        }

        public ScheduleMonitor.DataModel.PlugIn.PlugIn PlugIn { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }
}
