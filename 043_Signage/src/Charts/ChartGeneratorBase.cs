/*
 * Shared base for chart page generators. It holds the chart content and the fixed ids chart, data
 * and legend, which element attributes and script variables must share. It also converts layout
 * fonts and colors to CSS text. GenerateDiv opens an element and leaves it for
 * WriteComponentEndElement to close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml;
using ContentManager.DataModel;
using ZalvaTro.Base;
using FontStyle = ZalvaTro.Base.FontStyle;

namespace Signage.Charts
{
    public abstract class ChartGeneratorBase
    {
        /// <summary>
        /// Each id serves both as an element id and, through GetElementScriptLine, as the script
        /// variable bound to it.
        /// </summary>
        protected const string ChartId = "chart";
        protected const string DataId = "data";
        protected const string LegendId = "legend";

        protected ChartGeneratorBase(ChartContent content)
        {
            // Content must not be null; every generator reads the layout from it.
            Content = content ?? throw new ArgumentNullException("content");
        }

        protected ChartContent Content { get; }

        protected static void WriteComponentEndElement(XmlWriter writer)
        {
            //There are rolled eyes here...
            writer.WriteValue("");
            writer.WriteEndElement();
        }

        /// <summary>
        /// The div stays open; callers close it with WriteComponentEndElement.
        /// </summary>
        protected static void GenerateDiv(XmlWriter writer, string className)
        {
            writer.WriteStartElement("div");
            writer.WriteAttributeString("class", className);
        }


        /// <summary>
        /// Returns an element declaration ready for inclusion in a script, like
        /// let varName = document.getElementById('varName');
        /// </summary>
        protected static string GetElementScriptLine(string varName)
        {
            return $"let {varName} = document.getElementById('{varName}');";
        }

        /// <summary>
        /// The literal data here must stay equal to DataId.
        /// </summary>
        protected static string SetDataSourceScriptLine(string varName)
        {
            return varName + ".dataSource = data;";
        }

        /// <summary>
        /// Builds a CSS font shorthand in the order weight and style, size, family, such as "bold
        /// italic 12pt Arial" for a bold italic 12-point Arial format. The family is written
        /// unquoted.
        /// </summary>
        internal static string FormatToCss(TextFormat format)
        {
            var styleComponents = new List<string>();

            //Our implementation of GDI-style formatting, appeared first, and we eventually match it up
            //to WPF settings (and thus to the designer)
            if (format.IsUsingGdiStyle())
            {
                if (format.Style.HasFlag(FontStyle.Bold))
                {
                    styleComponents.Add(FontStyle.Bold.ToString().ToLowerInvariant());
                }

                if (format.Style.HasFlag(FontStyle.Italic))
                {
                    styleComponents.Add(FontStyle.Italic.ToString().ToLowerInvariant());
                }
            }
            else
            {
                // WPF weight and style names are lowercased, and Normal is dropped because it adds
                // nothing.
                var weight = SanitizeWpfStyle(format.WpfWeight);
                if (weight != null)
                {
                    styleComponents.Add(weight);
                }

                var style = SanitizeWpfStyle(format.WpfStyle);
                if (style != null)
                {
                    styleComponents.Add(style);
                }
            }

            // The size is formatted with the invariant culture, so the decimal separator is always a
            // dot as CSS requires.
            styleComponents.Add(string.Format(CultureInfo.InvariantCulture, "{0}pt", format.SizeInPoints));
            styleComponents.Add($@"{format.DisplayFamilyName}");

            return string.Join(" ", styleComponents);
        }

        private static string SanitizeWpfStyle(string style)
        {
            // Null, whitespace or "Normal" in any case gives null; anything else is trimmed and
            // lowercased.
            return string.IsNullOrWhiteSpace(style) || string.Equals(style, "Normal", StringComparison.InvariantCultureIgnoreCase)
                ? null
                : style.Trim().ToLowerInvariant();
        }

        internal static string ColorToCss(Color color)
        {
            // Alpha is scaled from 0–255 to 0–1 with a dot separator, so A = 255 gives 1 and A = 0
            // gives 0.
            return $"rgba({color.R}, {color.G}, {color.B}, {(color.A / 255.0).ToString(CultureInfo.InvariantCulture)})";
        }
    }
}
