/*
 * Base for list-style parameters. It fills MultiItems with one item per valid value of the
 * parameter, then applies the parameter's current values. The single-select or multi-select
 * subclass decides how those values mark the items.
 */
using System.Collections.ObjectModel;
using ZalvaTro.Reporting.HybridReport;

namespace ContentManager.UI.ViewModels.Reporting
{
    public abstract class ReportListParameterViewModel : ReportParameterViewModel
    {
        /// <summary>
        /// A field initializer runs before the base constructor, so this list already exists when
        /// the base constructor calls SetPossibleAndSelectedValues.
        /// </summary>
        private ObservableCollection<MultiListItem> _multiItems = new ObservableCollection<MultiListItem>();

        public ReportListParameterViewModel(IReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
            : base(reportManager, reportName, parameterInfo)
        {
        }

        public ObservableCollection<MultiListItem> MultiItems
        {
            get
            {
                return _multiItems;
            }
        }

        protected override void SetToolTipText(HybridReportParameterInfo parameterInfo)
        {
            this.ToolTipText = parameterInfo.Nullable ? null : "Selection Required";
        }

        protected override void SetPossibleAndSelectedValues(HybridReportParameterInfo parameterInfo)
        {
            ReadOnlyCollection<string> selectedValues = (ReadOnlyCollection<string>)parameterInfo.Values;
            foreach (HybridValidValue possibleVal in parameterInfo.ValidValues)
            {
                this.MultiItems.Add(new MultiListItem { DisplayValue = possibleVal.Label, Value = possibleVal.Value });
            }
            // Values are applied only after every option has been added, because subclasses find
            // the selected items by matching each item's Value.
            this.UpdateValueFromParameterValues(selectedValues);
        }
    }
}
