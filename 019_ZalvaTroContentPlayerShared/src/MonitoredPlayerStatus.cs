namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// A monitored player process's state as the monitor sees it.
    /// </summary>
    public enum MonitoredPlayerStatus
    {
        Stopped,
        Running,
        Working,
        Unresponsive,
        Error
    }
}
