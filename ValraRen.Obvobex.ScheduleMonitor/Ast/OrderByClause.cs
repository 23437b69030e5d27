using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// The expressions after ORDER BY. Its keyword is printed by the parent; the body goes indented
    /// below it.
    /// </summary>
    public class OrderByClause : AbstractStatement
    {
        public override void Print(StringBuilder SB, int Depth)
        {
            PrintBody(SB, Depth);
        }
    }
}
