namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// For recurring events, this indicates the type of monthly pattern
    /// to use.
    /// </summary>
    public enum RecurrencePatternMonthlyKind
    {
        /// <summary>
        /// The same date each month must be used. For example,
        /// the recurring event occurs on the 3rd of every month.
        /// </summary>
        SpecificDay,

        /// <summary>
        /// The same day of the week within a certain day range
        /// must be used. For example, the recurring event occurs
        /// on the first Tuesday of every month.
        /// </summary>
        SpecificWeek,
    }
}
