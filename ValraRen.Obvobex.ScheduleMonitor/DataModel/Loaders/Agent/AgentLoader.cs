/*
 * Loads SQL Server Agent job history for one connection and date window as a tree of categories,
 * jobs and steps. Load hands the same inputs to a category/job loader and a step loader, runs each
 * on its own thread and waits for both. It then attaches each step row to its job row and copies
 * failed-step messages into the job runs that contain them. Worker threads report failure only
 * through two exception fields, which Load reads after both joins. The package queries read the
 * step loader's package index, which exists only after Load has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    namespace Agent
    {
        public class AgentLoader : ILoader, IXml
        {
            //Parameters
            private DatabaseConnection _DbConnection;
            private string _JobNameFilter;
            private bool _SplitByDay;
            //Results
            ExpandedMemory _ExpandedMemory;
            DateTime _StartDate;
            DateTime _EndDate;
            /// <summary>
            /// Set by a worker thread when its load throws, and reset to null at the start of each
            /// Load so a failure from an earlier call does not carry into a later one.
            /// </summary>
            Exception _CategoryJobException;
            Exception _StepException;
            private ExpectedTasks _ExpectedTasks;
            AgentCategoryJobLoader _CategoryJobLoader;
            AgentStepLoader _StepLoader;

            public AgentLoader(string JobNameFilter, bool SplitByDay)
            {
                _JobNameFilter = JobNameFilter;
                _SplitByDay = SplitByDay;
            }

            /// <summary>
            /// Returns the category dictionary of the category/job loader, with job and step rows
            /// hanging beneath it once linking is done. A worker exception is rethrown wrapped in a
            /// new Exception, and a category/job failure is reported ahead of a step failure.
            /// </summary>
            public IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
            {
                //Récupération des paramètres
                _DbConnection = DbConnection;
                _ExpandedMemory = ExpandedMemory;
                _ExpectedTasks = ExpectedTasks;
                _StartDate = StartDate;
                _EndDate = EndDate;
                _CategoryJobException = null;
                _StepException = null;

                // Initialisation des loaders
                _CategoryJobLoader = new AgentCategoryJobLoader(_JobNameFilter, _SplitByDay);
                // Both loaders are new on each call and get the same name filter and day split, so
                // the job keys and the steps' parent keys are built alike and can match during
                // linking.
                _StepLoader = new AgentStepLoader(_JobNameFilter, _SplitByDay);

                // On monte 2 threads, un pour les job/catégorie l'autre pour les steps
                System.Threading.Thread ctCategoryJob = new System.Threading.Thread(LoadCategoryJob) { Name = String.Format("Agent CategoryJob Loader on {0}", _DbConnection.Name) };
                System.Threading.Thread tStep = new System.Threading.Thread(LoadStep) { Name = String.Format("Agent Step Loader on {0}", _DbConnection.Name) };
                // Both threads start before either is joined, so the two loads run at the same
                // time, and Load blocks until both have ended.
                try
                {
                    ctCategoryJob.Start();
                    tStep.Start();
                    ctCategoryJob.Join();
                    tStep.Join();
                }
                catch (Exception e)
                {
                    // Kill threads on first error
                    try
                    {
                        // Each Abort has its own try, so a failure to abort the first thread does
                        // not stop the second being aborted before the original exception is
                        // rethrown.
                        ctCategoryJob.Abort();
                    }
                    catch (Exception) { }
                    try
                    {
                        tStep.Abort();
                    }
                    catch (Exception) { }
                    throw;
                }

                // Puis on fait le lien entre les 2
                if (_CategoryJobException != null)
                {
                    // Checked only after both joins. Because this check comes first, a
                    // category/job failure hides a step failure from the same call.
                    throw new Exception(String.Format("Failed to load agent jobs: {0}", _CategoryJobException.Message), _CategoryJobException);
                }
                if (_StepException != null)
                {
                    throw new Exception(String.Format("Failed to load agent steps: {0}", _StepException.Message), _StepException);
                }
                // Linking runs only when both loaders succeeded, because it reads the Jobs and
                // Steps collections of both.
                JoinCategoriesJobsSteps();

                // Et on renvoit le premier résultat
                return _CategoryJobLoader.Categories;
            }

            /// <summary>
            /// Thread body. The exception is stored instead of escaping, so Load can report it
            /// after Join.
            /// </summary>
            private void LoadCategoryJob()
            {
                try
                {
                    _CategoryJobLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                catch (Exception e)
                {
                    _CategoryJobException = e;
                }
            }

            private void LoadStep()
            {
                try
                {
                    _StepLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                catch (Exception e)
                {
                    _StepException = e;
                }
            }

            private void JoinCategoriesJobsSteps()
            {
                // Thread 2 now completed, let's join

                // Loop on steps
                foreach(Row stepRow in _StepLoader.Steps.Values)
                {
                    Row jobRow;
                    // A step whose parent job key is not among the loaded jobs is skipped without
                    // error and stays out of the tree.
                    if (_CategoryJobLoader.Jobs.TryGetValue(stepRow.ParentKey, out jobRow))
                    {
                        // Object not all time : not an error
                        // Add the step to the job
                        jobRow.Children.Add(stepRow.Key, stepRow);

                        // Add the job to the step
                        stepRow.Parent = jobRow;

                        if (stepRow.Items != null)
                        {
                            foreach (Item stepItem in stepRow.Items.Values)
                            {
                                // Mirror in row of non success message
                                if (stepItem.RunStatus != RunStatus.Success && stepItem.Messages != null && stepItem.Messages.Count > 0)
                                {
                                    // Link job item to step item
                                    foreach (Item jobItem in jobRow.Items.Values)
                                    {
                                        // A step run is attributed to every job run whose time
                                        // span fully contains it. Example: a job run from 10:00 to
                                        // 10:30 and a failed step run from 10:05 to 10:10 means
                                        // the job run gets the step's messages, while a step run
                                        // ending at 10:31 would not be attributed.
                                        if (jobItem.Start <= stepItem.Start && jobItem.End >= stepItem.End)
                                        {
                                            // Each step's block starts with a blank line and a
                                            // header naming the step, both stamped
                                            // DateTime.MinValue, to separate it from the job run's
                                            // own messages.
                                            jobItem.Messages.Add(new Message(DateTime.MinValue, String.Empty));
                                            jobItem.Messages.Add(new Message(DateTime.MinValue, String.Format("Messages from step {0} :", stepRow.Name)));
                                            foreach (Message stepMessage in stepItem.Messages)
                                            {
                                                jobItem.Messages.Add(stepMessage);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Returns the step rows that run the given package, or null when no step uses it. The
            /// key must have the same form the step loader used, so it must be a history key when
            /// loading was split by day.
            /// </summary>
            public ICollection<Row> GetStepRowsUsingSsisPackage(AbstractKey PackageKey)
            {
                IDictionary<AbstractKey, Row> rows;
                if (_StepLoader.SsisPackages.TryGetValue(PackageKey, out rows))
                {
                    return rows.Values;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// Lists each distinct package referenced by a step, sorted by the key's own
            /// comparison. Every key is rebuilt from folder, project and package, with null for the
            /// last two arguments, so keys that differ only there collapse into one entry. Any key
            /// that is not an SsisPackageKey throws.
            /// </summary>
            public ICollection<SsisPackageKey> GetPackagesUsedBySteps()
            {
                SortedList<SsisPackageKey, SsisPackageKey> packages = new SortedList<SsisPackageKey, SsisPackageKey>();
                foreach (AbstractKey packageKey in _StepLoader.SsisPackages.Keys)
                {
                    if (packageKey is SsisPackageKey)
                    {
                        SsisPackageKey packageKeyNotHistory = new SsisPackageKey((packageKey as SsisPackageKey).Folder, (packageKey as SsisPackageKey).Project, (packageKey as SsisPackageKey).Package, null, null);
                        if (!packages.ContainsKey(packageKeyNotHistory))
                        {
                            packages.Add(packageKeyNotHistory, packageKeyNotHistory);
                        }
                    }
                    else
                    {
                        throw new Exception(String.Format("Unhandled package key type {0}", packageKey.GetType()));
                    }
                }
                return packages.Keys;
            }

            public System.Xml.XmlNode SaveToXml(System.Xml.XmlDocument Doc, System.Xml.XmlNode ParentNode)
            {
                throw new NotSupportedException();
            }
        }
    }
}
