/*
 * Hosts a WinForms report viewer in a WPF dialog. When the report list loads, it builds a
 * WinFormsReportManager and lists that manager's reports. Selecting a report loads its
 * configuration and parameter controls, and Generate or the viewer's refresh fetches data, loads
 * it and refreshes the viewer. Each step posts a progress message that hides the viewer and locks
 * the parameter panel until the message is cleared. Load and generate share one current
 * CancellationTokenSource: a new load or generate cancels the previous one, and the Cancel button
 * cancels it. UI helpers re-post themselves to the dispatcher when called off the UI thread.
 */
using System.Windows.Controls;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Reporting;
using ZalvaTro.Reporting;
using ZalvaTro.Reporting.HybridReport;
using ZalvaTro.UtilWpf;
using ZALVATRO.UtilWebApiClient;
using Microsoft.Reporting.WinForms;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using static Logging;
using Signage;

namespace ContentManager.UI.Wpf.Reporting;

public partial class ReportViewerDialog : Window
{
    /// <summary>
    /// Null until PopulateReportListAsync runs on the list's Loaded event; the load, generate and
    /// refresh paths use it without a null check.
    /// </summary>
    private WinFormsReportManager _reportManager;
    private readonly IDataLookupHelper _dataProvider;
    private readonly SftpConnectionProperties _zalvatroServicesConnection;
    private readonly string _companyName;
    private string[] reports = Array.Empty<string>();
    private readonly object _messageLock = new();
    private bool _reportViewerControlLoaded; // Report viewer throws FormCannotBeEmbedded when collapsed before getting loaded. Track load state so collapsing doesn't throw exceptions.
    /// <summary>
    /// Source of the operation now running: replaced by each new operation, nulled when that
    /// operation ends or is cancelled, and read by ShowProgressMessage to decide whether Cancel is
    /// shown.
    /// </summary>
    private CancellationTokenSource _currentCancellationSource;
    /// <summary>
    /// True between the viewer's RenderingBegin and RenderingComplete; the token does not stop
    /// rendering, so a cancel during it resets the viewer instead.
    /// </summary>
    private bool _isRendering;
    private ReportViewerViewModel _viewModel;
    private readonly IHttpClientFactory _httpClientFactory;

    public ReportViewerDialog(IDataLookupHelper dataProvider, IHttpClientFactory httpClientFactory)
    {
        _dataProvider = dataProvider;
        _zalvatroServicesConnection = dataProvider.Settings.ReportingConnectionProperties;
        // With no reporting connection the call is skipped and _companyName stays null; the value
        // is later passed to the view model's parameter loader.
        _zalvatroServicesConnection?.GetDomainAndUser(out _companyName, out _);
        _viewModel = new ReportViewerViewModel();
        _httpClientFactory = httpClientFactory;
        DataContext = _viewModel;

        InitializeComponent();
        // Handlers are attached after InitializeComponent because the named controls exist only
        // from then on.
        ReportList.Loaded += ReportList_Loaded;
        ReportList.SelectionChanged += ReportList_SelectionChanged;
        CancelButton.Click += CancelButton_Click;
        GenerateReportButton.Click += GenerateReportButton_Click;
        ReportViewerControl.Load += ReportViewerControl_Load;
        ReportViewerControl.Drillthrough += ReportViewerControl_Drillthrough;
        ReportViewerControl.LocalReport.SubreportProcessing += LocalReport_SubreportProcessing;
        ReportViewerControl.RenderingBegin += ReportViewerControl_RenderingBegin;
        ReportViewerControl.RenderingComplete += ReportViewerControl_RenderingComplete;
        ReportViewerControl.Hyperlink += ReportViewerControl_Hyperlink;
        ReportViewerControl.ReportRefresh += ReportViewerControl_ReportRefresh;
        ReportViewerControl.SubmittingParameterValues += ReportViewerControl_SubmittingParameterValues;
        ReportViewerControl.ReportError += ReportViewerControl_ReportError;
    }

