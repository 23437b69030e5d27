/*
 * Reads SQL Server Agent step runs that overlap a date window from msdb and builds one row per
 * step, or per step and day, with one item for each run. Each item holds status, times, duration
 * and messages, plus the package it runs for SSIS steps. Two queries fill a temp table on one
 * connection, first with the current steps of running jobs and then with finished step history. A
 * final select joins that table to job, category and step definitions, ordered by job and start
 * time. The reader loop relies on that order to keep a run that crosses midnight under one day,
 * and it also indexes SSIS steps by package. Progress is reported through an optional task list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ValraRen.Obvobex.Connection;
using System.Text.RegularExpressions;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    namespace Agent
    {
        /// <summary>
        /// Callers read Steps and SsisPackages after Load, and both are replaced with new
        /// collections on every load.
        /// </summary>
        public class AgentStepLoader : AbstractLoader
        {
            /// <summary>
            /// One image, loaded once and shared by every step row.
            /// </summary>
            private static System.Drawing.Image _ImageAgentStep = ScheduleMonitor.Resources.Resources.AgentStep;

            //Parameters
            private DatabaseConnection _DbConnection;
            private string _JobNameFilter;
            private bool _SplitByDay;
            //Results
            ExpandedMemory _ExpandedMemory;
            DateTime _StartDate;
            DateTime _EndDate;
            private ExpectedTasks _ExpectedTasks;
            // https://stackoverflow.com/questions/3929976/how-to-parse-sql-server-agent-job-ssis-statement-to-find-server-name
            // /SERVER "\"(local)\"" --> Server name doesn't contain " nor \
            // /SERVER MyDedicServeur --> Server name ends with a space
            readonly Regex _SsisCommand = new Regex(@"/ISSERVER \""\\\""\\SSISDB\\(?<Folder>[^\\]+)\\(?<Project>[^\\]+)\\(?<Package>[^\""]+)\\\""\"".*/SERVER (?<Server>[^ \""]+)?(?:\""\\\""(?<Server>[^\""]+)\\\""\"")?", RegexOptions.Compiled);

            /// <summary>
            /// Step rows keyed by step key, or by step history key when split by day, kept sorted
            /// by the key's comparison. Each row's Parent is left null here for the job side to
            /// fill in.
            /// </summary>
            public IDictionary<AbstractKey, Row> Steps { get; private set; }
            /// <summary>
            /// Maps each package key to the step rows that run that package. The inner dictionary
            /// is keyed by step key, so a row appears at most once per package.
            /// </summary>
            public IDictionary<AbstractKey, IDictionary<AbstractKey, Row>> SsisPackages { get; private set; }

            /// <summary>
            /// Constructor to allow loading of Agent's steps
            /// </summary>
            /// <param name="JobNameFilter">null or a job name to filter</param>
            /// <param name="SplitByDay">true or false if must group by day</param>
            public AgentStepLoader(string JobNameFilter, bool SplitByDay)
                : base(TaskDefinition.AgentStepLoad)
            {
                _JobNameFilter = JobNameFilter;
                _SplitByDay = SplitByDay;
            }

            /// <summary>
            /// Load information
            /// </summary>
            /// <param name="DbConnection"></param>
            /// <param name="ExpandedMemory"></param>
            /// <param name="ExpectedTasks"></param>
            /// <param name="StartDate"></param>
            /// <param name="EndDate"></param>
            /// <returns></returns>
            public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
            {
                // Runs synchronously on the calling thread and returns the same collection that is
                // exposed as Steps.
                _DbConnection = DbConnection;
                _ExpandedMemory = ExpandedMemory;
                _ExpectedTasks = ExpectedTasks;
                _StartDate = StartDate;
                _EndDate = EndDate;
                LoadStep();
                return Steps;
            }

            /// <summary>
            /// Returns true only when the count of dbo.sysjobsteps tables visible in msdb is
            /// exactly 1. Any exception while connecting or querying gives false.
            /// </summary>
            private Boolean CheckMsdbAccess()
            {
                // Test if I can read msdb
                try
                {
                    using (IDbConnection conn = _DbConnection.GetConnection())
                    {
                        int testMsdb = Helper.ExecuteScalar<int>(conn, @"
SELECT COUNT(1) AS YesIHaveAccess
FROM msdb.sys.tables t
INNER JOIN msdb.sys.schemas s ON s.schema_id = t.schema_id
WHERE s.name = 'dbo'
AND t.name = 'sysjobsteps'", 0);
                        return (testMsdb == 1);
                    }
                }
                catch (Exception e)
                {
                    return false;
                }
            }

            /// <summary>
            /// Task status goes to Running, then to Done, to Aborted (no msdb access or thread
            /// abort) or to Error (rethrown). With no msdb access, or in offline mock mode, the
            /// collections stay empty rather than null.
            /// </summary>
            private void LoadStep()
            {
                try
                {
                    // The task list is optional, and every status update is skipped when it is
                    // null.
                    if (_ExpectedTasks != null)
                    {
                        _ExpectedTasks.Add(this.Task, ExpectedTasks.Status.Running);
                    }

                    //Init
                    Steps = new SortedList<AbstractKey, Row>();
                    SsisPackages = new Dictionary<AbstractKey, IDictionary<AbstractKey, Row>>();

                    // Test if I can read msdb
                    if (CheckMsdbAccess() == false)
                    {
                        if (_ExpectedTasks != null)
                        {
                            _ExpectedTasks.SetStatus(this.Task, ExpectedTasks.Status.Aborted);
                        }
                        return;
                    }

                    //Expanded Memory
                    int expStepId = Int32.MaxValue;
                    // These hold the step id, job name and key date of the previous reader row.
                    // Starting the id at Int32.MaxValue makes the first row always begin a new
                    // run.
                    String expJobName = null;
                    DateTime expKeyDate = DateTime.MinValue;

                    //Mock
                    if (DatabaseConnection.MOCK_OFFLINE)
                    {
                        // The msdb access check above still runs before this offline check.
                        if (_ExpectedTasks != null)
                        {
                            _ExpectedTasks.SetStatus(this.Task, ExpectedTasks.Status.Done);
                        }
                        return;
                    }

                    // #TmpHistory is a session temp table, so creating it, both fill queries and
                    // the final read must all use this one connection.
                    using (IDbConnection conn = _DbConnection.GetConnection())
                    {
                        // The table is dropped first if present, so CREATE does not fail when the
                        // session already has one.
                        Helper.ExecuteNonQuery(conn, @"
IF OBJECT_ID('tempdb..#TmpHistory') IS NOT NULL
  DROP TABLE #TmpHistory ;
CREATE TABLE #TmpHistory
(
	job_id UNIQUEIDENTIFIER,
	step_id INT,
	run_date INT,
	run_time INT,
	run_duration INT,
	run_status INT,
	message NVARCHAR(MAX)
) ;", 0);

                        // Load running jobs (see https://support.microsoft.com/en-us/kb/325360)
                        try
                        {
                            // Running jobs are not yet in sysjobhistory, so this adds one row per
                            // running job for its current step. Any failure in this block is
                            // swallowed and only history is loaded.
                            using (IDbCommand cmd = conn.CreateCommand())
                            {
                                cmd.CommandTimeout = Timeout;
                                // The current step's start is taken as the later of the job start
                                // and the latest end among its steps' last runs. Elapsed time is
                                // encoded as HHMMSS, so 3723 s gives 1*10000 + 2*100 + 3 = 10203,
                                // and status is 4. Only activity rows from the highest Agent
                                // session id are used.
                                cmd.CommandText = String.Format(@"
DECLARE @can_see_all_running_jobs INT
DECLARE @job_owner   sysname
DECLARE @xp_results TABLE (
						job_id                UNIQUEIDENTIFIER NOT NULL,  
                        last_run_date         INT              NOT NULL,  
                        last_run_time         INT              NOT NULL,  
                        next_run_date         INT              NOT NULL,  
                        next_run_time         INT              NOT NULL,  
                        next_run_schedule_id  INT              NOT NULL,  
                        requested_to_run      INT              NOT NULL, -- BOOL  
                        request_source        INT              NOT NULL,  
                        request_source_id     sysname          COLLATE database_default NULL,  
                        running               INT              NOT NULL, -- BOOL  
                        current_step          INT              NOT NULL,  
                        current_retry_attempt INT              NOT NULL,  
                        job_state             INT              NOT NULL)  

SELECT @job_owner = SUSER_SNAME()  , @can_see_all_running_jobs = ISNULL(IS_SRVROLEMEMBER(N'sysadmin'), 0)
IF (@can_see_all_running_jobs = 0)  
	SELECT @can_see_all_running_jobs = ISNULL(IS_MEMBER(N'SQLAgentReaderRole'), 0)  
  
INSERT INTO @xp_results  
EXECUTE master.dbo.xp_sqlagent_enum_jobs @can_see_all_running_jobs, @job_owner

INSERT INTO #TmpHistory ( job_id, step_id, run_date, run_time, run_duration, run_status, [message] )
SELECT
	xpr.job_id,
	xpr.current_step,
	CAST(CONVERT(VARCHAR, ja.start_execution_date, 112) AS INT),
	DATEPART(HOUR, ja.start_execution_date) * 10000 + DATEPART(MINUTE, ja.start_execution_date) * 100 + DATEPART(SECOND, ja.start_execution_date),
	(DATEDIFF(SECOND, ja.start_execution_date, GETDATE()) / 3600) * 10000 + ((DATEDIFF(SECOND, ja.start_execution_date, GETDATE()) / 60) % 60) * 100 + (DATEDIFF(SECOND, ja.start_execution_date, GETDATE()) % 60),
	4 AS run_status,
	'Currently running...' AS [message]
FROM @xp_results xpr
INNER JOIN
(
	SELECT ja.job_id, CASE WHEN js.StepRunEndDate > ja.start_execution_date THEN js.StepRunEndDate ELSE start_execution_date END AS start_execution_date
	FROM msdb.dbo.sysjobactivity ja
	LEFT JOIN
	(
		SELECT
			js.job_id,
			MAX(CASE WHEN js.last_run_time > 0 THEN DATEADD(SECOND, js.last_run_duration % 100, DATEADD(MINUTE, (js.last_run_duration / 100) % 100, DATEADD(HOUR, js.last_run_duration / 10000, DATEADD(SECOND, js.last_run_time % 100, DATEADD(MINUTE, (js.last_run_time / 100) % 100, DATEADD(HOUR, js.last_run_time / 10000, CONVERT(DATETIME, CAST(js.last_run_date AS VARCHAR), 112))))))) ELSE NULL END) AS StepRunEndDate
		FROM msdb.dbo.sysjobsteps js
		GROUP BY js.job_id
	) js ON js.job_id = ja.job_id
	WHERE ja.session_id = (SELECT MAX(jaa.session_id) FROM msdb.dbo.sysjobactivity jaa)
) ja ON ja.job_id = xpr.job_id
{0}
WHERE xpr.running = 1
AND ja.start_execution_date BETWEEN @StartDate AND @EndDate
"
, String.IsNullOrEmpty(_JobNameFilter) ? "/* No filter on job name */" : "INNER JOIN msdb.dbo.sysjobs j ON j.job_id = xpr.job_id AND j.name = @JobName"
);
                                Helper.AddParameter(cmd, "StartDate", _StartDate);
                                Helper.AddParameter(cmd, "EndDate", _EndDate);
                                // {0} is either a plain SQL comment or a join on @JobName. JobName
                                // is added only in the second case so the parameters match the
                                // text, and the history query below does the same.
                                if (!String.IsNullOrEmpty(_JobNameFilter))
                                {
                                    Helper.AddParameter(cmd, "JobName", _JobNameFilter);
                                }
                                cmd.ExecuteNonQuery();
                            }
                        }
                        catch(Exception e)
                        {
                        }

                        // Load history jobs
                        using (IDbCommand cmd = conn.CreateCommand())
                        {
                            cmd.CommandTimeout = Timeout;
                            // First finds the lowest instance_id among history rows that overlap
                            // the window, and the copy then skips older rows. It copies
                            // overlapping rows except step_id 0, which Agent writes for the job
                            // outcome. run_date is yyyymmdd, while run_time and run_duration are
                            // HHMMSS, decoded with DATEADD.
                            cmd.CommandText = String.Format(@"
DECLARE @MinInstanceId INT
SELECT @MinInstanceId = ISNULL(MIN(jh.instance_id), 0)
FROM msdb.dbo.sysjobhistory jh WITH (NOLOCK)
WHERE DATEADD(DAY, jh.run_time / 1000000, DATEADD(HOUR, (jh.run_time / 10000) % 100, DATEADD(MINUTE, (jh.run_time / 100) % 100, DATEADD(SECOND, (jh.run_time % 100), CONVERT(DATETIME, CAST(jh.run_date AS varchar), 102))))) <= @EndDate
AND DATEADD(DAY, jh.run_duration / 1000000, DATEADD(HOUR, (jh.run_duration / 10000) % 100, DATEADD(MINUTE, (jh.run_duration / 100) % 100, DATEADD(SECOND, (jh.run_duration % 100), DATEADD(DAY, jh.run_time / 1000000, DATEADD(HOUR, (jh.run_time / 10000) % 100, DATEADD(MINUTE, (jh.run_time / 100) % 100, DATEADD(SECOND, (jh.run_time % 100), CONVERT(DATETIME, CAST(jh.run_date AS varchar), 102))))))))) >= @StartDate
;
WITH History AS
(
	SELECT
		*,
		DATEADD(DAY, jh.run_time / 1000000, DATEADD(HOUR, (jh.run_time / 10000) % 100, DATEADD(MINUTE, (jh.run_time / 100) % 100, DATEADD(SECOND, (jh.run_time % 100), CONVERT(DATETIME, CAST(jh.run_date AS varchar), 102))))) AS run_start_date,
		DATEADD(DAY, jh.run_duration / 1000000, DATEADD(HOUR, (jh.run_duration / 10000) % 100, DATEADD(MINUTE, (jh.run_duration / 100) % 100, DATEADD(SECOND, (jh.run_duration % 100), DATEADD(DAY, jh.run_time / 1000000, DATEADD(HOUR, (jh.run_time / 10000) % 100, DATEADD(MINUTE, (jh.run_time / 100) % 100, DATEADD(SECOND, (jh.run_time % 100), CONVERT(DATETIME, CAST(jh.run_date AS varchar), 102))))))))) AS run_end_date
	FROM msdb.dbo.sysjobhistory jh
)
INSERT INTO #TmpHistory ( job_id, step_id, run_date, run_time, run_duration, run_status, message )
SELECT jh.job_id, jh.step_id, jh.run_date, jh.run_time, jh.run_duration, jh.run_status, jh.message
FROM History jh
{0}
WHERE 1 = 1
AND jh.step_id <> 0
AND jh.run_start_date <= @EndDate
AND jh.run_end_date >= @StartDate
AND jh.instance_id >= @MinInstanceId

SELECT
	ISNULL(c.name, '???') AS CategoryName,
	j.name AS JobName,
	js.step_name AS StepName,
	jh.message AS StepMessage,
	DATEADD(SECOND, jh.run_time % 100, DATEADD(MINUTE, (jh.run_time / 100) % 100, DATEADD(HOUR, jh.run_time / 10000, CONVERT(DATETIME, CAST(jh.run_date AS VARCHAR), 112)))) AS StepRunStartDate,
	DATEADD(SECOND, jh.run_duration % 100, DATEADD(MINUTE, (jh.run_duration / 100) % 100, DATEADD(HOUR, jh.run_duration / 10000, DATEADD(SECOND, jh.run_time % 100, DATEADD(MINUTE, (jh.run_time / 100) % 100, DATEADD(HOUR, jh.run_time / 10000, CONVERT(DATETIME, CAST(jh.run_date AS VARCHAR), 112))))))) AS StepRunEndDate,
	jh.run_duration AS StepRunDurationInSecond,
	jh.run_status AS StepRunStatus,
    js.subsystem AS StepSubSystem,
    js.command AS StepCommand,
    js.step_id AS StepId
FROM #TmpHistory jh
INNER JOIN msdb.dbo.sysjobs j WITH (NOLOCK) ON j.job_id = jh.job_id
LEFT JOIN msdb.dbo.syscategories c WITH (NOLOCK) ON c.category_id = j.category_id
INNER JOIN msdb.dbo.sysjobsteps js WITH (NOLOCK) ON js.job_id = jh.job_id AND js.step_id = jh.step_id
ORDER BY j.job_id, jh.run_date, jh.run_time
", String.IsNullOrEmpty(_JobNameFilter) ? "/* No filter on job name */" : "INNER JOIN msdb.dbo.sysjobs j ON j.job_id = jh.job_id AND j.name = @JobName");
                            Helper.AddParameter(cmd, "StartDate", _StartDate);
                            Helper.AddParameter(cmd, "EndDate", _EndDate);
                            if (!String.IsNullOrEmpty(_JobNameFilter))
                            {
                                Helper.AddParameter(cmd, "JobName", _JobNameFilter);
                            }
                            // Columns are read by position: 0 category, 1 job, 2 step name, 3
                            // message, 4 start, 5 end, 6 HHMMSS duration, 7 status, 8 subsystem, 9
                            // command, 10 step id. Reordering the final SELECT breaks this loop.
                            using (IDataReader rdr = cmd.ExecuteReader())
                            {
                                while (rdr.Read())
                                {
                                    // Extract datas
                                    String jobName = rdr[1].ToString();
                                    DateTime startDate = Convert.ToDateTime(rdr[4]);

                                    int stepId = Convert.ToInt32(rdr[10]);
                                    DateTime keyDate;
                                    // Rows of one job arrive by start time, so a higher step id
                                    // than the previous row's in the same job means the same run
                                    // continues and keeps its date. A lower or equal id, or
                                    // another job, starts a new run dated by its own start.
                                    // Example: step 1 at 23:50 on day D and step 2 at 00:10 on D+1
                                    // are both keyed to D.
                                    if (stepId <= expStepId || expJobName != jobName)
                                    {
                                        keyDate = startDate.Date;
                                    }
                                    else
                                    {
                                        keyDate = expKeyDate;
                                    }

                                    String stepName = rdr[2].ToString();
                                    AbstractKey keyJob;
                                    // Without day split, all runs of a step over the window share
                                    // one row, and with it there is one row per step and run date.
                                    // The first part of each key is column 0, the category name.
                                    if (!_SplitByDay)
                                    {
                                        keyJob = new JobKey(rdr[0].ToString(), jobName);
                                    }
                                    else
                                    {
                                        keyJob = new JobHistoryKey(rdr[0].ToString(), jobName, keyDate);
                                    }

                                    AbstractKey keyStep;
                                    if (!_SplitByDay)
                                    {
                                        keyStep = new StepKey(rdr[0].ToString(), jobName, stepId);
                                    }
                                    else
                                    {
                                        keyStep = new StepHistoryKey(rdr[0].ToString(), jobName, stepId, keyDate);
                                    }

                                    Row hourRow;
                                    // A row is created the first time its key is seen. ParentKey
                                    // records the job key for later linking, since job rows are
                                    // built elsewhere.
                                    if (!Steps.TryGetValue(keyStep, out hourRow))
                                    {
                                        hourRow = new AgentStepRow()
                                        {
                                            DbConnection = _DbConnection,
                                            Key = keyStep,
                                            RowType = keyStep.RowType,
                                            Name = stepName,
                                            Expanded = _ExpandedMemory.Add(keyStep, false),
                                            Parent = null, // Pas encore créé
                                            ParentKey = keyJob,
                                            Enabled = true,
                                            IconImage = _ImageAgentStep
                                        };
                                        Steps.Add(keyStep, hourRow);
                                    }

                                    String[] userMessage;
                                    // DBNull becomes one empty message. Otherwise the text is
                                    // split into lines before each " [SQLSTATE " marker, or else
                                    // before each "Started:". For example, "Error A [SQLSTATE
                                    // 42000] Error B" gives "Error A" and "[SQLSTATE 42000] Error
                                    // B", and text that begins with "Started:" yields an empty
                                    // first line.
                                    string userMessageStr = Convert.IsDBNull(rdr[3]) ? String.Empty : Convert.ToString(rdr[3]);
                                    if (userMessageStr != null && userMessageStr.Contains(" [SQLSTATE "))
                                    {
                                        userMessage = userMessageStr.Replace(" [SQLSTATE ", "\n[SQLSTATE ").Split('\n');
                                    }
                                    else if (userMessageStr != null && userMessageStr.Contains("Started:"))
                                    {
                                        userMessage = userMessageStr.Replace("Started:", "\nStarted:").Split('\n');
                                    }
                                    else
                                    {
                                        userMessage = new string[] { userMessageStr };
                                    }
                                    IList<Message> messages = new List<Message>(userMessage.Length);
                                    foreach (String msg in userMessage)
                                    {
                                        // Every line is stamped with the run's end time from
                                        // column 5.
                                        messages.Add(new Message(Convert.ToDateTime(rdr[5]), msg));
                                    }

                                    // Extract duration
                                    int run_duration = Convert.ToInt32(rdr[6]);
                                    // Duration decodes HHMMSS, so 10203 gives 1 h 2 min 3 s, and
                                    // hours are not limited to 0–23.
                                    Item item = new Item()
                                    {
                                        Messages = messages,
                                        Start = startDate,
                                        End = Convert.ToDateTime(rdr[5]),
                                        Duration = new TimeSpan(run_duration / 10000, (run_duration / 100) % 100, run_duration % 100),
                                        RunStatus = GetRunStatusFromAgentHistory(Convert.ToInt32(rdr[7])),
                                        Row = hourRow,
                                        SubSystem = rdr[8].ToString(),
                                        Command = rdr[9].ToString(),
                                        Id = stepId
                                    };

                                    // Color of not executed CheckDependencies steps
                                    if (stepName.Trim().ToLower().Replace(" ", "") == "checkdependencies")
                                    {
                                        // The name match ignores case, surrounding blanks and
                                        // inner spaces, so "Check Dependencies" matches.
                                        item.ScheduleColorOverride = System.Drawing.Color.Black;
                                    }

                                    // SSIS ?
                                    if (item.SubSystem != null && item.Command != null && item.SubSystem.ToUpper() == "SSIS")
                                    {
                                        // Matches a /ISSERVER "\"\SSISDB\Folder\Project\Package\""
                                        // argument followed later by /SERVER, with the server
                                        // either bare (ending at a space or quote) or written as
                                        // "\"name\"". Example: /ISSERVER
                                        // "\"\SSISDB\Sales\Etl\Load.dtsx\"" /SERVER "\"(local)\""
                                        // gives Sales, Etl, Load.dtsx and server (LOCAL). A
                                        // command with no /SERVER does not match and keeps no
                                        // package data.
                                        Match ssisCommand = _SsisCommand.Match(item.Command);
                                        if (ssisCommand.Success)
                                        {
                                            item.SsisFolder = ssisCommand.Groups["Folder"].Value;
                                            item.SsisProject = ssisCommand.Groups["Project"].Value;
                                            item.SsisPackage = ssisCommand.Groups["Package"].Value;
                                            item.SsisServer = ssisCommand.Groups["Server"].Value.ToUpper();

                                            AbstractKey keyPackage;
                                            // With day split, the package key takes the run's full
                                            // start time, not just its date, so each run gets its
                                            // own package entry.
                                            if (_SplitByDay)
                                            {
                                                keyPackage = new SsisPackageHistoryKey(item.SsisFolder, item.SsisProject, item.SsisPackage, item.Start);
                                            }
                                            else
                                            {
                                                keyPackage = new SsisPackageKey(item.SsisFolder, item.SsisProject, item.SsisPackage, null, null);
                                            }
                                            IDictionary<AbstractKey, Row> rowsPackage;
                                            if (!SsisPackages.TryGetValue(keyPackage, out rowsPackage))
                                            {
                                                rowsPackage = new Dictionary<AbstractKey, Row>();
                                                SsisPackages.Add(keyPackage, rowsPackage);
                                            }
                                            // A step row that runs the same package many times is
                                            // listed only once.
                                            if (!rowsPackage.ContainsKey(hourRow.Key))
                                            {
                                                rowsPackage.Add(hourRow.Key, hourRow);
                                            }
                                        }
                                    }

                                    // Add item no matter what happened
                                    String itemKeyDictionary = item.Start.ToString("yyyy/MM/dd HH:mm:ss");
                                    // Items are keyed by start time to the second. A later row for
                                    // the same step row and second is dropped, so the first one is
                                    // kept.
                                    if (!hourRow.Items.ContainsKey(itemKeyDictionary))
                                    {
                                        hourRow.Items.Add(itemKeyDictionary, item);
                                    }

                                    // Expanded memory
                                    expStepId = stepId;
                                    // Remembered for the date carry-over test on the next row.
                                    expJobName = jobName;
                                    expKeyDate = keyDate;
                                }
                            }
                        }
                    }

                    if (_ExpectedTasks != null)
                    {
                        _ExpectedTasks.SetStatus(this.Task, ExpectedTasks.Status.Done);
                    }
                }
                catch(System.Threading.ThreadAbortException ta)
                {
                    // Reached when AgentLoader aborts this thread after a failure elsewhere. The
                    // task is marked Aborted and nothing is rethrown here.
                    if (_ExpectedTasks != null)
                    {
                        _ExpectedTasks.SetStatus(this.Task, ExpectedTasks.Status.Aborted);
                    }
                }
                catch(Exception e)
                {
                    if (_ExpectedTasks != null)
                    {
                        _ExpectedTasks.SetStatus(this.Task, ExpectedTasks.Status.Error);
                    }
                    // Rethrown after the task is marked Error, so the caller, or AgentLoader's
                    // thread body, sees the failure.
                    throw;
                }
            }

            /// <summary>
            /// Maps Agent run_status codes 0 to 4 onto RunStatus. Any other value throws, which
            /// stops the whole load and marks the task Error.
            /// </summary>
            private RunStatus GetRunStatusFromAgentHistory(int RunStatusAsInt)
            {
                // https://msdn.microsoft.com/en-us/library/ms174997.aspx
                // Int | Type of execution. 0 = Failed, 1 = Succeeded, 2 = Retry, 3 = Canceled, 4 = In Progress.
                switch (RunStatusAsInt)
                {
                    case 0:
                        return RunStatus.Failure;
                    case 1:
                        return RunStatus.Success;
                    case 2:
                        return RunStatus.Retry;
                    case 3:
                        return RunStatus.Canceled;
                    case 4:
                        return RunStatus.Running;
                }
                throw new Exception(String.Format("Unknown Agent run_status value {0}", RunStatusAsInt));
            }
        }
    }
}
