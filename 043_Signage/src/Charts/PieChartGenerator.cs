/*
 * Writes a pie chart as a centred wrapper div that holds optional title and subtitle divs followed
 * by an igc-pie-chart element. The chart's height shrinks by one em for each header line written.
 * Only the first value field and first category field are used. The legend is an item legend, and
 * the only script line sets the chart's data source.
 */
using System.Linq;
using System.Text;
using System.Xml;
using ContentManager.DataModel;

namespace Signage.Charts
{
    public class PieChartGenerator : ChartTypeGeneratorBase
    {
        public PieChartGenerator(ChartContent content)
            : base(content)
        { }

        public override void GenerateChart(XmlWriter writer, double? minimumValue, double? maximumValue)
        {
            writer.WriteStartElement("div");
            // The wrapper leaves a 1rem margin inside the host area on both axes.
            writer.WriteAttributeString("style", "text-align: center; width: calc(100% - 1rem); height: calc(100% - 1rem);");

            var basefontStyle = FormatToCss(Content.Layout.BaseFormat);
            var basefontColor = ColorToCss(Content.Layout.BaseFormat.ForeColor);

            // Counts header lines written above the chart, one em each.
            int headerHeight = 0;

            if (!string.IsNullOrWhiteSpace(Content.Layout.Title))
            {
                writer.WriteStartElement("div");
                var titleFormat = (TextFormat)Content.Layout.BaseFormat.Clone();
                // The title is 3 points larger than the base font; the clone keeps the base format
                // unchanged.
                titleFormat.SizeInPoints += 3;
                writer.WriteAttributeString("style",$"font: {FormatToCss(titleFormat)}; color: {basefontColor};");
                writer.WriteString(Content.Layout.Title);
                writer.WriteEndElement();
                ++headerHeight;
            }

            if (!string.IsNullOrWhiteSpace(Content.Layout.Subtitle))
            {
                writer.WriteStartElement("div");
                writer.WriteAttributeString("style", $"font: {basefontStyle}; color: {basefontColor}; margin-top: 6px;");
                writer.WriteString(Content.Layout.Subtitle);
                writer.WriteEndElement();
                ++headerHeight;
            }

            // With a title and a subtitle the height is "calc(100% - 2em)"; with neither it is
            // "calc(100% - 0em)".
            GenerateChartStart(writer, "igc-pie-chart", $"calc(100% - {headerHeight}em)");

            // A pie shows one measure, so any value fields after the first are ignored.
            var valField = Content.Layout.ValueFields?.Fields?.FirstOrDefault();
            if (valField != null)
            {
                writer.WriteAttributeString("value-member-path", valField.FieldName);
            }

            var catField = Content.Layout.CategoryFields?.Fields?.FirstOrDefault();
            if (catField != null)
            {
                writer.WriteAttributeString("label-member-path", catField.FieldName);
            }

            writer.WriteAttributeString("text-style", basefontStyle);
            writer.WriteAttributeString("label-inner-color", basefontColor);
            writer.WriteAttributeString("label-outer-color", basefontColor);
            // Slices cannot be selected.
            writer.WriteAttributeString("allow-slice-selection", "false");

            GenerateChartEnd(writer);
            // Closes the wrapper div only after the chart element has been ended.
            writer.WriteEndElement();   // div
        }

        protected override void GenerateLegend(XmlWriter writer)
        {
            writer.WriteStartElement("igc-item-legend");
            writer.WriteAttributeString("id", LegendId);
            writer.WriteAttributeString("orientation", Content.Layout.Legend.Orientation.ToString());
            WriteComponentEndElement(writer);
        }

        public override void GenerateScripts(StringBuilder builder)
        {
            // The pie needs only its data source set; no axes or series have to be wired.
            builder.AppendLine(SetDataSourceScriptLine(ChartId));
        }
    }
}
