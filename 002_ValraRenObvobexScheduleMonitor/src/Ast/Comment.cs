using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// A comment kept as written. A '--' comment ends its line, so what follows goes to the next.
    /// </summary>
    public class Comment : AbstractStatement
    {
        private readonly string Text;
        private readonly bool OnOwnLine;
        private readonly bool IsEndOfLineComment;

        public Comment(string Text, bool OnOwnLine, bool IsEndOfLineComment)
        {
            this.Text = Text;
            this.OnOwnLine = OnOwnLine;
            this.IsEndOfLineComment = IsEndOfLineComment;
        }

        public override void Print(StringBuilder SB, int Depth)
        {
            if (OnOwnLine)
            {
                NewLine(SB, Depth);
            }
            else
            {
                NewWhite(SB, Depth);
            }
            SB.Append(Text.TrimEnd('\r', '\n'));
            if (IsEndOfLineComment)
            {
                NewLine(SB, Depth);
            }
        }

        public override string ToString()
        {
            return Text;
        }
    }
}
