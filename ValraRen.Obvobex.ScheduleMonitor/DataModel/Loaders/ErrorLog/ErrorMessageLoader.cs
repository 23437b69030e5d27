/*
 * Builds an in-memory index of SQL Server message templates, read from sys.messages for language
 * 1033 plus a fixed list of extra templates, and matches raw error log lines against them.
 * Templates are grouped by their first two characters, so a log line is only tested against
 * templates that open with the same two characters. A second index by message id serves lines
 * carrying an "Error: n, Severity: n, State: n." header, and also direct number lookups. The
 * constructor fills both indexes once. GetErrorMessage then reads them and reorders a group so
 * that recently matched templates are tried first.
 */
using ValraRen.Obvobex.Connection;
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.ErrorLog
{
	/// <summary>
	/// Load SQL Server error messages
	/// </summary>
	public class ErrorMessageLoader
	{
		/// <summary>
		/// Maps the first character of a template's text, then its second character, to the list of
		/// templates opening with that pair. Lists keep the order in which templates were added,
		/// which matters because matching takes the first hit.
		/// </summary>
		private IDictionary<char, IDictionary<char, List<SqlServerErrorMessage>>> _ErrorMessages;
		/// <summary>
		/// For an id read more than once, only the first row is kept; rows arrive longest text
		/// first, so that is the longest text for that id.
		/// </summary>
		private IDictionary<int, SqlServerErrorMessage> _ErrorMessagesById;
		/// <summary>
		/// Captures the three numbers of a header such as "Error: 824, Severity: 24, State: 2.";
		/// only the Error group is used.
		/// </summary>
		private Regex _ErrorSeverityStateRegex = new Regex(@"Error\:\ (?<Error>[0-9]+)\,\ Severity\:\ (?<Severity>[0-9]+)\,\ State\:\ (?<State>[0-9]+)\.");

		public ErrorMessageLoader(DatabaseConnection DbConnection)
		{
			_ErrorMessages = new SortedList<char, IDictionary<char, List<SqlServerErrorMessage>>>();
			_ErrorMessagesById = new SortedList<int, SqlServerErrorMessage>();

			// Load messages for locale 1033 (American English)
			using (var Connection = DbConnection.GetConnection())
			using (var Command = Connection.CreateCommand())
			{
				Command.CommandTimeout = 60 * 60; // 1h
				// Sorting by text length, longest first, puts longer templates ahead within each
				// group, so a long template is tried before a shorter one whose wildcards could
				// also match the same line.
				Command.CommandText = @"SELECT m.message_id, m.severity, m.[text] FROM sys.messages m WHERE m.language_id = 1033 ORDER BY LEN(m.[text]) DESC";
				using (var Reader = Command.ExecuteReader())
				{
					while (Reader.Read())
					{
						// A row that fails to convert or to build its pattern is skipped, and
						// loading continues with the next row.
						try
						{
							var ErrorMessage = new SqlServerErrorMessage(Reader);
							SaveErrorMessage(ErrorMessage);

							// Not all message id's are unique...
							if (!_ErrorMessagesById.ContainsKey(ErrorMessage.MessageId))
								_ErrorMessagesById.Add(ErrorMessage.MessageId, ErrorMessage);
						}
						catch (Exception)
						{
						}
					}
				}
			}

			// Hard coded messages
			// Database integrity
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @" deadlock victim%s", @"Lock"));
			// These templates are appended after all database rows in their groups, so they are
			// tried after any database text with the same opening pair. Leading spaces count as
			// key characters: a line like "            average 5" is looked up in the group for a
			// space followed by a space.
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"            average %s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"            last target %s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"     frame %s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"     owner id%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"     waiter id", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"    executionStack", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"    inputbuf", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"    owner-list", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"    waiter-list", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"     waiter id%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"  process-list", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"  resource-list", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"   Input Buf%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"   keylock %s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"   objectlock %s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"   Owner%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"   process id%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"   SPID:%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @" ResType:%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"  ResType:%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @" Wait List:", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"Port:%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"OBJECT:%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"Node:%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"KEY:%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"Wait-for graph%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @" Grant List%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"SPID:%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"ResType:%s", @"Dump"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"Input Buf:%s", @"Dump"));
			// Informational
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.Info, @"BACKUP DATABASE successfully processed %s", @"Backup"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.Info, @"Using '%s' version '%s'", @"Unknown"));
			// The zero-error CHECKDB template is added before the general one. It is therefore
			// tried first within its group and gives an Info result for a clean run, even though
			// "found 0 errors" also matches the general template.
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.Info, @"DBCC CHECKDB (%s) WITH %s executed by %s found 0 errors and repaired 0 errors.%s", @"CheckDb"));
			SaveErrorMessage(new SqlServerErrorMessage(SeverityCategory.DatabaseIntegrity, @"DBCC CHECKDB (%s) WITH %s executed by %s found %s errors and repaired %s errors.%s", @"CheckDb"));
		}

		/// <summary>
		/// Add message to the two dimensional index.
		/// </summary>
		/// <param name="ErrorMessage"></param>
		private void SaveErrorMessage(SqlServerErrorMessage ErrorMessage)
		{
			// Creates the outer and inner entries on first use and then appends, so no stored list
			// is ever empty and list order follows call order.
			IDictionary<char, List<SqlServerErrorMessage>> SpCharToErrorMessages;
			if (!_ErrorMessages.TryGetValue(ErrorMessage.SelectiveChar1, out SpCharToErrorMessages))
			{
				SpCharToErrorMessages = new SortedList<char, List<SqlServerErrorMessage>>();
				_ErrorMessages.Add(ErrorMessage.SelectiveChar1, SpCharToErrorMessages);
			}
			List<SqlServerErrorMessage> ErrorMessages;
			if (!SpCharToErrorMessages.TryGetValue(ErrorMessage.SelectiveChar2, out ErrorMessages))
			{
				ErrorMessages = new List<SqlServerErrorMessage>();
				SpCharToErrorMessages.Add(ErrorMessage.SelectiveChar2, ErrorMessages);
			}
			ErrorMessages.Add(ErrorMessage);
		}

		/// <summary>
		/// Returns the matching template, or null when the line is shorter than two characters
		/// after trimming or when nothing matches.
		/// </summary>
		public SqlServerErrorMessage GetErrorMessage(string LogText)
		{
			// Remove EOL
			if (LogText.EndsWith("\n") && LogText.Length > 1)
				LogText = LogText.Substring(0, LogText.Length - 1);
			// One trailing "\n" and then one "\r" are removed, so "...\r\n" loses both. A lone
			// "\n" is kept and then rejected by the length check.
			if (LogText.EndsWith("\r") && LogText.Length > 1)
				LogText = LogText.Substring(0, LogText.Length - 1);

			// Is defined?
			if (string.IsNullOrEmpty(LogText) || LogText.Length < 2)
				return null;
			SqlServerErrorMessage ErrorMessage = null;

			// Load known error messages
			IDictionary<char, List<SqlServerErrorMessage>> SpCharToErrorMessages;
			List<SqlServerErrorMessage> ErrorMessages;

			// Check for 'Error: <ErrorId>, Severity: <SeverityId>, State: <StateId>.', e.g from CheckDB
			Match M = _ErrorSeverityStateRegex.Match(LogText);
			// The header lookup takes precedence over pattern matching; an unknown number falls
			// through to the group search. A digit run too large for int makes Convert.ToInt32
			// throw.
			if (M.Success)
			{
				var ErrorNumber = Convert.ToInt32(M.Groups["Error"].Value);
				if (_ErrorMessagesById.TryGetValue(ErrorNumber, out ErrorMessage))
					return ErrorMessage;
			}

			// Only the group keyed by the line's first two characters is searched. A line whose
			// opening pair starts no template returns null.
			if (!_ErrorMessages.TryGetValue(LogText[0], out SpCharToErrorMessages) || !SpCharToErrorMessages.TryGetValue(LogText[1], out ErrorMessages))
				return null;

			// Find a suitable error pattern
			lock (ErrorMessages)
			{
				// Seek through messages
				int index = 0;
				foreach (var Candidate in ErrorMessages)
				{
					// Patterns are anchored to the whole line; the first match wins, and index
					// records its position.
					if (Candidate.Pattern.Match(LogText).Success)
					{
						ErrorMessage = Candidate;
						break;
					}
					++index;
				}

				// Move message to top, for faster lookup, unless it would then come before a more
				// specific template that it also matches, such as the zero-error CHECKDB one.
				if (ErrorMessage != null && index > 0 && !ErrorMessages.Take(index).Any(m => ErrorMessage.Pattern.IsMatch(m.Text)))
				{
					// Example: a match at position 3 moves to 0, and the entries at 0 to 2 shift
					// to 1 to 3.
					ErrorMessages.RemoveAt(index);
					ErrorMessages.Insert(0, ErrorMessage);
				}
			}

			// Stays null when no candidate in the group matched.
			return ErrorMessage;
		}

		/// <summary>
		/// Only the id index is consulted. Hard-coded templates have negative ids and are never
		/// added to it, so they cannot be returned here.
		/// </summary>
		public SqlServerErrorMessage GetErrorMessage(int ErrorNumber)
		{
			SqlServerErrorMessage ErrorMessage = null;

			return _ErrorMessagesById.TryGetValue(ErrorNumber, out ErrorMessage) ? ErrorMessage : null;
		}

		
	}

	/// <summary>
	/// Base for error log loaders; passes null to the AbstractLoader constructor and exposes the
	/// loaded rows through Errors and ErrorRow.
	/// </summary>
	public abstract class IErrorLogLoader : AbstractLoader
	{
		public IErrorLogLoader() : base(null) { }

		#region Abstract
		/// <summary>
		/// Key is the message.
		/// </summary>
		public IDictionary<AbstractKey, Row> Errors { get; protected set; }
		#endregion

		public Row ErrorRow { get; protected set; }
	}
}
