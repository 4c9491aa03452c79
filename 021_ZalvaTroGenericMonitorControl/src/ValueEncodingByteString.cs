namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// A value given directly as a hex byte string, e.g. an IP address.
    /// </summary>
    public class ValueEncodingByteString : IValueEncoding
    {
        public ValueEncodingType EncodingType() => ValueEncodingType.ByteString;
    }
}
