namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// Free text sent and received as ASCII bytes.
    /// </summary>
    public class ValueEncodingAsciiText : IValueEncoding
    {
        public ValueEncodingType EncodingType() => ValueEncodingType.AsciiText;
    }
}
