/*
 * Extension that normalizes line breaks to CRLF.
 */
namespace ContentManager.DataModel;

using System.Text.RegularExpressions;

public static class StringUtil
{
    public static string ConvertUnixNewline(this string text)
    {
        var result = text;
        // Null or empty input is returned unchanged. Otherwise "a\nb\r\nc" becomes "a\r\nb\r\nc",
        // because an existing CR is consumed by the match.
        if (!string.IsNullOrEmpty(text))
        {
            // \r?\n regex matches unix and windows newlines
            result = _newLineRegex.Replace(text, "\r\n");
        }
        return result;
    }

    static readonly Regex _newLineRegex = new Regex("\r?\n", RegexOptions.Multiline);
}
