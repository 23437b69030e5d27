/*
 * Builds keys for Tesseract rows in three levels: a fixed header key, a batch key, and a test key
 * that repeats the batch name before the test name. Non-header keys join their ROW_TYPE label and
 * arguments with "#@¤/!" and keep them as read-only properties.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class TesseractHeaderKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Tesseract Header";


        public TesseractHeaderKey() : base("[[[[[[[[[6 " + ROW_TYPE)
        {
        }
        
        public override string RowType { get { return ROW_TYPE; } }
    }

    public class TesseractBatchKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Tesseract Batch";


        public TesseractBatchKey(string BatchName) : base(ROW_TYPE + "#@¤/!" + BatchName)
        {
            this.BatchName = BatchName;
        }

        public string BatchName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class TesseractTestKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Tesseract Test";


        /// <summary>
        /// Example: ("B", "T") gives "Tesseract Test#@¤/!B#@¤/!T"; a null name concatenates as an
        /// empty segment rather than throwing.
        /// </summary>
        public TesseractTestKey(string BatchName, string TestName) : base(ROW_TYPE + "#@¤/!" + BatchName + "#@¤/!" + TestName)
        {
            this.BatchName = BatchName;
            this.TestName = TestName;
        }

        public string BatchName { get; private set; }
        public string TestName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }
}
