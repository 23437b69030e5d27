/*
 * Joins the ToString texts of its parts with nothing between them, so a name and its dots print as
 * one word; Print only adds the usual separating space before it.
 */
using System.Linq;
using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// A dotted name such as dbo.Jobs, printed as one word.
    /// </summary>
    public class CompositeToken : AbstractStatement
    {
        public CompositeToken(params AbstractStatement[] Parts)
        {
            foreach (var lPart in Parts)
            {
                AddChild(lPart);
            }
        }

        public override void Print(StringBuilder SB, int Depth)
        {
            NewWhite(SB, Depth);
            SB.Append(ToString());
        }

        public override string ToString()
        {
            return string.Concat(Children.Select(_A => _A.ToString()));
        }
    }
}
