/*
 * Checks the connection helper extensions against a helper.Things table on StandInServer: reading
 * a scalar, a list and a dictionary, and the result of TryExecuteNonQuery.
 */
using System.Collections.Generic;
using System.Data;
using ValraRen.Obvobex.Connection;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class HelperTests
    {
        [Fact]
        public void ReadsScalarListAndDictionary()
        {
            using (var Connection = StandInServer.Connection().GetConnection())
            {
                // The scalar is column 0 of the first row, id 1. ExecuteList takes the first
                // column of each row as text.
                Assert.Equal(1, Connection.ExecuteScalar<int>("SELECT id, name FROM helper.Things", 0));
                Assert.Equal(new List<string> { "1", "2", "3" }, Connection.ExecuteList<string>("SELECT id, name FROM helper.Things"));
                var Names = Connection.ExecuteDictionary<int, string>("SELECT id, name FROM helper.Things");
                Assert.Equal("two", Names[2]);
                // The dictionary maps id to name, and id 3 maps to null.
                Assert.Null(Names[3]);
            }
        }

        [Fact]
        public void TryExecuteNonQueryIsFalseOnMissingObject()
        {
            using (var Connection = StandInServer.Connection().GetConnection())
            {
                // A missing table gives false instead of an exception, and a valid query gives
                // true.
                Assert.False(Connection.TryExecuteNonQuery("SELECT TOP 1 1 FROM helper.Nowhere"));
                Assert.True(Connection.TryExecuteNonQuery("SELECT id, name FROM helper.Things"));
            }
        }
    }
}
