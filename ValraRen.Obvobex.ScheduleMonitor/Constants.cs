namespace ValraRen.Obvobex.ScheduleMonitor
{
    /// <summary>
    /// Windows message numbers.
    /// </summary>
    public static class Constants
    {
        public const int WM_MOUSEWHEEL = 0x020A;
    }
}
