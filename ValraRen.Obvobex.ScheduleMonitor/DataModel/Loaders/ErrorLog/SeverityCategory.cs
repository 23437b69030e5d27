/*
 * Names error severity levels 10 through 24 by their numeric value, so a raw severity number can
 * be cast directly to this enum; Unknown uses 999, outside that range.
 */
namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Loaders.ErrorLog
{
    /// <summary>
    /// https://docs.microsoft.com/en-us/sql/relational-databases/errors-events/database-engine-error-severities
    /// </summary>
    public enum SeverityCategory
    {
        Info = 10,
        ObjectDoesNotExist = 11,
        QueryNotRequestingLock = 12,
        TransactionDeadlock = 13,
        Security = 14,
        Syntax = 15,
        UserCorrectable = 16,
        Resource = 17,
        DatabaseEngine = 18,
        DatabaseEngineHardLimit = 19,
        StatementError = 20,
        DatabaseWideError = 21,
        ObjectIntegrity = 22,
        DatabaseIntegrity = 23,
        MediaFailure = 24,
        Unknown = 999
    }
}
