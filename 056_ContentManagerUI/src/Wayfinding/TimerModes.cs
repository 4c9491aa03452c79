namespace ContentManager.UI.Wayfinding
{
    /// <summary>
    /// The event type passed to timeSetEvent: a periodic callback repeats every interval (TIME_PERIODIC).
    /// </summary>
    internal enum TimerModes
    {
        PeriodicCallback = 1
    }
}
