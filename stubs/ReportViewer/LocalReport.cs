// Stand-in for Microsoft's ReportViewer (Microsoft.Reporting.WinForms.LocalReport), not served by any registry for
// net48. It does not render: it keeps the RDL definition, the parameter values and the data sources set on it, and
// answers GetParameters() from the definition's ReportParameter elements (static defaults and valid values only;
// expressions are not evaluated).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Reporting.WinForms
{
    public partial class LocalReport
    {
        private XDocument _definition;
        private readonly Dictionary<string, string[]> _values = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase);

        public bool EnableExternalImages { get; set; }

        public bool EnableHyperlinks { get; set; }

        public bool ShowDetailedSubreportMessages { get; set; }

        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

        /// <summary>
        /// Reads the RDL; the values set for the previous definition are dropped.
        /// </summary>
        public void LoadReportDefinition(TextReader report)
        {
            _definition = XDocument.Load(report);
            _values.Clear();
        }

        /// <summary>
        /// Values for parameters the definition declares; an unknown name throws.
        /// </summary>
        public void SetParameters(IEnumerable<ReportParameter> parameters)
        {
            var declared = ParameterElements().Select(p => (string)p.Attribute("Name")).ToList();
            foreach (ReportParameter parameter in parameters)
            {
                if (!declared.Contains(parameter.Name, StringComparer.OrdinalIgnoreCase))
                {
                    throw new ArgumentException("The report has no parameter named " + parameter.Name + ".");
                }
                _values[parameter.Name] = parameter.Values.ToArray();
            }
        }

        public ReportParameterInfoCollection GetParameters()
        {
            var result = new ReportParameterInfoCollection();
            foreach (XElement element in ParameterElements())
            {
                string name = (string)element.Attribute("Name");
                string[] values;
                if (!_values.TryGetValue(name, out values))
                {
                    values = Child(element, "DefaultValue")?.Elements().Where(e => e.Name.LocalName == "Values").Elements()
                        .Where(v => v.Name.LocalName == "Value" && !v.Value.StartsWith("="))
                        .Select(v => IsNil(v) ? null : v.Value).ToArray() ?? new string[0];
                }

                List<ValidValue> validValues = null;
                XElement parameterValues = Child(Child(element, "ValidValues"), "ParameterValues");
                if (parameterValues != null)
                {
                    validValues = parameterValues.Elements().Where(e => e.Name.LocalName == "ParameterValue")
                        .Select(v => new ValidValue((string)Child(v, "Label") ?? (string)Child(v, "Value"), (string)Child(v, "Value")))
                        .ToList();
                }

                ParameterDataType dataType;
                if (!Enum.TryParse((string)Child(element, "DataType"), out dataType))
                {
                    dataType = ParameterDataType.String;
                }

                string prompt = (string)Child(element, "Prompt");
                result.Add(new ReportParameterInfo(name, dataType, prompt, !string.IsNullOrEmpty(prompt),
                    !IsTrue(Child(element, "Hidden")), IsTrue(Child(element, "AllowBlank")), IsTrue(Child(element, "Nullable")),
                    IsTrue(Child(element, "MultiValue")), values, validValues));
            }
            return result;
        }

        private IEnumerable<XElement> ParameterElements()
        {
            if (_definition == null)
            {
                throw new InvalidOperationException("The report definition has not been specified.");
            }
            return _definition.Descendants().Where(e => e.Name.LocalName == "ReportParameter");
        }

        private static XElement Child(XElement parent, string localName)
        {
            return parent?.Elements().FirstOrDefault(e => e.Name.LocalName == localName);
        }

        private static bool IsTrue(XElement element)
        {
            return element != null && string.Equals(element.Value.Trim(), "true", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsNil(XElement value)
        {
            return value.Attributes().Any(a => a.Name.LocalName == "nil" && a.Value == "true");
        }
    }
}
