/*
 * Writes bar, line and other data charts as custom igc elements: a category axis, a numeric value
 * axis, and one series per value field, all between the base class's chart start and end. For bar
 * charts the axes swap, putting categories on y and values on x. GenerateScripts then emits script
 * lines that find the axes and series by id, link each series to both axes and set data sources.
 * Series ids are numbered from 1 in value-field order in both methods, so the markup and the
 * script must enumerate the same fields.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using ContentManager.DataModel;
using ZalvaTro.Base;

namespace Signage.Charts
{
    public class DataChartGenerator : ChartTypeGeneratorBase
    {
        /// <summary>
        /// Element ids that the generated script uses to find the axes and series.
        /// </summary>
        private const string
            XAxisId = "xAxis",
            YAxisId = "yAxis",
            SeriesIdPrefix = "series"
            ;

        public DataChartGenerator(ChartContent content)
            : base(content)
        { }

        private bool IsBar { get { return Content.Layout.Type == ChartType.Bar; } }

        private bool IsLine { get { return Content.Layout.Type == ChartType.Line; } }

        /// <summary>
        /// Builds series ids such as "series2" for i = 2.
        /// </summary>
        private static string SeriesId(int i) { return SeriesIdPrefix + i; }

        public override void GenerateChart(XmlWriter writer, double? minimumValue, double? maximumValue)
        {
            // One font and colour, computed once, used for every axis title and label.
            var basefontStyle = FormatToCss(Content.Layout.BaseFormat);
            var basefontColor = ColorToCss(Content.Layout.BaseFormat.ForeColor);

            GenerateChartStart(writer, "igc-data-chart", "100%");

            // Category axis:

            writer.WriteStartElement("igc-category-" + (IsBar ? "y" : "x") + "-axis");
            // The id follows orientation, so "xAxis" always names the horizontal axis: for a bar
            // chart this category axis is "yAxis".
            writer.WriteAttributeString("id", IsBar ? YAxisId : XAxisId);

            var catFields = Content.Layout.CategoryFields;
            if (!String.IsNullOrWhiteSpace(catFields?.Title))
            {
                writer.WriteAttributeString("title", catFields.Title);
                writer.WriteAttributeString("title-text-style", basefontStyle);
                writer.WriteAttributeString("title-text-color", basefontColor);
            }

            // Labels come from the first category field's name, or an empty string when there is
            // none.
            writer.WriteAttributeString("label", catFields?.Fields?.FirstOrDefault()?.FieldName ?? string.Empty);
            writer.WriteAttributeString("label-text-style", basefontStyle);
            writer.WriteAttributeString("label-text-color", basefontColor);
            writer.WriteAttributeString("use-clustering-mode", "true");

            WriteComponentEndElement(writer);

            // Value axis:

            writer.WriteStartElement("igc-numeric-" + (IsBar ? "x" : "y") + "-axis");
            writer.WriteAttributeString("id", IsBar ? XAxisId : YAxisId);

            // Invariant culture keeps the decimal point, so 1.5 is written as "1.5" and never
            // "1,5".
            if (minimumValue.HasValue)
                writer.WriteAttributeString("minimum-value", minimumValue.Value.ToString(CultureInfo.InvariantCulture));

            // Only line charts get a maximum; bar charts ignore maximumValue.
            if (IsLine && maximumValue.HasValue)
                writer.WriteAttributeString("maximum-value", maximumValue.Value.ToString(CultureInfo.InvariantCulture));

            var valFields = Content.Layout.ValueFields;
            if (!String.IsNullOrWhiteSpace(valFields?.Title))
            {
                writer.WriteAttributeString("title", valFields.Title);
                writer.WriteAttributeString("title-text-style", basefontStyle);
                writer.WriteAttributeString("title-text-color", basefontColor);
            }

            writer.WriteAttributeString("label-text-style", basefontStyle);
            writer.WriteAttributeString("label-text-color", basefontColor);

            WriteComponentEndElement(writer);

            // Series:

            if (Content.Layout.ValueFields?.Fields != null)
            {
                int i = 1;
                foreach (var valueField in Content.Layout.ValueFields.Fields)
                {
                    // The element name comes from the chart type, so Bar gives "igc-bar-series"
                    // and Line gives "igc-line-series".
                    writer.WriteStartElement("igc-" + Content.Layout.Type.ToString().ToLowerInvariant() + "-series");
                    writer.WriteAttributeString("id", SeriesId(i++));
                    writer.WriteAttributeString("value-member-path", valueField.FieldName);
                    // The legend title is the field's display name, or the field name when the
                    // display name is blank.
                    writer.WriteAttributeString("title", (valueField.Name.AsNullIfWhiteSpace() ?? valueField.FieldName));
                    WriteComponentEndElement(writer);
                }
            }

            GenerateChartEnd(writer);
        }

        protected override void GenerateLegend(XmlWriter writer)
        {
            writer.WriteStartElement("igc-legend");
            writer.WriteAttributeString("id", LegendId);
            writer.WriteAttributeString("orientation", Content.Layout.Legend.Orientation.ToString());
            WriteComponentEndElement(writer);
        }

        public override void GenerateScripts(StringBuilder builder)
        {
            builder.AppendLine(GetElementScriptLine(XAxisId));
            builder.AppendLine(GetElementScriptLine(YAxisId));

            // The data source goes on the category axis, which is "yAxis" for bar charts and
            // "xAxis" otherwise.
            builder.AppendLine(SetDataSourceScriptLine(IsBar ? YAxisId : XAxisId));

            if (Content.Layout.ValueFields?.Fields != null)
            {
                // Counts the same field sequence that GenerateChart numbered, so series1..seriesN
                // refer to elements that exist.
                int fieldCount = Content.Layout.ValueFields.Fields.Count();

                for (int i = 1; i <= fieldCount; i++)
                {
                    string seriesId = SeriesId(i);
                    builder.AppendLine(GetElementScriptLine(seriesId));
                    // Because axis ids follow orientation, assigning xAxis and yAxis by name is
                    // correct for both bar and line charts.
                    builder.AppendLine($"{seriesId}.xAxis = {XAxisId};");
                    builder.AppendLine($"{seriesId}.yAxis = {YAxisId};");
                    builder.AppendLine(SetDataSourceScriptLine(seriesId));
                }
            }
        }

        /// <summary>
        /// Writes attributes, not elements, so it must run while the chart's start tag is still
        /// open on the writer.
        /// </summary>
        protected override void GenerateTitles(XmlWriter writer)
        {
            bool titleGenerated = false;
            string foreCol = ColorToCss(Content.Layout.BaseFormat.ForeColor);

            if (!String.IsNullOrWhiteSpace(Content.Layout.Title))
            {
                writer.WriteAttributeString("chart-title", Content.Layout.Title);
                var titleFormat = (TextFormat)Content.Layout.BaseFormat.Clone();
                // Works on a clone so the base format is left unchanged; a 12-point base gives a
                // 15-point title.
                titleFormat.SizeInPoints += 3;
                writer.WriteAttributeString("title-text-style", FormatToCss(titleFormat));
                writer.WriteAttributeString("title-text-color", foreCol);
                titleGenerated = true;
            }

            if (!String.IsNullOrWhiteSpace(Content.Layout.Subtitle))
            {
                writer.WriteAttributeString("subtitle", Content.Layout.Subtitle);
                writer.WriteAttributeString("subtitle-text-style", FormatToCss(Content.Layout.BaseFormat));
                writer.WriteAttributeString("subtitle-text-color", foreCol);
                titleGenerated = true;
            }

            // If bar chart with a left-hand axis, don't need to add padding.
            if (!titleGenerated && !IsBar)
            {
                // Adds a 10-pixel top margin only when no title or subtitle was written and the
                // chart is not a bar chart.
                writer.WriteAttributeString("top-margin", "10");
            }
        }
    }
}
