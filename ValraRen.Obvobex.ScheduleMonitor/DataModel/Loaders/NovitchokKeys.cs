/*
 * Builds the two key kinds for Novitchok rows: an argument-less header key with a fixed
 * bracket-and-digit prefix, and a batch key that joins its ROW_TYPE label and the environment name
 * with "#@¤/!" and keeps that name as a property.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class NovitchokHeaderKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Novitchok Header";


        public NovitchokHeaderKey() : base("[[[[[[[[[7 " + ROW_TYPE)
        {
        }
        
        public override string RowType { get { return ROW_TYPE; } }
    }

    public class NovitchokBatchKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Novitchok Batch";


        public NovitchokBatchKey(string Environment) : base(ROW_TYPE + "#@¤/!" + Environment)
        {
            this.Environment = Environment;
        }

        public string Environment { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }
}
