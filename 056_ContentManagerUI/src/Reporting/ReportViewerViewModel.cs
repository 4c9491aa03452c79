/*
 * Builds the parameter panel for one report. LoadParametersAsync turns the report's prompted,
 * visible parameters into typed parameter view models and skips the company parameter when a
 * company is given. When both variable name and value parameters exist, it loads the available
 * variable names once and rebuilds the variables filter from their current text.
 * ApplyVariablesFilter later writes the filter rows back into those two string parameters.
 * UpdateMiscProperties recomputes panel visibility and the generate flag after each load or clear.
 */
using ContentManager.UI.ViewModels.Variables;
using ZalvaTro.Reporting;
using ZalvaTro.Reporting.HybridReport.Enums;
using GalaSoft.MvvmLight;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ContentManager.UI.Reporting
{
    public class ReportViewerViewModel : ViewModelBase
    {
        /// <summary>
        /// During a load these names match case-insensitively, but ApplyVariablesFilter and
        /// LoadVariablesFilters look them up with exact, case-sensitive equality.
        /// </summary>
        private const string CompanyParameter = "ZalvaTro_CompanyName";
        private const string VariableNamesParameter = "ZalvaTro_VariableNames";
        private const string VariableValuesParameter = "ZalvaTro_VariableValues";
        private const string GenerateOnInitParameter = "ZalvaTro_GenerateOnInitialize";

        private bool _areContentFiltersVisible;
        private bool _isVariablesFilterVisible;
        private bool _reportHasVariablesFilters;
        private bool _canGenerateReport;

        /// <summary>
        /// Kept across loads, so variable names are fetched at most once per instance, even when
        /// another report is loaded later.
        /// </summary>
        private bool _variablesNamesAreLoaded;

        private readonly ObservableCollection<ReportParameterViewModel> _parameters =
            new ObservableCollection<ReportParameterViewModel>();

        public ReportViewerViewModel()
        {
            VariablesFilterCriteriaViewModel = new VariablesFilterViewModel();
        }

        public ObservableCollection<ReportParameterViewModel> Parameters
        {
            get { return _parameters; }
        }

        public VariablesFilterViewModel VariablesFilterCriteriaViewModel { get; private set; }
        public bool ReportHasGenerateOnInitializeParameter { get; private set; }

        public bool CanGenerateReport
        {
            get
            {
                return _canGenerateReport;
            }
            set
            {
                if (_canGenerateReport != value)
                {
                    _canGenerateReport = value;
                    RaisePropertyChanged(nameof(CanGenerateReport));
                }
            }
        }

        public bool AreContentFiltersVisible
        {
            get { return _areContentFiltersVisible; }
            set
            {
                if (_areContentFiltersVisible != value)
                {
                    _areContentFiltersVisible = value;
                    RaisePropertyChanged(nameof(AreContentFiltersVisible));
                }
            }
        }

        public bool IsVariablesFilterVisible
        {
            get { return _isVariablesFilterVisible; }
            set
            {
                if (_isVariablesFilterVisible != value)
                {
                    _isVariablesFilterVisible = value;
                    RaisePropertyChanged(nameof(IsVariablesFilterVisible));
                }
            }
        }

        public async Task LoadParametersAsync(WinFormsReportManager reportManager, string reportName, string companyName, CancellationToken cancelToken)
        {
            // Earlier parameters and the variables flag are reset first, so the result reflects
            // only the named report.
            _parameters.Clear();
            _reportHasVariablesFilters = false;

            bool hasVariableNamesParam = false;
            bool hasVariableValuesParam = false;
            bool reportHasGenerateOnInitializeParameter = false;

            foreach (var paramInfo in reportManager.ReportInfoCollection[reportName].HybridReportParameterInfoCollection)
            {
                // The generate-on-initialize check runs for every parameter before the prompt
                // filter, so it is recorded even when that parameter is hidden or not prompted.
                bool paramInfoIsGenerateOnInitParameter = string.Equals(paramInfo.Name, GenerateOnInitParameter, StringComparison.InvariantCultureIgnoreCase);
                reportHasGenerateOnInitializeParameter = reportHasGenerateOnInitializeParameter || paramInfoIsGenerateOnInitParameter;

                // Only parameters that prompt the user, are visible and have non-blank prompt text
                // get a view model.
                if (paramInfo.PromptUser && paramInfo.Visible
                    && string.IsNullOrWhiteSpace(paramInfo.Prompt) == false)
                {
                    // The company parameter is skipped only when a company name is supplied. With
                    // a null or empty name it is shown like any other parameter.
                    if (string.IsNullOrEmpty(companyName) == false && string.Equals(paramInfo.Name, CompanyParameter, StringComparison.InvariantCultureIgnoreCase))
                    {
                        //We don't want the user to see the company name param, it's used behind the scenes.
                        continue;
                    }

                    bool isVariablesNamesParameter = string.Equals(paramInfo.Name, VariableNamesParameter, StringComparison.InvariantCultureIgnoreCase);
                    bool isVariablesValuesParameter = string.Equals(paramInfo.Name, VariableValuesParameter, StringComparison.InvariantCultureIgnoreCase);

                    // The two variable parameters still get view models so their text can be read
                    // and written, but they are marked not visible. The variables filter edits
                    // them instead.
                    bool visible = isVariablesNamesParameter == false && isVariablesValuesParameter == false;

                    ReportParameterViewModel paramVm = ParameterViewModelForParamInfo(reportManager, reportName, paramInfo, visible);
                    _parameters.Add(paramVm);

                    hasVariableNamesParam = hasVariableNamesParam || isVariablesNamesParameter;
                    hasVariableValuesParam = hasVariableValuesParam || isVariablesValuesParameter;
                }


            }

            ReportHasGenerateOnInitializeParameter = reportHasGenerateOnInitializeParameter;

            // Both variable parameters must be present. One of them alone does not enable the
            // filter.
            _reportHasVariablesFilters = hasVariableNamesParam && hasVariableValuesParam;
            if (_reportHasVariablesFilters)
            {
                // Awaited before the filter rows are rebuilt and before UpdateMiscProperties, so
                // the variable names are loaded by the time visibility is computed.
                await GetAvailableReportingVariablesAsync(reportManager, cancelToken);
                LoadVariablesFilters();
            }

            UpdateMiscProperties();
        }
        /// <summary>
        /// Emptying the list turns off both filter panels and CanGenerateReport.
        /// _reportHasVariablesFilters keeps its value until the next load.
        /// </summary>
        public void ClearParameters()
        {
            _parameters.Clear();
            UpdateMiscProperties();
        }
        public void UpdateParameterControlValues()
        {
            // Each parameter view model refreshes itself from the report, in collection order.
            foreach (ReportParameterViewModel paramVm in _parameters)
            {
                paramVm.UpdateValueFromReportParameter();
            }
        }
        public void ApplyVariablesFilter()
        {
            if (_reportHasVariablesFilters)
            {
                // Both lookups need an exact name match and the string view model type. If either
                // is missing, nothing is written.
                var variablesValueParam = _parameters.FirstOrDefault(x => x.Name == VariableValuesParameter) as ReportStringParameterViewModel;
                var variablesNamesParam = _parameters.FirstOrDefault(x => x.Name == VariableNamesParameter) as ReportStringParameterViewModel;

                string variableNamesString = null;
                string variableValuesString = null;
                // With no filter rows both strings stay null, which clears the two parameters. For
                // example, rows (Region, West) and (Tier, 2) give the names "Region,Tier" and the
                // values "West,2".
                if (VariablesFilterCriteriaViewModel.FilterItems.Any())
                {
                    var filterCollection = VariablesFilterCriteriaViewModel.FilterItems;
                    variableNamesString = string.Join(",", filterCollection.Select(x => x.FilterName));
                    variableValuesString = string.Join(",", filterCollection.Select(x => x.FilterValue));
                }

                if (variablesValueParam != null && variablesNamesParam != null)
                {
                    // Going through StringValue, rather than the field, passes each new list to
                    // the report manager.
                    variablesNamesParam.StringValue = variableNamesString;
                    variablesValueParam.StringValue = variableValuesString;
                }
            }
        }
        private void LoadVariablesFilters()
        {
            // Rows from an earlier report are cleared first, even when nothing new is added.
            VariablesFilterCriteriaViewModel.ClearFilters();

            var variablesValueParam = _parameters.FirstOrDefault(x => x.Name == VariableValuesParameter) as ReportStringParameterViewModel;
            var variablesNamesParam = _parameters.FirstOrDefault(x => x.Name == VariableNamesParameter) as ReportStringParameterViewModel;

            // Rows are rebuilt only when the names text is non-blank. A null values text is
            // treated as empty.
            if (variablesValueParam != null && variablesNamesParam != null && string.IsNullOrWhiteSpace(variablesNamesParam.StringValue) == false)
            {
                char[] delimiterCharacters = { ',' };
                var namesArray = variablesNamesParam.StringValue.Split(delimiterCharacters);
                var valuesArray = (variablesValueParam.StringValue ?? string.Empty).Split(delimiterCharacters);

                // Pairs are matched by position, and extra entries on the longer side are dropped.
                // For example, names "A,B,C" and values "1,2" give A=1 and B=2. An empty values
                // text splits into one empty entry, so the first name gets an empty value.
                int arrayLength = Math.Min(namesArray.Length, valuesArray.Length);
                for (int i = 0; i < arrayLength; i++)
                {
                    VariablesFilterCriteriaViewModel.AddFilterItem(namesArray[i], valuesArray[i]);
                }
            }
        }

        private async Task GetAvailableReportingVariablesAsync(WinFormsReportManager reportManager, CancellationToken cancelToken)
        {
            if (_variablesNamesAreLoaded == false)
            {
                // If this await throws or is cancelled, the flag stays false and the next load
                // tries again.
                var variableNames = await reportManager.GetAvailableReportingVariablesAsync(cancelToken);
                VariablesFilterCriteriaViewModel.LoadVariableNames(variableNames);
                _variablesNamesAreLoaded = true;
            }
        }

        private ReportParameterViewModel ParameterViewModelForParamInfo(WinFormsReportManager reportManager, string reportName, ZalvaTro.Reporting.HybridReport.HybridReportParameterInfo parameterInfo, bool isVisible)
        {
            ReportParameterViewModel retVal;
            // Boolean and DateTime types get their own view models. Any other type gets a
            // single-choice list when valid values exist, otherwise a string parameter. This
            // method never creates a multi-select list.
            switch (parameterInfo.DataType)
            {
                case ParameterDataType.Boolean:
                    retVal = new ReportBoolParameterViewModel(reportManager, reportName, parameterInfo);
                    break;
                case ParameterDataType.DateTime:
                    retVal = new ReportDateParameterViewModel(reportManager,
                                                              reportName,
                                                              parameterInfo);
                    break;
                default:

                    if (parameterInfo.ValidValues != null)
                    {
                        retVal = new ReportSingleListParameterViewModel(reportManager, reportName, parameterInfo);
                    }
                    else
                    {
                        retVal = new ReportStringParameterViewModel(reportManager, reportName, parameterInfo);
                    }
                    break;
            }
            // Visibility is set after construction, so the constructors run with their default
            // IsVisible.
            retVal.IsVisible = isVisible;
            return retVal;
        }




        private void UpdateMiscProperties()
        {
            // Content filters and the generate flag depend only on whether any parameter was
            // added, counting the hidden variable parameters. The variables filter also needs both
            // variable parameters and names loaded into the filter.
            AreContentFiltersVisible = _parameters.Any();
            IsVariablesFilterVisible = AreContentFiltersVisible && _reportHasVariablesFilters && VariablesFilterCriteriaViewModel.HasVariables;
            CanGenerateReport = _parameters.Any();
        }
    }
}