    private void ReportViewerControl_SubmittingParameterValues(object sender, ReportParametersEventArgs e) => ShowProgressMessage("Submitting Parameter Values...");
    private async void ReportViewerControl_ReportRefresh(object sender, CancelEventArgs e)
    {
        e.Cancel = true; // Cancel this event. We are going to handle reloading the report ourselves.
        // Reruns the whole generate pipeline for the report the manager has active, instead of
        // letting the viewer refresh on its own.
        await GenerateReportAsync(_reportManager.ActiveReportName);
    }
    /// <summary>
    /// Hyperlink, subreport and drillthrough events are answered with an ApplicationException,
    /// which ShowErrorMessage displays without unwrapping.
    /// </summary>
    private void ReportViewerControl_Hyperlink(object sender, HyperlinkEventArgs e) => ShowErrorMessage(new ApplicationException(@"Hyperlinks in reports are not yet supported."));
    private void ReportViewerControl_ReportError(object sender, ReportErrorEventArgs e) => ShowErrorMessage(e.Exception);
    /// <summary>
    /// Ends the state set in RenderingBegin and shows the viewer again; any progress message hides
    /// it.
    /// </summary>
    private void ReportViewerControl_RenderingComplete(object sender, RenderingCompleteEventArgs e)
    {
        _isRendering = false;
        ClearProgressMessage();
        ReportViewerFormsHost.Visibility = Visibility.Visible;
    }
    private void ReportViewerControl_RenderingBegin(object sender, CancelEventArgs e)
    {
        _isRendering = true;
        ShowProgressMessage("Rendering...");
    }
    private void LocalReport_SubreportProcessing(object sender, SubreportProcessingEventArgs e) => ShowErrorMessage(new ApplicationException(@"Sub-reports are not yet supported."));
    private void ReportViewerControl_Drillthrough(object sender, DrillthroughEventArgs e) => ShowErrorMessage(new ApplicationException(@"Drillthrough reports are not yet supported."));

