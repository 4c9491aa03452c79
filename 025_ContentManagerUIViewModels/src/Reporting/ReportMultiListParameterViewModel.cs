/*
 * Lets several options of a list parameter be chosen. Each IsSelected change rebuilds the full
 * array of selected values and sends it to the report manager, or sends null when nothing is
 * selected. A reload marks items by matching their Value against the given strings.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using ZalvaTro.Reporting.HybridReport;

namespace ContentManager.UI.ViewModels.Reporting
{
    public class ReportMultiListParameterViewModel : ReportListParameterViewModel
    {
        public ReportMultiListParameterViewModel(IReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
            : base(reportManager, reportName, parameterInfo)
        {
            // The subscriptions come after the base constructor has already applied the initial
            // values, so that first selection is not sent back to the report manager.
            foreach (MultiListItem mli in MultiItems)
            {
                mli.PropertyChanged += multiItem_PropertyChanged;
            }
        }

        private void multiItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == MultiListItem.IsSelectedPropertyName)
            {
                string[] values = null;

                // the dataproviders do not like an empty big string, so make it null for that scenario (also means no need to keep a SelectedItems property since we have flagged them as selected in the MultiListItems).
                var selectedItems = MultiItems.Where(x => x.IsSelected);
                if (selectedItems.Any())
                {
                    // The selection is queried once for the count and again in the loop; nothing
                    // changes it in between. For example, three items with the first and third
                    // selected give a two-entry array of their Values, in list order.
                    values = new string[selectedItems.Count()];

                    int i = 0;
                    foreach (MultiListItem v in selectedItems)
                    {
                        values[i++] = v.Value.ToString();
                    }
                }

                this.ReportManager.UpdateReportParameter(this.ReportName, this.Name, values);
            }
        }

        protected override void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
            if (values != null && values.Any())
            {
                foreach (MultiListItem possibleVal in MultiItems)
                {
                    // Every item is set, so items absent from values are deselected, and each
                    // raised IsSelected change runs the handler above. Null or empty values change
                    // nothing and keep the previous selection.
                    possibleVal.IsSelected = values.Any(x => x == possibleVal.Value);
                }
            }
        }
    }
}
