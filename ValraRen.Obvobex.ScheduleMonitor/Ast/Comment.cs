/*
 * Prints one comment either on its own line at the current depth or after a space on the line it
 * follows. An end-of-line comment then opens a fresh indented line for the next node.
 */
using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// A comment kept as written. A '--' comment ends its line, so what follows goes to the next.
    /// </summary>
    public class Comment : AbstractStatement
    {
        private readonly string _Text;
        private readonly bool _OnOwnLine;
        private readonly bool _IsEndOfLineComment;

        public Comment(string Text, bool OnOwnLine, bool IsEndOfLineComment)
        {
            _Text = Text;
            _OnOwnLine = OnOwnLine;
            _IsEndOfLineComment = IsEndOfLineComment;
        }

        public override void Print(StringBuilder SB, int Depth)
        {
            if (_OnOwnLine)
            {
                NewLine(SB, Depth);
            }
            else
            {
                NewWhite(SB, Depth);
            }
            // Trailing line breaks are cut so that the line break comes from NewLine, together
            // with its indent; ToString still returns the untrimmed text.
            SB.Append(_Text.TrimEnd('\r', '\n'));
            if (_IsEndOfLineComment)
            {
                NewLine(SB, Depth);
            }
        }

        public override string ToString()
        {
            return _Text;
        }
    }
}
