/*
 * Builds parameter view models for a named report and treats a pair of hidden variable-name and
 * variable-value string parameters as a variables filter, edited through VariablesFilterViewModel.
 * LoadParametersAsync clears the state, scans the parameter infos and sets flags. When both filter
 * parameters exist, it fetches the available variable names once, parses the stored filter strings
 * into filter items, and then recomputes visibility. ApplyVariablesFilter goes the other way,
 * writing the filter items back into the two parameters as comma-joined strings.
 */
using ContentManager.UI.ViewModels.Variables;
using ZalvaTro.Reporting.HybridReport;
using ZalvaTro.Reporting.HybridReport.Enums;
using ZalvaTro.UtilWpf.ViewModels;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ContentManager.UI.ViewModels.Reporting;

public class ReportViewerViewModel : MvvmViewModelBase
{
    #region Constants

    /// <summary>
    /// During loading these names are compared case-insensitively; the later lookups of the filter
    /// parameters use exact == on Name.
    /// </summary>
    private const string CompanyParameter = "ZalvaTro_CompanyName";
    private const string VariableNamesParameter = "ZalvaTro_VariableNames";
    private const string VariableValuesParameter = "ZalvaTro_VariableValues";
    private const string GenerateOnInitParameter = "ZalvaTro_GenerateOnInitialize";

    #endregion Constants

    #region Fields

    bool _areContentFiltersVisible;
    private readonly ObservableCollection<ReportParameterViewModel> _parameters =
        new ObservableCollection<ReportParameterViewModel>();
    bool _isVariablesFilterVisible;
    /// <summary>
    /// Set only when the loaded report has both the variable-names and the variable-values
    /// parameter.
    /// </summary>
    private bool _reportHasVariablesFilters;
    bool _canGenerateReport;
    /// <summary>
    /// Stays true for this view model's lifetime, so reports loaded later reuse the first fetched
    /// name list.
    /// </summary>
    bool _variablesNamesAreLoaded;

    #endregion Fields

    #region Constructors

    public ReportViewerViewModel()
    {
        VariablesFilterCriteriaViewModel = new VariablesFilterViewModel();
    }

    #endregion Constructors

    #region Properties

    public ObservableCollection<ReportParameterViewModel> Parameters => _parameters;
    public VariablesFilterViewModel VariablesFilterCriteriaViewModel { get; private set; }
    /// <summary>
    /// whether the report we just loaded has the generate-on-initialize parameter
    /// </summary>
    public bool ReportHasGenerateOnInitializeParameter { get; private set; }
    /// <summary>
    /// the criteria for generating the report is valid (only showing if visible now)
    /// </summary>
    public bool CanGenerateReport
    {
        get => _canGenerateReport;
        set => SetProperty(ref _canGenerateReport, value);
    }
    /// <summary>
    /// whether the controls for filtering the report are visible
    /// </summary>
    public bool AreContentFiltersVisible
    {
        get => _areContentFiltersVisible;
        set => SetProperty(ref _areContentFiltersVisible, value);
    }  
    /// <summary>
    /// whether the variables filter for the current report is visible
    /// </summary>
    public bool IsVariablesFilterVisible
    {
        get => _isVariablesFilterVisible;
        set => SetProperty(ref _isVariablesFilterVisible, value);
    }

    #endregion Properties

    #region Methods

    public async Task LoadParametersAsync(IReportManager reportManager, string reportName, string companyName,
        CancellationToken cancelToken)
    {
        // Parameters and the filter flag are reset first, so a report without prompts leaves
        // nothing from the previous one.
        _parameters.Clear();
        _reportHasVariablesFilters = false;
        bool hasVarNames = false;
        bool hasVarValues = false;
        bool hasGenerateOnInitialize = false;
        var reportInfo = reportManager.ReportInfoCollection[reportName];
        foreach (HybridReportParameterInfo parameterInfo in reportInfo.HybridReportParameterInfoCollection)
        {
            // Checked for every parameter, including ones that are hidden or not prompted.
            var isGenerateOnInitialize =
                string.Equals(parameterInfo.Name, GenerateOnInitParameter, System.StringComparison.InvariantCultureIgnoreCase);
            hasGenerateOnInitialize |= isGenerateOnInitialize;
            // A view model is created only for parameters that prompt the user, are visible and
            // have a non-blank prompt.
            if (parameterInfo.PromptUser && parameterInfo.Visible && !string.IsNullOrWhiteSpace(parameterInfo.Prompt))
            {
                // The company parameter is skipped only when a company name is supplied; with a
                // null or empty name it is shown like any other.
                if (string.IsNullOrEmpty(companyName) ||
                    !string.Equals(parameterInfo.Name, CompanyParameter, System.StringComparison.InvariantCultureIgnoreCase))
                {

                    var isVarnames =
                        string.Equals(parameterInfo.Name, VariableNamesParameter, System.StringComparison.InvariantCultureIgnoreCase);
                    var isVarValues =
                        string.Equals(parameterInfo.Name, VariableValuesParameter, System.StringComparison.InvariantCultureIgnoreCase);
                    // The variable name and value parameters are still added, but hidden, because
                    // they carry the filter strings.
                    var isViewerControlVisible = !isVarnames && !isVarValues;
                    ReportParameterViewModel viewModel =
                        ParameterViewModelForParamInfo(reportManager, reportName, parameterInfo, isViewerControlVisible);
                    _parameters.Add(viewModel);
                    hasVarNames |= isVarnames;
                    hasVarValues |= isVarValues;
                }
            }
        }
        ReportHasGenerateOnInitializeParameter = hasGenerateOnInitialize;
        // Both parameters must be present; either one alone does not enable the filter.
        _reportHasVariablesFilters = hasVarNames && hasVarValues;
        if (_reportHasVariablesFilters)
        {
            // The variable names are fetched before the filter items are rebuilt from the stored
            // strings.
            await GetAvailableReportingVariablesAsync(reportManager, cancelToken);
            LoadVariablesFilters();
        }
        // Runs on every path, so the visibility flags always match the new parameter list.
        UpdateMiscProperties();
    }
    public void ClearParameters()
    {
        _parameters.Clear();
        UpdateMiscProperties();
    }

