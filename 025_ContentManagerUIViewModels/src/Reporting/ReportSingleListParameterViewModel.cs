/*
 * Lets exactly one option of a list parameter be chosen. Setting SelectedMultiItem sends that
 * item's Value, or null, to the report manager. A reload picks the first item whose Value equals
 * the first given string.
 */
using System.Collections.ObjectModel;
using System.Linq;
using ZalvaTro.Reporting.HybridReport;

namespace ContentManager.UI.ViewModels.Reporting
{
    public class ReportSingleListParameterViewModel : ReportListParameterViewModel
    {
        private MultiListItem _selectedMultiItem;

        public ReportSingleListParameterViewModel(IReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
            : base(reportManager, reportName, parameterInfo)
        {
        }

        public MultiListItem SelectedMultiItem
        {
            get
            {
                return _selectedMultiItem;
            }
            set
            {
                // The change test uses MultiListItem.Equals, so an item with the same Value and
                // DisplayValue counts as unchanged. Going from an item to null counts as a change
                // and sends null, while null to null does nothing.
                if ((_selectedMultiItem == null && value != null) || (_selectedMultiItem != null && !_selectedMultiItem.Equals(value)))
                {
                    _selectedMultiItem = value;
                    string cmValue = null;
                    if (value != null && value.Value != null)
                    {
                        cmValue = value.Value.ToString();
                    }
                    this.ReportManager.UpdateReportParameter(this.ReportName, this.Name, cmValue);
                    OnPropertyChanged(nameof(SelectedMultiItem));
                }
            }
        }

        protected override void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
            if (values != null && values.Any())
            {
                // If no item matches, the selection becomes null. Null or empty values leave the
                // current selection untouched. The field is set directly, so nothing is sent back
                // to the report manager.
                _selectedMultiItem = MultiItems.FirstOrDefault(x => x.Value == values.First());
                OnPropertyChanged(nameof(SelectedMultiItem));
            }
        }
    }
}
