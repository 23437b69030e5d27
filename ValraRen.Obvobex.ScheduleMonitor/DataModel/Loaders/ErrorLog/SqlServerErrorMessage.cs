/*
 * Holds one SQL Server message template: its id, severity, derived category, text, the regex built
 * from that text, and the two opening characters used as index keys. One constructor reads a
 * sys.messages row by column position; the other builds a custom template with a negative id. Both
 * build the pattern by escaping the text and replacing printf-style placeholders with regex
 * fragments. Both then choose a category from keywords unless the caller supplies one.
 * GetRunStatus maps the severity to success, retry or failure.
 */
using ValraRen.Obvobex.ScheduleMonitor.DataModel.Generic;
using System;
using System.Data;
using System.Text.RegularExpressions;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.ErrorLog
{
	[System.Diagnostics.DebuggerDisplay("{ToString()}")]
	public class SqlServerErrorMessage
	{
		public int MessageId;
		public int Severity;
		public SeverityCategory SeverityCategory;
		public string Category;
		public string Text;
		public Regex Pattern;
		/// <summary>
		/// Empty text gives a space for both keys. A one-character text gets a space as its second
		/// key, so it is only searched for log lines whose second character is a space.
		/// </summary>
		public char SelectiveChar1;
		public char SelectiveChar2;

		public SqlServerErrorMessage(IDataReader Reader)
		{
			// Columns are read by position (0 id, 1 severity, 2 text), matching the SELECT order
			// used by the loader.
			MessageId = Convert.ToInt32(Reader[0]);
			Severity = Convert.ToInt32(Reader[1]);
			// Severities of 10 or less all become category value 10, e.g. 0 gives 10. Higher
			// values are cast unchanged, e.g. 16 gives 16.
			SeverityCategory = (SeverityCategory) (Severity <= 10 ? 10 : Severity);
			Text = Convert.ToString(Reader[2]);

			if (string.IsNullOrEmpty(Text))
			{
				SelectiveChar1 = ' ';
				SelectiveChar2 = ' ';
			}
			else
			{
				SelectiveChar1 = Text[0];
				SelectiveChar2 = Text.Length >= 2 ? Text[1] : ' ';
			}

			Pattern = GetPattern();
			Category = GetCategory();
		}

		/// <summary>
		/// Shared by all instances: the first custom template gets -1, the next -2, and so on.
		/// </summary>
		private static int _CustomMessageId = -1; // Use negative message id's for custom messages.

		public SqlServerErrorMessage(SeverityCategory SeverityCategory, string ErrorText, string Category = null)
		{
			MessageId = _CustomMessageId--;		// Use negative message id's for custom messages.
			this.SeverityCategory = SeverityCategory;
			// Severity is the enum's numeric value, and GetRunStatus classifies that number.
			Severity = (int)SeverityCategory;
			Text = ErrorText;

			if (string.IsNullOrEmpty(Text))
			{
				SelectiveChar1 = ' ';
				SelectiveChar2 = ' ';
			}
			else
			{
				SelectiveChar1 = Text[0];
				SelectiveChar2 = Text.Length >= 2 ? Text[1] : ' ';
			}

			Pattern = GetPattern();
			// A category passed by the caller takes precedence; null falls back to keyword
			// detection.
			this.Category = Category ?? GetCategory();
		}

		/// <summary>
		/// Regex.Escape runs first, so placeholders are searched for in escaped form; for example
		/// "%.*ls" appears as "%\.\*ls". The "%S_" forms are replaced before "%S", because the
		/// reverse order would turn "%S_DATE" into ".*_DATE".
		/// </summary>
		private Regex GetPattern()
		{
			// Escape all text
			string RegexText = Regex.Escape(Text);

			// Replace all tokens
			RegexText = RegexText.Replace(@"%u", @"[0-9]+");
			RegexText = RegexText.Replace(@"%d", @".*");
			RegexText = RegexText.Replace(@"%\.\*ls", @".*");
			RegexText = RegexText.Replace(@"%\*ls", @".*");
			RegexText = RegexText.Replace(@"%ls", @".*");
			RegexText = RegexText.Replace(@"%S_DATE", @".*");
			RegexText = RegexText.Replace(@"%S_MSG", @".*");
			RegexText = RegexText.Replace(@"%S_PGID", @".*");
			RegexText = RegexText.Replace(@"%S_LSN", @".*");
			RegexText = RegexText.Replace(@"%S_XID", @".*");
			RegexText = RegexText.Replace(@"%s", @".*");
			RegexText = RegexText.Replace(@"%S", @".*");
			RegexText = RegexText.Replace(@"%ld", @".*");
			RegexText = RegexText.Replace(@"%\.\*s", @".*");
			RegexText = RegexText.Replace(@"%I64d", @".*");
			RegexText = RegexText.Replace(@"%f", @".*");
			RegexText = RegexText.Replace(@"%hs", @".*");
			RegexText = RegexText.Replace(@"%x", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%X", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%i", @"[0-9]+");
			RegexText = RegexText.Replace(@"%p", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%\#016I64x", @".*");
			RegexText = RegexText.Replace(@"%08x", @".*");
			RegexText = RegexText.Replace(@"%08X", @".*");
			RegexText = RegexText.Replace(@"%\#x", @".*");
			RegexText = RegexText.Replace(@"%\#X", @".*");
			RegexText = RegexText.Replace(@"%1I64d", @".*");
			RegexText = RegexText.Replace(@"%2I64d", @".*");
			RegexText = RegexText.Replace(@"%1ld", @".*");
			RegexText = RegexText.Replace(@"%2ld", @".*");
			RegexText = RegexText.Replace(@"%-30ls", @".*");
			RegexText = RegexText.Replace(@"%\.8x", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%\.4x", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%\.2x", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%c", @".");
			RegexText = RegexText.Replace(@"%02x", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%02X", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%03d", @".*");
			RegexText = RegexText.Replace(@"%016I64x", @".*");
			RegexText = RegexText.Replace(@"%016I64X", @".*");
			RegexText = RegexText.Replace(@"%lu", @"[0-9]+");
			RegexText = RegexText.Replace(@"%0x", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%0X", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%lc", @".*");
			RegexText = RegexText.Replace(@"%04x", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%04X", @"[0-9A-Fa-f]+");
			RegexText = RegexText.Replace(@"%lx", @".*");
			RegexText = RegexText.Replace(@"%0\*I64x", @".*");
			RegexText = RegexText.Replace(@"%3\.1f", @".*");
			RegexText = RegexText.Replace(@"%4\.2f", @".*");
			RegexText = RegexText.Replace(@"%\.\*hs", @".*");
			RegexText = RegexText.Replace(@"%hu", @".*");
			RegexText = RegexText.Replace(@"%\#lx", @".*");
			RegexText = RegexText.Replace(@"%08lx", @".*");
			RegexText = RegexText.Replace(@"%08lX", @".*");
			RegexText = RegexText.Replace(@"%04lx", @".*");
			RegexText = RegexText.Replace(@"%04lX", @".*");
			RegexText = RegexText.Replace(@"%02d", @".*");
			RegexText = RegexText.Replace(@"%02u", @".*");
			RegexText = RegexText.Replace(@"%I64u", @".*");
			RegexText = RegexText.Replace(@"%I64x", @".*");
			RegexText = RegexText.Replace(@"%I64X", @".*");
			// The pattern is anchored so that the whole line must match, and Singleline lets ".*"
			// span embedded newlines. Example: "Using '%s' version '%s'" becomes "^Using\ '.*'\
			// version\ '.*'$".
			return new Regex(@"^" + RegexText + "$", RegexOptions.Singleline);
		}

		/// <summary>
		/// Tests run on lower-cased text in the order written, and the first hit wins. For example,
		/// "Login failed ... network" gives Login because the login test comes before the network
		/// test. Empty text gives "Unknown".
		/// </summary>
		private string GetCategory()
		{
			string Msg = string.IsNullOrEmpty(Text) ? string.Empty : Text.ToLower();

			// CheckDB
			if (Msg.StartsWith(@"dbcc checkdb "))
				return @"CheckDb";

			// AlwaysOn
			if (Msg.Contains(@"alwayson") || Msg.Contains(@"always on") || Msg.Contains(@"availability replica") || Msg.Contains(@"availability group") || Msg.Contains(@"availability database") || Msg.Contains(@"remote harden of transaction"))
				return @"Always On";

			if (Msg.Contains(@"login failed") || Msg.Contains(@"sspi handshake"))
				return @"Login";

			// Network
			if (Msg.Contains(@"network"))
				return @"Network";

			// Backup
			if (Msg.Contains(@"backup") || Msg.Contains(@"backed up"))
				return @"Backup";

			// Dump
			if (Msg.Contains(@"dump"))
				return @"Dump";

			// Lock
			if (Msg.Contains(@"non-yielding") || Msg.Contains(@"lock"))
				return @"Lock";

			// Ram
			if (Msg.Contains(@"memory") || Msg.Contains(@" allocate") || Msg.Contains(@" is full") || Msg.Contains(@"query processor"))
				return "Resource";

			return "Unknown";
		}

		/// <summary>
		/// Severities up to 10 give Success, 11 to 15 give Retry, and 16 or more give Failure; e.g.
		/// 14 gives Retry and 16 gives Failure.
		/// </summary>
		public RunStatus GetRunStatus()
		{
			if (Severity <= 10)
				return RunStatus.Success;
			if (Severity < 16)
				return RunStatus.Retry;
			else
				return RunStatus.Failure;
		}

		public override string ToString()
		{
			// Shows the id, severity and regex text, e.g. "[824, 24] ^...$", for the debugger
			// display.
			return string.Format(@"[{0}, {1}] {2}", MessageId, Severity, Pattern);
		}
	}
}
