using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// The columns or assignments after SELECT or UPDATE. Its keyword is printed by the parent; the
    /// body goes indented below it.
    /// </summary>
    public class SelectUpdateClause : AbstractStatement
    {
        public override void Print(StringBuilder SB, int Depth)
        {
            PrintBody(SB, Depth);
        }
    }
}
