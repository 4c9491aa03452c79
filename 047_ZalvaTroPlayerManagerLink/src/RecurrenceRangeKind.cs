namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// Defines how a recurring event should end.
    /// <para>
    /// These values have been copied from the CMS code. The
    /// values and their meanings match between the codebases.
    /// </para>
    /// </summary>
    public enum RecurrenceRangeKind
    {
        /// <summary>Recurring events are indefinite.
        /// </summary>
        None,

        /// <summary>Recurring events have a specific count.
        /// </summary>
        OccurrenceCount,

        /// <summary>Recurring events have a specific end time.
        /// </summary>
        EndDate,

        /// <summary>Recurring events are indefinite.
        /// </summary>
        Eternal,
    }
}
