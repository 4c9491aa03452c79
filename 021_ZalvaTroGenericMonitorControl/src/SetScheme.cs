namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// How a command reaches a target value, from the reachTargetValueBy attribute:
    /// justOneSetMessage, seriesOfUpOrDownMessages, cyclingThroughSettings.
    /// </summary>
    public enum SetScheme
    {
        DirectSet,
        MessageSeries,
        CycleThroughSettings
    }
}
