/*
 * Reads SQL Server Agent categories, jobs and job run history from msdb and builds a two-level
 * tree of category rows holding job rows, each job row carrying one item per run. Load stores its
 * arguments in fields, then LoadCategoryJob fills Categories, Jobs and AllAgentJobs, reporting
 * Running, Done, Aborted or Error to ExpectedTasks along the way. When
 * DatabaseConnection.MOCK_OFFLINE is set, a fixed generated tree replaces the database queries.
 * Run rows come from one query that unions finished history with runs still in progress,
 * optionally filtered by job name and grouped per day.
 */
using System;
using System.Collections.Generic;
using System.Data;

using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.Agent
{
	public class AgentCategoryJobLoader : AbstractLoader
	{
		/// <summary>
		/// Filled by LoadCategoryJob as a SortedList, so categories come out ordered by key; this
		/// is also what Load returns.
		/// </summary>
		public IDictionary<AbstractKey, Row> Categories { get; private set; }
		/// <summary>
		/// Job rows keyed by JobKey, or by JobHistoryKey when SplitByDay is set; each one is also
		/// added to its category's Children.
		/// </summary>
		public IDictionary<AbstractKey, Row> Jobs { get; private set; }
		/// <summary>
		/// Assigned only in the database branch; the mock and aborted paths leave it unassigned.
		/// </summary>
		public IList<Specific.AgentJob> AllAgentJobs { get; private set; }

		/// <summary>
		/// These fields are set by Load and read by LoadCategoryJob and CheckMsdbAccess, so neither
		/// can run before Load.
		/// </summary>
		private DatabaseConnection _DbConnection;

		private string _JobNameFilter;
		private bool _SplitByDay;

		private ExpandedMemory _ExpandedMemory;
		private DateTime _StartDate;
		private DateTime _EndDate;
		private ExpectedTasks _ExpectedTasks;

		/// <summary>
		/// Static, so the images are fetched once from the resources and shared by every loader and
		/// every row that uses them.
		/// </summary>
		private static System.Drawing.Image _ImageAgentJobEnabled = Resources.Resources.AgentJobEnabled;
		private static System.Drawing.Image _ImageAgentJobDisabled = Resources.Resources.AgentJobDisabled;
		private static System.Drawing.Image _ImageAgentCategory = Resources.Resources.AgentCategory;

		/// <summary>
		/// A null or empty JobNameFilter means no filter on job name; SplitByDay selects the key
		/// used to group runs into job rows.
		/// </summary>
		public AgentCategoryJobLoader(string JobNameFilter, bool SplitByDay)
			: base(TaskDefinition.AgentJobLoad)
		{
			this._JobNameFilter = JobNameFilter;
			this._SplitByDay = SplitByDay;
		}

		/// <summary>
		/// Results are rebuilt on every call; callers read Jobs and AllAgentJobs through the
		/// properties after this returns.
		/// </summary>
		public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
		{
			this._DbConnection = DbConnection;
			this._ExpandedMemory = ExpandedMemory;
			this._ExpectedTasks = ExpectedTasks;
			this._StartDate = StartDate;
			this._EndDate = EndDate;

			this.LoadCategoryJob();

			return this.Categories;
		}

		/// <summary>
		/// Teste si l'utilisateur a accès à msdb
		/// </summary>
		private bool CheckMsdbAccess()
		{
			// Any exception, including a failed connection, counts as no access, so the caller
			// aborts instead of failing; a result other than exactly 1 is treated the same way.
			try
			{
				using (var db = this._DbConnection.GetConnection())
				{
					return 1 == Helper.ExecuteScalar<int>(db, @"
SELECT COUNT(1) AS YesIHaveAccess
FROM msdb.sys.tables t
INNER JOIN msdb.sys.schemas s ON s.schema_id = t.schema_id
WHERE s.name = 'dbo'
AND t.name = 'sysjobs'");
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		private void LoadCategoryJob()
		{
			try
			{
				// Registering Running first means every path below can end with SetStatus; with no
				// ExpectedTasks the status calls are skipped.
				this._ExpectedTasks?.Add(Task, ExpectedTasks.Status.Running);

				// Fresh collections on each call, so a later Load replaces earlier results instead
				// of merging into them.
				this.Categories = new SortedList<AbstractKey, Row>();
				this.Jobs = new Dictionary<AbstractKey, Row>();

				// Without read access to msdb.dbo.sysjobs, which the offline mock does not need, the
				// task ends as Aborted rather than Error, and Categories and Jobs stay empty but not
				// null.
				if (!DatabaseConnection.MOCK_OFFLINE && !CheckMsdbAccess())
				{
					this._ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
					return;
				}

				/////////////
				//// MOCK
				////
				if (DatabaseConnection.MOCK_OFFLINE)
				{
					// Builds 7 categories, each with 7 jobs, each with 3 steps of 10 runs.
					for (int CategoryId = 0; CategoryId < 7; CategoryId++)
					{
						var CategoryName = String.Format("Category {0}", CategoryId);

						///////////
						//////// CategoryRow
						/////////
						var KeyCategory = new CategoryKey(CategoryName);
						var RowCategory = new Row
						{
							DbConnection = this._DbConnection,
							Key = KeyCategory,
							RowType = KeyCategory.RowType,
							Name = CategoryName,
							Expanded = this._ExpandedMemory.Add(KeyCategory, true),
							Parent = null,
							ParentKey = null,
							Enabled = true
						};
						this.Categories.Add(KeyCategory, RowCategory);

						for (int JobId = 0; JobId < 7; JobId++)
						{
							var JobName = String.Format("Job {0}.{1}", CategoryId, JobId);

							/////////
							////// JobRow
							///////
							var KeyJob = new JobKey(CategoryName, JobName);
							var RowJob = new Specific.AgentJobRow
							{
								DbConnection = this._DbConnection,
								Key = KeyJob,
								RowType = KeyJob.RowType,
								Name = JobName,
								Expanded = this._ExpandedMemory.Add(KeyJob, false),
								Parent = RowCategory,
								ParentKey = KeyCategory,
								Enabled = (JobId % 2 == 0),
								IsJobCurrentlyRunning = (JobId == CategoryId),
								DependencyGraphAvailable = false
							};
							this.Jobs.Add(KeyJob, RowJob);
							RowCategory.Children.Add(KeyJob, RowJob);
							var RootRowJob = RowJob;

							for (int StepId = 0; StepId < 3; StepId++)
							{
								{
									/////////
									////// JobRowStep
									///////
									var StepName = String.Format("Step {0}.{1}.{2}", CategoryId, JobId, StepId);
									var KeyStep = new StepKey(CategoryName, JobName, StepId);
									var RowStep = new Specific.AgentStepRow
									{
										DbConnection = this._DbConnection,
										Key = KeyStep,
										RowType = KeyStep.RowType,
										Name = StepName,
										Expanded = false,
										Parent = null,
										ParentKey = KeyJob,
										Enabled = true
									};

									for (int ItemId = 0; ItemId < 10; ItemId++)
									{
										// Runs are spread from yesterday at midnight; for job 2,
										// step 1, item 3 the start is 2*3 + 1 + 3*2 = 13 hours in,
										// and the end adds (2*2) % 100 + 1 + 3 = 8 minutes.
										var Start = DateTime.Today.AddDays(-1).AddHours(JobId * 3 + StepId + ItemId * 2);
										var End = Start.AddMinutes((JobId * JobId) % 100 + StepId + ItemId);

										/////////
										////// ItemRowStep
										///////
										var ItemStep = new Generic.Item
										{
											Start = Start,
											End = End,
											RunStatus = (((StepId + ItemId) % 4 == 0) ? Generic.RunStatus.Failure : Generic.RunStatus.Success),
											Row = RowStep
										};
										// Within one step, starts are 2 hours apart per item, so
										// keying by start time keeps step item keys distinct.
										RowStep.Items.Add(ItemStep.Start.ToString("yyyy/MM/dd HH:mm:ss"), ItemStep);

										/////////
										////// ItemRowJob
										///////
										var Item = new Generic.Item
										{
											Start = Start,
											End = End,
											RunStatus = (((StepId + ItemId) % 4 == 0) ? Generic.RunStatus.Failure : Generic.RunStatus.Success),
											Row = RootRowJob
										};

										// Job items gather the runs of all 3 steps; prefixing
										// ItemId keeps keys apart when two steps share a start,
										// e.g. step 0 item 1 and step 2 item 0 both start JobId*3
										// + 2 hours in.
										RootRowJob.Items.Add(String.Format("{0} - {1:yyyy/MM/dd HH:mm:ss}", ItemId, Item.Start), Item);
									}
								}
							}
						}
					}

					this._ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Done);
					return;
				}

				using (var db = this._DbConnection.GetConnection())
				{
					// Lists every job on the server regardless of date range or name filter, and
					// the same list is handed to each job row below.
					this.AllAgentJobs = new List<Specific.AgentJob>();

					using (var cmdSelect = db.CreateCommand())
					{
						//	Remplie AllAgentJobs
						cmdSelect.CommandTimeout = this.Timeout;
						// A job counts as running when it has an activity row in the latest Agent
						// session with a start but no stop.
						cmdSelect.CommandText = @"
SELECT c.name AS CategoryName, j.name AS JobName, j.enabled AS IsEnabled, CASE WHEN sja.job_id IS NULL THEN 0 ELSE 1 END AS IsRunning
FROM msdb.dbo.sysjobs j
LEFT JOIN msdb.dbo.syscategories c ON c.category_id = j.category_id
LEFT JOIN
(
	SELECT sja.job_id
	FROM msdb.dbo.sysjobactivity sja
	WHERE sja.start_execution_date IS NOT NULL
	AND sja.stop_execution_date IS NULL
	AND sja.session_id = ( SELECT MAX(sja2.session_id) FROM msdb.dbo.sysjobactivity sja2 )
) sja ON sja.job_id = j.job_id
ORDER BY c.name, j.name
";

						using (var rowset = cmdSelect.ExecuteReader())
						{
							while (rowset.Read())
							{
								// A job without a category yields DBNull, whose ToString is an
								// empty string.
								this.AllAgentJobs.Add(new Specific.AgentJob(this._DbConnection, rowset[0].ToString(), rowset[1].ToString(), Convert.ToByte(rowset[2]) == 1, Convert.ToByte(rowset[3]) == 1 ));
							}
						}
					}

					// Probed once per load, and its result is copied onto every job row created
					// below.
					var DependencyGraphAvailable = Helper.TryExecuteNonQuery(db, "SELECT TOP 1 1 FROM CommonSSIS.dependency.JobDependencies");

					using (var cmdSelect = db.CreateCommand())
					{
						cmdSelect.CommandTimeout = this.Timeout;
						// The first half returns finished job outcomes (step_id 0) whose span
						// overlaps StartDate to EndDate. run_time is HHMMSS, so 143005 adds 14 h
						// 30 min 5 s to run_date, and the end adds run_duration the same way. The
						// second half returns runs still in progress, ending now with status 4 and
						// a duration rebuilt as HHMMSS, e.g. 3725 seconds gives 10205. The same
						// filter text replaces {0} in both halves.
						cmdSelect.CommandText = String.Format(@"
WITH CurrentlyRunningJobs AS
(
	SELECT DISTINCT ja.job_id
	FROM msdb.dbo.sysjobactivity ja
	WHERE ja.session_id = ( SELECT MAX(ms.session_id) FROM msdb.dbo.sysjobactivity ms )
	AND ja.start_execution_date IS NOT NULL
	AND ja.stop_execution_date IS NULL
),
HistoryDateTime AS
(
	SELECT
		*,
		DATEADD(DAY, jh.run_time / 1000000, DATEADD(HOUR, (jh.run_time / 10000) % 100, DATEADD(MINUTE, (jh.run_time / 100) % 100, DATEADD(SECOND, (jh.run_time % 100), CONVERT(DATETIME, CAST(jh.run_date AS varchar), 102))))) AS run_start_date,
		DATEADD(DAY, jh.run_duration / 1000000, DATEADD(HOUR, (jh.run_duration / 10000) % 100, DATEADD(MINUTE, (jh.run_duration / 100) % 100, DATEADD(SECOND, (jh.run_duration % 100), DATEADD(DAY, jh.run_time / 1000000, DATEADD(HOUR, (jh.run_time / 10000) % 100, DATEADD(MINUTE, (jh.run_time / 100) % 100, DATEADD(SECOND, (jh.run_time % 100), CONVERT(DATETIME, CAST(jh.run_date AS varchar), 102))))))))) AS run_end_date
	FROM msdb.dbo.sysjobhistory jh
)
SELECT
	ISNULL(c.name, '???') AS CategoryName,
	j.name AS JobName,
	jh.message AS JobMessage,
	jh.run_start_date AS JobRunStartDate,
	jh.run_end_date AS JobRunEndDate,
	jh.run_duration AS JobRunDuration,
	jh.run_status AS JobRunStatus,
    jh.instance_id AS JobRunKey,
	CAST(CASE WHEN j.enabled = 0 THEN 0 ELSE 1 END AS bit) AS JobEnabled,
	CAST(CASE WHEN crj.job_id IS NULL THEN 0 ELSE 1 END AS BIT) AS JobIsCurrentlyRunning
FROM HistoryDateTime jh
INNER JOIN msdb.dbo.sysjobs j ON j.job_id = jh.job_id
LEFT JOIN msdb.dbo.syscategories c ON c.category_id = j.category_id
LEFT JOIN CurrentlyRunningJobs crj ON crj.job_id = j.job_id
WHERE 1 = 1
AND jh.step_id = 0
AND jh.run_start_date <= @EndDate
AND jh.run_end_date >= @StartDate
{0}
UNION
SELECT
	ISNULL(c.name, '???') AS CategoryName,
	j.name AS JobName,
	'' AS JobMessage,
	ja.start_execution_date AS JobRunStartDate,
	GETDATE() AS JobRunEndDate,
	(DATEDIFF(SECOND, ja.start_execution_date, GETDATE()) / (60 * 60)) * 10000 + ((DATEDIFF(SECOND, ja.start_execution_date, GETDATE()) / 60) % 60) * 100 + (DATEDIFF(SECOND, ja.start_execution_date, GETDATE()) % 60) AS JobRunDuration,
	4 AS JobRunStatus,
    0 AS JobRunKey,
	CAST(CASE WHEN j.enabled = 0 THEN 0 ELSE 1 END AS bit) AS Enabled,
	CAST(CASE WHEN crj.job_id IS NULL THEN 0 ELSE 1 END AS BIT) AS JobIsCurrentlyRunning
FROM msdb.dbo.sysjobactivity ja
INNER JOIN msdb.dbo.sysjobs j ON j.job_id = ja.job_id
LEFT JOIN msdb.dbo.syscategories c ON c.category_id = j.category_id
LEFT JOIN CurrentlyRunningJobs crj ON crj.job_id = j.job_id
WHERE ja.session_id = ( SELECT MAX(ms.session_id) FROM msdb.dbo.sysjobactivity ms )
AND ja.start_execution_date IS NOT NULL
AND ja.stop_execution_date IS NULL
{0}
",
							string.IsNullOrEmpty(this._JobNameFilter) ? "/* No filter on job name */" : "AND j.name = @JobName"
							);

						Helper.AddParameter(cmdSelect, "StartDate", this._StartDate);
						Helper.AddParameter(cmdSelect, "EndDate", this._EndDate);

						// @JobName is referenced only when the filter clause was inserted, so the
						// parameter is added under the same condition.
						if (!string.IsNullOrEmpty(this._JobNameFilter))
						{
							Helper.AddParameter(cmdSelect, "JobName", this._JobNameFilter);
						}

						using (var rowset = cmdSelect.ExecuteReader())
						{
							while (rowset.Read())
							{
								var CategoryName = rowset[0].ToString();
								var KeyCategory = new CategoryKey(CategoryName);
								Row RowCategory;

								// The first run seen for a category creates its row; uncategorised
								// jobs are grouped under the name '???' produced by the query.
								if (!this.Categories.TryGetValue(KeyCategory, out RowCategory))
								{
									RowCategory = new Row
									{
										DbConnection = this._DbConnection,
										Key = KeyCategory,
										RowType = KeyCategory.RowType,
										Name = CategoryName,
										Expanded = this._ExpandedMemory.Add(KeyCategory, true),
										Parent = null,
										ParentKey = null,
										Enabled = true,
										IconImage = _ImageAgentCategory
									};

									this.Categories.Add(KeyCategory, RowCategory);
								}

								var JobName = rowset[1].ToString();
								var RunDate = Convert.ToDateTime(rowset[3]);

								// Without SplitByDay every run of a job shares one row; with it,
								// the key also carries the run start passed to JobHistoryKey.
								var KeyJob = !this._SplitByDay ?
									(AbstractKey) new JobKey(CategoryName, JobName) :
									new JobHistoryKey(CategoryName, JobName, RunDate);

								Row RowJob;

								// Enabled, running state and icon come from the first run that
								// creates the row; later runs for the same key only add items.
								if (!this.Jobs.TryGetValue(KeyJob, out RowJob))
								{
									RowJob = new Specific.AgentJobRow
									{
										DbConnection = this._DbConnection,
										Key = KeyJob,
										RowType = KeyJob.RowType,
										Name = JobName,
										Expanded = this._ExpandedMemory.Add(KeyJob, false),
										Parent = RowCategory,
										ParentKey = KeyCategory,
										Enabled = Convert.ToBoolean(rowset[8]),
										IsJobCurrentlyRunning = Convert.ToBoolean(rowset[9]),
										RunDate = RunDate.Date,
										IconImage = Convert.ToBoolean(rowset[8]) ? _ImageAgentJobEnabled : _ImageAgentJobDisabled,
										PaintStatusIcon = true,
										DependencyGraphAvailable = DependencyGraphAvailable,
										AllAgentJobs = AllAgentJobs
									};

									this.Jobs.Add(KeyJob, RowJob);
									RowCategory.Children.Add(KeyJob, RowJob);
								}

								// Duration is HHMMSS, so 10230 becomes 1 hour, 2 minutes, 30
								// seconds.
								var Duration = Convert.ToInt32(rowset[5]);
								// The message is stamped with the run end, and a null history
								// message becomes an empty string.
								var Message = new Generic.Message(Convert.ToDateTime(rowset[4]), Convert.IsDBNull(rowset[2]) ? String.Empty : rowset[2].ToString());

								var Item = new Generic.Item
								{
									Messages = new List<Generic.Message>(new[] { Message }),
									Start = RunDate,
									End = Convert.ToDateTime(rowset[4]),
									Duration = new TimeSpan((Duration / 10000), (Duration / 100) % 100, (Duration % 100)),
									RunStatus = this.GetRunStatusFromAgentHistory(Convert.ToInt32(rowset[6])),
									Id = Convert.ToInt64(rowset[7]),
									Row = RowJob
								};

								// Items are keyed by start time to the second.
								RowJob.Items.Add(Item.Start.ToString("yyyy/MM/dd HH:mm:ss"), Item);
							}
						}
					}
				}

				this._ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Done);
			}
			catch (System.Threading.ThreadAbortException)
			{
				// An aborted thread marks the task Aborted rather than Error and skips the rethrow
				// done for other exceptions.
				this._ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Aborted);
				return;
			}
			catch (Exception)
			{
				// Any other failure, including an unknown run status, marks the task Error and
				// then propagates to the caller of Load.
				this._ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Error);

				throw;
			}
		}

		/// <summary>
		/// Maps the Agent history run_status codes, including the 4 that the in-progress half of
		/// the query sets; any other code throws.
		/// </summary>
		private Generic.RunStatus GetRunStatusFromAgentHistory(int RunStatusAsInt)
		{
			switch (RunStatusAsInt)
			{
				// Failed
				case 0:
					return Generic.RunStatus.Failure;

				// Succeeded
				case 1:
					return Generic.RunStatus.Success;

				// Retry
				case 2:
					return Generic.RunStatus.Retry;

				// Canceled
				case 3:
					return Generic.RunStatus.Canceled;

				// In progress
				case 4:
					return Generic.RunStatus.Running;

				default:
					throw new Exception(string.Format("Unknown Agent run_status value {0}", RunStatusAsInt));
			}
		}
	}
}
