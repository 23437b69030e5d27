using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// What stands between brackets; a subquery inside is indented one level deeper.
    /// </summary>
    public class ParenthesisGroup : AbstractStatement
    {
        public override void Print(StringBuilder SB, int Depth)
        {
            NewWhite(SB, Depth);
            SB.Append('(');
            foreach (var _Statement in Children)
            {
                _Statement.Print(SB, Depth + 1);
            }
            SB.Append(')');
        }
    }
}
