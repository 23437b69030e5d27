// Stand-in for the Microsoft.SqlServer.Management.SqlParser scanner, which no registry serves.
// It holds only the members Obvobex calls and hands the tokenizing on to the token stream of
// Microsoft.SqlServer.TransactSql.ScriptDom, mapping its token types to Tokens.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Microsoft.SqlServer.Management.SqlParser.Parser
{
    public class ParseOptions
    {
    }

    /// <summary>
    /// Single characters such as '(' are their own char code; every other token is above 255.
    /// </summary>
    public enum Tokens
    {
        EOF = 256,
        LEX_WHITE,
        LEX_END_OF_LINE_COMMENT,
        LEX_MULTILINE_COMMENT,
        TOKEN_ID,
        TOKEN_VARIABLE,
        TOKEN_STRING,
        TOKEN_INTEGER,
        TOKEN_FLOAT,
        TOKEN_KEYWORD,
        TOKEN_ADD, TOKEN_AND, TOKEN_AS, TOKEN_ASC, TOKEN_BETWEEN, TOKEN_BY, TOKEN_CASE, TOKEN_CROSS,
        TOKEN_DECLARE, TOKEN_DELETE, TOKEN_DESC, TOKEN_DISTINCT, TOKEN_END, TOKEN_EXISTS, TOKEN_FROM,
        TOKEN_FULL, TOKEN_GROUP, TOKEN_HAVING, TOKEN_IF, TOKEN_IN, TOKEN_INNER, TOKEN_INSERT,
        TOKEN_INSERTED, TOKEN_INTO, TOKEN_JOIN, TOKEN_LEFT, TOKEN_LIKE, TOKEN_NOLOCK, TOKEN_NOT,
        TOKEN_NULL, TOKEN_ON, TOKEN_OR, TOKEN_ORDER, TOKEN_OUTER, TOKEN_OUTPUT, TOKEN_OVER,
        TOKEN_RIGHT, TOKEN_SELECT, TOKEN_UNION, TOKEN_UPDATE, TOKEN_WHERE, TOKEN_WHILE, TOKEN_WITH
    }

    public class Scanner
    {
        private IList<TSqlParserToken> _Tokens = new List<TSqlParserToken>();
        private int _Index;
        private string _Source = string.Empty;
        private static readonly string[] _TwoCharacterOperators = { ">=", "<=", "<>", "!=" };

        public Scanner(ParseOptions Options)
        {
        }

        public void SetSource(string Source, int Offset)
        {
            IList<ParseError> Errors;
            _Source = Source ?? string.Empty;
            _Tokens = new TSql160Parser(false).GetTokenStream(new StringReader(_Source), out Errors);
            _Index = 0;
            while (_Index < _Tokens.Count && _Tokens[_Index].Offset < Offset)
                _Index++;
        }

        /// <summary>
        /// Returns the next token; End is inclusive. State is the offset where scanning goes on.
        /// </summary>
        public int GetNext(ref int State, out int Start, out int End, out bool StartsLine, out bool IncompleteComment)
        {
            IncompleteComment = false;
            if (_Index >= _Tokens.Count || _Tokens[_Index].TokenType == TSqlTokenType.EndOfFile)
            {
                Start = State = _Source.Length;
                End = Start - 1;
                StartsLine = false;
                return (int)Tokens.EOF;
            }
            TSqlParserToken Token = _Tokens[_Index++];
            Start = Token.Offset;
            End = Start + Token.Text.Length - 1;
            // ScriptDom gives a two-character comparison operator as two tokens; it is one here.
            if (_Index < _Tokens.Count && Array.IndexOf(_TwoCharacterOperators, Token.Text + _Tokens[_Index].Text) >= 0)
                End += _Tokens[_Index++].Text.Length;
            State = End + 1;
            StartsLine = Start == 0 || _Source[Start - 1] == '\n';
            IncompleteComment = Token.TokenType == TSqlTokenType.MultilineComment && !Token.Text.EndsWith("*/");
            return (int)Map(Token);
        }

        private static Tokens Map(TSqlParserToken Token)
        {
            switch (Token.TokenType)
            {
                case TSqlTokenType.WhiteSpace: return Tokens.LEX_WHITE;
                case TSqlTokenType.SingleLineComment: return Tokens.LEX_END_OF_LINE_COMMENT;
                case TSqlTokenType.MultilineComment: return Tokens.LEX_MULTILINE_COMMENT;
                case TSqlTokenType.Variable: return Tokens.TOKEN_VARIABLE;
                case TSqlTokenType.AsciiStringLiteral:
                case TSqlTokenType.UnicodeStringLiteral: return Tokens.TOKEN_STRING;
                case TSqlTokenType.Integer: return Tokens.TOKEN_INTEGER;
                case TSqlTokenType.Numeric:
                case TSqlTokenType.Real:
                case TSqlTokenType.Money: return Tokens.TOKEN_FLOAT;
            }
            Tokens Named;
            // Keywords by name; NOLOCK, OUTPUT and INSERTED are plain identifiers to ScriptDom.
            if ((Token.IsKeyword() || Token.TokenType == TSqlTokenType.Identifier)
                && Enum.TryParse("TOKEN_" + Token.Text.ToUpperInvariant(), out Named) && Named > Tokens.TOKEN_KEYWORD)
                return Named;
            if (Token.IsKeyword())
                return Tokens.TOKEN_KEYWORD;
            if (Token.Text.Length == 1 && !char.IsLetterOrDigit(Token.Text[0]))
                return (Tokens)Token.Text[0];
            return Tokens.TOKEN_ID;
        }
    }
}
