/*
 * Holds a free-text report parameter for binding. The setter forwards each changed value to the
 * report manager, while reading back from the report sets the field directly. The variables filter
 * also reads and writes this property to store its comma-joined lists.
 */
using ZalvaTro.Reporting;
using ZalvaTro.Reporting.HybridReport;
using System.Collections.ObjectModel;

namespace ContentManager.UI.Reporting
{
    public class ReportStringParameterViewModel : ReportParameterViewModel
    {
        private string _stringValue;

        public ReportStringParameterViewModel(WinFormsReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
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
                // Ordinal string comparison, so null and the empty string count as different
                // values and switching between them is sent on.
                if (_stringValue != value)
                {
                    _stringValue = value;
                    ReportManager.UpdateReportParameter(ReportName,Name, value);
                    RaisePropertyChanged(nameof(StringValue));
                }
            }
        }
        protected override void SetToolTipText(HybridReportParameterInfo parameterInfo)
        {
            // A tooltip appears only when the parameter is non-nullable.
            ToolTipText = !parameterInfo.Nullable ? "Required Field" : null;
        }


        protected override void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
            // A missing list or a null first entry becomes the empty string rather than null, so a
            // bound text box shows blank.
            _stringValue = values != null == true &&
                      values.Count > 0 &&
                      values[0] != null
                  ? values[0]
                  : string.Empty;
            RaisePropertyChanged(nameof(StringValue));
        }
    }
}
