/*
 * Turns a SeverityCategory member name into words by inserting a space before each upper-case
 * letter after the first, e.g. DatabaseIntegrity becomes "Database Integrity".
 */
using System.Text;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.ErrorLog
{
	public static class SeverityCategoryExtension
	{
		public static string ToPrettyString(this SeverityCategory value)
		{
			string str = value.ToString();
			StringBuilder SB = new StringBuilder();
			SB.Append(str[0]);
			for (int q = 1; q < str.Length; ++q)
			{
				if (char.IsUpper(str[q]))
					SB.Append(@" ");
				SB.Append(str[q]);
			}
			return SB.ToString();
		}
	}
}
