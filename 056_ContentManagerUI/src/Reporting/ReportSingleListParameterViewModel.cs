/*
 * Presents a list parameter that takes one value. Choosing an item sends that item's Value as text
 * to the report manager. Reading back picks the item matching the report's first stored value
 * without sending it out again.
 */
using ZalvaTro.Reporting;
using ZalvaTro.Reporting.HybridReport;
using System.Collections.ObjectModel;
using System.Linq;

namespace ContentManager.UI.Reporting
{
    public class ReportSingleListParameterViewModel : ReportListParameterViewModel
    {


        private MultiListItem _selectedMultiItem;

        public ReportSingleListParameterViewModel(WinFormsReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
            : base(reportManager, reportName, parameterInfo)
        {


        }
        public MultiListItem SelectedMultiItem
        {
            get { return _selectedMultiItem; }
            set
            {
                // The change check copes with null on either side. Null to null counts as no
                // change. Otherwise Equals on the current item decides.
                if (_selectedMultiItem == null ? value != null :
                    _selectedMultiItem.Equals(value) == false)
                {
                    _selectedMultiItem = value;
                    string mvalue = null;
                    // A null item, or an item whose Value is null, sends null to the report
                    // manager.
                    if (value != null && value.Value != null) mvalue = value.Value.ToString();

                    ReportManager.UpdateReportParameter(ReportName, Name, mvalue);
                    RaisePropertyChanged(nameof(SelectedMultiItem));
                }
            }
        }

        protected override void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
            if (values != null && values.Any())
            {
                // Only the first stored value is used, and if no item's Value matches it the
                // selection becomes null. A null or empty list leaves the selection unchanged and
                // raises no event.
                _selectedMultiItem = MultiItems.FirstOrDefault(x => x.Value == values.First());
                RaisePropertyChanged(nameof(SelectedMultiItem));
            }
        }
    }
}
