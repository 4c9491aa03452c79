/*
 * Base view model for one report parameter. It copies the prompt and name from the parameter info,
 * then hands the info to two virtual hooks that subclasses override to set the tooltip and the
 * possible and selected values. Later, UpdateValueFromReportParameter reads the current values
 * back from the report manager through the same update hook.
 */
namespace ContentManager.UI.Reporting
{
    using System.Collections.ObjectModel;
    using ZalvaTro.Reporting;
    using ZalvaTro.Reporting.HybridReport;
    using GalaSoft.MvvmLight;

    /// <summary>
    /// This class represents a report parameter.
    /// </summary>
    public abstract class ReportParameterViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Both hooks run inside this constructor, before any derived constructor body, so
        /// overrides can rely only on state the base constructor has already set.
        /// </summary>
        public ReportParameterViewModel(WinFormsReportManager reportManager, string reportName, HybridReportParameterInfo parameterInfo)
        {
            this.ReportManager = reportManager;
            this.ReportName = reportName;

            this.Prompt = parameterInfo.Prompt;
            this.Name = parameterInfo.Name;
            SetToolTipText(parameterInfo);
            SetPossibleAndSelectedValues(parameterInfo);
        }

        public string Prompt { get; private set; }

        public string ToolTipText { get; protected set; }

        public string Name { get; private set; }

        public bool IsVisible { get; set; }

        /// <summary>
        /// Looks up the values stored for this report and parameter name, then passes them to the
        /// subclass hook.
        /// </summary>
        public void UpdateValueFromReportParameter()
        {
            ReadOnlyCollection<string> values = this.ReportManager.GetReportParameterInfoValue(this.ReportName, this.Name);
            this.UpdateValueFromParameterValues(values);
        }

        protected WinFormsReportManager ReportManager { get; private set; }

        protected string ReportName { get; private set; }

        protected virtual void SetPossibleAndSelectedValues(HybridReportParameterInfo parameterInfo)
        {
            // Values must be a ReadOnlyCollection<string>, because the explicit cast throws for
            // any other collection type.
            this.UpdateValueFromParameterValues((ReadOnlyCollection<string>)parameterInfo.Values);
        }

        protected virtual void UpdateValueFromParameterValues(ReadOnlyCollection<string> values)
        {
        }

        protected virtual void SetToolTipText(HybridReportParameterInfo parameterInfo)
        {
        }
    }
}
