/*
 * Common base for report parameter view models. The constructor copies the parameter's prompt and
 * name, then calls the virtual tooltip and value hooks so each subclass can build its own state.
 * UpdateValueFromReportParameter later rereads the current values from the report manager and runs
 * the same value hook.
 */
using ZalvaTro.Reporting.HybridReport;
using ZalvaTro.UtilWpf.ViewModels;
using System.Collections.ObjectModel;

namespace ContentManager.UI.ViewModels.Reporting
{
    public abstract class ReportParameterViewModel : MvvmViewModelBase
    {
        public ReportParameterViewModel(IReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
        {
            // These assignments must come before the hook calls, because the hooks run inside this
            // constructor, before any subclass constructor body has run.
            this.ReportManager = reportManager;
            this.ReportName = reportName;
            this.Prompt = parameterInfo.Prompt;
            this.Name = parameterInfo.Name;

            this.SetToolTipText(parameterInfo);
            this.SetPossibleAndSelectedValues(parameterInfo);
        }

        public string Prompt { get; private set; }
        public string ToolTipText { get; protected set; }
        public string Name { get; private set; }
        public bool IsVisible { get; set; }

        protected IReportManager ReportManager { get; private set; }
        protected string ReportName { get; private set; }

        public void UpdateValueFromReportParameter()
        {
            // The values are looked up by report name and parameter name.
            ReadOnlyCollection<string> values = ReportManager.GetReportParameterInfoValue(this.ReportName, this.Name);
            this.UpdateValueFromParameterValues(values);
        }

        protected virtual void SetToolTipText(HybridReportParameterInfo parameterInfo)
        {
        }

        protected virtual void SetPossibleAndSelectedValues(HybridReportParameterInfo parameterInfo)
        {
            // By default this only applies the current values; list subclasses override it to
            // build their options first.
            this.UpdateValueFromParameterValues((ReadOnlyCollection<string>)parameterInfo.Values);
        }

        protected virtual void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
        }
    }
}
