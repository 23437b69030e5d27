/*
 * Adds In, which tells whether a Tokens value equals any of the given candidates; it returns true
 * at the first match and false when none match.
 */
using Microsoft.SqlServer.Management.SqlParser.Parser;

namespace ValraRen.Obvobex.ScheduleMonitor
{
    public static class TokensExtension
    {
        public static bool In(this Tokens Me, params Tokens[] Candidates)
        {
            foreach (var _Candidate in Candidates)
            {
                if (Me == _Candidate)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
