/*
 * Holds a date-time report parameter as a nullable DateTime. It sends the value to the report
 * manager in the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss) and reads stored text back with
 * DateTime.Parse. Non-nullable parameters get a required-field tooltip.
 */
using System;
using System.Collections.ObjectModel;
using ZalvaTro.Reporting.HybridReport;

namespace ContentManager.UI.ViewModels.Reporting
{
    public class ReportDateParameterViewModel : ReportParameterViewModel
    {
        private DateTime? _dateTimeValue;

        public ReportDateParameterViewModel(IReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
            : base(reportManager, reportName, parameterInfo)
        {
        }

        public DateTime? DateTimeValue
        {
            get
            {
                return _dateTimeValue;
            }
            set
            {
                // Nullable comparison: null to null is no change, while null to a value, or a
                // value to null, is a change.
                if (_dateTimeValue != value)
                {
                    _dateTimeValue = value;
                    // the report library expects a string representation of the datetime value.
                    // Also note that the date and time components cannot be independently set.
                    string sortable = value.HasValue ? value.Value.ToString("s") : null;
                    // A cleared value is sent as a null string.
                    this.ReportManager.UpdateReportParameter(this.ReportName, this.Name, sortable);
                    OnPropertyChanged(nameof(DateTimeValue));
                }
            }
        }

        protected override void SetToolTipText(HybridReportParameterInfo parameterInfo)
        {
            // Nullable parameters get no tooltip at all.
            this.ToolTipText = parameterInfo.Nullable ? null : "Required Field";
        }

        protected override void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
            if (values != null && values.Count != 0 && values[0] != null)
            {
                // DateTime.Parse uses the current culture and throws on text it cannot read as a
                // date. The field is set directly, so a reload is not pushed back to the report
                // manager.
                _dateTimeValue = DateTime.Parse(values[0]);
            }
            else
            {
                _dateTimeValue = null;
            }
            OnPropertyChanged(nameof(DateTimeValue));
        }
    }
}
