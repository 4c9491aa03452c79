namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// Outcome of one check of a received message (start byte, end byte, checksum, success code).
    /// </summary>
    public enum Check
    {
        NotApplicable,
        Valid,
        Invalid,
        ParseFailure
    }
}
