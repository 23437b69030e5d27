using System.Collections.Generic;
using System.Drawing;

using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    /// <summary>
    /// Colours SQL for a RichTextBox, reading it with the same scanner as SqlFormatter.
    /// </summary>
    public class SqlColorizer
    {
        /// <summary>
        /// A coloured range; End is inclusive.
        /// </summary>
        public class Token
        {
            public int Start;
            public int End;
            public Color Color;
            public FontStyle FontStyle;
        }

        /// <summary>
        /// The tokens keyed by their start offset. Offsets are on the text with its carriage
        /// returns removed, as a RichTextBox holds it; white space gets no token.
        /// </summary>
        public IDictionary<int, Token> Parse(string Sql)
        {
            var lResult = new SortedDictionary<int, Token>();
            var lScanner = new Scanner(new ParseOptions());
            lScanner.SetSource(Sql.Replace("\r", ""), 0);
            var lState = 0;
            Tokens lToken;
            while ((lToken = (Tokens)lScanner.GetNext(ref lState, out int lStart, out int lEnd, out bool lStartsLine, out bool lIncomplete)) != Tokens.EOF)
            {
                if (lToken == Tokens.LEX_WHITE)
                {
                    continue;
                }
                var lColorized = new Token { Start = lStart, End = lEnd, Color = Color.Black, FontStyle = FontStyle.Regular };
                if (lToken == Tokens.LEX_END_OF_LINE_COMMENT || lToken == Tokens.LEX_MULTILINE_COMMENT)
                {
                    lColorized.Color = Color.Green;
                    lColorized.FontStyle = FontStyle.Italic;
                }
                else if (lToken == Tokens.TOKEN_STRING)
                {
                    lColorized.Color = Color.Red;
                }
                else if (lToken == Tokens.TOKEN_INTEGER || lToken == Tokens.TOKEN_FLOAT)
                {
                    lColorized.Color = Color.DarkCyan;
                }
                else if (lToken >= Tokens.TOKEN_KEYWORD)
                {
                    lColorized.Color = Color.Blue;
                    lColorized.FontStyle = FontStyle.Bold;
                }
                lResult.Add(lStart, lColorized);
            }
            return lResult;
        }
    }
}
