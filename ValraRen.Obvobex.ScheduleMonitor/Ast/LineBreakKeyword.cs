/*
 * Groups one or more keyword tokens, such as LEFT OUTER JOIN or GROUP BY, into one node that calls
 * NewLine and then prints its tokens in the order they were given.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    [DebuggerDisplay("{ToString()}")]
    public class LineBreakKeyword : AbstractStatement
    {
        public LineBreakKeyword(params Token[] Keywords)
        {
            // A null array leaves the node with no children.
            if (Keywords != null)
            {
                foreach (var lK in Keywords)
                {
                    AddChild(lK);
                }
            }
        }

        public override void Print(StringBuilder SB, int Depth)
        {
            NewLine(SB, Depth);
            foreach (var _Statement in Children)
            {
                _Statement.Print(SB, Depth);
            }
        }

        public override string ToString()
        {
            // The debugger text joins the children with spaces, e.g. [LEFT JOIN].
            return "[" + String.Join(" ", Children.Select(_A => _A.ToString()))
                       +"]";
        }
    }
}
