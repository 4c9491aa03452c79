/*
 * Describes a continuous value encoding as a character mapping for digits plus Min and Max bounds,
 * and reports itself as Continuous through IValueEncoding.
 */
namespace ZalvaTro.GenericMonitorControl
{
    public struct ValueEncodingContinuous : IValueEncoding
    {
        public CharacterMapping CharacterMapping { get; }
        public int Min { get; }
        public int Max { get; }
        public ValueEncodingContinuous(CharacterMapping digitsMapping, int min, int max)
        {
            CharacterMapping = digitsMapping;
            Min = min;
            Max = max;
        }

        public ValueEncodingType EncodingType() => ValueEncodingType.Continuous;
    }
}
