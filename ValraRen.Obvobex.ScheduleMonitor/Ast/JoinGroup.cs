using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// The table after a JOIN keyword. Its keyword is printed by the parent; the body goes indented
    /// below it.
    /// </summary>
    public class JoinGroup : AbstractStatement
    {
        public override void Print(StringBuilder SB, int Depth)
        {
            PrintBody(SB, Depth);
        }
    }
}
