using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// The conditions after WHERE. Its keyword is printed by the parent; the body goes indented
    /// below it.
    /// </summary>
    public class WhereClause : AbstractStatement
    {
        public override void Print(StringBuilder SB, int Depth)
        {
            PrintBody(SB, Depth);
        }
    }
}
