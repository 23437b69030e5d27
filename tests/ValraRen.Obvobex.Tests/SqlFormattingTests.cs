/*
 * Pins the output of SqlFormatter and SqlColorizer, and the fallback in
 * RunningQueryItem.FormattedQuery when formatting fails. The formatter is expected to uppercase
 * clause keywords, put each clause on its own line with its content indented four spaces per
 * level, and join lines with "\n". The colorizer returns colored ranges keyed by their start
 * offset.
 */
using System.Drawing;
using System.Linq;
using ValraRen.Obvobex.ScheduleMonitor;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific;
using Xunit;

namespace ValraRen.Obvobex.Tests
{
    public class SqlFormattingTests
    {
        [Fact]
        public void FormatterIndentsClausesJoinsAndConditions()
        {
            // Function calls gain a space before their parenthesis, as "count (1)" shows, and AND
            // starts its own condition line.
            var Formatted = new SqlFormatter().Format("select a, count(1) from dbo.T t inner join dbo.U u on t.id = u.id where t.x = 1 and u.y = 'z'");
            Assert.Equal(string.Join("\n",
                "SELECT",
                "    a,",
                "    count (1)",
                "FROM",
                "    dbo.T t",
                "INNER JOIN",
                "    dbo.U u",
                "    ON t.id = u.id",
                "WHERE",
                "    t.x = 1",
                "    AND u.y = 'z'"), Formatted);
        }

        [Fact]
        public void GroupByOrderByAndInsertIntoKeepTheirLines()
        {
            var Formatted = new SqlFormatter().Format("INSERT INTO dbo.T SELECT c.Region, COUNT(*) FROM dbo.S s WHERE s.Amount > 100 GROUP BY c.Region ORDER BY c.Region");
            Assert.Equal(string.Join("\n",
                "INSERT INTO dbo.T",
                "SELECT",
                "    c.Region,",
                "    COUNT (*)",
                "FROM",
                "    dbo.S s",
                "WHERE",
                "    s.Amount > 100",
                "GROUP BY",
                "    c.Region",
                "ORDER BY",
                "    c.Region"), Formatted);
        }

        [Fact]
        public void CommentEndsItsLineAndSubqueryIsIndented()
        {
            // The comma after a line comment goes on a line of its own because the comment runs to
            // the end of its line; the subquery gains one indent level and its closing parenthesis
            // stays on its last line.
            var Formatted = new SqlFormatter().Format("SELECT a -- first\n, b FROM (SELECT b FROM T) x");
            Assert.Equal(string.Join("\n",
                "SELECT",
                "    a -- first",
                "    ,",
                "    b",
                "FROM",
                "    (",
                "        SELECT",
                "            b",
                "        FROM",
                "            T) x"), Formatted);
        }

        [Fact]
        public void UnformattableQueryKeepsRawSqlUnderErrorComment()
        {
            // A BEGIN ... END batch cannot be formatted, so FormattedQuery gives an error comment,
            // a newline and the unchanged SQL.
            var Item = new RunningQueryItem { SqlQuery = "BEGIN SELECT 1 END" };
            Assert.StartsWith("/* Failed to format Sql Query : Internal parsing error", Item.FormattedQuery);
            Assert.EndsWith("\nBEGIN SELECT 1 END", Item.FormattedQuery);
        }

        [Fact]
        public void ColorizerGivesKeywordStringAndCommentRanges()
        {
            // Keys are start offsets and End is inclusive: SELECT covers 0 to 5 and the string 'x'
            // covers 7 to 9. The comment starts at 11 and ends at 17, so the "\r\n" counts as one
            // character. Spaces and line breaks get no entry, which leaves exactly three keys.
            var Tokens = new SqlColorizer().Parse("SELECT 'x'\r\n-- note");
            var Keyword = Tokens[0];
            Assert.Equal(5, Keyword.End);
            Assert.Equal(Color.Blue, Keyword.Color);
            Assert.Equal(FontStyle.Bold, Keyword.FontStyle);
            Assert.Equal(Color.Red, Tokens[7].Color);
            Assert.Equal(9, Tokens[7].End);
            Assert.Equal(Color.Green, Tokens[11].Color);
            Assert.Equal(17, Tokens[11].End);
            Assert.Equal(new[] { 0, 7, 11 }, Tokens.Keys.ToArray());
        }
    }
}
