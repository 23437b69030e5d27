// TEMPORARY: signatures of the project's own classes that are still to be written, so that the
// rest of ScheduleMonitor builds meanwhile. Each issue moves its class out of this file, written
// for real, and the last one deletes the file. Nothing here is done: every body throws.
using System;
using System.Collections.Generic;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.PlugInLoader
{
    public class PlugInLoader : AbstractLoader
    {
        public PlugInLoader(DataModel.PlugIn.PlugIn PlugIn, int Index) : base(null) { throw new NotImplementedException(); }
        public Row HeaderRow { get { throw new NotImplementedException(); } }
        public override IDictionary<AbstractKey, Row> Load(DatabaseConnection DbConnection, ExpandedMemory ExpandedMemory, ExpectedTasks ExpectedTasks, DateTime StartDate, DateTime EndDate) { throw new NotImplementedException(); }
    }
}
