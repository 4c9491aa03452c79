/*
 * Holds a true/false report parameter. Setting BoolValue pushes its text form ("True" or "False")
 * to the report manager, while reloading from parameter values only updates the field and notifies
 * the view.
 */
using System.Collections.ObjectModel;
using ZalvaTro.Reporting.HybridReport;

namespace ContentManager.UI.ViewModels.Reporting
{
    public class ReportBoolParameterViewModel : ReportParameterViewModel
    {
        private bool _boolValue;

        public ReportBoolParameterViewModel(IReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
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
                // Only a real change is pushed, so rebinding the same value sends nothing to the
                // report.
                if (_boolValue != value)
                {
                    _boolValue = value;
                    this.ReportManager.UpdateReportParameter(this.ReportName, this.Name, value.ToString());
                    OnPropertyChanged(nameof(BoolValue));
                }
            }
        }

        protected override void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
            // A null list, an empty list or a null first entry gives false. Otherwise bool.Parse
            // reads the first entry, accepting true/false in any letter case and throwing on other
            // text. The field is set directly, so a reload is not sent back to the report manager.
            _boolValue = values != null && values.Count != 0 && values[0] != null && bool.Parse(values[0]);
            OnPropertyChanged(nameof(BoolValue));
        }
    }
}
