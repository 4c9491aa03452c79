namespace ContentPlayerService
{
    /// <summary>
    /// How the player process's memory threshold is measured.
    /// </summary>
    public enum ProcessMemoryMonitorThresholdType
    {
        /// <summary>An absolute working-set size, in bytes.</summary>
        AbsoluteWorkingSet,

        /// <summary>A fraction of total physical memory.</summary>
        FractionOfTotal,
    }
}
