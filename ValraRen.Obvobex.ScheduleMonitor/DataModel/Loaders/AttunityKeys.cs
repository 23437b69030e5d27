/*
 * Builds string identifiers for Attunity rows at four levels: a single argument-less header, then
 * task, table within a task, and counter within a table. Each non-header key joins its ROW_TYPE
 * label and its arguments with the "#@¤/!" separator, passes that string to AbstractKey, and keeps
 * the arguments as read-only properties.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class AttunityHeaderKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Attunity Header";


        /// <summary>
        /// Takes no arguments, so every instance gets the same string, built from a fixed
        /// bracket-and-digit prefix and the label rather than from the separator layout.
        /// </summary>
        public AttunityHeaderKey() : base("[[[[[[[[[5 " + ROW_TYPE)
        {
        }
        
        public override string RowType { get { return ROW_TYPE; } }
    }

    public class AttunityStatisticsKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Attunity Statistics";


        /// <summary>
        /// Example: ("T1", "Orders", "Inserts") gives "Attunity
        /// Statistics#@¤/!T1#@¤/!Orders#@¤/!Inserts"; a null argument concatenates as an empty
        /// segment rather than throwing.
        /// </summary>
        public AttunityStatisticsKey(string TaskName, string TableName, string CounterName) : base(ROW_TYPE + "#@¤/!" + TaskName + "#@¤/!" + TableName + "#@¤/!" + CounterName)
        {
            this.TaskName = TaskName;
            this.TableName = TableName;
            this.CounterName = CounterName;
        }

        public string TaskName { get; private set; }
        public string TableName { get; private set; }
        public string CounterName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class AttunityTaskKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Attunity Task";


        public AttunityTaskKey(string TaskName) : base(ROW_TYPE + "#@¤/!" + TaskName)
        {
            this.TaskName = TaskName;
        }

        public string TaskName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class AttunityTableKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Attunity Table";


        public AttunityTableKey(string TaskName, string TableName) : base(ROW_TYPE + "#@¤/!" + TaskName + "#@¤/!" + TableName)
        {
            this.TaskName = TaskName;
            this.TableName = TableName;
        }

        public string TaskName { get; private set; }
        public string TableName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }
}
