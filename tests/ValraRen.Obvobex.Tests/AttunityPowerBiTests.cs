using System;
using System.Linq;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class AttunityPowerBiTests
    {
        private static RunStatus At(Row Row, DateTime Start)
        {
            return Row.Items.Values.Single(i => i.Start == Start).RunStatus;
        }

        /// <summary>
        /// A watch run's item spans from the previous run to it.
        /// </summary>
        private static RunStatus WatchedAt(Row Row, DateTime WatchDate)
        {
            return Row.Items.Values.Single(i => i.End == WatchDate && i.Start < WatchDate).RunStatus;
        }

        [Fact]
        public void AttunityTasksAndTablesTakeTheirStatusFromTheStates()
        {
            var Result = LoadResult.OfFeatures(() => CustomRegistry.IncludeAttunity = CustomRegistry.IncludeAttunityTableDetails = true);
            var Today = DateTime.Today;
            var Dwh = Result.Named("M3_TO_DWH");
            // The first run has no earlier one: its item is a point.
            Assert.Equal(RunStatus.Pending, Dwh.Items.Values.Single(i => i.End == i.Start).RunStatus);
            Assert.Equal(RunStatus.Failure, WatchedAt(Dwh, Today.AddHours(6)));
            Assert.Equal(RunStatus.Running, WatchedAt(Result.Named("M3_TO_ODS"), Today.AddHours(2)));
            // The header keeps the worst state of the run: an error sorts before running.
            var Header = Result.Named("Attunity");
            Assert.Equal(RunStatus.Failure, WatchedAt(Header, Today.AddHours(6)));
            Assert.Equal(RunStatus.Running, WatchedAt(Header, Today.AddHours(2)));
            Assert.Equal(new[] { "MITMAS", "OCUSMA" }, Result.Named("M3_TO_ODS").Children.Values.Where(r => r.Name != "Task Statistics").Select(r => r.Name).ToArray());
            Assert.Contains(Dwh.Items.Values.SelectMany(i => i.Messages ?? new Message[0]), m => m.ToString().Contains("PK_MITBAL"));
        }

        [Fact]
        public void PowerBiReportsShowRefreshesAndSubscriptionErrors()
        {
            var Result = LoadResult.OfFeatures(() => CustomRegistry.IncludePowerBI = true);
            var Dashboard = Result.Named("Sales Dashboard");
            Assert.Equal(18, Dashboard.Items.Count);
            // Each row's clone of a refresh keeps who ran it and where.
            Assert.Contains("UserName:       DOMAIN\\pbi_refresh", Dashboard.Items.Values.First().DetailsLeft);
            Assert.Contains("ServerName:     PBIRS", Dashboard.Items.Values.First().DetailsLeft);
            // The failed refresh's subscription errors mention a login.
            Assert.Equal(RunStatus.EndedUnexpectedly, At(Dashboard, DateTime.Today.AddHours(6)));
            Assert.Equal(RunStatus.Canceled, At(Result.Named("Ledger Report"), DateTime.Today.AddHours(-2)));
            Assert.Single(Result.Named("Login Errors").Items);
            Assert.NotEmpty(Result.Named("PBIRS\\SSAS").Items);

            // Details without an Errors member add no errors of their own.
            var NoErrors = LoadResult.OfFeatures(() => CustomRegistry.IncludePowerBI = true, "PowerBiNoErrors");
            Assert.Equal(18, NoErrors.Named("Sales Dashboard").Items.Count);
        }

        [Fact]
        public void NoReportServerAbortsPowerBiAndKeepsRefreshWorking()
        {
            var Result = LoadResult.OfFeatures(() => CustomRegistry.IncludePowerBI = true, "NoReportServer");
            Assert.Empty(Result.Rows);
            Assert.Equal(ExpectedTasks.Status.Aborted, Result.Tasks.GetStatus(TaskDefinition.PowerBiLoad));
        }
    }
}
