/*
 * Format expression kinds for markup. Encode is 0, the default value.
 */
namespace ZalvaTro.Download.Markup
{
    public enum FormatExpressionType
    {
        Encode,
        Decode,
        HtmlEncode,
        HtmlDecode,
        Trim,
        Lower,
        Upper,
        Mid,
        Num,
        Regex,
        Date
    }
}
