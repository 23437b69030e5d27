using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// The ON condition of a join, below the joined table.
    /// </summary>
    public class JoinClause : AbstractStatement
    {
        public override void Print(StringBuilder SB, int Depth)
        {
            NewLine(SB, Depth + 1);
            SB.Append("ON");
            foreach (var _Statement in Children)
            {
                _Statement.Print(SB, Depth + 1);
            }
        }
    }
}
