// Stand-in for Microsoft's ReportViewer (Microsoft.Reporting.WinForms) parameter and data source types, not served
// by any registry for net48: plain holders of what the code sets.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;

namespace Microsoft.Reporting.WinForms
{
    /// <summary>
    /// Same numbering as the callers' ParameterDataType, which they cast to by value.
    /// </summary>
    public enum ParameterDataType
    {
        Boolean,
        DateTime,
        Float,
        Integer,
        String
    }

    public class ReportParameter
    {
        public ReportParameter(string name, string[] values)
        {
            Name = name;
            Values = new List<string>(values ?? new string[0]);
        }

        public string Name { get; set; }

        public IList<string> Values { get; }
    }

    public class ReportParameterCollection : Collection<ReportParameter>
    {
        /// <summary>
        /// The parameter with that name (any letter case), or null.
        /// </summary>
        public ReportParameter this[string name]
        {
            get
            {
                foreach (ReportParameter parameter in this)
                {
                    if (string.Equals(parameter.Name, name, StringComparison.OrdinalIgnoreCase)) return parameter;
                }
                return null;
            }
        }
    }

    public class ValidValue
    {
        public ValidValue(string label, string value)
        {
            Label = label;
            Value = value;
        }

        public string Label { get; }

        public string Value { get; }
    }

    public class ReportParameterInfo
    {
        internal ReportParameterInfo(string name, ParameterDataType dataType, string prompt, bool promptUser, bool visible,
            bool allowBlank, bool nullable, bool multiValue, IList<string> values, IList<ValidValue> validValues)
        {
            Name = name;
            DataType = dataType;
            Prompt = prompt;
            PromptUser = promptUser;
            Visible = visible;
            AllowBlank = allowBlank;
            Nullable = nullable;
            MultiValue = multiValue;
            Values = new ReadOnlyCollection<string>(values);
            ValidValues = validValues == null ? null : new ReadOnlyCollection<ValidValue>(validValues);
        }

        public string Name { get; }
        public ParameterDataType DataType { get; }
        public string Prompt { get; }
        public bool PromptUser { get; }
        public bool Visible { get; }
        public bool AllowBlank { get; }
        public bool Nullable { get; }
        public bool MultiValue { get; }
        public IList<string> Values { get; }
        public IList<ValidValue> ValidValues { get; }
    }

    public class ReportParameterInfoCollection : Collection<ReportParameterInfo>
    {
    }

    public class ReportDataSource
    {
        public ReportDataSource(string name, DataTable dataSourceValue)
        {
            Name = name;
            Value = dataSourceValue;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }
}
