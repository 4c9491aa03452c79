// Stand-in for CefSharp's script helpers (not served by any registry): builds the script and hands it to the main
// frame without waiting.
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace CefSharp
{
    public static class WebBrowserExtensions
    {
        /// <summary>Runs <paramref name="script"/> in the main frame; nothing happens before the browser is initialized.</summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string script)
        {
            browser.GetBrowser()?.MainFrame.ExecuteJavaScriptAsync(script);
        }

        /// <summary>Calls the JavaScript function <paramref name="methodName"/> with <paramref name="args"/> as literals.</summary>
        public static void ExecuteScriptAsync(this IWebBrowser browser, string methodName, params object[] args)
        {
            browser.ExecuteScriptAsync(GetScriptForJavascriptMethodWithArgs(methodName, args));
        }

        /// <summary>"name(arg, ...)" with strings quoted, booleans and numbers as JavaScript writes them, null as null.</summary>
        private static string GetScriptForJavascriptMethodWithArgs(string methodName, object[] args)
        {
            var literals = (args ?? new object[0]).Select(ToLiteral);
            return methodName + "(" + string.Join(", ", literals) + ");";
        }

        private static string ToLiteral(object arg)
        {
            switch (arg)
            {
                case null:
                    return "null";
                case bool b:
                    return b ? "true" : "false";
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _:
                case long _: case ulong _: case float _: case double _: case decimal _:
                    return Convert.ToString(arg, CultureInfo.InvariantCulture);
                default:
                    return Quote(Convert.ToString(arg, CultureInfo.InvariantCulture));
            }
        }

        private static string Quote(string value)
        {
            var sb = new StringBuilder("\"");
            foreach (var c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ' || c == '\u2028' || c == '\u2029') sb.AppendFormat("\\u{0:x4}", (int)c);
                        else sb.Append(c);
                        break;
                }
            }
            return sb.Append('"').ToString();
        }
    }
}
