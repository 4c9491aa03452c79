/*
 * Comparison kinds. Equals is 0, the default value.
 */
namespace ZalvaTro.Download.Markup
{
    public enum IifOperator
    {
        Equals,
        LessThan,
        GreaterThan
    }
}
