/*
 * Holds a free-text report parameter. Setting StringValue sends the text unchanged to the report
 * manager. Reloading takes the first stored value, or an empty string when there is none.
 * Non-nullable parameters show a required-field tooltip.
 */
using System.Collections.ObjectModel;
using ZalvaTro.Reporting.HybridReport;

namespace ContentManager.UI.ViewModels.Reporting
{
    public class ReportStringParameterViewModel : ReportParameterViewModel
    {
        private string _stringValue;

        public ReportStringParameterViewModel(IReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
            : base(reportManager, reportName, parameterInfo)
        {
        }

        public string StringValue
        {
            get
            {
                return _stringValue;
            }
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts and is
                // sent.
                if (_stringValue != value)
                {
                    _stringValue = value;
                    this.ReportManager.UpdateReportParameter(this.ReportName, this.Name, value);
                    OnPropertyChanged(nameof(StringValue));
                }
            }
        }

        protected override void SetToolTipText(HybridReportParameterInfo parameterInfo)
        {
            this.ToolTipText = parameterInfo.Nullable ? null : "Required Field";
        }

        protected override void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
            // A null list, an empty list or a null first entry becomes string.Empty rather than
            // null. The field is assigned directly, so a reload is not sent back.
            _stringValue = values == null || values.Count == 0 || values[0] == null ? string.Empty : values[0];
            OnPropertyChanged(nameof(StringValue));
        }
    }
}
