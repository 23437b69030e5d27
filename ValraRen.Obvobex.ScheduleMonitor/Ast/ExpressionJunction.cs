/*
 * An AND or OR node of the SQL formatter's tree: the word is stored upper-cased, NewLine runs
 * before the token itself is printed, and any children follow at the same depth.
 */
using System.Diagnostics;
using System.Text;

using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    [DebuggerDisplay("{ToString()}")]
    public class ExpressionJunction : Token
    {
        public ExpressionJunction(Tokens Token, string Word) : base(Token, Word, true)
        { }

        public override void Print(StringBuilder SB, int Depth)
        {
            NewLine(SB, Depth);
            base.Print(SB, Depth);
            foreach (var _Statement in Children)
            {
                _Statement.Print(SB, Depth);
            }
        }

        /// <summary>
        /// Brackets the word for the debugger display, e.g. [AND].
        /// </summary>
        public override string ToString()
        {
            return "[" + base.ToString()
                       +"]";
        }
    }
}
