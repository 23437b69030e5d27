using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// In a clause each item after a comma starts its own line; between brackets it stays inline.
    /// </summary>
    public class Comma : AbstractStatement
    {
        public override void Print(StringBuilder SB, int Depth)
        {
            SB.Append(',');
            if (!(Parent is ParenthesisGroup || Parent is Case))
            {
                NewLine(SB, Depth);
            }
        }
    }
}
