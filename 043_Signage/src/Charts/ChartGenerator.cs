/*
 * Turns a chart layout and a sequence of data events into one self-contained HTML page. DataToJson
 * builds one row per event and tracks the overall range of the numeric values. Generate then picks
 * a pie or data chart generator and builds a script for it. The script declares the JSON rows and
 * looks up the chart and legend elements, and the chart generator appends its own lines. The page
 * holds three flex rows, with the legend written only in the slot its placement names, and the
 * script goes last in the body, after all the elements it looks up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Xml;
using ContentManager.DataModel;

namespace Signage.Charts
{
    public class ChartGenerator : ChartGeneratorBase
    {
        /// <summary>
        /// A null data sequence becomes empty, so DataToJson yields "[]" and a null minimum and
        /// maximum instead of failing.
        /// </summary>
        public ChartGenerator(ChartContent content, IEnumerable<Event> data)
            : base(content)
        {
            Data = data ?? Enumerable.Empty<Event>();
        }

        /// <summary>
        /// Gets data events associated with this chart.
        /// </summary>
        private IEnumerable<Event> Data { get; }

        /// <summary>
        /// Builds the chart page: a pie chart or a data chart (bar, column, line) as the layout
        /// says, its legend in the row or column the layout places it in, and a script that gives
        /// the rows to the chart's components.
        /// </summary>
        public string Generate()
        {
            // The value range is computed before the chart type is chosen because both pie and
            // data charts receive it in GenerateChart.
            var (jsonData, minValue, maxValue) = DataToJson();
            // Every layout type other than Pie goes to the data chart generator.
            ChartTypeGeneratorBase chart = Content.Layout.Type == ChartType.Pie
                ? new PieChartGenerator(Content)
                : new DataChartGenerator(Content);

            var scripts = new StringBuilder();
            // The data variable is declared first so that lines added later by GenerateScripts can
            // refer to it; SetDataSourceScriptLine in the base uses the literal name data, which
            // matches DataId.
            scripts.AppendLine("let " + DataId + " = " + jsonData + ";");
            scripts.AppendLine(GetElementScriptLine(ChartId));
            // The legend lookup is emitted only when a legend exists, matching GenerateLegend,
            // which writes no legend element when Legend is null.
            if (Content.Layout.Legend != null)
            {
                scripts.AppendLine(GetElementScriptLine(LegendId));
                scripts.AppendLine(ChartId + ".legend = " + LegendId + ";");
            }
            chart.GenerateScripts(scripts);

            // The doctype is put in the buffer as plain text because the writer is in fragment
            // mode without an XML declaration and only appends after it.
            var html = new StringBuilder("<!DOCTYPE html>");
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment };
            using (var writer = XmlWriter.Create(html, settings))
            {
                writer.WriteStartElement("html");
                writer.WriteStartElement("head");
                writer.WriteStartElement("meta");
                writer.WriteAttributeString("charset", "utf-8");
                writer.WriteEndElement();
                writer.WriteStartElement("style");
                // The chart row takes all height left between the two legend rows (flex: 1,
                // min-height: 0), and the page background comes from the layout's back color.
                writer.WriteString("html, body { margin: 0; width: 100%; height: 100%; overflow: hidden; background: " + ColorToCss(Content.Layout.BackColor) + "; } "
                    + "body { display: flex; flex-direction: column; } "
                    + ".legend-row { display: flex; justify-content: center; } "
                    + ".chart-row { display: flex; flex: 1; min-height: 0; } "
                    + ".chart-cell { flex: 1; min-width: 0; }");
                writer.WriteEndElement();   // style
                writer.WriteEndElement();   // head

                writer.WriteStartElement("body");
                // The top legend row is always written, even empty; WriteComponentEndElement
                // closes it with a full end tag.
                GenerateDiv(writer, "legend-row");
                chart.GenerateLegend(writer, ChartLegendPlacement.TopLeft, ChartLegendPlacement.TopMiddle, ChartLegendPlacement.TopRight);
                WriteComponentEndElement(writer);
                // The five GenerateLegend calls name disjoint placements, so at most one of them
                // writes the legend; a placement matching none of them shows no legend.
                GenerateDiv(writer, "chart-row");
                chart.GenerateLegend(writer, ChartLegendPlacement.MiddleLeft);
                GenerateDiv(writer, "chart-cell");
                chart.GenerateChart(writer, minValue, maxValue);
                WriteComponentEndElement(writer);
                chart.GenerateLegend(writer, ChartLegendPlacement.MiddleRight);
                WriteComponentEndElement(writer);
                GenerateDiv(writer, "legend-row");
                chart.GenerateLegend(writer, ChartLegendPlacement.BottomLeft, ChartLegendPlacement.BottomMiddle, ChartLegendPlacement.BottomRight);
                WriteComponentEndElement(writer);

                // WriteRaw keeps the script text unescaped by the writer.
                writer.WriteStartElement("script");
                writer.WriteRaw(scripts.ToString());
                writer.WriteEndElement();   // script
                writer.WriteEndElement();   // body
                writer.WriteEndElement();   // html
            }

            return html.ToString();
        }

        /// <summary>
        /// Example: two events whose value fields hold 3 and 7 give min 3 and max 7, which become 0
        /// and 8; a value of -2 anywhere makes the minimum null.
        /// </summary>
        private (string JsonData, double? MinValue, double? MaxValue) DataToJson()
        {
            var chartData = new List<IDictionary<string, object>>();

            double? minValue = null;
            double? maxValue = null;

            foreach (var dataItem in Data)
            {
                // Rows use the event comparer for keys, so field names are matched the same way
                // events match them.
                var chartRow = new Dictionary<string, object>(Event.Comparer);

                // Category fields are stored as their raw strings, and their range result is
                // discarded.
                AddFields(Content.Layout.CategoryFields?.Fields, chartRow, dataItem, false);

                (var itemMin, var itemMax) = AddFields(Content.Layout.ValueFields?.Fields, chartRow, dataItem, isValue: true);

                if (itemMin.HasValue)
                {
                    // Events with no value fields return no range and leave the running minimum
                    // and maximum unchanged.
                    minValue = minValue.HasValue ? Math.Min(minValue.Value, itemMin.Value) : itemMin;
                }

                if (itemMax.HasValue)
                {
                    maxValue = maxValue.HasValue ? Math.Max(maxValue.Value, itemMax.Value) : itemMax;
                }

                chartData.Add(chartRow);
            }

            // The rows serialize as a JSON array of objects keyed by field name.
            var jsonData = JsonSerializer.Serialize(chartData);

            // The lifted comparison is false for null, so the minimum ends as exactly 0 or null: 0
            // only when every value is non-negative.
            minValue = (minValue >= 0) ? 0 : (double?)null;
            maxValue = maxValue + 1; //this ensure that a chart won't start with the highest value equaling zero, which would cause division by zero errors.

            return (jsonData, minValue, maxValue);
        }

        /// <summary>
        /// Reads each listed field from the event by name. For value fields, text that
        /// double.TryParse rejects counts as 0 and still takes part in the range, so "abc" and 5
        /// give (0, 5). A null field list returns (null, null).
        /// </summary>
        private static (double? minValue, double? maxValue) AddFields(IEnumerable<ChartField> fields, IDictionary<string, object> chartRow, Event item, bool isValue)
        {
            double? minValue = null;
            double? maxValue = null;
            if (fields != null)
            {
                foreach (var chartField in fields)
                {

                    var itemStringValue = item.Value(chartField.FieldName);

                    object itemValue = itemStringValue;
                    if (isValue)
                    {
                        if (!double.TryParse(itemStringValue, out double itemDoubleValue))
                        {
                            itemDoubleValue = 0;
                        }

                        itemValue = itemDoubleValue;
                        minValue = minValue.HasValue ? Math.Min(minValue.Value, itemDoubleValue) : itemDoubleValue;
                        maxValue = maxValue.HasValue ? Math.Max(maxValue.Value, itemDoubleValue) : itemDoubleValue;

                    }

                    // A repeated field name overwrites the earlier entry in the row.
                    chartRow[chartField.FieldName] = itemValue;
                }
            }

            return (minValue, maxValue);
        }
    }
}
