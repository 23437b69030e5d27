/*
 * A loader builds the top-level rows of the schedule tree, keyed by row key, from a database
 * connection for the span between StartDate and EndDate, and can write itself to XML through IXml.
 */
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using System;
using System.Collections.Generic;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders
{
    public interface ILoader : IXml
    {
        /// <summary>
        ///     Load datamodel
        /// </summary>
        /// <param name="DbConnection"></param>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <returns></returns>
        IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate);
    }
}
