/*
 * Hosts a report viewer in a window. When its list loads, it creates a WinFormsReportManager and
 * lists the reports it holds. Selecting a report loads its configuration and parameter controls,
 * and Generate or the viewer's refresh fetches data and renders. Each workflow keeps its
 * CancellationTokenSource in one shared field that the Cancel button cancels, and reports progress
 * through ShowProgressMessage. Viewer rendering events take over the banner once a refresh starts.
 * UI-touching helpers re-post themselves to the Dispatcher when called off the UI thread.
 */
namespace ContentManager.UI.Reporting {
    using ZalvaTro.Download.LiveData;
    using ZalvaTro.Reporting;
    using ZalvaTro.Reporting.HybridReport;
    using ZalvaTro.UtilWpf;
    using ContentManager.DataModel;
    using Microsoft.Reporting.WinForms;
    using static Logging;
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using Util;

    /// <summary>
    /// Interaction logic for reportviewerdialog.xaml
    /// </summary>
    public partial class ReportViewerDialog : Window, IComponentConnector {
        /// <summary>
        /// Stays null until PopulateReportListAsync runs on the list's Loaded event. Refresh,
        /// generate and load all depend on it.
        /// </summary>
        private WinFormsReportManager _reportManager;
        private IDataLookupHelper _dataProvider;
        
        /// <summary>
        /// Resolved from settings and possibly null; _companyName is then left unset.
        /// </summary>
        private SftpConnectionProperties _zalvatroServicesConnection;
        private String _companyName;
        private Boolean _reportViewerControlLoaded;
        /// <summary>
        /// The current workflow's source. Each workflow replaces it on entry and clears it on exit.
        /// CancelAllOperations cancels it. ShowProgressMessage checks it when deciding whether
        /// Cancel is offered.
        /// </summary>
        private CancellationTokenSource _currentCancellationSource;

        private String[] reports = new String[0];


        /// <summary>
        /// Set by RenderingBegin and cleared by RenderingComplete. It keeps Cancel visible during a
        /// render and lets CancelAllOperations reset the viewer.
        /// </summary>
        private Boolean _isRendering;
        /// <summary>
        /// Lock taken by ShowProgressMessage while it updates the banner, button, panel and cursor
        /// as one group.
        /// </summary>
        private Object _messageLock;
        private ReportViewerViewModel _viewModel;
        
        public ReportViewerDialog(IDataLookupHelper dataProvider) {
            
            this._messageLock = new object();

            this._dataProvider = dataProvider;

            var settingsResolver = new Settings.SettingsResolver(dataProvider.Settings);
            this._zalvatroServicesConnection = settingsResolver.ZalvatroServicesConnectionProperties;
            String userName;
            if (this._zalvatroServicesConnection != null) {
                // The first out value becomes _companyName, which is later passed to
                // LoadParametersAsync. The user name is not used.
                this._zalvatroServicesConnection.GetDomainAndUser(out this._companyName, out userName);
            }
            
            var viewModel = new ReportViewerViewModel();
            _viewModel = viewModel;
            // Assigned before InitializeComponent, so XAML bindings see this view model from the
            // moment the elements are created.
            DataContext = viewModel;
            
            
            InitializeComponent();

            // The named controls are created by InitializeComponent, which is why the handlers are
            // attached only after it.
            ReportList.Loaded += this.ReportList_Loaded;
            ReportList.SelectionChanged += this.ReportList_SelectionChanged;
            CancelButton.Click += this.CancelButton_Click;
            GenerateReportButton.Click +=this.GenerateReportButton_Click;

            this.ReportViewerControl.Load += this.ReportViewerControl_Load;
            this.ReportViewerControl.Drillthrough += this.ReportViewerControl_Drillthrough;
            this.ReportViewerControl.LocalReport.SubreportProcessing += this.LocalReport_SubreportProcessing;
            this.ReportViewerControl.RenderingBegin += this.ReportViewerControl_RenderingBegin;
            this.ReportViewerControl.RenderingComplete += this.ReportViewerControl_RenderingComplete;
            this.ReportViewerControl.Hyperlink += this.ReportViewerControl_Hyperlink;
            this.ReportViewerControl.ReportRefresh += this.ReportViewerControl_ReportRefresh;
            this.ReportViewerControl.SubmittingParameterValues += this.ReportViewerControl_SubmittingParameterValues;
            this.ReportViewerControl.ReportError += this.ReportViewerControl_ReportError;
        }

