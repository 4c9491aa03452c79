/*
 * Drives a report-viewer window: when the list loads it creates a WinFormsReportManager, fills the
 * list with the report names it holds, and runs load and generate workflows when the user picks a
 * report or presses Generate. Each workflow creates a CancellationTokenSource, stores it in the
 * shared _currentCancellationSource slot, reports each step through ShowProgressMessage and clears
 * the slot when it ends. The Cancel button cancels whatever source is in that slot. Rendering
 * events from the viewer control drive the progress banner and show the hosted viewer again. UI
 * updates that may come from background threads are re-posted to the Dispatcher before they touch
 * controls.
 */
namespace ContentManager.UI.Reporting {
    using ZalvaTro.DataModelAccess;
    using ZalvaTro.DataModelAccess.ReportingTable.V1_03;
    using ZalvaTro.Download.LiveData;
    using ZalvaTro.Reporting;
    using ZalvaTro.Reporting.HybridReport;
    using ZalvaTro.UtilWpf;
    using ContentManager.DataModel;
    using Microsoft.Reporting.WinForms;
    using Logging;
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
        /// Assigned in PopulateReportListAsync when the list first loads and stays null until then.
        /// The refresh, generate and load paths all dereference it.
        /// </summary>
        private WinFormsReportManager _reportManager;
        private IDataLookupHelper _dataProvider;
        
