using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public abstract class AbstractLoader : ILoader, IXml
    {
        public TaskDefinition Task { get; private set; }
        protected Int32 Timeout = 3600;
        private string _MonitoringDbName;

        public AbstractLoader(TaskDefinition Task)
        {
            this.Task = Task;
        }

        /// <returns>The loaded rows as a dictionary with parent row keys.</returns>
        public abstract IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate);

        /// <summary>
        /// Finds the first database with an ObvobexMonitor extended property and caches its name
        /// for this loader. If none is found, the result stays null and the search runs again on
        /// the next call.
        /// </summary>
        protected string GetMonitoringDatabase(DatabaseConnection DbConnection)
        {
            if (_MonitoringDbName == null)
            {
                using (IDbConnection conn = DbConnection.GetConnection())
                {
                    foreach(string dbName in conn.ExecuteList<string>("SELECT name FROM sys.databases"))
                    {
                        // Closing brackets are doubled so that a database name stays inside its
                        // bracketed identifier.
                        object val = conn.ExecuteScalar<object>(string.Format("USE [{0}] ; SELECT ep.[value] FROM sys.extended_properties ep WHERE ep.[name] = 'ObvobexMonitor' AND ep.[value] IS NOT NULL", dbName.Replace("]", "]]")));
                        if (val != null && !Convert.IsDBNull(val))
                        {
                            _MonitoringDbName = dbName;
                            break;
                        }
                    }
                }
            }
            return _MonitoringDbName;
        }

        /// <summary>
        /// Only loaders that can be replayed from a trace file override this.
        /// </summary>
        public virtual System.Xml.XmlNode SaveToXml(System.Xml.XmlDocument Doc, System.Xml.XmlNode ParentNode)
        {
            throw new NotSupportedException();
        }
    }
}
