/*
 * Lets the user pick several list values. Each IsSelected change on an item rebuilds the full set
 * of selected values and sends it to the report manager. Values read back from the report mark the
 * matching items as selected.
 */
using ZalvaTro.Reporting;
using ZalvaTro.Reporting.HybridReport;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ContentManager.UI.Reporting
{
    public class ReportMultiListParameterViewModel : ReportListParameterViewModel
    {
        public ReportMultiListParameterViewModel(WinFormsReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
            : base(reportManager, reportName, parameterInfo)
        {
            // Handlers go only onto the items present when this constructor runs. Items added to
            // MultiItems later are not watched.
            foreach (MultiListItem mi in this.MultiItems)
            {
                mi.PropertyChanged += multiItem_PropertyChanged;
            }
        }



        private void multiItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(MultiListItem.IsSelected))
            {
                // With nothing selected the array stays null, so the report manager gets null
                // instead of an empty array. For example, items A, B and C with A and C selected
                // send [A, C] in list order.
                string[] mvalues = null;
                var selectedItems = MultiItems.Where(x => x.IsSelected);
                if (selectedItems.Any())
                {
                    mvalues = new string[selectedItems.Count()];
                    int vi = 0;
                    foreach (MultiListItem item in selectedItems)
                    {
                        mvalues[vi++] = item.Value.ToString();
                    }
                }

                ReportManager.UpdateReportParameter(ReportName, Name, mvalues);
            }
        }

        protected override void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
            // A null or empty list leaves every item's selection as it was. Otherwise each item is
            // selected exactly when its Value equals one of the stored strings.
            if (values != null && values.Any())
            {
                foreach (MultiListItem possibleVal in this.MultiItems)
                {
                    possibleVal.IsSelected = values.Any(x => x == possibleVal.Value);
                }
            }
        }
    }
}