    public void UpdateParameterControlValues()
    {
        foreach (ReportParameterViewModel parameter in _parameters)
            parameter.UpdateValueFromReportParameter();
    }

    public void ApplyVariablesFilter()
    {
        // Does nothing for reports without the variable-name and variable-value pair.
        if (_reportHasVariablesFilters) // string values
        {
            ReportStringParameterViewModel VariableNames = _parameters
                .FirstOrDefault(x => x.Name == VariableNamesParameter) as ReportStringParameterViewModel;
            ReportStringParameterViewModel VariableValues = _parameters
                .FirstOrDefault(x => x.Name == VariableValuesParameter) as ReportStringParameterViewModel;
            string varNames = null;
            string varValues = null;
            // Example: items (A,1) and (B,2) give "A,B" and "1,2". An empty filter leaves both
            // null, which clears the two strings.
            if (VariablesFilterCriteriaViewModel.FilterItems.Any())
            {
                var allVars = VariablesFilterCriteriaViewModel.FilterItems;
                varNames = string.Join(",", allVars.Select(x => x.FilterName).ToArray());
                varValues = string.Join(",", allVars.Select(x => x.FilterValue).ToArray());
            }
            // The strings are written only when both parameters were found as string parameter
            // view models.
            if (VariableNames != null && VariableValues != null)
            {
                VariableNames.StringValue = varNames;
                VariableValues.StringValue = varValues;
            }
        }
    }

    private void LoadVariablesFilters()
    {
        var allVariable = VariablesFilterCriteriaViewModel.FilterItems;
        // Existing filter items are cleared before the stored strings are parsed.
        VariablesFilterCriteriaViewModel.ClearFilters();
        //Load our variables count
        ReportStringParameterViewModel VariableNames = _parameters
            .FirstOrDefault(x => x.Name == VariableNamesParameter) as ReportStringParameterViewModel;
        ReportStringParameterViewModel VariableValues = _parameters
            .FirstOrDefault(x => x.Name == VariableValuesParameter) as ReportStringParameterViewModel;
        // Only the names string is checked; a null values string reads as empty.
        if (VariableNames != null && VariableValues != null && !string.IsNullOrWhiteSpace(VariableNames.StringValue))
        {
            char[] splitter = { ',' };
            string[] names = VariableNames.StringValue.Split(splitter);
            // A null values string becomes empty. Example: names "A,B" with null values split to
            // ["A","B"] and [""], giving one item, A, with an empty value.
            string[] values = (VariableValues.StringValue ?? string.Empty).Split(splitter);

            // Pairs are taken up to the shorter list. Example: names "A,B,C" with values "1,2"
            // give A=1 and B=2, and C is dropped.
            for (int i = System.Math.Min(names.Length, values.Length), ndx = 0; ndx < i; ndx++)
                VariablesFilterCriteriaViewModel.AddFilterItem(names[ndx], values[ndx]);
        }
    }
    /// <summary>
    /// Populate the ui with variables names available to add to report filter, but only once because it involves a query.
    /// </summary>
    /// <param name="reportManager"></param>
    /// <param name="cancelToken"></param>
    /// <returns></returns>
    private async Task GetAvailableReportingVariablesAsync(IReportManager reportManager, CancellationToken cancelToken)
    {
        if (!_variablesNamesAreLoaded) // get em once
        {
            var variableNames = await reportManager.GetAvailableReportingVariablesAsync(cancelToken);
            VariablesFilterCriteriaViewModel.LoadVariableNames(variableNames);
            _variablesNamesAreLoaded = true;
        }
    }

    private ReportParameterViewModel ParameterViewModelForParamInfo(IReportManager reportManager, string reportName,
        HybridReportParameterInfo parameterInfo, bool isVisible)
    {
        ReportParameterViewModel result = null;
        // Boolean and DateTime get their own editors; any other type gets a list editor when
        // ValidValues is non-null, otherwise a free string editor.
        switch (parameterInfo.DataType)
        {
            case ParameterDataType.Boolean:
                result = new ReportBoolParameterViewModel(reportManager, reportName, parameterInfo);
                break;
            case ParameterDataType.DateTime:
                result = new ReportDateParameterViewModel(reportManager, reportName, parameterInfo);
                break;
            default:
                if (parameterInfo.ValidValues != null)
                    result = new ReportSingleListParameterViewModel(reportManager, reportName, parameterInfo);
                else
                    result = new ReportStringParameterViewModel(reportManager, reportName, parameterInfo);
                break;
        }

        // Visibility is applied after construction, whatever the type.
        result.IsVisible = isVisible;
        return result;
    }

    private void UpdateMiscProperties()
    {
        // The filter controls show as soon as any parameter view model exists, including hidden
        // ones.
        AreContentFiltersVisible = _parameters.Any();
        // Also requires the report's filter pair and that the filter view model reports variables.
        IsVariablesFilterVisible = AreContentFiltersVisible && _reportHasVariablesFilters && VariablesFilterCriteriaViewModel.HasVariables;
        CanGenerateReport = _parameters.Any(); //asssume user has something to filter on
    }

    #endregion Methods
}
