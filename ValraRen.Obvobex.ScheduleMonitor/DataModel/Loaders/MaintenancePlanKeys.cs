/*
 * Builds string keys for maintenance-plan rows in four levels: an argument-less header, then
 * database, object within a database given by schema and name, and command type on an object. Each
 * deeper key restates every parent argument in the same order after its own ROW_TYPE label, joined
 * by "#@¤/!". The parts are exposed as read-only properties.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class MaintenancePlanHeaderKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Maintenance Plan Header";


        /// <summary>
        /// Every instance shares one fixed string, with a bracket-and-digit prefix in place of the
        /// label-and-separator layout.
        /// </summary>
        public MaintenancePlanHeaderKey() : base("[[[[[[[[[3 " + ROW_TYPE)
        {
        }

        public override string RowType { get { return ROW_TYPE; } }
    }

    public class MaintenancePlanDbKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Maintenance Plan Database";


        public MaintenancePlanDbKey(string DatabaseName) : base(ROW_TYPE + "#@¤/!" + DatabaseName)
        {
            this.DatabaseName = DatabaseName;
        }

        public string DatabaseName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class MaintenancePlanObjectKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Maintenance Plan Object";


        /// <summary>
        /// Schema sits between database and object name, so objects with the same name in different
        /// schemas get distinct keys.
        /// </summary>
        public MaintenancePlanObjectKey(string DatabaseName, string SchemaName, string ObjectName)
            : base(ROW_TYPE + "#@¤/!" + DatabaseName + "#@¤/!" + SchemaName + "#@¤/!" + ObjectName)
        {
            this.DatabaseName = DatabaseName;
            this.SchemaName = SchemaName;
            this.ObjectName = ObjectName;
        }

        public string DatabaseName { get; private set; }
        public string SchemaName { get; private set; }
        public string ObjectName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class MaintenancePlanCommandKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Maintenance Plan Command";


        /// <summary>
        /// Example: ("Db", "dbo", "T", "Rebuild") gives "Maintenance Plan
        /// Command#@¤/!Db#@¤/!dbo#@¤/!T#@¤/!Rebuild".
        /// </summary>
        public MaintenancePlanCommandKey(string DatabaseName, string SchemaName, string ObjectName, string CommandType) 
            : base(ROW_TYPE + "#@¤/!" + DatabaseName + "#@¤/!" + SchemaName + "#@¤/!" + ObjectName + "#@¤/!" + CommandType)
        {
            this.DatabaseName = DatabaseName;
            this.SchemaName = SchemaName;
            this.ObjectName = ObjectName;
            this.CommandType = CommandType;
        }

        public string DatabaseName { get; private set; }
        public string SchemaName { get; private set; }
        public string ObjectName { get; private set; }
        public string CommandType { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }
}
