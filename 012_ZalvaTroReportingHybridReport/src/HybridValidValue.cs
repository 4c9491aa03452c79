/*
 * Pairs a displayed label with its underlying value, both strings.
 */
namespace ZalvaTro.Reporting.HybridReport
{
    public class HybridValidValue
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
