using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// CASE, its WHEN / THEN / ELSE words, and END.
    /// </summary>
    public class Case : AbstractStatement
    {
        public override void Print(StringBuilder SB, int Depth)
        {
            NewWhite(SB, Depth);
            SB.Append("CASE");
            foreach (var _Statement in Children)
            {
                _Statement.Print(SB, Depth + 1);
            }
            NewWhite(SB, Depth);
            SB.Append("END");
        }
    }
}
