namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// <para>
    /// Defines the types of recurrencing events that are supported.
    /// These values have been copied from the CMS code. Careful comparison
    /// is necessary in the future before assuming that all values
    /// may be compared directly. For instance, the CMS code says
    /// null indicates no recurrence pattern, while this code says
    /// an explicit value of <see cref="Daily"/> is equivalent.
    /// </para>
    /// </summary>
    public enum RecurrencePatternKind
    {
        /// <summary>
        /// Daily is listed first, so it is the default value of this enum.
        /// </summary>
        Daily,
        Weekly,
        Monthly,
        Hourly
    }
}
