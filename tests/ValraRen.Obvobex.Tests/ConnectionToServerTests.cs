/*
 * Opens a StandInServer connection, checks that it reaches the Open state, then checks that
 * GetDatabaseList(true) returns exactly master, msdb, Obvobex and SSISDB in that order.
 */
using System.Data;
using ValraRen.Obvobex.Connection;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class ConnectionToServerTests
    {
        [Fact]
        public void TestButtonPathConnectsWithSqlLoginAndListsDatabases()
        {
            var Connection = StandInServer.Connection();
            using (var Opened = Connection.GetConnection())
                Assert.Equal(ConnectionState.Open, Opened.State);
            Assert.Equal(new[] { "master", "msdb", "Obvobex", "SSISDB" }, Connection.GetDatabaseList(true));
        }
    }
}
