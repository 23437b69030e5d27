namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.Specific
{
    /// <summary>
    /// Course of action slectd by user on running queries
    /// </summary>
    public enum RunningQueryGrouping
    {
        /// <summary>
        /// The field used to split the running queries at the chosen moment.
        /// </summary>
        SessionId,
        NtUserName,
        DatabaseName,
        ProgramName
    }
}
