/*
 * Builds the full row set for one database connection by running each data-source loader on its
 * own thread and merging the results into one dictionary keyed by AbstractKey. Load copies its
 * arguments into fields that the thread bodies read, starts the threads and waits for them. It
 * then throws the first recorded failure, checked in a fixed order. Agent rows go straight into
 * _Rows; SSIS packages are then hung under the agent steps that run them, or under a lazily
 * created orphan category, and messages from failed package runs are copied up to the enclosing
 * step and job runs. Finally each other loader's header row is added at top level; in split-by-day
 * mode only the agent, SSIS and plugin loaders do work, and SSIS starts after agent has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Drawing;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.Agent;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.PlugInLoader;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.PlugIn;
using ValraRen.Obvobex.ScheduleMonitor.Resources;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    /// <summary>
    /// State for a call lives in instance fields, so an instance serves one Load at a time; a
    /// second concurrent Load would overwrite the fields the first call's threads are reading.
    /// </summary>
    public class BigLoader : AbstractLoader
    {
        /// <summary>
        /// Copies of the Load arguments, set before any thread starts and read by every thread
        /// body.
        /// </summary>
        private DatabaseConnection _DbConnection;
        private string _JobNameFilter;
        private bool _SplitByDay;
        private ExpandedMemory _ExpandedMemory;
        private ExpectedTasks _ExpectedTasks;
        private DateTime _StartDate;
        private DateTime _EndDate;

        /// <summary>
        /// Each thread body stores its own failure here instead of throwing, because an exception
        /// escaping a thread never reaches the thread that joins it; Load inspects these after all
        /// joins.
        /// </summary>
        private Exception _AgentException;
        private Exception _SsisException;
        private Exception _ErrorLogException;
        private Exception _DiskUsageException;
        private Exception _SqlMemoryException;
        private Exception _MaintenancePlanException;
        private Exception _IoException;
        private Exception _AttunityException;
        private Exception _PowerBIException;
        private Exception _TesseractException;
        private Exception _NovitchokException;
        private Exception _TalendException;
        /// <summary>
        /// Plugin failures keyed by plugin definition name, filled from several threads under a
        /// lock.
        /// </summary>
        private IDictionary<string, Exception> _PlugInExceptions;

        /// <summary>
        /// Result of the merge, recreated on every Load and returned to the caller.
        /// </summary>
        protected IDictionary<AbstractKey, Row> _Rows;
        /// <summary>
        /// SSIS package rows, hung under agent steps by JoinAgentAndSsis; null when SSIS loading is
        /// turned off.
        /// </summary>
        protected IDictionary<AbstractKey, Row> _SsisPackages;
        /// <summary>
        /// Each of these loader fields is null when its source is disabled or the load is split by
        /// day, which is how JoinAll knows to skip it.
        /// </summary>
        protected ErrorLog.ErrorLogBigLoader _ErrorLogBigLoader;
        protected DiskUsage.DiskUsageLoader _DiskUsageLoader;
        protected SqlMemory.SqlMemoryLoader _SqlMemoryLoader;
        protected MaintenancePlan.MaintenancePlanLogLoader _MaintenancePlanLoader;
        protected IO.IoLoader _IoLoader;
        protected Attunity.AttunityLoader _AttunityLoader;
        protected PowerBI.PowerBILoader _PowerBILoader;
        protected Tesseract.TesseractLoader _TesseractLoader;
        protected Novitchok.NovitchokLoader _NovitchokLoader;
        protected Talend.TalendLoader _TalendLoader;
        /// <summary>
        /// Plugin loaders keyed by definition name, each registered before it loads.
        /// </summary>
        protected IDictionary<string, PlugInLoader.PlugInLoader> _PlugInLoaders;

        /// <summary>
        /// Lazily created category row for SSIS packages that no agent step uses; LoadAgent resets
        /// it on each Load.
        /// </summary>
        private Row _UnparentedPackagesRow;
        /// <summary>
        /// Set by the agent thread; read by LoadSsis in split mode and by JoinAgentAndSsis after
        /// the joins.
        /// </summary>
        private Agent.AgentLoader _AgentLoader;

        const string _MergeAllName = "Put things together";

        /// <summary>
        /// Status is reported against TaskDefinition.BigMerge. The job name filter is passed only
        /// to the agent loader, while SplitByDay chooses which loaders do work and whether SSIS
        /// waits for agent.
        /// </summary>
        public BigLoader(string JobNameFilter, bool SplitByDay)
            : base(TaskDefinition.BigMerge)
        {
            _JobNameFilter = JobNameFilter;
            _SplitByDay = SplitByDay;
        }

        /// <summary>
        /// Registers the merge task as pending, runs all loaders, rethrows the first loader
        /// failure, then joins SSIS runs to agent steps and appends header rows. Status moves
        /// Pending, Running, Done, or Error if a loader fails or starting or joining throws.
        /// </summary>
        public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, System.DateTime StartDate, System.DateTime EndDate)
        {
            _DbConnection = DbConnection;
            _ExpandedMemory = ExpandedMemory;
            _ExpectedTasks = ExpectedTasks;
            _StartDate = StartDate;
            _EndDate = EndDate;
            // A null ExpectedTasks turns off all status reporting through these ?. calls.
            _ExpectedTasks?.Add(Task, ExpectedTasks.Status.Pending);
            // Replaced on every call, so rows and failures from an earlier Load are never carried
            // over.
            _Rows = new SortedList<AbstractKey, Row>();
            // Cleared so that a failure from an earlier call is not reported again.
            _AgentException = _SsisException = _ErrorLogException = _DiskUsageException = _SqlMemoryException = _MaintenancePlanException = _IoException = _AttunityException = _PowerBIException = _TesseractException = _NovitchokException = _TalendException = null;

            // Let's compute
            Thread agentThread = new Thread(LoadAgent) { Name = string.Format("Agent Loader on {0}", _DbConnection.Name) };
            Thread ssisThread = new Thread(LoadSsis) { Name = string.Format("SSIS Loader on {0}", _DbConnection.Name) };
            Thread errorlogThread = new Thread(LoadErrorLog) { Name = string.Format("Error Log Loader on {0}", _DbConnection.Name) };
            Thread diskUsageThread = new Thread(LoadDiskUsage) { Name = string.Format("Disk Usage Loader on {0}", _DbConnection.Name) };
            Thread sqlMemoryThread = new Thread(LoadSqlMemory) { Name = string.Format("Sql Memory Loader on {0}", _DbConnection.Name) };
            Thread maintenancePlanThread = new Thread(LoadMaintenancePlan) { Name = string.Format("Maintenance Plan Log Loader on {0}", _DbConnection.Name) };
            Thread ioThread = new Thread(LoadIo) { Name = string.Format("IO Loader on {0}", _DbConnection.Name) };
            Thread attunityThread = new Thread(LoadAttunity) { Name = string.Format("Attunity Loader on {0}", _DbConnection.Name) };
            Thread powerbiThread = new Thread(LoadPowerBI) { Name = string.Format("PowerBI Loader on {0}", _DbConnection.Name) };
            Thread tesseractThread = new Thread(LoadTesseract) { Name = string.Format("Tesseract Loader on {0}", _DbConnection.Name) };
            Thread novitchokThread = new Thread(LoadNovitchok) { Name = string.Format("Novitchok Loader on {0}", _DbConnection.Name) };
            Thread talendThread = new Thread(LoadTalend) { Name = string.Format("Talend Loader on {0}", _DbConnection.Name) };
            // Plugins
            _PlugInExceptions = new SortedList<string, Exception>();
            _PlugInLoaders = new SortedList<string, PlugInLoader.PlugInLoader>();
            IDictionary<string, Thread> PluginThreads = new SortedList<string, Thread>();
            foreach (PlugIn.PlugIn Plugin in PlugIns.PlugInsByName.Values)
            {
                // Keyed by definition name; two plugins with the same definition name would make
                // Add throw.
                PluginThreads.Add(Plugin.Definition.Name, new Thread(LoadPlugIn) { Name = string.Format("Plugin Loader {0} on {1}", Plugin.Definition.Name, _DbConnection.Name) });
            }
            // Process
            try
            {
                // Without the split, every loader runs at the same time, and the SSIS loader gets
                // no input from the agent loader.
                if (!_SplitByDay)
                {
                    agentThread.Start();
                    ssisThread.Start();
                    errorlogThread.Start();
                    diskUsageThread.Start();
                    sqlMemoryThread.Start();
                    maintenancePlanThread.Start();
                    ioThread.Start();
                    attunityThread.Start();
                    powerbiThread.Start();
                    tesseractThread.Start();
                    novitchokThread.Start();
                    talendThread.Start();
                    // n gives each plugin a 1-based position in PlugInsByName order; for example,
                    // the third plugin enumerated gets 3, which is passed on to its PlugInLoader.
                    int n = 0;
                    foreach (PlugIn.PlugIn Plugin in PlugIns.PlugInsByName.Values)
                    {
                        PluginThreads[Plugin.Definition.Name].Start(new Tuple<int, PlugIn.PlugIn>(++n, Plugin));
                    }
                    // All threads must finish before their fields are read; the order of the joins
                    // does not change the result.
                    agentThread.Join();
                    ssisThread.Join();
                    errorlogThread.Join();
                    diskUsageThread.Join();
                    sqlMemoryThread.Join();
                    maintenancePlanThread.Join();
                    ioThread.Join();
                    attunityThread.Join();
                    powerbiThread.Join();
                    tesseractThread.Join();
                    novitchokThread.Join();
                    talendThread.Join();
                    PluginThreads.Values.ToList().ForEach(t => t.Join());
                }
                else
                {
                    // In split mode every loader except agent, SSIS and the plugins finds its
                    // condition false and only clears its field, so these threads return almost at
                    // once.
                    agentThread.Start();
                    errorlogThread.Start();
                    diskUsageThread.Start();
                    sqlMemoryThread.Start();
                    maintenancePlanThread.Start();
                    ioThread.Start();
                    attunityThread.Start();
                    powerbiThread.Start();
                    tesseractThread.Start();
                    novitchokThread.Start();
                    talendThread.Start();
                    int n = 0;
                    foreach (PlugIn.PlugIn Plugin in PlugIns.PlugInsByName.Values)
                    {
                        PluginThreads[Plugin.Definition.Name].Start(new Tuple<int, PlugIn.PlugIn>(++n, Plugin));
                    }
                    agentThread.Join();
                    errorlogThread.Join();
                    diskUsageThread.Join();
                    sqlMemoryThread.Join();
                    maintenancePlanThread.Join();
                    ioThread.Join();
                    attunityThread.Join();
                    powerbiThread.Join();
                    tesseractThread.Join();
                    novitchokThread.Join();
                    talendThread.Join();
                    // Started only after the agent thread is joined, so _AgentLoader and its
                    // step-to-package map are complete when LoadSsis reads them.
                    ssisThread.Start();
                    ssisThread.Join();
                    PluginThreads.Values.ToList().ForEach(t => t.Join());
                }
            }
            catch (Exception)
            {
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Error);
                // Each Abort has its own try, so one Abort that throws does not stop the others
                // from being tried.
                try
                {
                    agentThread.Abort();
                }
                catch (Exception)
                {
                }
                try
                {
                    ssisThread.Abort();
                }
                catch (Exception)
                {
                }
                try
                {
                    errorlogThread.Abort();
                }
                catch (Exception)
                {
                }
                try
                {
                    diskUsageThread.Abort();
                }
                catch (Exception)
                {
                }
                try
                {
                    sqlMemoryThread.Abort();
                }
                catch (Exception)
                {
                }
                try
                {
                    maintenancePlanThread.Abort();
                }
                catch (Exception)
                {
                }
                try
                {
                    ioThread.Abort();
                }
                catch (Exception)
                {
                }
                try
                {
                    attunityThread.Abort();
                }
                catch (Exception)
                {
                }
                try
                {
                    powerbiThread.Abort();
                }
                catch (Exception)
                {
                }
                try
                {
                    tesseractThread.Abort();
                }
                catch (Exception)
                {
                }
                try
                {
                    novitchokThread.Abort();
                }
                catch (Exception)
                {
                }
                try
                {
                    talendThread.Abort();
                }
                catch (Exception)
                {
                }
                PluginThreads.Values.ToList().ForEach(t => { try { t.Abort(); } catch (Exception) { } });
                // Rethrows the original exception with its stack; nothing is returned and the
                // status stays Error.
                throw;
            }
            // Throws exceptions that occurred in threads, after marking the merge as failed
            if (new[] { _AgentException, _SsisException, _ErrorLogException, _DiskUsageException, _SqlMemoryException, _MaintenancePlanException, _IoException, _AttunityException, _PowerBIException, _TesseractException, _NovitchokException, _TalendException }.Concat(_PlugInExceptions.Values).Any(e => e != null))
            {
                _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Error);
            }
            // Only the first failure in this fixed order is thrown, wrapped with its source name
            // and with the original as the inner exception; for example, if both SSIS and Talend
            // failed, only the SSIS failure is reported.
            if (_AgentException != null)
            {
                throw new Exception(String.Format("Failed to load agent: {0}", _AgentException.Message), _AgentException);
            }
            if (_SsisException != null)
            {
                throw new Exception(String.Format("Failed to load SSIS: {0}", _SsisException.Message), _SsisException);
            }
            if (_ErrorLogException != null)
            {
                throw new Exception(String.Format("Failed to load Error Logs: {0}", _ErrorLogException.Message), _ErrorLogException);
            }
            if (_DiskUsageException != null)
            {
                throw new Exception(String.Format("Failed to load Disk Usage: {0}", _DiskUsageException.Message), _DiskUsageException);
            }
            if (_SqlMemoryException != null)
            {
                throw new Exception(String.Format("Failed to load Sql Memory: {0}", _SqlMemoryException.Message), _SqlMemoryException);
            }
            if (_MaintenancePlanException != null)
            {
                throw new Exception(String.Format("Failed to load Maintenance Plan Logs: {0}", _MaintenancePlanException.Message), _MaintenancePlanException);
            }
            if (_IoException != null)
            {
                throw new Exception(String.Format("Failed to load IO: {0}", _IoException.Message), _IoException);
            }
            if (_AttunityException != null)
            {
                throw new Exception(String.Format("Failed to load Attunity: {0}", _AttunityException.Message), _AttunityException);
            }
            if (_PowerBIException != null)
            {
                throw new Exception(String.Format("Failed to load PowerBI: {0}", _PowerBIException.Message), _PowerBIException);
            }
            if (_TesseractException != null)
            {
                throw new Exception(String.Format("Failed to load Tesseract: {0}", _TesseractException.Message), _TesseractException);
            }
            if (_NovitchokException != null)
            {
                throw new Exception(String.Format("Failed to load Novitchok: {0}", _NovitchokException.Message), _NovitchokException);
            }
            if (_TalendException != null)
            {
                throw new Exception(String.Format("Failed to load Talend: {0}", _TalendException.Message), _TalendException);
            }
            // Plugins are checked in name order because _PlugInExceptions is a SortedList.
            foreach (KeyValuePair<string, Exception> PlugInException in _PlugInExceptions)
            {
                if (PlugInException.Value != null)
                {
                    throw new Exception(String.Format("Failed to load plugin {0}: {1}", PlugInException.Key, PlugInException.Value.Message), PlugInException.Value);
                }
            }
            // Running marks the single-threaded merge phase; an exception inside the two joins
            // below leaves the status at Running.
            _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Running);
            // Join
            JoinAgentAndSsis();
            JoinAll();
            _ExpectedTasks?.SetStatus(Task, ExpectedTasks.Status.Done);
            return _Rows;
        }

        /// <summary>
        /// Runs on its own thread. Agent rows are added to _Rows here; this is the only thread that
        /// writes _Rows, and every other writer runs after the joins.
        /// </summary>
        private void LoadAgent()
        {
            try
            {
                if (CustomRegistry.IncludeAgent)
                {
                    // Kept in a field so LoadSsis and JoinAgentAndSsis can ask it which steps use
                    // which packages.
                    _AgentLoader = new AgentLoader(_JobNameFilter, _SplitByDay);
                    IDictionary<AbstractKey, Row> AgentRows = _AgentLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                    if (AgentRows != null)
                    {
                        foreach (KeyValuePair<AbstractKey, Row> AgentRow in AgentRows)
                        {
                            // Add throws on a key that is already present, and that failure is
                            // recorded as an agent failure.
                            _Rows.Add(AgentRow);
                        }
                    }
                }
                else
                {
                    // With no agent loader, LoadSsis passes no package keys and JoinAgentAndSsis
                    // puts every package under the orphan row.
                    _AgentLoader = null;
                }
                // Drops the orphan row from an earlier call, whose entry lived in the previous
                // _Rows, so the getter creates a new one in the new dictionary.
                _UnparentedPackagesRow = null;
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _AgentException = e;
            }
        }

        /// <summary>
        /// In split mode the SSIS loader receives only the package keys referenced by agent steps,
        /// so it depends on LoadAgent having finished; Load ensures this by starting this thread
        /// after the agent join.
        /// </summary>
        private void LoadSsis()
        {
            try
            {
                if (CustomRegistry.IncludeSsisPackage)
                {
                    ICollection<SsisPackageKey> SsisPackageKeys = null;
                    // When agent loading is off, the keys stay null even in split mode.
                    if (_SplitByDay && (_AgentLoader != null))
                    {
                        SsisPackageKeys = _AgentLoader.GetPackagesUsedBySteps();
                    }
                    SSIS.SsisLoader SsisPackageLoader = new SSIS.SsisLoader(_SplitByDay, SsisPackageKeys);
                    _SsisPackages = SsisPackageLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                else
                {
                    _SsisPackages = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _SsisException = e;
            }
        }

        private void LoadErrorLog()
        {
            try
            {
                // Like the loaders below, skipped in split mode; the loader is kept in a field
                // because JoinAll later reads its header row.
                if (!_SplitByDay && CustomRegistry.IncludeErrorLogs)
                {
                    _ErrorLogBigLoader = new ErrorLog.ErrorLogBigLoader();
                    _ErrorLogBigLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                else
                {
                    // Null so that JoinAll skips this source and no loader from an earlier call is
                    // reused.
                    _ErrorLogBigLoader = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _ErrorLogException = e;
            }
        }

        private void LoadDiskUsage()
        {
            try
            {
                if (!_SplitByDay && CustomRegistry.IncludeDiskUsage)
                {
                    _DiskUsageLoader = new DiskUsage.DiskUsageLoader();
                    _DiskUsageLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                else
                {
                    _DiskUsageLoader = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _DiskUsageException = e;
            }
        }

        private void LoadSqlMemory()
        {
            try
            {
                if (!_SplitByDay && CustomRegistry.IncludeSqlMemory)
                {
                    _SqlMemoryLoader = new SqlMemory.SqlMemoryLoader();
                    _SqlMemoryLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                else
                {
                    _SqlMemoryLoader = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _SqlMemoryException = e;
            }
        }

        private void LoadMaintenancePlan()
        {
            try
            {
                if (!_SplitByDay && CustomRegistry.IncludeMaintenancePlanLog)
                {
                    _MaintenancePlanLoader = new MaintenancePlan.MaintenancePlanLogLoader();
                    _MaintenancePlanLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                else
                {
                    _MaintenancePlanLoader = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _MaintenancePlanException = e;
            }
        }

        private void LoadIo()
        {
            try
            {
                if (!_SplitByDay && CustomRegistry.IncludeIo)
                {
                    _IoLoader = new IO.IoLoader();
                    _IoLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                else
                {
                    _IoLoader = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _IoException = e;
            }
        }

        private void LoadAttunity()
        {
            try
            {
                if (!_SplitByDay && CustomRegistry.IncludeAttunity)
                {
                    _AttunityLoader = new Attunity.AttunityLoader();
                    _AttunityLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                else
                {
                    _AttunityLoader = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _AttunityException = e;
            }
        }

        private void LoadPowerBI()
        {
            try
            {
                if (!_SplitByDay && CustomRegistry.IncludePowerBI)
                {
                    _PowerBILoader = new PowerBI.PowerBILoader();
                    _PowerBILoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                else
                {
                    _PowerBILoader = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _PowerBIException = e;
            }
        }

        private void LoadTesseract()
        {
            try
            {
                if (!_SplitByDay && CustomRegistry.IncludeTesseract)
                {
                    _TesseractLoader = new Tesseract.TesseractLoader();
                    _TesseractLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                else
                {
                    _TesseractLoader = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _TesseractException = e;
            }
        }

        private void LoadNovitchok()
        {
            try
            {
                if (!_SplitByDay && CustomRegistry.IncludeNovitchok)
                {
                    _NovitchokLoader = new Novitchok.NovitchokLoader();
                    _NovitchokLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                else
                {
                    _NovitchokLoader = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _NovitchokException = e;
            }
        }

        private void LoadTalend()
        {
            try
            {
                if (!_SplitByDay && CustomRegistry.IncludeTalend)
                {
                    _TalendLoader = new Talend.TalendLoader();
                    _TalendLoader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                }
                else
                {
                    _TalendLoader = null;
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                _TalendException = e;
            }
        }

        /// <summary>
        /// Takes the (position, plugin) tuple passed to Start in Load.
        /// </summary>
        private void LoadPlugIn(object ParameterObject)
        {
            // A parameter of any other type makes the as cast yield null and this line throw.
            int n = (ParameterObject as Tuple<int, PlugIn.PlugIn>).Item1;
            PlugIn.PlugIn Plugin = (ParameterObject as Tuple<int, PlugIn.PlugIn>).Item2;
            // This check is outside the try, so its exception is not stored in _PlugInExceptions
            // and escapes the thread.
            if (Plugin == null)
            {
                throw new Exception("Internal error : plugin is invalid");
            }
            try
            {
                PlugInLoader.PlugInLoader Loader = new PlugInLoader.PlugInLoader(Plugin, n);
                // Locked because plugin threads add to this shared SortedList at the same time.
                lock (_PlugInLoaders)
                {
                    _PlugInLoaders.Add(Plugin.Definition.Name, Loader);
                }
                // The loader is registered before it loads, so it is present in _PlugInLoaders
                // even when Load throws.
                Loader.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                lock (_PlugInExceptions)
                {
                    _PlugInExceptions.Add(Plugin.Definition.Name, e);
                }
            }
        }

        /// <summary>
        /// Attaches every SSIS package row as a child of each agent step that runs it, or of the
        /// orphan row, and copies the messages of failed package runs to the step and job runs that
        /// enclose them in time.
        /// </summary>
        private void JoinAgentAndSsis()
        {
            if (_SsisPackages != null)
            {
                foreach (Row SsisPackage in _SsisPackages.Values)
                {
                    ICollection<Row> StepRows = null;
                    // With no agent loader, or when the lookup returns null, the package goes
                    // under the orphan category row, which is created on first use; an empty
                    // collection leaves the package attached to nothing.
                    if (_AgentLoader != null)
                    {
                        StepRows = _AgentLoader.GetStepRowsUsingSsisPackage(SsisPackage.Key);
                    }
                    if (StepRows == null)
                    {
                        StepRows = new List<Row> { UnparentedPackagesRow };
                    }
                    // Append SSIS package as a child to the agent step
                    foreach (Row StepRow in StepRows)
                    {
                        // Skips a step that already holds this package, so Children.Add never sees
                        // a duplicate key. A package used by several steps is added to each of
                        // them, and its Parent ends up as the last one.
                        if (!StepRow.Children.ContainsKey(SsisPackage.Key))
                        {
                            StepRow.Children.Add(SsisPackage.Key, SsisPackage);
                            SsisPackage.Parent = StepRow;
                            SsisPackage.ParentKey = StepRow.Key;
                            // Messages
                            if (SsisPackage.Items != null)
                            {
                                foreach (Item SsisItem in SsisPackage.Items.Values)
                                {
                                    // Only runs that did not succeed and have at least one message
                                    // are copied.
                                    if ((SsisItem.RunStatus != RunStatus.Success) && (SsisItem.Messages != null) && (SsisItem.Messages.Count > 0))
                                    {
                                        // Find agent items
                                        foreach (Item AgentItem in StepRow.Items.Values)
                                        {
                                            // Enclosure test: an agent run from 10:00 to 10:30
                                            // takes the messages of a package run from 10:05 to
                                            // 10:20, but not those of a run from 09:55 to 10:20,
                                            // which started earlier.
                                            if ((AgentItem.Start <= SsisItem.Start) && (AgentItem.End >= SsisItem.End))
                                            {
                                                // A blank line and a header, both stamped
                                                // DateTime.MinValue, separate the copied messages
                                                // from the run's own; the Message objects themselves
                                                // are added by reference.
                                                AgentItem.Messages.Add(new Message(DateTime.MinValue, string.Empty));
                                                AgentItem.Messages.Add(new Message(DateTime.MinValue, string.Format("Messages from package {0} :", SsisPackage.Name)));
                                                foreach (Message Msg in SsisItem.Messages)
                                                {
                                                    AgentItem.Messages.Add(Msg);
                                                }
                                            }
                                        }
                                        // Find job items
                                        if (StepRow.Parent != null && StepRow.Parent.Items != null)
                                        {
                                            foreach (Item AgentItem in StepRow.Parent.Items.Values)
                                            {
                                                if ((AgentItem.Start <= SsisItem.Start) && (AgentItem.End >= SsisItem.End))
                                                {
                                                    AgentItem.Messages.Add(new Message(DateTime.MinValue, string.Empty));
                                                    AgentItem.Messages.Add(new Message(DateTime.MinValue, string.Format("Messages from package {0} :", SsisPackage.Name)));
                                                    foreach (Message Msg in SsisItem.Messages)
                                                    {
                                                        AgentItem.Messages.Add(Msg);
                                                    }
                                                }
                                            }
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
        /// Created on first read and added to _Rows at that point, so the orphan category appears
        /// only when some package has no step; reading it requires Load to have set _Rows.
        /// </summary>
        public Row UnparentedPackagesRow
        {
            get
            {
                if (_UnparentedPackagesRow == null)
                {
                    // The key is built by CategoryKey, so the row gets the agent category row type
                    // and the agent category icon.
                    string Name = "[Orphan SSIS Packages]";
                    CategoryKey Key = new CategoryKey(Name);
                    _UnparentedPackagesRow = new Row
                    {
                        DbConnection = _DbConnection,
                        Key = Key,
                        RowType = Key.RowType,
                        Name = Name,
                        Expanded = _ExpandedMemory.Add(Key, false),
                        Parent = null,
                        ParentKey = null,
                        Enabled = true,
                        IconImage = _ImageAgentCategory
                    };
                    // Added to the result here rather than in JoinAll, so it exists only when
                    // JoinAgentAndSsis needed it.
                    _Rows.Add(Key, _UnparentedPackagesRow);
                }
                return _UnparentedPackagesRow;
            }
        }

        /// <summary>
        /// Adds each loaded source's header row at top level of the result, leaving out sources
        /// that were skipped or produced no header. Plugins follow in name order, and a header key
        /// already in _Rows would make Add throw.
        /// </summary>
        private void JoinAll()
        {
            if (_ErrorLogBigLoader != null && _ErrorLogBigLoader.ErrorRow != null)
            {
                _Rows.Add(_ErrorLogBigLoader.ErrorRow.Key, _ErrorLogBigLoader.ErrorRow);
            }
            if (_DiskUsageLoader != null && _DiskUsageLoader.HeaderRow != null)
            {
                _Rows.Add(_DiskUsageLoader.HeaderRow.Key, _DiskUsageLoader.HeaderRow);
            }
            if (_SqlMemoryLoader != null && _SqlMemoryLoader.HeaderRow != null)
            {
                _Rows.Add(_SqlMemoryLoader.HeaderRow.Key, _SqlMemoryLoader.HeaderRow);
            }
            if (_MaintenancePlanLoader != null && _MaintenancePlanLoader.HeaderRow != null)
            {
                _Rows.Add(_MaintenancePlanLoader.HeaderRow.Key, _MaintenancePlanLoader.HeaderRow);
            }
            if (_IoLoader != null && _IoLoader.HeaderRow != null)
            {
                _Rows.Add(_IoLoader.HeaderRow.Key, _IoLoader.HeaderRow);
            }
            if (_AttunityLoader != null && _AttunityLoader.HeaderRow != null)
            {
                _Rows.Add(_AttunityLoader.HeaderRow.Key, _AttunityLoader.HeaderRow);
            }
            if (_PowerBILoader != null && _PowerBILoader.HeaderRow != null)
            {
                _Rows.Add(_PowerBILoader.HeaderRow.Key, _PowerBILoader.HeaderRow);
            }
            if (_TesseractLoader != null && _TesseractLoader.HeaderRow != null)
            {
                _Rows.Add(_TesseractLoader.HeaderRow.Key, _TesseractLoader.HeaderRow);
            }
            if (_NovitchokLoader != null && _NovitchokLoader.HeaderRow != null)
            {
                _Rows.Add(_NovitchokLoader.HeaderRow.Key, _NovitchokLoader.HeaderRow);
            }
            if (_TalendLoader != null && _TalendLoader.HeaderRow != null)
            {
                _Rows.Add(_TalendLoader.HeaderRow.Key, _TalendLoader.HeaderRow);
            }
            foreach (PlugInLoader.PlugInLoader Loader in _PlugInLoaders.Values)
            {
                if (Loader != null && Loader.HeaderRow != null)
                {
                    _Rows.Add(Loader.HeaderRow.Key, Loader.HeaderRow);
                }
            }
        }

        /// <summary>
        /// Loaded once for the type from resources and shared by every orphan row.
        /// </summary>
        static Image _ImageAgentCategory = ValraRen.Obvobex.ScheduleMonitor.Resources.Resources.AgentCategory;
    }
}
