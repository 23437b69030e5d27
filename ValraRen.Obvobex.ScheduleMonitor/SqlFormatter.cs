/*
 * Reformats a SQL string by scanning it with the SQL Server parser's Scanner, building a tree of
 * statement nodes and printing that tree. Format keeps a cursor, the current node, that tokens
 * move: clause keywords climb out of the current clause and open a new clause node, '(' and CASE
 * open nested nodes that ')' and END close, and other tokens become leaves of the cursor. The
 * previous non-whitespace token lets two-word keywords (GROUP BY, ORDER BY, INSERT INTO) and
 * dotted names be merged after the later token arrives. PreviousTokenIsLineFeed tells whether a
 * line comment stood on its own line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.SqlServer.Management.SqlParser.Parser;

using ValraRen.Obvobex.ScheduleMonitor.Ast;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    /// <summary>
    /// Simple SQL Formatter
    /// </summary>
    public class SqlFormatter
    {
        public SqlFormatter()
        { }

        /// <summary>
        /// Makes one pass over the scanner's tokens until EOF and returns the printed tree; an
        /// unmatched ')' or END, or a null cursor, throws.
        /// </summary>
        public string Format(string Query)
        {
            Tokens lToken;
            // Starts as the enum's zero value, so the first token has no matching predecessor.
            Tokens lPreviousToken = default(Tokens);
            var lScanner = new Scanner(new ParseOptions());
            lScanner.SetSource(Query, 0);

            var lQuery = new Query();
            // The cursor starts at the root; clause handlers replace it with the node they open.
            var lCurrentStatement = (AbstractStatement)lQuery;
            var lStart = 0;
            int lEnd;
            int lTokenStart;
            bool lTokenStartsNewLine;
            bool lIncompleteMultilineComment;

            do
            {
                // GetNext advances lStart and reports the token's start and inclusive end offsets,
                // plus whether it starts a new line.
                lToken = (Tokens)lScanner.GetNext(ref lStart, out lTokenStart, out lEnd, out lTokenStartsNewLine, out lIncompleteMultilineComment);

                // The length adds one because lEnd is inclusive, e.g. start 7 and end 12 give 6
                // characters; an empty span or an end past the query gives an empty word.
                var lCurrentWord = lEnd - lTokenStart + 1 > 0 && lEnd < Query.Length ? Query.Substring(lTokenStart, lEnd - lTokenStart + 1) : string.Empty;

                switch (lToken)
                {
                    case Tokens.TOKEN_SELECT:
                    case Tokens.TOKEN_UPDATE:
                        // The keyword and the new clause become siblings in the current node, and
                        // the clause becomes the cursor so the column list lands inside it.
                        lCurrentStatement.AddChildLineBreakKeyword(lToken, lCurrentWord);
                        lCurrentStatement = lCurrentStatement.AddChild(new SelectUpdateClause());
                        break;

                    case Tokens.TOKEN_FROM:
                        // Climbs only one level, out of the current clause, unless the cursor is a
                        // ParenthesisGroup, so a FROM inside brackets stays inside them; at the
                        // root there is no parent to climb to.
                        if (!(lCurrentStatement is ParenthesisGroup) && lCurrentStatement.Parent != null)
                        {
                            lCurrentStatement = lCurrentStatement.Parent;
                        }
                        lCurrentStatement.AddChildLineBreakKeyword(lToken, lCurrentWord);
                        lCurrentStatement = lCurrentStatement.AddChild(new FromGroup());
                        break;

                    case Tokens.TOKEN_JOIN:
                        {
                            // Modifiers such as LEFT or INNER were already added as plain leaves
                            // before JOIN was seen; they are popped back off and prepended,
                            // upper-cased, so LEFT OUTER JOIN becomes one line-break keyword in
                            // source order.
                            var lJoinKeywords = new List<Token>() { new Token(lToken, lCurrentWord, true) };
                            AbstractStatement lLastChild;
                            while ((lLastChild = lCurrentStatement.LastChild) != null
                                && lLastChild is Token
                                && ((Token)lLastChild).ScanToken.In(Tokens.TOKEN_INNER, Tokens.TOKEN_OUTER, Tokens.TOKEN_LEFT,
                                                                    Tokens.TOKEN_RIGHT, Tokens.TOKEN_FULL, Tokens.TOKEN_CROSS))
                            {
                                var lLastToken = (Token)lLastChild;
                                lJoinKeywords.Insert(0, new Token(lLastToken.ScanToken, lLastToken.ScanWord, true));
                                lCurrentStatement.PopLastChild();
                            }
                            if (!(lCurrentStatement is ParenthesisGroup) && lCurrentStatement.Parent != null)
                            {
                                lCurrentStatement = lCurrentStatement.Parent;
                            }
                            lCurrentStatement.AddChild(new LineBreakKeyword(lJoinKeywords.ToArray()));
                            lCurrentStatement = lCurrentStatement.AddChild(new JoinGroup());
                        }
                        break;

                    // ON climbs out like a clause keyword and opens a JoinClause as the new
                    // cursor.
                    case Tokens.TOKEN_ON:
                        if (!(lCurrentStatement is ParenthesisGroup) && lCurrentStatement.Parent != null)
                        {
                            lCurrentStatement = lCurrentStatement.Parent;
                        }
                        lCurrentStatement = lCurrentStatement.AddChild(new JoinClause());
                        break;

                    case Tokens.TOKEN_OR:
                    case Tokens.TOKEN_AND:
                        // AND and OR stay inside the current clause or group instead of climbing.
                        lCurrentStatement.AddChild(new ExpressionJunction(lToken, lCurrentWord));
                        break;

                    case Tokens.TOKEN_WHERE:
                        if (!(lCurrentStatement is ParenthesisGroup) && lCurrentStatement.Parent != null)
                        {
                            lCurrentStatement = lCurrentStatement.Parent;
                        }
                        lCurrentStatement.AddChildLineBreakKeyword(lToken, lCurrentWord);
                        lCurrentStatement = lCurrentStatement.AddChild(new WhereClause());
                        break;

                    case Tokens.TOKEN_HAVING:
                        if (!(lCurrentStatement is ParenthesisGroup) && lCurrentStatement.Parent != null)
                        {
                            lCurrentStatement = lCurrentStatement.Parent;
                        }
                        lCurrentStatement.AddChildLineBreakKeyword(lToken, lCurrentWord);
                        lCurrentStatement = lCurrentStatement.AddChild(new HavingClause());
                        break;

                    // Each '(' nests a ParenthesisGroup as the cursor, which later clause keywords
                    // will not climb out of.
                    case (Tokens)'(':
                        lCurrentStatement = lCurrentStatement.AddChild(new ParenthesisGroup());
                        break;

                    case (Tokens)')':
                        // Climbs to the innermost ParenthesisGroup, then one more level to its
                        // parent so later tokens follow the group; reaching the root first throws.
                        while (!(lCurrentStatement is ParenthesisGroup))
                        {
                            if (lCurrentStatement.Parent == null)
                            {
                                throw new Exception("Internal parsing error : unmatched closing parenthesis");
                            }
                            lCurrentStatement = lCurrentStatement.Parent;
                        }
                        lCurrentStatement = lCurrentStatement.Parent;
                        break;

                    case Tokens.TOKEN_BETWEEN:
                    case Tokens.TOKEN_LIKE:
                    case Tokens.TOKEN_IN:
                    case Tokens.TOKEN_ADD:
                    case Tokens.TOKEN_DECLARE:
                    case Tokens.TOKEN_DELETE:
                    case Tokens.TOKEN_IF:
                    case Tokens.TOKEN_WHILE:
                    case Tokens.TOKEN_WITH:
                    case Tokens.TOKEN_OUTPUT:
                        // These keywords start a new line but open no node, so the cursor stays
                        // where it was.
                        lCurrentStatement.AddChild(new LineBreakKeyword(new Token(lToken, lCurrentWord, true)));
                        break;

                    case Tokens.TOKEN_UNION:
                        // UNION climbs out of nodes such as FromGroup, JoinGroup or Case until it
                        // reaches a ParenthesisGroup, the root or one of the listed clauses, and
                        // is attached there; inside a WhereClause it stays in that clause.
                        while (!(lCurrentStatement is ParenthesisGroup)
                            && lCurrentStatement.Parent != null
                            && !(lCurrentStatement is SelectUpdateClause)
                            && !(lCurrentStatement is JoinClause)
                            && !(lCurrentStatement is WhereClause)
                            && !(lCurrentStatement is HavingClause)
                            && !(lCurrentStatement is GroupByClause)
                            && !(lCurrentStatement is OrderByClause))
                        {
                            lCurrentStatement = lCurrentStatement.Parent;
                        }
                        lCurrentStatement.AddChild(new LineBreakKeyword(new Token(lToken, lCurrentWord, true)));
                        break;

                    case Tokens.TOKEN_INTO:
                        // INTO right after INSERT adds no line break and stays on the INSERT line.
                        if (lPreviousToken != Tokens.TOKEN_INSERT)
                        {
                            lCurrentStatement.AddChild(new LineBreakKeyword(new Token(lToken, lCurrentWord, true)));
                        }
                        else
                        {
                            lCurrentStatement.AddChildToken(lToken, lCurrentWord, true);
                        }
                        break;

                    case Tokens.TOKEN_BY:
                        // GROUP was added as a plain leaf; BY pops it and re-emits both as one
                        // line-break keyword, then opens a GroupByClause. At the root, where there
                        // is no parent, GROUP and BY stay plain tokens, as they do when a comment
                        // sits between them.
                        if (lCurrentStatement.Parent != null && lPreviousToken == Tokens.TOKEN_GROUP)
                        {
                            var lLastStatement = lCurrentStatement.PopLastChild();
                            if (!(lCurrentStatement is ParenthesisGroup) && lCurrentStatement.Parent != null)
                            {
                                lCurrentStatement = lCurrentStatement.Parent;
                            }
                            lCurrentStatement.AddChild(new LineBreakKeyword(lLastStatement as Token, new Token(lToken, lCurrentWord, true)));
                            lCurrentStatement = lCurrentStatement.AddChild(new GroupByClause());
                        }
                        else if (lCurrentStatement.Parent != null && lPreviousToken == Tokens.TOKEN_ORDER)
                        {
                            var lLastStatement = lCurrentStatement.PopLastChild();
                            if (!(lCurrentStatement is ParenthesisGroup) && lCurrentStatement.Parent != null)
                            {
                                lCurrentStatement = lCurrentStatement.Parent;
                            }
                            lCurrentStatement.AddChild(new LineBreakKeyword(lLastStatement as Token, new Token(lToken, lCurrentWord, true)));
                            lCurrentStatement = lCurrentStatement.AddChild(new OrderByClause());
                        }
                        else
                        {
                            // A BY after any other token, e.g. PARTITION BY, is kept as a plain
                            // upper-cased leaf.
                            lCurrentStatement.AddChildToken(lToken, lCurrentWord, true);
                        }
                        break;

                    case (Tokens)',':
                        lCurrentStatement.AddChild(new Comma());
                        break;

                    case Tokens.TOKEN_CASE:
                        // CASE opens a Case node as the cursor; WHEN, THEN and ELSE reach the
                        // default branch as plain leaves.
                        lCurrentStatement = lCurrentStatement.AddChild(new Case());
                        break;

                    case Tokens.TOKEN_END:
                        // END climbs to the innermost Case or ParenthesisGroup; a Case is then
                        // left for its parent, while a ParenthesisGroup stays the cursor so an END
                        // without a CASE does not close the brackets.
                        while (!(lCurrentStatement is Case || lCurrentStatement is ParenthesisGroup))
                        {
                            if (lCurrentStatement.Parent == null)
                            {
                                throw new Exception("Internal parsing error : unmatched closing end (looker for case)");
                            }
                            lCurrentStatement = lCurrentStatement.Parent;
                        }
                        if (!(lCurrentStatement is ParenthesisGroup))
                        {
                            lCurrentStatement = lCurrentStatement.Parent;
                        }
                        break;

                    case Tokens.TOKEN_NOT:
                    case Tokens.TOKEN_AS:
                    case Tokens.TOKEN_ASC:
                    case Tokens.TOKEN_DESC:
                    case Tokens.TOKEN_DISTINCT:
                    case Tokens.TOKEN_EXISTS:
                    case Tokens.TOKEN_INSERTED:
                    case Tokens.TOKEN_NULL:
                    case Tokens.TOKEN_OVER:
                    case Tokens.TOKEN_NOLOCK:
                        // Upper-cased leaves that add no line break and open no node.
                        lCurrentStatement.AddChildToken(lToken, lCurrentWord, true);
                        break;

                    case Tokens.LEX_MULTILINE_COMMENT:
                        // The second argument tells whether the block comment's text contains a
                        // line feed; the third is false here and true for end-of-line comments.
                        lCurrentStatement.AddChild(new Comment(lCurrentWord, lCurrentWord.Contains('\n'), false));
                        break;

                    case Tokens.LEX_END_OF_LINE_COMMENT:
                        // For an end-of-line comment the second argument tells whether only spaces
                        // or tabs separate it from the previous line break or from the start of
                        // the query.
                        lCurrentStatement.AddChild(new Comment(lCurrentWord, PreviousTokenIsLineFeed(Query, lTokenStart), true));
                        break;

                    case Tokens.LEX_WHITE:
                    // Whitespace and EOF add nothing to the tree.
                    case Tokens.EOF:
                        break;

                    default:

                        // After a '.', the name and the dot were added as separate leaves; both
                        // are popped and rebuilt with this token into one CompositeToken, e.g. dbo
                        // . Orders becomes one node, and in a.b.c the composite a.b is chained
                        // again with the next dot and c. Names keep their original case.
                        if (lPreviousToken == (Tokens)'.')
                        {
                            var lLastStatement = lCurrentStatement.PopLastChild();
                            var lBeforeLastStatement = lCurrentStatement.PopLastChild();
                            if (lLastStatement != null
                                && lBeforeLastStatement != null
                                && lLastStatement is Token
                                && (lBeforeLastStatement is Token || lBeforeLastStatement is CompositeToken))
                            {
                                lCurrentStatement.AddChild(new CompositeToken(lBeforeLastStatement, lLastStatement, new Token(lToken, lCurrentWord, false)));
                            }
                            else if (lLastStatement != null && lBeforeLastStatement == null && lLastStatement is CompositeToken)
                            {
                                lCurrentStatement.AddChild(new CompositeToken(lLastStatement, new Token(lToken, lCurrentWord, false)));
                            }
                            else
                            {
                                // Any other shape is put back in its original order.
                                if (lBeforeLastStatement != null)
                                {
                                    lCurrentStatement.AddChild(lBeforeLastStatement);
                                }
                                if (lLastStatement != null)
                                {
                                    lCurrentStatement.AddChild(lLastStatement);
                                }
                            }
                        }
                        else
                        {
                            // Identifiers, literals and operators keep their original case.
                            lCurrentStatement.AddChildToken(lToken, lCurrentWord, false);
                        }
                        break;
                }

                // Guards against a branch that moved the cursor to a parent that does not exist.
                if (lCurrentStatement == null)
                {
                    throw new Exception("Internal parsing error");
                }

                // Whitespace is not kept here, so a space between GROUP and BY still lets them
                // merge; comments are kept.
                if (lToken != Tokens.LEX_WHITE)
                {
                    lPreviousToken = lToken;
                }

            } while (lToken != Tokens.EOF);

            return lQuery.ToString();
        }


        /// <summary>
        /// Scans backwards from just before Start over spaces and tabs: a CR or LF first gives
        /// true, any other character gives false, and reaching the start of the query also gives
        /// true; e.g. a comment after "x " gives false, but one after a line break and two spaces
        /// gives true.
        /// </summary>
        private bool PreviousTokenIsLineFeed(string Query, int Start)
        {
            for (var i = Start - 1; i >= 0; i--)
            {
                if (Query[i] == '\r' || Query[i] == '\n')
                {
                    return true;
                }
                else if (Query[i] != ' ' && Query[i] != '\t')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
