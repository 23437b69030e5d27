/*
 * Leaf node holding one scanned token kind and its text, optionally upper-cased when built;
 * printing writes whatever NewWhite emits and then the text, and ToString returns the text alone.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    [DebuggerDisplay("{ToString()}")]
    public class Token : AbstractStatement
    {
        public Tokens ScanToken { get; private set; }
        public string ScanWord { get; private set; }

        public Token(Tokens Token, string Word, bool ToUpper)
        {
            ScanToken = Token;
            // ToUpper uses the current culture, and with ToUpper true a null Word throws.
            ScanWord = ToUpper ? Word.ToUpper() : Word;
        }

        public override void Print(StringBuilder SB, int Depth)
        {
            NewWhite(SB, Depth);
            SB.Append(ScanWord);
        }

        public override string ToString()
        {
            return ScanWord;
        }
    }
}
