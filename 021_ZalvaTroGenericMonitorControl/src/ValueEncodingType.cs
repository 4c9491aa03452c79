namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// The kinds of value encoding a data slot can use, one per "type" the config file accepts.
    /// </summary>
    public enum ValueEncodingType
    {
        Discrete,
        Continuous,
        AsciiText,
        ByteString
    }
}
