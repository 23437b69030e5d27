/*
 * Builds string identifiers for IO rows in a header, database, file type and file hierarchy. Each
 * deeper key repeats its parents' arguments in the same order after its own ROW_TYPE label, joined
 * by "#@¤/!", so a file key carries database, file type and file name. The parts stay readable
 * through read-only properties.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class IoHeaderKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "IO Header";


        /// <summary>
        /// Argument-less, so every instance yields the same fixed string, with a bracket-and-digit
        /// prefix in place of the label-and-separator layout.
        /// </summary>
        public IoHeaderKey() : base("[[[[[[[[[4 " + ROW_TYPE)
        {
        }
        
        public override string RowType { get { return ROW_TYPE; } }
    }

    // baza danych
    public class IoDbKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "IO Database";


        public IoDbKey(string DatabaseName) : base(ROW_TYPE + "#@¤/!" + DatabaseName)
        {
            this.DatabaseName = DatabaseName;
        }

        public string DatabaseName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }


    public class IoFileTypeKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "IO File Type";


        public IoFileTypeKey(string DatabaseName, string FileType)
            : base(ROW_TYPE
                + "#@¤/!" + DatabaseName
                + "#@¤/!" + FileType)
        {
            this.DatabaseName = DatabaseName;
            this.FileType = FileType;
        }

        public string DatabaseName { get; private set; }
        public string FileType { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class IoDbFileKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "IO File";


        /// <summary>
        /// Example: ("Sales", "LOG", "sales_log") gives "IO File#@¤/!Sales#@¤/!LOG#@¤/!sales_log";
        /// its own ROW_TYPE keeps it distinct from the file-type key of the same database and type.
        /// </summary>
        public IoDbFileKey(string DatabaseName, string FileType, string FileName)
            : base(ROW_TYPE
                + "#@¤/!" + DatabaseName
                + "#@¤/!" + FileType
                + "#@¤/!" + FileName)
        {
            this.DatabaseName = DatabaseName;
            this.FileType = FileType;
            this.FileName = FileName;
        }

        public string DatabaseName { get; private set; }
        public string FileType { get; private set; }
        public string FileName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

}
