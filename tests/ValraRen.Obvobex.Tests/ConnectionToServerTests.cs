using System.Data;
using System.Data.SqlClient;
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

        [Fact]
        public void NothingListeningGivesSqlException()
        {
            var Connection = StandInServer.Connection();
            Connection.DataSource = "127.0.0.1,1";
            Assert.Throws<SqlException>(() => Connection.GetConnection());
        }
    }
}
