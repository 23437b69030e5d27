using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace ValraRen.Obvobex.ScheduleMonitor.Ast
{
    /// <summary>
    /// A node of the formatter's tree: it knows its parent and prints itself and its children.
    /// </summary>
    public abstract class AbstractStatement
    {
        private const string Indent = "    ";

        private readonly List<AbstractStatement> _Children = new List<AbstractStatement>();

        public AbstractStatement Parent { get; private set; }

        public IList<AbstractStatement> Children
        {
            get { return _Children; }
        }

        /// <summary>
        /// Null when there is no child.
        /// </summary>
        public AbstractStatement LastChild
        {
            get { return _Children.LastOrDefault(); }
        }

        public T AddChild<T>(T Child) where T : AbstractStatement
        {
            Child.Parent = this;
            _Children.Add(Child);
            return Child;
        }

        /// <summary>
        /// Removes and returns the last child; null when there is none.
        /// </summary>
        public AbstractStatement PopLastChild()
        {
            var lLast = LastChild;
            if (lLast != null)
            {
                _Children.RemoveAt(_Children.Count - 1);
                lLast.Parent = null;
            }
            return lLast;
        }

        public void AddChildToken(Tokens Token, string Word, bool ToUpper)
        {
            AddChild(new Token(Token, Word, ToUpper));
        }

        public void AddChildLineBreakKeyword(Tokens Token, string Word)
        {
            AddChild(new LineBreakKeyword(new Token(Token, Word, true)));
        }

        public abstract void Print(StringBuilder SB, int Depth);

        /// <summary>
        /// Starts a new line indented to Depth; a line left empty is reused rather than doubled.
        /// </summary>
        protected void NewLine(StringBuilder SB, int Depth)
        {
            while (SB.Length > 0 && SB[SB.Length - 1] == ' ')
            {
                SB.Length--;
            }
            if (SB.Length > 0 && SB[SB.Length - 1] != '\n')
            {
                SB.Append('\n');
            }
            SB.Append(string.Concat(Enumerable.Repeat(Indent, Depth)));
        }

        /// <summary>
        /// Separates a word from the one before it, unless a line or a bracket has just started.
        /// </summary>
        protected void NewWhite(StringBuilder SB, int Depth)
        {
            if (SB.Length > 0 && SB[SB.Length - 1] != ' ' && SB[SB.Length - 1] != '\n' && SB[SB.Length - 1] != '(')
            {
                SB.Append(' ');
            }
        }

        /// <summary>
        /// A clause body: on the next line, one level deeper than its keyword.
        /// </summary>
        protected void PrintBody(StringBuilder SB, int Depth)
        {
            NewLine(SB, Depth + 1);
            foreach (var _Statement in Children)
            {
                _Statement.Print(SB, Depth + 1);
            }
        }
    }
}
