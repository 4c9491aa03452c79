namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// How a number travels in a message, named after how 10 is written: TenIs0A is one binary
    /// byte (0x0A), TenIs3130 the ASCII decimal digits "10", TenIs3041 the ASCII hex digits "0A".
    /// </summary>
    public enum CharacterMapping
    {
        TenIs0A,
        TenIs3130,
        TenIs3041
    }
}
