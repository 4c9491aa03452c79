/*
 * Holds a nullable date report parameter for binding. Setting it sends the date to the report
 * manager as sortable text, while reading back parses the report's first stored value without
 * sending anything out.
 */
using ZalvaTro.Reporting;
using ZalvaTro.Reporting.HybridReport;
using System;
using System.Collections.ObjectModel;

namespace ContentManager.UI.Reporting
{
    public class ReportDateParameterViewModel : ReportParameterViewModel
    {
        private DateTime? _dateTimeValue;

        public ReportDateParameterViewModel(WinFormsReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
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
                if (!Nullable.Equals(_dateTimeValue, value))
                {
                    _dateTimeValue = value;
                    // The "s" format is culture-independent and follows the yyyy-MM-ddTHH:mm:ss
                    // pattern, so the text does not depend on regional settings. A cleared date is
                    // sent as null instead of a string.
                    var value1 = value != null ? value.Value.ToString("s") : null;
                    ReportManager.UpdateReportParameter(ReportName, Name, value1);
                    RaisePropertyChanged(nameof(DateTimeValue));
                }
            }
        }
        protected override void SetToolTipText(HybridReportParameterInfo parameterInfo)
        {
            // Only non-nullable parameters get a tooltip, which marks the date as required.
            ToolTipText = !parameterInfo.Nullable ? "Required Field" : null;
        }

        protected override void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
            // A missing list or a null first entry clears the date rather than leaving the
            // previous value in place.
            if (values == null || values.Count == 0 || values[0] == null)
            {
                _dateTimeValue = null;
                RaisePropertyChanged(nameof(DateTimeValue));
                return;
            }

            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read.
            _dateTimeValue = DateTime.Parse(values[0]);
            RaisePropertyChanged(nameof(DateTimeValue));
        }

    }
}
