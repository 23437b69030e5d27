/*
 * Loads only the error-log feature through LoadResult.OfFeatures. It checks how SQL Server, Agent
 * and Always On log lines are sorted into category rows and given a RunStatus by severity.
 * StatusUnder looks for the one item under a category whose single message contains a text, so
 * each text used must match exactly one item there and each item must have exactly one message.
 */
using System;
using System.Linq;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class ErrorLogTests
    {
        private static LoadResult Load(string Database = "master")
        {
            return LoadResult.OfFeatures(() => CustomRegistry.IncludeErrorLogs = true, Database);
        }

        private static RunStatus StatusUnder(LoadResult Result, string Category, string Text)
        {
            return Result.Named(Category).Children.Values.SelectMany(r => r.Items.Values).Single(i => i.Messages.Single().ToString().Contains(Text)).RunStatus;
        }

        [Fact]
        public void LinesLandInTheirCategoryWithSeverityStatus()
        {
            var Result = Load();
            var Mssql = Result.Named("MSSQL");
            // The category rows under MSSQL are compared in order, so their order is part of what
            // is checked.
            Assert.Equal(new[] { "Backup", "CheckDb", "Lock", "Login", "Resource", "Unknown" }, Mssql.Children.Values.Select(r => r.Name).ToArray());
            Assert.Equal(RunStatus.Success, StatusUnder(Result, "Backup", "Database backed up"));
            Assert.Equal(RunStatus.Retry, StatusUnder(Result, "Lock", "deadlocked"));
            Assert.Equal(RunStatus.Failure, StatusUnder(Result, "Resource", "is full"));
            // A clean CHECKDB after one that found errors is still informational.
            Assert.NotEqual(RunStatus.Success, StatusUnder(Result, "CheckDb", "found 2 errors"));
            Assert.Equal(RunStatus.Success, StatusUnder(Result, "CheckDb", "found 0 errors"));
            // The archive before the current log is read too; the missing ones (22004) are skipped.
            Assert.Equal(DateTime.Today.AddHours(-1), Result.Named("Backup").Children.Values.SelectMany(r => r.Items.Values).Min(i => i.Start));
            // Skipping the archives that return 22004 still leaves the error-log task Done.
            Assert.Equal(ExpectedTasks.Status.Done, Result.Tasks.GetStatus(TaskDefinition.ErrorLogLoad));

            // Agent rows are keyed by the first five characters of their names, such as [298], and
            // each row holds exactly one item.
            var Agent = Result.Named("Agent").Children.Values.ToDictionary(r => r.Name.Substring(0, 5), r => r.Items.Values.Single().RunStatus);
            Assert.Equal(RunStatus.Failure, Agent["[298]"]);
            Assert.Equal(RunStatus.Retry, Agent["[396]"]);
            Assert.Equal(RunStatus.Success, Agent["[393]"]);

            var Group = Result.Named("Always On Group AG_Sales");
            // The Always On group row gathers two items across its children.
            Assert.Equal(2, Group.Children.Values.SelectMany(r => r.Items.Values).Count());
        }

        [Fact]
        public void NoAlwaysOnTraceFileGivesNoAlwaysOnRows()
        {
            // The NoAlwaysOn catalog has no Always On trace file. No row name starts with Always
            // On, the MSSQL rows still load, and the task still ends Done rather than Aborted.
            var Result = Load("NoAlwaysOn");
            Assert.DoesNotContain(Result.All(), r => r.Name.StartsWith("Always On"));
            Assert.NotEmpty(Result.Named("MSSQL").Children);
            Assert.Equal(ExpectedTasks.Status.Done, Result.Tasks.GetStatus(TaskDefinition.ErrorLogLoad));
        }
    }
}
