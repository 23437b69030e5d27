/*
 * Loads running-query rows for one connection and merges them into one sorted dictionary, together
 * with error log, disk usage, SQL memory, IO, Attunity and PowerBI rows as the CustomRegistry
 * switches allow. Each loader runs on its own thread. Load stores its arguments in fields that
 * every thread reads, starts all threads and waits for them all. It then either returns the merged
 * rows or throws a wrapped error from a failed loader. The running-query loader always runs; the
 * others are optional.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public class RunningQueryBigLoader : ILoader, IXml
    {
        private DatabaseConnection _DbConnection;
        private ExpandedMemory _ExpandedMemory;
        private ExpectedTasks _ExpectedTasks;
        private DateTime _StartDate;
        private DateTime _EndDate;

        private Exception _Exception;

        private RunningQueryGrouping _Grouping;

        public RunningQueryBigLoader(RunningQueryGrouping Grouping)
        {
            _Grouping = Grouping;
        }

        public virtual IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate)
        {
            _DbConnection = DbConnection;
            _ExpandedMemory = ExpandedMemory;
            _ExpectedTasks = ExpectedTasks;
            _StartDate = StartDate;
            _EndDate = EndDate;
            // A failure of an earlier Load is not carried over.
            _Exception = null;

            // Each entry pairs a loader with its thread name, made from the loader kind and the
            // connection name. For example, with only IncludeErrorLogs and IncludeIo on, three
            // threads run: running query, error log and IO.
            List<Tuple<ILoader, string>> loaders = new List<Tuple<ILoader, string>>();
            loaders.Add(new Tuple<ILoader, string>(new Loaders.RunningQuery.RunningQueryLoader(_Grouping), string.Format("Running Query Loader on {0}", _DbConnection.Name)));
            if (CustomRegistry.IncludeErrorLogs)
            {
                loaders.Add(new Tuple<ILoader, string>(new Loaders.ErrorLog.ErrorLogBigLoader(), string.Format("Error Log Loader on {0}", _DbConnection.Name)));
            }
            if (CustomRegistry.IncludeDiskUsage)
            {
                loaders.Add(new Tuple<ILoader, string>(new Loaders.DiskUsage.DiskUsageLoader(), string.Format("Disk Usage Loader on {0}", _DbConnection.Name)));
            }
            if (CustomRegistry.IncludeSqlMemory)
            {
                loaders.Add(new Tuple<ILoader, string>(new Loaders.SqlMemory.SqlMemoryLoader(), string.Format("Sql Memory Loader on {0}", _DbConnection.Name)));
            }
            if (CustomRegistry.IncludeIo)
            {
                loaders.Add(new Tuple<ILoader, string>(new Loaders.IO.IoLoader(), string.Format("IO Loader on {0}", _DbConnection.Name)));
            }
            if (CustomRegistry.IncludeAttunity)
            {
                loaders.Add(new Tuple<ILoader, string>(new Loaders.Attunity.AttunityLoader(), string.Format("Attunity Loader on {0}", _DbConnection.Name)));
            }
            if (CustomRegistry.IncludePowerBI)
            {
                loaders.Add(new Tuple<ILoader, string>(new Loaders.PowerBI.PowerBILoader(), string.Format("PowerBI Loader on {0}", _DbConnection.Name)));
            }

            IDictionary<AbstractKey, Row> Queries = new SortedList<AbstractKey, Row>();
            List<Thread> threads = new List<Thread>();
            foreach(Tuple<ILoader, string> T in loaders)
            {
                threads.Add(new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        IDictionary<AbstractKey, Row> result = T.Item1.Load(_DbConnection, _ExpandedMemory, _ExpectedTasks, _StartDate, _EndDate);
                        // A null or empty result adds nothing. The lock is needed because several
                        // threads merge into the same dictionary. Add throws if two loaders return
                        // the same key, and that throw is recorded like any other loader failure.
                        if (result != null && result.Count > 0)
                        {
                            lock (Queries)
                            {
                                foreach (KeyValuePair<AbstractKey, Row> item in result)
                                {
                                    Queries.Add(item.Key, item.Value);
                                }
                            }
                        }
                    }
                    catch (ThreadAbortException) { }
                    catch (Exception ex)
                    {
                        // Only the first recorded failure is kept and rethrown once all threads
                        // end, so one failing loader does not stop the others.
                        if (_Exception == null)
                        {
                            _Exception = ex;
                        }
                    }
                })) { Name = T.Item2 });
            }

            try
            {
                foreach(Thread thread in threads)
                {
                    thread.Start();
                }
                // All threads are started before any Join, so the loaders run in parallel, and
                // Load returns only once every one has finished.
                foreach(Thread thread in threads)
                {
                    thread.Join();
                }
            }
            catch (Exception)
            {
                // If starting or waiting fails in the calling thread, every loader thread is
                // aborted and the original exception is rethrown. Each abort sits in its own try,
                // so one failed abort does not stop the rest.
                foreach (Thread thread in threads)
                {
                    try
                    {
                        thread.Abort();
                    }
                    catch (Exception) { }
                }
                throw;
            }

            if (_Exception != null)
            {
                throw new Exception(string.Format("Failed to load : {0}", _Exception.Message), _Exception);
            }

            return Queries;
        }

        public System.Xml.XmlNode SaveToXml(System.Xml.XmlDocument Doc, System.Xml.XmlNode ParentNode)
        {
            throw new NotSupportedException();
        }
    }
}
