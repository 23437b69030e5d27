using System;
using System.Collections.Generic;
using System.Linq;
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;

namespace ValraRen.Obvobex.Tests
{
    /// <summary>
    /// Runs a loader as ScheduleControl does, over the default frame (yesterday and today).
    /// </summary>
    internal class LoadResult
    {
        public IDictionary<AbstractKey, Row> Rows;
        public ExpectedTasks Tasks = new ExpectedTasks();

        /// <summary>
        /// BigLoader with only the features that Switch turns on, for a login on Database.
        /// </summary>
        public static LoadResult OfFeatures(Action Switch, string Database = "master")
        {
            ProgramStartTests.NoFeatures();
            Switch();
            var Connection = StandInServer.Connection();
            Connection.InitialCatalog = Database;
            return Of(new BigLoader(null, false), Connection);
        }

        public static LoadResult Of(ILoader Loader, DatabaseConnection Connection = null)
        {
            var Result = new LoadResult();
            Result.Rows = Loader.Load(Connection ?? StandInServer.Connection(), new ExpandedMemory(null), Result.Tasks, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1).AddSeconds(-1));
            return Result;
        }

        /// <summary>
        /// Every row of the tree, depth first.
        /// </summary>
        public IEnumerable<Row> All()
        {
            return Rows.Values.SelectMany(Descendants);
        }

        private static IEnumerable<Row> Descendants(Row Row)
        {
            return new[] { Row }.Concat(Row.Children.Values.SelectMany(Descendants));
        }

        public Row Named(string Name)
        {
            return All().Single(r => r.Name == Name);
        }
    }
}
