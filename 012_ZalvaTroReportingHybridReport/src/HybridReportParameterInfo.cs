/*
 * Describes one report parameter by combining values kept on this object with values read
 * late-bound from an object held in ssrsReportParameterInfo. Name, defaults and data set settings
 * are stored locally. The read-only descriptors further down are read from that source on every
 * access. ValidValues prefers a locally assigned list and otherwise maps the source's valid
 * values.
 */
namespace ZalvaTro.Reporting.HybridReport;
using Enums;
using System;
using System.Collections.Generic;

[Serializable]
public sealed class HybridReportParameterInfo
{
    IList<HybridValidValue> _validValues = null;

    internal HybridReportParameterInfo() { }

    public HybridReportParameterInfo(string Name)
    {
        this.Name = Name;
    }

    public string Name { get; set; }
    public object DefaultValue { get; set; }
    public string DefaultValueDataSetName { get; set; }
    public string DefaultValueLabelField { get; set; }
    public string DefaultValueValueField { get; set; }
    public string ValidValuesDataSetName { get; set; }
    public string ValidValuesLabelField { get; set; }
    public string ValidValuesValueField { get; set; }
    public IList<HybridValidValue> ValidValues
    {
        get
        {
            IList<HybridValidValue> validValues = null;

            // A list assigned through the setter takes precedence; assigning null makes the getter
            // map from the source again.
            if (_validValues is object)
            {
                validValues = _validValues;
            }
            else
            {
                if (ssrsReportParameterInfo != null && ssrsReportParameterInfo.ValidValues != null)
                {
                    // A fresh list is built on each read, so changes to the returned list are not
                    // kept.
                    validValues = new List<HybridValidValue>();
                    foreach (var reportValidValue in ssrsReportParameterInfo.ValidValues)
                    {
                        validValues.Add(
                            new HybridValidValue
                            {
                                Label = reportValidValue.Label,
                                Value = reportValidValue.Value
                            });
                    }
                }

            }

            return validValues;

        }
        set => _validValues = value;
    }
    /// <summary>
    /// Must be assigned before the properties below are read, because they access it through
    /// dynamic binding.
    /// </summary>
    internal dynamic ssrsReportParameterInfo { get; set; }
    public bool Visible => ssrsReportParameterInfo.Visible;
    public bool PromptUser => ssrsReportParameterInfo.PromptUser;

    public IList<string> Values => ssrsReportParameterInfo.Values;
    public string Prompt => ssrsReportParameterInfo.Prompt;
    /// <summary>
    /// Casts the source value directly to the enum.
    /// </summary>
    public ParameterDataType DataType => (ParameterDataType)ssrsReportParameterInfo.DataType;
    public bool AllowBlank => ssrsReportParameterInfo.AllowBlank;
    public bool Nullable => ssrsReportParameterInfo.Nullable;
    public bool MultiValue => ssrsReportParameterInfo.MultiValue;

}
