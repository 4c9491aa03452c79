using System;
using ContentManager.DataModel;
using System.Xml;
using ZalvaTro.Base;

namespace Signage.Charts
{
    /// <summary>
    /// This is the main class for generating chart HTML.
    /// </summary>
    public abstract class ChartTypeGeneratorBase : ChartGeneratorBase
    {
        /// <summary>
        /// Title is already bold (WPF Semibold), and we need to add more to make it look comparable to existing charts.
        /// </summary>
        public const int TitleFontSizeIncrease = 3;

        protected ChartTypeGeneratorBase(ChartContent content) : base(content)
        {
        }

        /// <summary>
        ///     Most fields exposed here are actually stored inside a JSON object that
        ///     ChartGenerator passes (via the main HTML document) into the Javascript
        ///     code found by calling GenerateScripts.
        ///     This call creates a component but does not close it.
        /// </summary>
        public abstract void GenerateChart(XmlWriter writer, double? minimumValue, double? maximumValue);

        /// <summary>
        ///     This generates code to be run after Assets are loaded but before the Player is ready.
        ///     It usually does things like create JavaScript variables bound to particular chart containers.
        /// </summary>
        public abstract void GenerateScripts(System.Text.StringBuilder builder);


        /// <summary>
        /// The element is left open, so every call must be paired with GenerateChartEnd. The titles
        /// are written inside it as its first children.
        /// </summary>
        protected void GenerateChartStart(XmlWriter writer, string tagName, string height = "100%")
        {
            writer.WriteStartElement(tagName);
            writer.WriteAttributeString("id", ChartId);
            writer.WriteAttributeString("width", "100%");
            writer.WriteAttributeString("height", height);
            writer.WriteAttributeString("is-surface-interaction-disabled", "true");
            // The series colours are fixed here and are not taken from the content.
            writer.WriteAttributeString("brushes", "#6DB1FF, #8961A9, #2ECC71, #78D0C2, #EA3C63, #977254, #F8CE4F, #A8A8B7, #E051A9, #FF903B");
            writer.WriteAttributeString("outlines", "transparent");
            GenerateTitles(writer);
        }

        protected static void GenerateChartEnd(XmlWriter writer)
        {
            WriteComponentEndElement(writer);
        }

        public void GenerateLegend(XmlWriter writer, params ChartLegendPlacement[] placement)
        {
            // A legend is written only when the layout has one and its placement is one of the
            // requested placements. With no placements given, nothing is written.
            if (Content.Layout.Legend != null && Array.Exists(placement, lp => Content.Layout.Legend.Placement == lp))
            {
                GenerateLegend(writer);
            }
        }

        protected abstract void GenerateLegend(XmlWriter writer);


        /// <summary>
        /// The default writes no titles. Derived types write their titles inside the open chart
        /// element.
        /// </summary>
        protected virtual void GenerateTitles(XmlWriter writer)
        {

        }
    }
}
