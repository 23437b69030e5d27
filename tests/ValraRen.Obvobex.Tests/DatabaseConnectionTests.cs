/*
 * Exercises DatabaseConnection in three ways: building connection strings with the password masked
 * or shown and an optional catalog override, saving connections to the registry and reading them
 * back, and round-tripping one through an XML node. The registry checks write real entries and
 * delete them in finally blocks, so a failed assertion leaves nothing behind. The XML check also
 * shows that a node of the wrong kind is rejected with XmlException.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using ValraRen.Obvobex.Connection;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class DatabaseConnectionTests
    {
        /// <summary>
        /// Builds a SQL-login connection with fixed fields and an empty IntegratedSecurity, so the
        /// strings asserted below carry User Id and Password and no Integrated Security part.
        /// </summary>
        private static DatabaseConnection NewConnection(string Name, int Order)
        {
            return new DatabaseConnection
            {
                Name = Name,
                DataSource = "127.0.0.1,1433",
                InitialCatalog = "master",
                IntegratedSecurity = "",
                UserId = "sa",
                Password = "secret",
                OrderInJobViewer = Order,
                IncludeInJobViewer = true
            };
        }

        [Fact]
        public void ConnectionStringHidesPasswordTakesDatabaseOverrideAndSetTimeout()
        {
            // A new connection has no timeout set, so SqlClient's default applies.
            var Connection = NewConnection("Test", 1);
            // Passing true masks the password as <hidden>. While the timeout is unset, the string
            // ends with Application Name and has no Connection Timeout part.
            Assert.Equal("Data Source=127.0.0.1,1433;Initial Catalog=master;User Id=sa;Password=<hidden>;Application Name=Obvobex;", Connection.GetConnectionString(true));
            Connection.ConnectionTimeoutInSecond = 5;
            // Passing false shows the real password, the msdb argument replaces the Initial
            // Catalog of master, and the timeout of 5 set above is appended last.
            Assert.Equal("Data Source=127.0.0.1,1433;Initial Catalog=msdb;User Id=sa;Password=secret;Application Name=Obvobex;Connection Timeout=5;", Connection.GetConnectionString(false, "msdb"));
        }

        [Fact]
        public void RegistryRoundTripKeepsFieldsLastUsedAndJobViewerOrder()
        {
            // The GUID suffix keeps these names apart from saved connections and from other runs,
            // so the filters below see only entries made here.
            string Prefix = "UnitTest " + Guid.NewGuid().ToString("N");
            var First = NewConnection(Prefix + " A", 1);
            var Second = NewConnection(Prefix + " B", 3);
            First.PushToRegistry();
            Second.PushToRegistry();
            // Second is marked last used after both are pushed, so the out parameter of
            // GetAllFromRegistry below must report B.
            Second.SetAsLastUsedInRegistry();
            try
            {
                DatabaseConnection LastUsed;
                var Read = DatabaseConnection.GetAllFromRegistry(out LastUsed).Single(c => c.Name == Prefix + " A");
                // Comparing with false includes the real password, so the password must survive
                // the registry round trip.
                Assert.Equal(First.GetConnectionString(false), Read.GetConnectionString(false));
                Assert.True(Read.IncludeInJobViewer);
                Assert.Equal(Prefix + " B", LastUsed.Name);

                var Ordered = DatabaseConnection.GetAllFromRegistryOrderedForJobViewer(SortOrder.Descending).Select(c => c.Name).Where(n => n.StartsWith(Prefix)).ToList();
                // The orders are 1 for A and 3 for B, so Descending puts B first.
                Assert.Equal(new[] { Prefix + " B", Prefix + " A" }, Ordered);
            }
            finally
            {
                // Both entries are removed even if an assertion above threw.
                First.Delete();
                Second.Delete();
            }
            // This runs after finally only when nothing above threw, and checks that Delete left
            // no entry with the prefix.
            Assert.DoesNotContain(DatabaseConnection.GetAllFromRegistry(), c => c.Name.StartsWith(Prefix));
        }

        [Fact]
        public void XmlRoundTripAndWrongNode()
        {
            var Doc = new XmlDocument();
            XmlNode Root = Doc.AppendChild(Doc.CreateElement("Root"));
            var Node = NewConnection("Xml", 2).SaveToXml(Doc, Root);
            var Read = new DatabaseConnection(Node);
            Assert.Equal(NewConnection("Xml", 2).GetConnectionString(false), Read.GetConnectionString(false));
            Assert.Equal(2, Read.OrderInJobViewer);
            // Root is not a node written by SaveToXml, so the constructor throws XmlException.
            Assert.Throws<XmlException>(() => new DatabaseConnection(Root));

            // A connection read from XML can be saved and marked last used.
            Read = new DatabaseConnection(NewConnection("Xml Read", 2).SaveToXml(Doc, Root));
            try
            {
                // This entry uses a fixed name, so finally removes it by name through
                // DeleteFromRegistry.
                Read.PushToRegistry();
                Read.SetAsLastUsedInRegistry();
                DatabaseConnection LastUsed;
                DatabaseConnection.GetAllFromRegistry(out LastUsed);
                Assert.Equal("Xml Read", LastUsed?.Name);
            }
            finally
            {
                DatabaseConnection.DeleteFromRegistry("Xml Read");
            }
        }
    }
}