        private void ReportViewerControl_SubmittingParameterValues(Object sender, ReportParametersEventArgs e) {
            this.ShowProgressMessage("Submitting Parameter Values...");
        }

        /// <summary>
        /// Cancelling the event replaces the viewer's built-in refresh with the full generate
        /// workflow for the manager's active report.
        /// </summary>
        private async void ReportViewerControl_ReportRefresh(Object sender, CancelEventArgs e) {
            e.Cancel = true;
            // The viewer receives control back at this await, so the Cancel flag has to be set
            // first.
            await this.GenerateReportAsync(this._reportManager.ActiveReportName);
        }

        private void ReportViewerControl_Hyperlink(Object sender, HyperlinkEventArgs e) {
            // Plain ApplicationException instances stop the unwrapping in ShowErrorMessage, so
            // these "not yet supported" texts are shown as written.
            this.ShowErrorMessage(new ApplicationException("Hyperlinks in reports are not yet supported."));
        }

        private void ReportViewerControl_ReportError(Object sender, ReportErrorEventArgs e) {
            this.ShowErrorMessage(e.Exception);
        }

        

        /// <summary>
        /// Showing the host here is the only path back to a visible viewer after a progress message
        /// or a reset hid it.
        /// </summary>
        private void ReportViewerControl_RenderingComplete(Object sender, RenderingCompleteEventArgs e) {
            this._isRendering = false;
            this.ClearProgressMessage();
            this.ReportViewerFormsHost.Visibility = Visibility.Visible;
        }

        private void ReportViewerControl_RenderingBegin(Object sender, CancelEventArgs e) {
            this._isRendering = true;
            this.ShowProgressMessage("Rendering...");
        }

        private void LocalReport_SubreportProcessing(Object sender, SubreportProcessingEventArgs e) {
            this.ShowErrorMessage(new ApplicationException("Sub-reports are not yet supported."));
        }

        private void ReportViewerControl_Drillthrough(Object sender, DrillthroughEventArgs e) {
            this.ShowErrorMessage(new ApplicationException("Drillthrough reports are not yet supported."));
        }

        private void CancelButton_Click(Object sender, RoutedEventArgs e) {
            this.CancelAllOperations();
        }

        private async void GenerateReportButton_Click(Object sender, RoutedEventArgs e) {
            // With no selection, SelectedItem is null and there is nothing to generate.
            if (this.ReportList.SelectedItem == null) {
                return;
            }
            // The Tag, filled by DrawReportList, carries the full report name, and that name is
            // passed on as the report key.
            var selectedReport = ((ListBoxItem)this.ReportList.SelectedItem).Tag.ToString();
            await this.GenerateReportAsync(selectedReport);
        }

        private async void ReportList_SelectionChanged(Object sender, SelectionChangedEventArgs e) {
            // This branch is taken when code sets SelectedItem to null, as the list-rebuilding
            // methods do. It resets the viewer and clears the parameters.
            if (this.ReportList.SelectedItem == null || this.ReportList.SelectedIndex == -1) {
                this.ResetReport(true);
            } else {
                var selectedReport = ((ListBoxItem)this.ReportList.SelectedItem).Tag.ToString();
                await this.LoadReportConfigurationAsync(selectedReport);
            }
        }

        private async void ReportList_Loaded(Object sender, RoutedEventArgs e) {
            await this.PopulateReportListAsync();
        }

        private void ReportViewerControl_Load(Object sender, EventArgs e) {
            // Until this runs, ResetReport leaves the viewer alone and only clears parameters.
            this._reportViewerControlLoaded = true;
        }

        private void ReportViewerDialog_Closed(Object sender, EventArgs e) {
            // A cancel may already dispose and null the source through its callback, which is why
            // the field is checked again before disposal.
            this.CancelAllOperations();
            
            if (this._currentCancellationSource != null) {
                this._currentCancellationSource.Dispose();
            }

            if (this._reportManager != null) {
                this._reportManager.Dispose();
            }
            this.ReportViewerControl.Dispose();
            if (this.ReportViewerFormsHost.Child != null) {
                this.ReportViewerFormsHost.Child.Dispose();
            }
            this.ReportViewerFormsHost.Dispose();
        }

        public void ShowFromWinForms(System.Windows.Forms.Control control) {
            Presentation.ShowDialogFromWinForms(this, control);
        }

       

        /// <summary>
        /// Calling Cancel runs the workflow's registered callback at once. A render has no token,
        /// so if one is running the viewer is reset with its parameters kept.
        /// </summary>
        private void CancelAllOperations() {
            this.ClearProgressMessage();
            if (this._currentCancellationSource != null) {
                this._currentCancellationSource.Cancel();
            }
            if (this._isRendering) {
                this.ResetReport(false);
            }
        }

