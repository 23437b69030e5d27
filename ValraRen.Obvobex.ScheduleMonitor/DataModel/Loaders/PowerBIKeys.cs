/*
 * Builds keys for Power BI rows: an argument-less header, a category key and a path key, with each
 * non-header key joining its ROW_TYPE label and argument with "#@¤/!".
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class PowerBIHeaderKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Power BI Header";


        public PowerBIHeaderKey() : base("[[[[[[[[[8 " + ROW_TYPE)
        {
        }
        
        public override string RowType { get { return ROW_TYPE; } }
    }

    public class PowerBICategoryKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Power BI Category";


        public PowerBICategoryKey(string Category) : base(ROW_TYPE + "#@¤/!" + Category)
        {
            this.Category = Category;
        }

        public string Category { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class PowerBIPathKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Power BI Path";


        /// <summary>
        /// Lowercases the path for both the key and the Path property, so paths that differ only in
        /// letter case give the same key; a null path throws on ToLower.
        /// </summary>
        public PowerBIPathKey(string Path) : base(ROW_TYPE + "#@¤/!" + Path.ToLower())
        {
            this.Path = Path.ToLower();
        }

        public string Path { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }
}
