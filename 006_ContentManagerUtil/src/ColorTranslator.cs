/*
 * Converts between System.Drawing.Color and strings. FromHtml parses three hex shapes, #RRGGBB,
 * #ARRGGBB with a one-digit alpha, and #AARRGGBB, and otherwise looks the whole string up as a
 * name in ColorTable. ToHtml returns a ColorTable name when exactly one entry matches the color's
 * red, green and blue, or for the white and transparent pair, and #AARRGGBB hex otherwise.
 */
namespace ContentManager.Util
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Text;

    using ZalvaTro.Base;


    /// <summary>
    /// Defines a Color by a Html string, and goes back and forth
    /// between the two.
    /// </summary>
    public static class ColorTranslator
    {
        /// <summary>
        /// Translates an HTML color representation to a Color
        /// structure.
        /// </summary>
        public static Color FromHtml(string htmlColor)
        {
            var color = Color.Empty;
            if (string.IsNullOrEmpty(htmlColor))
            {
                return color;
            }

            // Length counts the '#'. Length 7 gives alpha 255, so "#FF8000" gives 255, 255, 128,
            // 0. Length 8 reads a single alpha digit, so "#F112233" gets alpha 15. Length 9 reads
            // two digits each for alpha, red, green and blue. A non-hex digit makes
            // Convert.ToInt32 throw FormatException.
            if ((htmlColor[0] == '#') && (htmlColor.Length == 7))
            {
                // 6-character notation
                color = Color.FromArgb(
                    255,
                    Convert.ToInt32(htmlColor.Substring( 1, 2), 16),
                    Convert.ToInt32(htmlColor.Substring( 3, 2), 16),
                    Convert.ToInt32(htmlColor.Substring( 5, 2), 16));
            }
            else if ((htmlColor[0] == '#') && (htmlColor.Length == 8))
            {
                // 7-character notation
                color = Color.FromArgb(
                    Convert.ToInt32(htmlColor.Substring(1, 1), 16),
                    Convert.ToInt32(htmlColor.Substring(2, 2), 16),
                    Convert.ToInt32(htmlColor.Substring(4, 2), 16),
                    Convert.ToInt32(htmlColor.Substring(6, 2), 16));
            }
            else if ((htmlColor[0] == '#') && (htmlColor.Length == 9))
            {
                // 8-character notation
                color = Color.FromArgb(
                    Convert.ToInt32(htmlColor.Substring(1, 2), 16),
                    Convert.ToInt32(htmlColor.Substring(3, 2), 16),
                    Convert.ToInt32(htmlColor.Substring(5, 2), 16),
                    Convert.ToInt32(htmlColor.Substring(7, 2), 16));
            }

            // Any other shape, such as "#123" or "red", reaches the name lookup, and a miss throws
            // ArgumentException.
            if (color.IsEmpty)
            {
                // Look the name up in our own color table, which also
                // maps alternate spellings to their standard names.
                var colorLookup = ColorTable.List.FirstOrDefault(x => string.Equals(x.Name, htmlColor, StringComparison.InvariantCultureIgnoreCase));
                if (colorLookup != null)
                {
                    color = Color.FromName(colorLookup.MappedName ?? colorLookup.Name);
                }
                else
                {
                    throw new ArgumentException($"Could not calculate A/R/G/B from {htmlColor}");
                }
            }
            return color;
        }

        /// <summary>
        /// Translates a Color structure to an HTML string
        /// representation.
        /// </summary>
        public static string ToHtml(Color color, bool useLookup = true)
        {
            // Color.Empty maps to an empty string, matching FromHtml's result for null or empty
            // input.
            if (color.IsEmpty)
            {
                return string.Empty;
            }

            // Only R, G and B are compared, so a half-transparent red still matches the Red entry
            // and comes back as "Red" without its alpha.
            var matches = useLookup
                ? ColorTable.List.Where(x => x.R == color.R && x.G == color.G && x.B == color.B).ToList()
                : Enumerable.Empty<LocalColor>().ToList();

            if (matches.Count > 0)
            {
                // Multiple matching colors, what's with that: Transparent/White
                if (matches.Count > 1)
                {
                    // Pure white is the only multi-match case resolved by name, with alpha 0
                    // choosing Transparent; any other multi-match falls through to hex.
                    if (color is { R: 255, G: 255, B: 255 })
                    {
                        return color.A != 0 ? "White" : "Transparent";
                    }
                }
                else
                {
                    return matches[0].Name;
                }
            }
            // Example: A=255, R=18, G=52, B=86 gives #FF123456, which FromHtml's nine-character
            // branch reads back to the same values.
            var result = new StringBuilder(8);
            result.Append($"{color.A:x2}");
            result.Append($"{color.R:x2}");
            result.Append($"{color.G:x2}");
            result.Append($"{color.B:x2}");
            return (@"#" + result).ToUpper();
        }
    }
}
