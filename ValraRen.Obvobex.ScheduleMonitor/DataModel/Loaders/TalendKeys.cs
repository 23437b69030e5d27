/*
 * Builds keys for Talend rows in three levels: a fixed header key, a project key, and a job key
 * that repeats the project before the job name. Non-header keys join their ROW_TYPE label and
 * arguments with "#@¤/!" and keep the arguments as read-only properties.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class TalendHeaderKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Talend Header";


        public TalendHeaderKey() : base("[[[[[[[[[9 " + ROW_TYPE)
        {
        }
        
        public override string RowType { get { return ROW_TYPE; } }
    }

    public class TalendProjectKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Talend Project";


        public TalendProjectKey(string Project) : base(ROW_TYPE + "#@¤/!" + Project)
        {
            this.Project = Project;
        }

        public string Project { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class TalendJobKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Talend Job";


        /// <summary>
        /// Example: ("P", "J") gives "Talend Job#@¤/!P#@¤/!J", so the same job name in two projects
        /// still yields two different keys.
        /// </summary>
        public TalendJobKey(string Project, string Job) : base(ROW_TYPE + "#@¤/!" + Project + "#@¤/!" + Job)
        {
            this.Project = Project;
            this.Job = Job;
        }

        public string Project { get; private set; }
        public string Job { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }
}
