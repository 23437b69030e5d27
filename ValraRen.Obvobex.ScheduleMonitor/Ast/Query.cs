/*
 * Root of the formatter's tree: it prints its children in order, and ToString renders the whole
 * tree from depth 0 with surrounding whitespace trimmed.
 */
using System;
using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    public class Query : AbstractStatement
    {
        public override void Print(StringBuilder SB, int Depth)
        {
            foreach (var _Statement in Children)
            {
                _Statement.Print(SB, Depth);
            }
        }

        public override string ToString()
        {
            var lSB = new StringBuilder();
            Print(lSB, 0);
            return lSB.ToString().Trim();
        }
    }
}
