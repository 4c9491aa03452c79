/*
 * Exposes a boolean report parameter as a bindable property. When the user sets it, the text form
 * of the bool goes to the report manager. Values read back from the report set the field directly,
 * so nothing is sent back.
 */
using ZalvaTro.Reporting;
using ZalvaTro.Reporting.HybridReport;
using System.Collections.ObjectModel;

namespace ContentManager.UI.Reporting
{
    public class ReportBoolParameterViewModel : ReportParameterViewModel
    {
        private bool _boolValue;

        public ReportBoolParameterViewModel(WinFormsReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
            : base(reportManager, reportName, parameterInfo)
        {
        }
        public bool BoolValue
        {
            get
            {
                return _boolValue;
            }
            set
            {
                if (_boolValue != value)
                {
                    _boolValue = value;
                    ReportManager.UpdateReportParameter(ReportName, Name, value.ToString());
                    RaisePropertyChanged(nameof(BoolValue));
                }
            }
        }
        protected override void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
            _boolValue = values != null && values.Count > 0 && values[0] != null == true
                  && bool.Parse(values[0]);
            RaisePropertyChanged(nameof(BoolValue));
        }
    }
}