    private void CancelButton_Click(object sender, RoutedEventArgs e) => CancelAllOperations();
    private async void GenerateReportButton_Click(object sender, RoutedEventArgs e)
    {
        if (ReportList.SelectedItem is null) { return; }
        // Tag holds the full report name set in DrawReportList, while Content holds only the
        // display name.
        var selectedReport = ((FrameworkElement)ReportList.SelectedItem).Tag.ToString();
        await GenerateReportAsync(selectedReport!);
    }
    private async void ReportList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Deselection resets the viewer and clears parameter values instead of loading a report.
        if (ReportList.SelectedItem is null || ReportList.SelectedIndex == -1) { ResetReport(true); return; }
        var selectedReport = ((FrameworkElement)ReportList.SelectedItem).Tag.ToString();
        await LoadReportConfigurationAsync(selectedReport!);
    }
    private async void ReportList_Loaded(object sender, RoutedEventArgs e) => await PopulateReportListAsync();
    private void ReportViewerControl_Load(object sender, EventArgs e) => _reportViewerControlLoaded = true;
    /// <summary>
    /// Cancels pending work first so cancel callbacks run while the viewer still exists, then
    /// releases the manager and the WinForms hosting.
    /// </summary>
    private void ReportViewerDialog_Closed(object sender, EventArgs e)
    {
        CancelAllOperations();
        _currentCancellationSource?.Dispose();

        // Dispose unmanaged resources.
        _reportManager?.Dispose();
        ReportViewerControl.Dispose();
        if (ReportViewerFormsHost?.Child is not null) { ReportViewerFormsHost.Child.Dispose(); }
        ReportViewerFormsHost?.Dispose();
    }
    public void ShowFromWinForms(System.Windows.Forms.Control control) => Presentation.ShowDialogFromWinForms(this, control, false);
    /// <summary>
    /// Used by the Cancel button and on close; progress is cleared first so the cursor and
    /// parameter panel are restored even if no operation reacts.
    /// </summary>
    private void CancelAllOperations()
    {
        ClearProgressMessage();

        // Cancel any pending async operations.
        _currentCancellationSource?.Cancel();

        // If we are currently rendering, we only know how to reset the report.
        if (_isRendering) { ResetReport(false); }
    }

    private void DrawReportList()
    {
        // Re-posts itself to the UI thread when called from elsewhere; the list is rebuilt from
        // scratch on each call.
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(DrawReportList); return; }
        ReportList.Items.Clear();
        ReportList.SelectedItem = null;
        if (_reportManager.ReportInfoCollection.Count > 0)
        {
            foreach (var reportInfo in _reportManager.ReportInfoCollection)
            {
                // Shows the name without its extension, so "Sales.rdlc" becomes "Sales", and keeps
                // the full name in Tag for loading.
                ReportList.Items.Add(new System.Windows.Controls.ListBoxItem() { Content = Path.GetFileNameWithoutExtension(reportInfo.Name), Tag = reportInfo.Name });
            }
        }
    }
    /// <summary>
    /// Evaluates parameters, fetches data, loads it and redraws the parameter controls in that
    /// order, then refreshes the viewer, checking the token after the awaited steps; a cancel ends
    /// it quietly, while other errors are logged and shown.
    /// </summary>
    private async Task GenerateReportAsync(string selectedReport)
    {
        try
        {
            ClearAllMessages();
            var cancelSource = new CancellationTokenSource();
            var cancelToken = cancelSource.Token;
            // The previous source is cancelled before the field is replaced, so its callback's
            // ClearCancellationSource disposes and nulls the old source rather than this one.
            _currentCancellationSource?.Cancel();
            _currentCancellationSource = cancelSource;
            // On cancel the source is dropped, the viewer is hidden and messages are cleared; the
            // callbacks run synchronously on whichever thread calls Cancel.
            cancelToken.Register(() => { ClearCancellationSource(); HideReport(); ClearAllMessages(); });
            try
            {
                // Evaluate criteria expressions.
                _viewModel.ApplyVariablesFilter();

                ShowProgressMessage("Updating Parameters...");
                _reportManager.SetActiveReportParameters(); // Open all parameters before report processing in case variables are used.
                _viewModel.UpdateParameterControlValues();
                cancelToken.ThrowIfCancellationRequested();

                ShowProgressMessage("Retrieving Data From Server...");
                // The data fetch follows parameter setup, and dynamic parameter values are
                // evaluated only after the fetch returns.
                await _reportManager.GetReportDataAsync(selectedReport, cancelToken);
                cancelToken.ThrowIfCancellationRequested();

                ShowProgressMessage("Validating Dynamic Parameter Values...");
                _reportManager.EvaluateReportAvailableParameterValues(selectedReport);

                ShowProgressMessage("Loading Data Into Report...");
                _reportManager.LoadActiveReportData();

                ShowProgressMessage("Regenerating Parameter Controls...");
                // Errors here are shown by DrawParameterControlsAsync itself and do not stop the
                // refresh below; only cancellation does.
                await DrawParameterControlsAsync(selectedReport, cancelToken);
                cancelToken.ThrowIfCancellationRequested();

                // Starts rendering; RenderingBegin and RenderingComplete then drive the progress
                // text and viewer visibility.
                RefreshReport();
            }
            catch (OperationCanceledException) { }
            finally { ReleaseCancellationSource(cancelSource); }
        }
        catch (Exception ex) { Logger.Error("Generate Report Button", ex); ShowErrorMessage(ex); }
    }

    /// <summary>
    /// Called from LoadReportConfigurationAsync: it reloads the active report, sets its parameters
    /// and redraws their controls under its own source. OperationCanceledException is rethrown so
    /// the caller's catch ends the load and skips auto-generation.
    /// </summary>
    private async Task InitializeReportAsync(string selectedReport)
    {
        try
        {
            ClearAllMessages();
            ResetReport(true);
            var cancelSource = new CancellationTokenSource();
            var cancelToken = cancelSource.Token;
            // Replaces the current source without cancelling it, so during this call Cancel
            // targets this inner source; on completion ReleaseCancellationSource leaves the field
            // null, and the caller reads that null.
            _currentCancellationSource = cancelSource;
            // Its cancel callback resets the viewer control directly, without hiding the host or
            // clearing parameters.
            cancelToken.Register(() => { ClearCancellationSource(); ReportViewerControl.Reset(); ClearAllMessages(); });
            try
            {
                ShowProgressMessage("Processing Report Configuration...");
                await _reportManager.LoadActiveReportAsync(selectedReport, cancelToken);
                cancelToken.ThrowIfCancellationRequested();

                ShowProgressMessage("Updating Parameters...");
                _reportManager.SetActiveReportParameters();
                _viewModel.UpdateParameterControlValues();
                cancelToken.ThrowIfCancellationRequested();

                ShowProgressMessage("Regenerating Parameter Controls...");
                await DrawParameterControlsAsync(selectedReport, cancelToken);
                cancelToken.ThrowIfCancellationRequested();

                ClearProgressMessage();
            }
            finally { ReleaseCancellationSource(cancelSource); }
        }
        catch (OperationCanceledException) { throw; }
        catch (Exception ex) { Logger.Error("Initialize report", ex); ShowErrorMessage(ex); }
    }
    /// <summary>
    /// Used by cancel callbacks: disposes and nulls whatever source is current when the callback
    /// runs.
    /// </summary>
    private void ClearCancellationSource()
    {
        if (_currentCancellationSource is not null)
        {
            _currentCancellationSource.Dispose();
            _currentCancellationSource = null;
        }
    }
    /// <summary>
    /// Ends an operation's own source: it stops being the current one only if no newer operation
    /// has replaced it.
    /// </summary>
    private void ReleaseCancellationSource(CancellationTokenSource source)
    {
        if (_currentCancellationSource == source)
        {
            _currentCancellationSource = null;
        }
        // Disposes even when a newer operation has taken over; a source that a cancel callback
        // already disposed is disposed again, which CancellationTokenSource allows.
        source.Dispose();
    }
    /// <summary>
    /// Loads the selected report's configuration, then initializes it, and generates it at once
    /// when the view model reports a generate-on-initialize parameter.
    /// </summary>
    private async Task LoadReportConfigurationAsync(string reportName)
    {
        try
        {
            ClearAllMessages();
            ResetReport(true);
            var cancelSource = new CancellationTokenSource();
            var cancelToken = cancelSource.Token;
            // Cancels whatever was running before installing this source, in the same order as
            // GenerateReportAsync.
            _currentCancellationSource?.Cancel();
            _currentCancellationSource = cancelSource;
            cancelToken.Register(() => { ClearCancellationSource(); ResetReport(true); ClearAllMessages(); });
            try
            {
                ShowProgressMessage("Loading Report Configuration...");
                await _reportManager.LoadActiveReportAsync(reportName, cancelToken);
                cancelToken.ThrowIfCancellationRequested();
                await InitializeReportAsync(reportName);
                // InitializeReportAsync leaves the field null on completion, so a non-null value
                // means a newer selection or generate took over; generation then does not run.
                if (_viewModel.ReportHasGenerateOnInitializeParameter && _currentCancellationSource is null) { await GenerateReportAsync(reportName); }
            }
            catch (OperationCanceledException) { }
            finally { ReleaseCancellationSource(cancelSource); }
        }
        catch (Exception ex) { Logger.Error("Load Report Configuration", ex); ShowErrorMessage(ex); }
    }

    private void RefreshReport()
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(RefreshReport); return; }
        ReportViewerControl.RefreshReport();
    }
    /// <summary>
    /// clearParameters is false only when cancelling during rendering, so the user's parameter
    /// values survive that reset.
    /// </summary>
    private void ResetReport(bool clearParameters)
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(() => ResetReport(clearParameters)); return; }
        // Before the viewer's Load event, only parameters are cleared.
        if (_reportViewerControlLoaded)
        {
            ReportViewerFormsHost.Visibility = Visibility.Hidden;
            ReportViewerControl.Reset();
        }
        if (clearParameters) { _viewModel.ClearParameters(); }
    }
    private void HideReport()
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(HideReport); return; }
        ReportViewerFormsHost.Visibility = Visibility.Hidden;
    }

    /// <summary>
    /// Builds a new report manager bound to the server settings and the viewer control, initializes
    /// it, then lists its reports; on failure the list stays empty and the error is shown.
    /// </summary>
    private async Task PopulateReportListAsync()
    {
        ReportList.SelectedItem = null;
        ReportList.Items.Clear();
        ResetReport(true);
        try
        {
            ShowProgressMessage("Contacting Reporting Server...");

            _reportManager = new(_zalvatroServicesConnection, _dataProvider, Signage.Settings.DownloadService, _httpClientFactory, ReportViewerControl);
            
            await _reportManager.InitializeAsync(_zalvatroServicesConnection);
            ClearProgressMessage();
            DrawReportList();
        }
        catch (Exception e) { Logger.Error("Contacting Reporting Server", e); ShowErrorMessage(e); }
    }
    /// <summary>
    /// Errors are logged and shown here instead of propagating; callers check their token right
    /// after this call to stop on cancel.
    /// </summary>
    private async Task DrawParameterControlsAsync(string reportName, CancellationToken cancelToken)
    {
        try
        {
            await _viewModel.LoadParametersAsync(_reportManager, reportName, _companyName, cancelToken);
        }
        catch (Exception ex) { Logger.Error("Error drawing parameter UI controls.", ex); ShowErrorMessage(ex); }
    }
    private void ClearAllMessages()
    {
        ClearErrorMessage();
        ClearProgressMessage();
    }
    /// <summary>
    /// Empty text is the signal ShowProgressMessage uses to hide the message and unlock the UI.
    /// </summary>
    private void ClearProgressMessage() => ShowProgressMessage(string.Empty);
    private void ClearErrorMessage()
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(ClearErrorMessage); return; }
        ErrorText.Text = "";
        ErrorDetailText.Text = "";
        ErrorBlock.Visibility = Visibility.Collapsed;
    }
    private void ShowErrorMessage(Exception ex) => ShowErrorMessage(ex, true);
    private void ShowErrorMessage(Exception ex, bool logError)
    {
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(() => ShowErrorMessage(ex, logError)); return; }
        // Clears progress first so the cursor and parameter panel are restored along with the
        // error.
        ClearProgressMessage();
        // Unwraps until it reaches an ApplicationException or an exception with no inner one,
        // logging each outer one; a wrapper around an ApplicationException around an IOException
        // shows the ApplicationException's message, with the IOException's message and stack added
        // to the details.
        while (ex.InnerException is not null && ex.GetType() != typeof(ApplicationException))
        {
            if (logError) { Logger.Error("Reporting Error (Outer Exception)", ex); }
            ex = ex.InnerException;
        }
        if (logError) { Logger.Error("Reporting Error", ex); }
        var details = ex.StackTrace;
        if (ex.InnerException is not null) { details += $"\n\nINNER EXCEPTION\n{ex.InnerException.Message}\n" + ex.InnerException.StackTrace; }
        ErrorText.Text = @"ERROR: " + ex.Message;
        ErrorDetailText.Text = details;
        ErrorBlock.Visibility = Visibility.Visible;
    }
    private void ShowProgressMessage(string message)
    {
        // Marshalled to the UI thread, so calls from background continuations take effect there in
        // the order they were posted.
        if (!Dispatcher.CheckAccess()) { Dispatcher.BeginInvoke(() => ShowProgressMessage(message)); return; }
        lock (_messageLock)
        {
            if (string.IsNullOrEmpty(message))
            {
                MessageBlock.Visibility = Visibility.Collapsed;
                CancelButton.Visibility = Visibility.Collapsed;
                MessageText.Text = string.Empty;
                ParameterStackPanel.IsEnabled = true;
                Mouse.OverrideCursor = Cursors.Arrow;
            }
            else
            {
                // Each progress message hides the viewer; it is shown again only in
                // RenderingComplete.
                ReportViewerFormsHost.Visibility = Visibility.Hidden;
                MessageText.Text = message;
                MessageBlock.Visibility = Visibility.Visible;
                // Only show Cancel button if the token is not the default token (which cannot be cancelled.)
                CancelButton.Visibility = (_currentCancellationSource is null || !_currentCancellationSource.Token.CanBeCanceled) && !_isRendering ? Visibility.Collapsed : Visibility.Visible;
                // Parameter input is locked while a message is up, so values can't be edited
                // mid-operation.
                ParameterStackPanel.IsEnabled = false;

                // Change the cursor if a cancellable operation is running.
                Mouse.OverrideCursor = CancelButton.Visibility == Visibility.Visible ? Cursors.AppStarting : Cursors.Wait;
            }
        }
    }
}