        /// <summary>
        /// When called off the UI thread, it posts itself to the Dispatcher and returns before the
        /// list is rebuilt.
        /// </summary>
        private void DrawReportList() {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action(() => this.DrawReportList()));
            } else {
                this.ReportList.Items.Clear();
                this.ReportList.SelectedItem = null;
                if (this._reportManager.ReportInfoCollection.Count > 0) {
                    foreach (ReportInfo reportInfo in this._reportManager.ReportInfoCollection) {
                        // For example, "Sales.rdlc" is displayed as "Sales" and kept as
                        // "Sales.rdlc" in Tag, which the selection and generate handlers use.
                        this.ReportList.Items.Add(new ListBoxItem() { Content = System.IO.Path.GetFileNameWithoutExtension(reportInfo.Name), Tag = reportInfo.Name });
                    }
                }
            }
        }

        /// <summary>
        /// A full generate pass: push parameters, fetch data, check dynamic parameter values, load
        /// data into the report, rebuild parameter controls, then refresh the viewer. A cancel ends
        /// it silently; other errors are logged and shown.
        /// </summary>
        private async Task GenerateReportAsync(string selectedReport) {
            try {
                this.ClearAllMessages();
                
                var cancelTokenSource = new CancellationTokenSource();
                var cancelToken = cancelTokenSource.Token;
                _currentCancellationSource = cancelTokenSource;

                // This runs synchronously when Cancel is called. It empties the slot, hides the
                // viewer and clears messages before the pending await observes the token.
                cancelToken.Register(() => {
                    this.ClearCancellationSource();
                    this.HideReport();
                    this.ClearAllMessages();
                });

                try {
                    // The filter and parameters are applied before the fetch, so the fetch uses
                    // the values currently in the controls.
                    this._viewModel.ApplyVariablesFilter();
                    this.ShowProgressMessage("Updating Parameters...");
                    this._reportManager.SetActiveReportParameters();
                    this._viewModel.UpdateParameterControlValues();
                    cancelToken.ThrowIfCancellationRequested();

                    this.ShowProgressMessage("Retrieving Data From Server...");
                    // The two steps after the fetch need its data and run without another await or
                    // token check.
                    await this._reportManager.GetReportDataAsync(selectedReport, cancelToken);
                    cancelToken.ThrowIfCancellationRequested();
                    this.ShowProgressMessage("Validating Dynamic Parameter Values...");
                    this._reportManager.EvaluateReportAvailableParameterValues(selectedReport);

                    this.ShowProgressMessage("Loading Data Into Report...");
                    this._reportManager.LoadActiveReportData();

                    this.ShowProgressMessage("Regenerating Parameter Controls...");
                    // Exceptions inside DrawParameterControlsAsync are swallowed, so this token
                    // check is what stops the refresh after a cancel during that step.
                    await this.DrawParameterControlsAsync(selectedReport, cancelToken);
                    cancelToken.ThrowIfCancellationRequested();

                    // Starts the viewer's render. From there, RenderingBegin and RenderingComplete
                    // update the banner and show the viewer.
                    this.RefreshReport();
                }
                catch (OperationCanceledException) {
                    // The cancel callback has already reset the UI. The finally block still clears
                    // the slot.
                    return;
                }
                finally {
                    this.ClearCancellationSource();
                }
                
            }
            catch (Exception ex) {
                // Only non-cancellation failures get here, after the finally block has run.
                Logging.Logger.Error("Generate Report Button", ex);
                this.ShowErrorMessage(ex);
            }
        }

        /// <summary>
        /// Resets the viewer, loads the configuration, applies the parameters and redraws the
        /// controls without fetching data. Cancellation is rethrown to the caller, not swallowed.
        /// </summary>
        private async Task InitializeReportAsync(string selectedReport) {
            try {
                this.ClearAllMessages();
                this.ResetReport(true);

                var cancelTokenSource = new CancellationTokenSource();
                var cancelToken = cancelTokenSource.Token;
                // This replaces the caller's source in the slot, so while this runs the Cancel
                // button cancels this inner source.
                _currentCancellationSource = cancelTokenSource;

                cancelToken.Register(() => {
                    this.ClearCancellationSource();
                    // Resets the viewer on whatever thread calls Cancel, with no Dispatcher check.
                    this.ReportViewerControl.Reset();
                    this.ClearAllMessages();
                });

                try {
                    this.ShowProgressMessage("Processing Report Configuration...");
                    await this._reportManager.LoadActiveReportAsync(selectedReport, cancelToken);
                    cancelToken.ThrowIfCancellationRequested();

                    this.ShowProgressMessage("Updating Parameters...");
                    this._reportManager.SetActiveReportParameters();
                    this._viewModel.UpdateParameterControlValues();
                    cancelToken.ThrowIfCancellationRequested();
                    
                    this.ShowProgressMessage("Regenerating Parameter Controls...");
                    await this.DrawParameterControlsAsync(selectedReport, cancelToken);
                    cancelToken.ThrowIfCancellationRequested();
                    
                    this.ClearProgressMessage();

                }
                finally {
                    this.ClearCancellationSource();
                }
            }
            catch (OperationCanceledException) {
                // Lets LoadReportConfigurationAsync see the cancel and skip its
                // generate-on-initialize step.
                throw;
            }
            catch (Exception ex) {
                Logger.Error("Initialize report", ex);
                this.ShowErrorMessage(ex);
            }
        }

        /// <summary>
        /// Safe to call twice, because the finally block and the cancel callback can both reach it
        /// for the same source.
        /// </summary>
        private void ClearCancellationSource() {
            if (this._currentCancellationSource != null) {
                this._currentCancellationSource.Dispose();
                this._currentCancellationSource = null;
            }
        }

        /// <summary>
        /// The selection workflow: load the configuration, run InitializeReportAsync, then generate
        /// at once if the view model reports a generate-on-initialize parameter.
        /// </summary>
        private async Task LoadReportConfigurationAsync(string reportName) {
            try {
                this.ClearAllMessages();
                this.ResetReport(true);

                var cancelTokenSource = new CancellationTokenSource();
                var cancelToken = cancelTokenSource.Token;
                _currentCancellationSource = cancelTokenSource;

                cancelToken.Register(() => {
                    this.ClearCancellationSource();
                    this.ResetReport(true);
                    this.ClearAllMessages();
                });

                try {
                    this.ShowProgressMessage("Loading Report Configuration...");
                    await this._reportManager.LoadActiveReportAsync(reportName, cancelToken);
                    cancelToken.ThrowIfCancellationRequested();

                    // When this returns, the slot has been cleared by the inner workflow. A
                    // non-cancel failure inside it is already shown, and execution continues to
                    // the check below.
                    await InitializeReportAsync(reportName);

                    if (_viewModel.ReportHasGenerateOnInitializeParameter) {
                        await this.GenerateReportAsync(reportName);
                    }
                }
                catch (OperationCanceledException) {
                    return;
                }
                finally {
                    this.ClearCancellationSource();
                }
            }
            catch (Exception ex) {
                Logging.Logger.Error("Load Report Configuration", ex);
                this.ShowErrorMessage(ex);
            }
        }
        
        /// <summary>
        /// The Dispatcher pattern used here and in the reset and hide helpers queues the work and
        /// returns, so the effect may land after the caller moves on.
        /// </summary>
        private void RefreshReport() {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action(() => this.RefreshReport()));
            } else {
                this.ReportViewerControl.RefreshReport();
            }
        }

        /// <summary>
        /// false keeps the parameter controls and only resets the viewer. Before the viewer's Load
        /// event, only the parameter clearing applies.
        /// </summary>
        private void ResetReport(Boolean clearParameters) {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action(() => this.ResetReport(clearParameters)));
            } else {
                if (this._reportViewerControlLoaded) {
                    this.ReportViewerFormsHost.Visibility = Visibility.Hidden;
                    this.ReportViewerControl.Reset();
                }

                if (clearParameters) {
                    this._viewModel.ClearParameters();
                }
            }
        }

        private void HideReport() {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action(() => this.HideReport()));
            } else {
                this.ReportViewerFormsHost.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Creates the manager that every later workflow needs. If this fails, the error is shown
        /// and the list stays empty.
        /// </summary>
        private async Task PopulateReportListAsync() {
            this.ReportList.SelectedItem = null;
            this.ReportList.Items.Clear();
            this.ResetReport(true);

            try {
                this.ShowProgressMessage("Contacting Reporting Server...");
                // Passing the viewer control lets the manager load report data straight into it.
                this._reportManager = new WinFormsReportManager(this._zalvatroServicesConnection, this._dataProvider, Signage.Settings.DownloadService, this.ReportViewerControl);
                await this._reportManager.InitializeAsync(this._zalvatroServicesConnection);
                this.ClearProgressMessage();
                this.DrawReportList();
            } catch (Exception ex) {
                Logger.Error("Contacting Reporting Server", ex);
                this.ShowErrorMessage(ex);
            } 
        }

        /// <summary>
        /// Catches everything, cancellation included, so callers rely on their own token checks
        /// after awaiting it.
        /// </summary>
        private async Task DrawParameterControlsAsync(String reportName, CancellationToken cancelToken) {
            try {
                await _viewModel.LoadParametersAsync(this._reportManager, reportName, _companyName, cancelToken);
            }
            catch (Exception ex) {
                Logger.Error("Error drawing parameter UI controls.", ex);
                this.ShowErrorMessage(ex	);
            }
        }

        private void ClearAllMessages() {
            this.ClearErrorMessage();
            this.ClearProgressMessage();
        }

        private void ClearProgressMessage() {
            // The empty string selects the branch that hides the banner and Cancel button,
            // re-enables the parameters and restores the arrow cursor.
            this.ShowProgressMessage(string.Empty);
        }

        private void ClearErrorMessage() {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action(() => this.ClearErrorMessage()));
            } else {
                this.ErrorText.Text = String.Empty;
                this.ErrorDetailText.Text = String.Empty;
                this.ErrorBlock.Visibility = Visibility.Collapsed;
            }
        }

        private void ShowErrorMessage(Exception ex) {
            this.ShowErrorMessage(ex, true);
        }
        
        /// <summary>
        /// Unwraps exceptions until it reaches one with no inner exception or whose exact type is
        /// ApplicationException, logging each wrapper. For example, with TargetInvocationException
        /// → ApplicationException → IOException, the middle exception is shown and the
        /// IOException's message and stack appear in the details.
        /// </summary>
        private void ShowErrorMessage(Exception ex, Boolean logError) {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action(() => this.ShowErrorMessage(ex, logError)));
            } else {
                // hide that other progress message
                this.ClearProgressMessage();

                // Write the outer exception
                while (ex.InnerException != null && ex.GetType() != typeof(ApplicationException)) {
                    if (logError) Logger.Error("Reporting Error (Outer Exception)", ex);
                    ex = ex.InnerException;
                }

                // Show the real exception
                if (logError) Logger.Error("Reporting Error", ex);
                // The details show the displayed exception's stack plus one more inner level;
                // anything deeper is left out.
                var detailMessage = ex.StackTrace;
                if (ex.InnerException != null) {
                    detailMessage += "\n\n" + "INNER EXCEPTION" + "\n" + ex.InnerException.Message + "\n" + ex.InnerException.StackTrace;
                }

                this.ErrorText.Text = "ERROR: " + ex.Message;
                this.ErrorDetailText.Text = detailMessage;
                this.ErrorBlock.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// A non-empty message hides the viewer, shows the banner and locks the parameter panel. An
        /// empty message undoes the banner, button, panel and cursor changes but leaves the viewer
        /// hidden until RenderingComplete shows it.
        /// </summary>
        private void ShowProgressMessage(string message) {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action(() => this.ShowProgressMessage(message)));
            } else {
                lock (this._messageLock) {
                    if (String.IsNullOrEmpty(message)) {
                        this.MessageBlock.Visibility = Visibility.Collapsed;
                        this.CancelButton.Visibility = Visibility.Collapsed;
                        this.MessageText.Text = String.Empty;
                        this.ParameterStackPanel.IsEnabled = true;
                        Mouse.OverrideCursor = Cursors.Arrow;
                    } else {
                        this.ReportViewerFormsHost.Visibility = Visibility.Hidden;
                        this.MessageText.Text = message;
                        this.MessageBlock.Visibility = Visibility.Visible;
                        // Cancel is offered while a cancellable source is stored or a render is
                        // under way. "Retrieving Data From Server..." shows it, and "Contacting
                        // Reporting Server..." with no stored source and no render hides it.
                        this.CancelButton.Visibility = ((this._currentCancellationSource == null || !this._currentCancellationSource.Token.CanBeCanceled) && !this._isRendering) ? Visibility.Collapsed : Visibility.Visible;
                        this.ParameterStackPanel.IsEnabled = false;
                        // AppStarting tells the user they can still cancel, while Wait means they
                        // cannot. The override is application-wide until the empty-message branch
                        // restores the arrow.
                        Mouse.OverrideCursor = this.CancelButton.Visibility == Visibility.Visible ? Cursors.AppStarting : Cursors.Wait;
                    }
                }
            }
        }
    }
}
