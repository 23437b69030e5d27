using System;
using System.IO;
using SqlServerStandIn;
using ValraRen.Obvobex.Connection;

namespace ValraRen.Obvobex.Tests
{
    /// <summary>
    /// The SQL Server stand-in, started once for the test run on a free local port, with the
    /// answers under its data folder and those of the tests.
    /// </summary>
    public static class StandInServer
    {
        private static readonly Lazy<TdsServer> _Server = new Lazy<TdsServer>(() =>
        {
            var Server = new TdsServer(new AnswerBook(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"), DateTime.Today), 0);
            Server.Start();
            return Server;
        });

        public static DatabaseConnection Connection(string Name = "Stand-in")
        {
            return new DatabaseConnection
            {
                Name = Name,
                DataSource = "127.0.0.1," + _Server.Value.Port,
                InitialCatalog = "master",
                IntegratedSecurity = "",
                UserId = "obvobex",
                Password = "obvobex",
                ConnectionTimeoutInSecond = 5
            };
        }
    }
}
