/*
 * Defines string keys for the rows of several monitored sources: SQL Agent steps, SSIS packages
 * and tasks, running queries, history days, error logs and disk usage. Most classes join a
 * ROW_TYPE label and their constructor arguments with "#@¤/!" and pass the result to AbstractKey,
 * and their RowType override returns that label. Dates and ids are formatted to fixed patterns
 * before joining, and history keys either append a date segment or derive from a parent key class.
 * The error-log entry keys go through ErrorLogAbstractKey, which puts the log file type name in
 * front of the label.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;


namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class StepKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Agent Step";


        /// <summary>
        /// StepId is zero-padded to five digits, so 7 becomes "00007" and ids up to 99999 have
        /// equal width and compare in numeric order as text. None of the arguments are kept as
        /// properties.
        /// </summary>
        public StepKey(string CategoryName, string JobName, int StepId) 
            : base(ROW_TYPE + "#@¤/!" +  CategoryName + "#@¤/!" + JobName + "#@¤/!" + StepId.ToString("00000"))
        {
        }

        public override string RowType { get { return ROW_TYPE; } }
    }

    /// <summary>
    /// Shares the "Agent Step" label with StepKey, so RowType cannot tell the two apart; only the
    /// trailing run-date segment makes the key string differ.
    /// </summary>
    public class StepHistoryKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Agent Step";


        /// <summary>
        /// Under .NET formatting rules the "/" in "yyyy/MM/dd" is the current culture's date
        /// separator, so the exact text of the date segment follows the culture in effect.
        /// </summary>
        public StepHistoryKey(string CategoryName, string JobName, int StepId, System.DateTime RunDate)
            : base(ROW_TYPE + "#@¤/!" + CategoryName + "#@¤/!" + JobName + "#@¤/!" + StepId.ToString("00000") + "#@¤/!" + RunDate.ToString("yyyy/MM/dd"))
        {
        }

        public override string RowType { get { return ROW_TYPE; } }
    }

    public class SsisPackageKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "SSIS Package";


        /// <summary>
        /// Both optional terms are appended after a separator even when null, because null
        /// concatenates as empty text, so a plain package key ends with two empty segments: ("F",
        /// "P", "Pk") gives "SSIS Package#@¤/!F#@¤/!P#@¤/!Pk#@¤/!#@¤/!". The extra terms are not
        /// kept as properties.
        /// </summary>
        public SsisPackageKey(string Folder, string Project, string Package, string AdditionalTerms1 = null, string AdditionalTerms2 = null)
            : base(ROW_TYPE + "#@¤/!" + Folder + "#@¤/!" + Project + "#@¤/!" + Package + "#@¤/!" + AdditionalTerms1 + "#@¤/!" + AdditionalTerms2)
        {
            this.Folder = Folder;
            this.Project = Project;
            this.Package = Package;
        }

        public string Folder { get; private set; }
        public string Project { get; private set; }
        public string Package { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    /// <summary>
    /// Reuses the package key layout with the run date as the first extra term, so it inherits the
    /// "SSIS Package" RowType and differs from the plain package key only in that segment.
    /// </summary>
    public class SsisPackageHistoryKey : SsisPackageKey
    {
        public SsisPackageHistoryKey(string Folder, string Project, string Package, System.DateTime RunDate)
            : base(Folder, Project, Package, RunDate.ToString("yyyy/MM/dd"))
        {
            this.RunDate = RunDate;
        }

        public System.DateTime RunDate { get; private set; }
    }

    public class SsisPackageTaskKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "SSIS Task";


        /// <summary>
        /// As with the package key, a null AdditionalTerms still adds a trailing separator followed
        /// by an empty segment after TaskName.
        /// </summary>
        public SsisPackageTaskKey(string Folder, string Project, string Package, string TaskName, string AdditionalTerms = null)
            : base(ROW_TYPE + "#@¤/!" + Folder + "#@¤/!" + Project + "#@¤/!" + Package + "#@¤/!" + TaskName + "#@¤/!" + AdditionalTerms)
        {
            this.Folder = Folder;
            this.Project = Project;
            this.Package = Package;
            this.TaskName = TaskName;
        }

        public string Folder { get; private set; }
        public string Project { get; private set; }
        public string Package { get; private set; }
        public string TaskName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    /// <summary>
    /// Places the formatted run date in the task key's AdditionalTerms slot and keeps the original
    /// DateTime in RunDate.
    /// </summary>
    public class SsisPackageTaskHistoryKey : SsisPackageTaskKey
    {
        public SsisPackageTaskHistoryKey(string Folder, string Project, string Package, string TaskName, System.DateTime RunDate)
            : base(Folder, Project, Package, TaskName, RunDate.ToString("yyyy/MM/dd"))
        {
            this.RunDate = RunDate;
        }

        public System.DateTime RunDate { get; private set; }
    }


    public class SsisM3StagingKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "SSIS M3 Staging";


        /// <summary>
        /// Folder, project, package and action name appear in that order after the label, with no
        /// padding or case changes.
        /// </summary>
        public SsisM3StagingKey(string SsisFolder, string SsisProject, string SsisPackage, string FullActionName)
            : base(ROW_TYPE + "#@¤/!" + SsisFolder + "#@¤/!" + SsisProject + "#@¤/!" + SsisPackage + "#@¤/!" + FullActionName)
        {
            this.SsisFolder = SsisFolder;
            this.SsisProject = SsisProject;
            this.SsisPackage = SsisPackage;
            this.FullActionName = FullActionName;
        }

        public string SsisFolder { get; private set; }
        public string SsisProject { get; private set; }
        public string SsisPackage { get; private set; }
        public string FullActionName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    /// <summary>
    /// Top level of the running-query keys: one key per grouping value, which the detail and
    /// performance keys repeat as their first segment after the label.
    /// </summary>
    public class QueryGroupKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Running Query Group";


        public QueryGroupKey(string GroupingValue) : base(ROW_TYPE + "#@¤/!" + GroupingValue)
        {
            this.GroupingValue = GroupingValue;
        }

        public string GroupingValue { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class QueryDetailKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Running Query Detail";


        /// <summary>
        /// Joins the grouping value, StartDate to the millisecond in 24-hour time, and SessionId in
        /// plain decimal, in that order. Only StartDate and SessionId are kept as properties.
        /// </summary>
        public QueryDetailKey(string GroupingValue, System.DateTime StartDate, int SessionId) 
            : base(ROW_TYPE + "#@¤/!" + GroupingValue + "#@¤/!" + StartDate.ToString("yyyy/MM/dd HH:mm:ss.fff") + "#@¤/!" + SessionId)
        {
            this.StartDate = StartDate;
            this.SessionId = SessionId;
        }

        public System.DateTime StartDate { get; private set; }
        public int SessionId { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }
    
    public class QueryPerfKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Running Query Perf";


        /// <summary>
        /// Uses the same segments as QueryDetailKey after its own label and adds the counter name
        /// last, so a perf key and its query's detail key agree on every segment except the label
        /// and the trailing counter.
        /// </summary>
        public QueryPerfKey(string GroupingValue, System.DateTime StartDate, int SessionId, string PerfCounterName) 
            : base(ROW_TYPE + "#@¤/!" + GroupingValue + "#@¤/!" + StartDate.ToString("yyyy/MM/dd HH:mm:ss.fff") + "#@¤/!" + SessionId + "#@¤/!" + PerfCounterName)
        {
            this.StartDate = StartDate;
            this.SessionId = SessionId;
            this.PerfCounterName = PerfCounterName;
        }

        public System.DateTime StartDate { get; private set; }
        public int SessionId { get; private set; }
        public string PerfCounterName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class LiveQueryMonitorKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Live Query Monitor";


        public LiveQueryMonitorKey(string GroupingValue, string IndicatorName) : base(ROW_TYPE + "#@¤/!" + GroupingValue + "#@¤/!" + IndicatorName)
        {
            this.GroupingValue = GroupingValue;
            this.IndicatorName = IndicatorName;
        }

        public string GroupingValue { get; private set; }
        public string IndicatorName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class HistoryDayKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "History Day";


        /// <summary>
        /// Each date part is subtracted from a fixed bound and zero-padded: the year becomes 10000
        /// minus the year in four digits, the month 100 minus the month in two, and the day 31
        /// minus the day in two. Month 12 becomes 88 and month 1 becomes 99; day 31 becomes 00 and
        /// day 1 becomes 30. Because every part has a fixed width, a later day always produces a
        /// lower string under ordinal comparison, so newer days come first in that order.
        /// </summary>
        public HistoryDayKey(System.DateTime Day)
            : base(string.Format("{0}#@¤/!{1:0000}/{2:00}/{3:00}", ROW_TYPE, 10000 - Day.Year, 100 - Day.Month, 31 - Day.Day))
        {
        }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class ErrorLogHeaderKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Error Log Header";


        /// <summary>
        /// Argument-less header key; like the other header keys, its string starts with a run of
        /// '[' characters and a digit instead of the label and separator.
        /// </summary>
        public ErrorLogHeaderKey() : base("[[[[[[[[[1 " + ROW_TYPE)
        {
        }
        
        public override string RowType { get { return ROW_TYPE; } }
    }


    public class ErrorLogTypeKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Error Log Type";


        /// <summary>
        /// The enum value is written by its member name through ToString, so the key follows the
        /// member's name rather than its numeric value.
        /// </summary>
        public ErrorLogTypeKey(Loaders.ErrorLog.ErrorLogLoader.LogFileType LogFileType) : base(ROW_TYPE + "#@¤/!" + LogFileType.ToString())
        {
            this.LogFileType = LogFileType;
        }

        public Loaders.ErrorLog.ErrorLogLoader.LogFileType LogFileType { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }


    public class ErrorLogAlwaysOnAvailabilityGroupKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Always On Availability Group";


        public ErrorLogAlwaysOnAvailabilityGroupKey(string AvailabilityGroupName) : base(ROW_TYPE + "#@¤/!" + AvailabilityGroupName)
        {
            this.AvailabilityGroupName = AvailabilityGroupName;
        }

        public string AvailabilityGroupName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }
    

    /// <summary>
    /// Base for error-log entry keys: the key string is the LogFileType name, the separator, and
    /// then the Key supplied by the subclass, which in every subclass here begins with that
    /// subclass's label. ErrorLogAgentKey("x") thus gives "AgentLog#@¤/!Error Log Agent#@¤/!x".
    /// This class does not override RowType; each subclass here does.
    /// </summary>
    public abstract class ErrorLogAbstractKey : AbstractKey
    {
        public ErrorLogAbstractKey(Loaders.ErrorLog.ErrorLogLoader.LogFileType LogFileType, string Key) : base(LogFileType 
            + "#@¤/!" + Key)
        {
            this.LogFileType = LogFileType;
        }

        public Loaders.ErrorLog.ErrorLogLoader.LogFileType LogFileType { get; protected set; }
    }

    public class ErrorLogAgentKey : ErrorLogAbstractKey
    {
        public static readonly string ROW_TYPE = "Error Log Agent";


        public ErrorLogAgentKey(string LogText) : base(Loaders.ErrorLog.ErrorLogLoader.LogFileType.AgentLog, ROW_TYPE + "#@¤/!" + LogText)
        {
            this.LogText = LogText;
        }

        public string LogText { get; private set; }

        public override string RowType { get { return ROW_TYPE; } }
    }


    public class ErrorLogMssqlGroupedKey : ErrorLogAbstractKey
    {
        public static readonly string ROW_TYPE = "Error Log MSSQL";


        /// <summary>
        /// Shares both the "Error Log MSSQL" label and the MssqlLog type with
        /// ErrorLogMssqlDetailKey; the grouped key has one segment after the label where the detail
        /// key has two.
        /// </summary>
        public ErrorLogMssqlGroupedKey(string ErrorClass) : base(Loaders.ErrorLog.ErrorLogLoader.LogFileType.MssqlLog, ROW_TYPE + "#@¤/!" + ErrorClass)
        {
            this.ErrorClass = ErrorClass;
        }

        public string ErrorClass { get; private set; }

        public override string RowType { get { return ROW_TYPE; } }
    }


    public class ErrorLogAlwaysOnKey : ErrorLogAbstractKey
    {
        public static readonly string ROW_TYPE = "Error Log Always On";


        /// <summary>
        /// Filed under the MssqlLog type rather than a separate type, so its strings begin with
        /// that type's name followed by the "Error Log Always On" label.
        /// </summary>
        public ErrorLogAlwaysOnKey(string EventName) : base(Loaders.ErrorLog.ErrorLogLoader.LogFileType.MssqlLog, ROW_TYPE + "#@¤/!" + EventName)
        {
            this.EventName = EventName;
        }

        public string EventName { get; private set; }

        public override string RowType { get { return ROW_TYPE; } }
    }


    public class ErrorLogMssqlDetailKey : ErrorLogAbstractKey
    {
        public static readonly string ROW_TYPE = "Error Log MSSQL";


        public ErrorLogMssqlDetailKey(string Category, string ErrorTemplate) : base(Loaders.ErrorLog.ErrorLogLoader.LogFileType.MssqlLog, ROW_TYPE + "#@¤/!" + Category + "#@¤/!" + ErrorTemplate)
        {
            this.Category = Category;
            this.ErrorTemplate = ErrorTemplate;
        }


        public string Category { get; private set; }
        public string ErrorTemplate { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }


    public class DiskUsageHeaderKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Disk Usage Header";


        /// <summary>
        /// Argument-less; its digit prefix is the same as SqlMemoryHeaderKey's, and only the label
        /// text that follows keeps the two header strings different.
        /// </summary>
        public DiskUsageHeaderKey() : base("[[[[[[[[[2 " + ROW_TYPE)
        {
        }
        
        public override string RowType { get { return ROW_TYPE; } }
    }

    public class DiskUsageGroupKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Disk Usage Group";


        public DiskUsageGroupKey(string GroupName) : base(ROW_TYPE + "#@¤/!" + GroupName)
        {
            this.GroupName = GroupName;
        }

        public string GroupName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class DiskUsageDriveKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Disk Usage Drive";


        public DiskUsageDriveKey(string DriveName) : base(ROW_TYPE + "#@¤/!" + DriveName)
        {
            this.DriveName = DriveName;
        }

        public string DriveName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    public class DiskUsageDriveFileTypeKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Disk Usage Drive File Type";


        /// <summary>
        /// Repeats the drive name that DiskUsageDriveKey uses on its own, then adds the file type
        /// as a second segment.
        /// </summary>
        public DiskUsageDriveFileTypeKey(string DriveName, string FileType) : base(ROW_TYPE + "#@¤/!" + DriveName + "#@¤/!" + FileType)
        {
            this.DriveName = DriveName;
            this.FileType = FileType;
        }

        public string DriveName { get; private set; }
        public string FileType { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }

    // baza danych
    public class DiskUsageDbKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Disk Usage Database";


        public DiskUsageDbKey(string DatabaseName) : base(ROW_TYPE + "#@¤/!" + DatabaseName)
        {
            this.DatabaseName = DatabaseName;
        }

        public string DatabaseName { get; private set; }


        public override string RowType { get { return ROW_TYPE; } }
    }


    public class DiskUsageFileTypeKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Disk Usage File Type";


        /// <summary>
        /// Database comes before file type; DiskUsageDbFileKey repeats both, in the same order,
        /// before the file name.
        /// </summary>
        public DiskUsageFileTypeKey(string DatabaseName, string FileType) : base(ROW_TYPE 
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

    public class DiskUsageDbFileKey : AbstractKey
    {
        public static readonly string ROW_TYPE = "Disk Usage File";


        public DiskUsageDbFileKey(string DatabaseName, string FileType, string FileName)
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
