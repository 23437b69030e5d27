// Stand-in for SQL Server: the answers it gives, read from the text files under data/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public class Column
    {
        public string Name;
        public string Type;
    }

    public class ResultSet
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>
    /// One answer file: the fragments a batch must hold, conditions on its parameters, and either
    /// an error or result sets.
    /// </summary>
    public class Answer
    {
        public string File;
        public List<string> Fragments = new List<string>();
        public List<KeyValuePair<string, string>> Conditions = new List<KeyValuePair<string, string>>();
        public string Database;
        public int ErrorNumber;
        public string ErrorMessage;
        public List<ResultSet> ResultSets = new List<ResultSet>();

        public static string Normalize(string Text)
        {
            return Regex.Replace(Text, @"\s+", " ").Trim().ToLowerInvariant();
        }

        /// <summary>
        /// A batch matches by text rather than being run as SQL Server would: the answer gives the
        /// same fixed rows whatever the data. Normalize lowercases and collapses white space inside
        /// string literals too. Param names are read lowercased and without '@', so they match only
        /// parameter keys held in that form.
        /// </summary>
        public bool Matches(string NormalizedBatch, IDictionary<string, object> Parameters, string Database)
        {
            return Fragments.All(NormalizedBatch.Contains)
                && (this.Database == null || string.Equals(this.Database, Database, StringComparison.OrdinalIgnoreCase))
                && Conditions.All(c => Parameters.ContainsKey(c.Key) && string.Equals(Format(Parameters[c.Key]), c.Value, StringComparison.OrdinalIgnoreCase));
        }

        private static string Format(object Value)
        {
            if (Value == null || Value is DBNull) return "NULL";
            if (Value is DateTime) return ((DateTime)Value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Lines: "match: fragment", "param: @Name = value", "database: name" (the login's database),
        /// "error: number message",
        /// "columns: name type | name type …" (starts a result set), "row: value | value …".
        /// '#' starts a comment line; in values NULL is null and \n a line feed.
        /// </summary>
        public static Answer Read(string File, DateTime Today)
        {
            var Answer = new Answer { File = File };
            ResultSet Current = null;
            foreach (var RawLine in System.IO.File.ReadAllLines(File))
            {
                var Line = RawLine.Trim();
                if (Line.Length == 0 || Line.StartsWith("#")) continue;
                int Colon = Line.IndexOf(':');
                if (Colon < 0) throw new FormatException(File + ": no keyword in " + Line);
                var Keyword = Line.Substring(0, Colon).Trim();
                var Value = Line.Substring(Colon + 1).Trim();
                switch (Keyword)
                {
                    case "match":
                        Answer.Fragments.Add(Normalize(Value));
                        break;
                    case "param":
                        var Parts = Value.Split(new[] { '=' }, 2);
                        Answer.Conditions.Add(new KeyValuePair<string, string>(Parts[0].Trim().TrimStart('@').ToLowerInvariant(), Parts[1].Trim()));
                        break;
                    case "database":
                        Answer.Database = Value;
                        break;
                    case "error":
                        var Space = Value.IndexOf(' ');
                        Answer.ErrorNumber = int.Parse(Value.Substring(0, Space));
                        Answer.ErrorMessage = Value.Substring(Space + 1);
                        break;
                    case "columns":
                        Current = new ResultSet();
                        foreach (var Definition in SplitValues(Value))
                        {
                            var Words = Definition.Split(' ');
                            Current.Columns.Add(new Column { Name = string.Join(" ", Words.Take(Words.Length - 1)), Type = Words.Last().ToLowerInvariant() });
                        }
                        Answer.ResultSets.Add(Current);
                        break;
                    case "row":
                        var Values = SplitValues(Value);
                        if (Current == null || Values.Count != Current.Columns.Count) throw new FormatException(File + ": row does not fit its columns: " + Line);
                        Current.Rows.Add(Values.Select((v, i) => Parse(v, Current.Columns[i].Type, Today)).ToArray());
                        break;
                    default:
                        throw new FormatException(File + ": unknown keyword " + Keyword);
                }
            }
            return Answer;
        }

        private static List<string> SplitValues(string Value)
        {
            return Value.Split('|').Select(v => v.Trim()).ToList();
        }

        private static object Parse(string Value, string Type, DateTime Today)
        {
            if (Value == "NULL") return null;
            switch (Type)
            {
                case "bit": return Value == "1" || Value.ToLowerInvariant() == "true";
                case "tinyint": return byte.Parse(Value);
                case "smallint": return short.Parse(Value);
                case "int": return int.Parse(Value);
                case "bigint": return long.Parse(Value);
                case "float": return double.Parse(Value, CultureInfo.InvariantCulture);
                case "datetime": return ParseDate(Value, Today);
                case "uniqueidentifier": return Guid.Parse(Value);
                case "varbinary": return Enumerable.Range(0, Value.Length / 2).Select(i => Convert.ToByte(Value.Substring(2 * i, 2), 16)).ToArray();
                case "nvarchar": return Value.Replace("\\n", "\n");
                default: throw new FormatException("Unknown column type " + Type);
            }
        }

        /// <summary>
        /// "2026-12-01 02:00:00", relative to the day the stand-in started: "today-1 02:00:00", or
        /// "now", the time the answers were read.
        /// </summary>
        private static DateTime ParseDate(string Value, DateTime Today)
        {
            // Truncated to whole seconds, whereas a SQL Server datetime keeps fractions to about a
            // third of a millisecond.
            if (Value == "now") return new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
            var Relative = Regex.Match(Value, @"^today([+-]\d+)?(?:\s+(.*))?$");
            if (!Relative.Success) return DateTime.Parse(Value, CultureInfo.InvariantCulture);
            var Day = Today.AddDays(Relative.Groups[1].Success ? int.Parse(Relative.Groups[1].Value) : 0);
            return Relative.Groups[2].Success ? Day.Add(TimeSpan.Parse(Relative.Groups[2].Value, CultureInfo.InvariantCulture)) : Day;
        }
    }

    public class AnswerBook
    {
        private readonly List<Answer> _Answers;

        public AnswerBook(string Folder, DateTime Today)
        {
            _Answers = Directory.GetFiles(Folder, "*.answer", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).Select(f => Answer.Read(f, Today)).ToList();
        }

        /// <summary>
        /// The matching answer with the most fragments; null when none matches.
        /// </summary>
        public Answer Find(string Batch, IDictionary<string, object> Parameters, string Database)
        {
            var Normalized = Answer.Normalize(Batch);
            // Ties on fragment count go to the answer with more conditions, with a database line
            // counting as one. Next come more fragment characters. Any remaining tie keeps the
            // ordinal path order set in the constructor, since OrderBy is stable.
            return _Answers.Where(a => a.Matches(Normalized, Parameters, Database)).OrderByDescending(a => a.Fragments.Count).ThenByDescending(a => a.Conditions.Count + (a.Database == null ? 0 : 1)).ThenByDescending(a => a.Fragments.Sum(f => f.Length)).FirstOrDefault();
        }
    }
}