        /// <summary>
        /// Read from settings in the constructor and may be null; in that case _companyName is
        /// never assigned.
        /// </summary>
        private SftpConnectionProperties _zalvatroServicesConnection;
        private String _companyName;
        private Boolean _reportViewerControlLoaded;
        /// <summary>
        /// Slot for the source of the running workflow. Each workflow overwrites it on entry and
        /// empties it through ClearCancellationSource on exit. CancelAllOperations cancels whatever
        /// it holds. ShowProgressMessage reads it to decide whether the Cancel button is shown.
        /// </summary>
        private CancellationTokenSource _currentCancellationSource;
        /// <summary>
        /// True between RenderingBegin and RenderingComplete. It keeps the Cancel button visible
        /// during rendering even with no source stored, and tells CancelAllOperations to reset the
        /// viewer.
        /// </summary>
        private Boolean _isRendering;
        /// <summary>
        /// Held by ShowProgressMessage around the group of banner, button, panel and cursor
        /// updates, so they are applied together.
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
                // The first out value is kept as _companyName and later passed to
                // LoadParametersAsync; the second is discarded.
                this._zalvatroServicesConnection.GetDomainAndUser(out this._companyName, out userName);
            }
            
            var viewModel = new ReportViewerViewModel();
            _viewModel = viewModel;
            // DataContext is set before InitializeComponent, so bindings declared in XAML resolve
            // against this view model as soon as the elements are built.
            DataContext = viewModel;
            
            
            InitializeComponent();

            // The named elements exist only after InitializeComponent, so the handlers must be
            // attached after it.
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

        private string[] reports = new string[0];
        
        private void ReportViewerControl_SubmittingParameterValues(Object sender, ReportParametersEventArgs e) {
            this.ShowProgressMessage("Submitting Parameter Values...");
        }

        /// <summary>
        /// Setting Cancel stops the viewer's own refresh and runs the full generate workflow in its
        /// place. This needs _reportManager to exist and to have an active report.
        /// </summary>
        private async void ReportViewerControl_ReportRefresh(Object sender, CancelEventArgs e) {
            e.Cancel = true;
            // The async void handler returns to the viewer at this await, so the Cancel flag above
            // must be set before it.
            await this.GenerateReportAsync(this._reportManager.ActiveReportName);
        }

        private void ReportViewerControl_Hyperlink(Object sender, HyperlinkEventArgs e) {
            // The handlers for unsupported features pass a plain ApplicationException.
            // ShowErrorMessage stops unwrapping at that exact type and shows the message as given.
            this.ShowErrorMessage(new ApplicationException("Hyperlinks in reports are not yet supported."));
        }

        private void ReportViewerControl_ReportError(Object sender, ReportErrorEventArgs e) {
            this.ShowErrorMessage(e.Exception);
        }

        

        /// <summary>
        /// This is the only place that makes the viewer host visible again after
        /// ShowProgressMessage or ResetReport hid it.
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

        /// <summary>
        /// Does nothing when no report is selected.
        /// </summary>
        private async void GenerateReportButton_Click(Object sender, RoutedEventArgs e) {
            if (this.ReportList.SelectedItem == null) {
                return;
            }
            // Items are ListBoxItems built by DrawReportList, whose Tag holds the full report name
            // rather than the displayed short name.
            var selectedReport = ((ListBoxItem)this.ReportList.SelectedItem).Tag.ToString();
            await this.GenerateReportAsync(selectedReport);
        }

        private async void ReportList_SelectionChanged(Object sender, SelectionChangedEventArgs e) {
            // Setting SelectedItem to null, as DrawReportList and PopulateReportListAsync do,
            // fires this handler with no selection. That path only resets the viewer and clears
            // parameters.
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
            // ResetReport touches the viewer only after this flag is set by the control's Load
            // event.
            this._reportViewerControlLoaded = true;
        }

        private void ReportViewerDialog_Closed(Object sender, EventArgs e) {
            // Cancelling first runs any registered callback, which may already dispose and null
            // the source. The null check below then skips it.
            this.CancelAllOperations();
            
            if (this._currentCancellationSource != null) {
                this._currentCancellationSource.Dispose();
            }

            if (this._reportManager != null) {
                this._reportManager.Dispose();
            }
            this.ReportViewerControl.Dispose();
            if (this.ReportViewerFormsHost.Child!=null)
                this.ReportViewerFormsHost.Child.Dispose();
            this.ReportViewerFormsHost.Dispose();
        }

        public void ShowFromWinForms(System.Windows.Forms.Control control) {
            Presentation.ShowDialogFromWinForms(this, control);
        }

        /// <summary>
        /// Cancel triggers the current workflow's registered callback synchronously. A render in
        /// progress has no token of its own, so it is stopped by resetting the viewer; the
        /// parameters are kept, because false is passed.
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
        /// Rebuilds the list from ReportInfoCollection. Called from a background thread, it posts
        /// itself to the UI thread and returns before the list changes.
        /// </summary>
        private void DrawReportList() {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action(() => this.DrawReportList()));
            } else {
                this.ReportList.Items.Clear();
                this.ReportList.SelectedItem = null;
                if (this._reportManager.ReportInfoCollection.Count > 0) {
                    foreach (ReportInfo reportInfo in this._reportManager.ReportInfoCollection) {
                        // For example, a name of "Sales.rdlc" shows as "Sales" while the Tag keeps
                        // "Sales.rdlc". The handlers read the Tag, so selection stays tied to the
                        // full name.
                        this.ReportList.Items.Add(new ListBoxItem() { Content = System.IO.Path.GetFileNameWithoutExtension(reportInfo.Name), Tag = reportInfo.Name });
                    }
                }
            }
        }

        /// <summary>
        /// Runs one generate pass: parameters are pushed, data is fetched, dynamic parameter values
        /// are checked, data is loaded into the report, the parameter controls are rebuilt and the
        /// viewer is refreshed. Cancellation ends it quietly; any other failure is logged and
        /// shown.
        /// </summary>
        private async Task GenerateReportAsync(string selectedReport) {
            try {
                this.ClearAllMessages();
                
                var cancelTokenSource = new CancellationTokenSource();
                var cancelToken = cancelTokenSource.Token;
                _currentCancellationSource = cancelTokenSource;

                // The callback runs synchronously inside Cancel(). It empties the slot, hides the
                // viewer and clears the banners, so the UI is reset before the awaited call sees
                // the token.
                cancelToken.Register(() => {
                    this.ClearCancellationSource();
                    this.HideReport();
                    this.ClearAllMessages();
                });

                try {
                    // The filter is applied and the parameters are pushed to the manager before
                    // data retrieval, so the fetch uses the current control values.
                    this._viewModel.ApplyVariablesFilter();
                    this.ShowProgressMessage("Updating Parameters...");
                    this._reportManager.SetActiveReportParameters();
                    this._viewModel.UpdateParameterControlValues();
                    cancelToken.ThrowIfCancellationRequested();

                    this.ShowProgressMessage("Retrieving Data From Server...");
                    // The data must arrive before EvaluateReportAvailableParameterValues and
                    // LoadActiveReportData, which follow with no further await.
                    await this._reportManager.GetReportDataAsync(selectedReport, cancelToken);
                    cancelToken.ThrowIfCancellationRequested();
                    this.ShowProgressMessage("Validating Dynamic Parameter Values...");
                    this._reportManager.EvaluateReportAvailableParameterValues(selectedReport);

                    this.ShowProgressMessage("Loading Data Into Report...");
                    this._reportManager.LoadActiveReportData();

                    this.ShowProgressMessage("Regenerating Parameter Controls...");
                    // DrawParameterControlsAsync swallows its own exceptions, so the token check
                    // after it is the only way a cancel during that step stops the refresh.
                    await this.DrawParameterControlsAsync(selectedReport, cancelToken);
                    cancelToken.ThrowIfCancellationRequested();

                    // RefreshReport starts the viewer's render. From there the RenderingBegin and
                    // RenderingComplete handlers own the banner and the viewer's visibility.
                    this.RefreshReport();
                }
                catch (OperationCanceledException) {
                    // The callback has already reset the UI, so a cancelled pass simply ends. The
                    // finally block still clears the slot.
                    return;
                }
                finally {
                    this.ClearCancellationSource();
                }
                
            }
            catch (Exception ex) {
                // Errors from the workflow reach this point after the finally block has cleared
                // the slot.
                Logging.Logger.Error("Generate Report Button", ex);
                this.ShowErrorMessage(ex);
            }
        }

        /// <summary>
        /// Resets the viewer and parameters, loads the report configuration, pushes the parameters
        /// and rebuilds their controls without fetching data. Unlike the other workflows, it
        /// rethrows cancellation so its caller can stop as well.
        /// </summary>
        private async Task InitializeReportAsync(string selectedReport) {
            try {
                this.ClearAllMessages();
                this.ResetReport(true);

                var cancelTokenSource = new CancellationTokenSource();
                var cancelToken = cancelTokenSource.Token;
                // This overwrites any source already in the slot, including the one stored by
                // LoadReportConfigurationAsync. From here on the Cancel button reaches this inner
                // source only.
                _currentCancellationSource = cancelTokenSource;

                cancelToken.Register(() => {
                    this.ClearCancellationSource();
                    // The viewer is reset directly on the thread that calls Cancel, unlike
                    // ResetReport, which checks the Dispatcher first.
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
                // Rethrown so the OperationCanceledException catch in LoadReportConfigurationAsync
                // stops the follow-on generate step.
                throw;
            }
            catch (Exception ex) {
                Logger.Error("Initialize report", ex);
                this.ShowErrorMessage(ex);
            }
        }

        /// <summary>
        /// The null check makes repeated calls harmless. A workflow's finally block and its cancel
        /// callback may both call this for the same source.
        /// </summary>
        private void ClearCancellationSource() {
            if (this._currentCancellationSource != null) {
                this._currentCancellationSource.Dispose();
                this._currentCancellationSource = null;
            }
        }

        /// <summary>
        /// Runs when a report is selected. It loads the configuration, runs InitializeReportAsync,
        /// and then runs a full generate pass when the view model reports a generate-on-initialize
        /// parameter.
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

                    // InitializeReportAsync empties the slot when it ends, so the finally block
                    // below usually finds it null. A failure other than cancellation is shown
                    // inside it, and the code here goes on to the generate check.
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
        /// RefreshReport, ResetReport and HideReport share one pattern: off the UI thread, a call
        /// queues itself through BeginInvoke and returns at once, so the caller cannot assume the
        /// change has happened yet.
        /// </summary>
        private void RefreshReport() {
            if (!this.Dispatcher.CheckAccess()) {
                this.Dispatcher.BeginInvoke(new Action(() => this.RefreshReport()));
            } else {
                this.ReportViewerControl.RefreshReport();
            }
        }

        /// <summary>
        /// With clearParameters false, only the viewer is reset and the parameter controls keep
        /// their values. Before the viewer's Load event, only the parameter clearing can run.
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
        /// Runs on the list's Loaded event and creates the manager every later workflow uses. If
        /// creation or InitializeAsync throws, the error is shown and the list stays empty.
        /// </summary>
        private async Task PopulateReportListAsync() {
            this.ReportList.SelectedItem = null;
            this.ReportList.Items.Clear();
            this.ResetReport(true);

            try {
                this.ShowProgressMessage("Contacting Reporting Server...");
                // The viewer control is handed to the manager, which is how LoadActiveReportData
                // reaches the rendered report.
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
        /// Every exception is caught here, cancellation included, so callers must check their token
        /// afterwards to notice a cancel.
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
            // An empty message takes the branch of ShowProgressMessage that hides the banner and
            // Cancel button, enables the parameter panel and restores the arrow cursor.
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
        /// Unwraps inner exceptions until it reaches one with no inner exception or whose exact
        /// type is ApplicationException, logging each wrapper on the way. Example: a
        /// TargetInvocationException wrapping an ApplicationException that wraps an IOException
        /// logs the wrapper and shows the ApplicationException's message. The IOException's message
        /// and stack trace go into the detail text.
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
                // The detail text reaches one level further than the shown exception. Deeper inner
                // exceptions do not appear in it.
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
        /// A non-empty message hides the viewer, shows the banner and disables the parameter panel.
        /// An empty or null message reverses the banner, button, panel and cursor changes but
        /// leaves the viewer hidden for RenderingComplete to show.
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
                        // The button is visible when a cancellable source is stored or a render is
                        // running. For example, "Retrieving Data From Server..." during a generate
                        // pass shows Cancel. "Contacting Reporting Server...", shown when no
                        // source is stored and nothing is rendering, hides it.
                        this.CancelButton.Visibility = ((this._currentCancellationSource == null || !this._currentCancellationSource.Token.CanBeCanceled) && !this._isRendering) ? Visibility.Collapsed : Visibility.Visible;
                        this.ParameterStackPanel.IsEnabled = false;
                        // The cursor signals the state: AppStarting when the user can still
                        // cancel, Wait when they cannot. The override applies across the
                        // application until the empty-message branch restores the arrow.
                        Mouse.OverrideCursor = this.CancelButton.Visibility == Visibility.Visible ? Cursors.AppStarting : Cursors.Wait;
                    }
                }
            }
        }
    }
}
