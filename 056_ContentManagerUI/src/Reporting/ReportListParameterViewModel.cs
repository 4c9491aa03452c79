/*
 * Base for parameters chosen from a fixed list. It turns the parameter's valid values into
 * MultiListItem entries, sets a tooltip when a choice is required, and then lets the subclass mark
 * the current selection from the stored values.
 */
using ZalvaTro.Reporting;
using ZalvaTro.Reporting.HybridReport;
using System;
using System.Collections.ObjectModel;

namespace ContentManager.UI.Reporting
{
    public abstract class ReportListParameterViewModel : ReportParameterViewModel
    {
        /// <summary>
        /// Items follow the same order as the parameter's valid values, and the label and value of
        /// each are copied from that entry.
        /// </summary>
        private ObservableCollection<MultiListItem> _multiItems = new ObservableCollection<MultiListItem>();


        public ReportListParameterViewModel(WinFormsReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
            : base(reportManager, reportName, parameterInfo)
        {

        }

        public ObservableCollection<MultiListItem> MultiItems
        {
            get { return _multiItems; }
        }

        protected override void SetToolTipText(HybridReportParameterInfo parameterInfo)
        {
            ToolTipText = !parameterInfo.Nullable ? "Selection Required" : null;
        }


        protected override void SetPossibleAndSelectedValues(HybridReportParameterInfo parameterInfo)
        {
            ReadOnlyCollection<string> values = parameterInfo.Values;
            // Every item is added before UpdateValueFromParameterValues runs, because subclasses
            // look up the stored values among these items.
            foreach (HybridValidValue possibleVal in parameterInfo.ValidValues)
            {
                MultiItems.Add(new MultiListItem { DisplayValue = possibleVal.Label, Value = possibleVal.Value });
            }

            UpdateValueFromParameterValues(values);
        }

    }
}
