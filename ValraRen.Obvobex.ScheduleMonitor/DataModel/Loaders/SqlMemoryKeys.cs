/*
 * Builds keys for SQL memory rows: a fixed header key, and a group key that joins its ROW_TYPE
 * label and the group name with "#@¤/!".
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class SqlMemoryHeaderKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Sql Memory Header";


        /// <summary>
        /// Uses the same digit prefix as DiskUsageHeaderKey; the label text after it keeps the two
        /// strings different.
        /// </summary>
        public SqlMemoryHeaderKey() : base("[[[[[[[[[2 " + ROW_TYPE)
        {
        }
        
        public override string RowType { get { return ROW_TYPE; } }
    }

    public class SqlMemoryGroupKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Sql Memory Group";


        public SqlMemoryGroupKey(string GroupName) : base(ROW_TYPE + "#@¤/!" + GroupName)
        {
            this.GroupName = GroupName;
        }

        public string GroupName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }
}
