/*
 * Hosts a player preview for a selected level, either docked inside this control or detached into
 * a floating tool window. Starting a preview creates a preview controller, shows the preview
 * container, decides whether the level belongs to a cloud channel, and may prompt for a cloud
 * device and fetch its labels before initializing and starting the controller in OnPreviewReady.
 * Stop and restart requests that arrive while a label fetch is running are recorded in flags, the
 * fetch is cancelled, and the cancelled continuation finishes the request. A one-second timer
 * keeps the effective-local-time label current. Callbacks that can arrive off the UI thread are
 * marshalled back with Invoke or BeginInvoke.
 */
using ContentManager.DataModel;
using ContentManager.Inspector;
using ContentManager.Services;
using ContentManager.UI.Forms;
using ContentManager.UI.Preview;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Cloud.Devices;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.Wpf.Cloud.Devices;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ZALVATRO.CloudClient;
using ZalvaTro.UtilWpf;
using static Logging;
using Signage.Playlists;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ContentManager.UI.Preview
{
    public partial class PlayerPreviewControl : UserControl, IPreviewStateController
    {
        /// <summary>
        /// Non-null exactly while the preview is detached; PreviewFormVisible is derived from it,
        /// and PreviewForm_FormClosing sets it back to null.
        /// </summary>
        private Form? _previewForm;
        /// <summary>
        /// Created on first use in UpdateInfoToolTip and reused after that; disposed in
        /// DisposeRuntimeControlsAndForms.
        /// </summary>
        private ToolTip? _infoToolTip;
        /// <summary>
        /// Latest preview error text. A non-empty value enables the error button, and clicking that
        /// button consumes it.
        /// </summary>
        private string? _currentPreviewErrorMessage;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first tooltip always passes the three-second
        /// throttle in UpdateInfoToolTip.
        /// </summary>
        private DateTime _infoToolTipLastShownTime;
        /// <summary>
        /// True only while the detach button is docking the form, so PreviewForm_FormClosing can
        /// tell a user dock from a click on the window's X.
        /// </summary>
        private bool _userRequestedPreviewDock;
        /// <summary>
        /// Empty until the floating form first closes; after that, CreatePreviewForm restores the
        /// form to these bounds.
        /// </summary>
        private Rectangle _lastPreviewFormBounds;
        /// <summary>
        /// A System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the tick
        /// handler marshals to the UI thread before touching labels.
        /// </summary>
        private System.Timers.Timer? _timer;
        /// <summary>
        /// Holds HandleTimerElapsed as a typed delegate so the tick handler can pass it to
        /// BeginInvoke together with the event args.
        /// </summary>
        private readonly Action<System.Timers.ElapsedEventArgs> _timerElapsedInvoker;
        /// <summary>
        /// Its OperationInProgress flag decides whether stop and restart requests run now or are
        /// deferred until its Cancel takes effect.
        /// </summary>
        private CloudLabelsFetcher LabelsFetcher { get; } = new();

        public PlayerPreviewControl()
        {
            // Any control-panel height set before this point is overwritten, so alignment has to
            // happen after InitializeComponent.
            this.InitializeComponent();

            _timerElapsedInvoker = this.HandleTimerElapsed;
            // The error button stays disabled until NotifyPreviewError stores a message.
            _previewErrorButton.Enabled = false;

            updateLabelsLabel.Visible = false;
            // Centres the designer-placed controls vertically for the panel height they start
            // with.
            AlignControlPanelControls();
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int ControlPanelHeight
        {
            // Besides layout, this height is passed to the controller in OnPreviewReady.
            get => _previewControlPanel.Height;
            set
            {
                _previewControlPanel.Height = value;
                // Re-centres the panel controls whenever the height changes.
                AlignControlPanelControls();
            }
        }

        /// <summary>
        /// The labels that AlignControlPanelControls centres vertically. A new array is built on
        /// each access.
        /// </summary>
        private Label[] ControlPanelLabels => new[]
        {
            updateLabelsLabel,
            deviceLabel,
            deviceLinkLabel,
            effectiveLocalTimeLabel,
            effectiveLocalTimeLinkLabel
        };

        /// <summary>
        /// Centres each control vertically in the panel. With the designer height of 36, the
        /// 25-high tool strip gets (36-25)/2+1 = 6, the 19-high check box gets 17/2+1 = 9 by
        /// integer division, and the 15-high labels get 21/2 = 10.
        /// </summary>
        private void AlignControlPanelControls()
        {
            _previewToolStrip.Top = (this.ControlPanelHeight - _previewToolStrip.Height) / 2 + 1;
            _previewActualSizeCheckBox.Top = (this.ControlPanelHeight - _previewActualSizeCheckBox.Height) / 2 + 1;

            foreach (var label in this.ControlPanelLabels)
            {
                label.Top = (this.ControlPanelHeight - label.Height) / 2;
            }
        }

        /// <summary>
        /// Set by the detach button and kept between previews, so StartPreviewInternal reopens a
        /// detached form when it is true.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool WantPreviewForm { get; private set; }

        /// <summary>
        /// True whenever the floating form exists, whether or not it is currently on screen.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool PreviewFormVisible => _previewForm != null;

        /// <summary>
        /// True from controller creation in StartPreviewInternal until DisposePreview, so it is
        /// already true while labels are still being fetched.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsPreviewing => PreviewController != null;

        /// <summary>
        /// Assigned only after the controller starts and cleared in DisposePreview. RestartPreview
        /// compares it by reference.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ILevel? LastPreviewedLevel { get; private set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IChromiumServices? ChromiumServices { get; set; }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IEdgeServices? EdgeServices { get; set; }

        /// <summary>
        /// Reads the setting on every access instead of caching it.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool EdgeDebuggingEnabled => Properties.Settings.Default.EnableBrowserDebuggingEdge;

        private IPreviewController? PreviewController { get; set; }

        private IAccessTokenContainer? AccessTokenContainer { get; set; }

        /// <summary>
        /// Kept across previews, because DisposePreview does not clear it. It is replaced only by
        /// the device dialog or by the placeholder in GetCloudLabels.
        /// </summary>
        private CloudDeviceData? SelectedDevice { get; set; }

        /// <summary>
        /// Stored by StartPreviewInternal and later used by OnPreviewReady and the device link
        /// handler.
        /// </summary>
        private IDataProviderHelper? DataHelper { get; set; }

        /// <summary>
        /// Guards only ClearCacheAndRestartPreview. It is cleared by RaiseOnPreviewStarted, by
        /// HandlePreviewException and by the failed-initialization branch of OnPreviewReady.
        /// </summary>
        private bool IsBusy { get; set; }

        /// <summary>
        /// Set when a stop arrives during a label fetch. HandleGetCloudLabelsCompleted consumes it
        /// when the cancelled task completes, and it takes precedence over the restart flag.
        /// </summary>
        private bool ExecuteCompleteStopPreview { get; set; }

        private bool ExecuteCompleteRestartPreview { get; set; }
        /// <summary>
        /// Stored as (dataHelper, level), the reverse of CompleteRestartPreview's parameter order,
        /// so the consumer passes Item2 first.
        /// </summary>
        private (IDataProviderHelper, ILevel) CompleteRestartPreviewArgs { get; set; }

        #region Public API

        /// <summary>
        /// Returns false without doing anything while a previous clear-and-restart is still in
        /// progress. IsBusy is cleared in RaiseOnPreviewStarted, or when the preview fails to
        /// start.
        /// </summary>
        public bool ClearCacheAndRestartPreview(ILevel level, IDataProviderHelper dataHelper)
        {
            if(this.IsBusy)
            {
                return false;
            }
            try
            {
                // Set before any work so that a second call made during this restart returns
                // false.
                this.IsBusy = true;
                bool restartDeferred = false;
                // With a fetch in progress, the old controller is stopped later by the cancelled
                // continuation through CompleteRestartPreview, which disposes it and starts the
                // new one.
                if (this.IsPreviewing)
                {
                    if (this.LabelsFetcher.OperationInProgress)
                    {
                        // The old controller is still waiting for labels and has not started
                        // playing. The restart is deferred as in RestartPreview.
                        restartDeferred = true;
                        this.ExecuteCompleteRestartPreview = true;
                        this.CompleteRestartPreviewArgs = (dataHelper, level);
                        this.LabelsFetcher.Cancel();
                    }
                    else
                    {
                        // No fetch is running here, so StopPreview completes at once rather than
                        // setting the deferral flag.
                        this.StopPreview(onlyIfDocked: false);
                    }
                }

                // In both branches, the caches and the selected device's labels are cleared during
                // this call.
                IPreviewControllerService controllerService = PreviewControllerServiceHost.Current;
                controllerService?.ClearMemoryCache();
                controllerService?.ClearDiskCache();
                this.ClearLabels();
                if (!restartDeferred)
                {
                    this.StartPreviewInternal(level, dataHelper);
                }
            }
            catch (Exception ex)
            {
                HandlePreviewException(ex);
            }
            // True means the request was accepted, not that the preview started; errors have
            // already been reported by HandlePreviewException.
            return true;
        }

        public void RestartPreview(ILevel level, IDataProviderHelper dataHelper)
        {
            try
            {
                // Does nothing when the same level instance is already previewed or when no
                // preview is running.
                if (!Object.ReferenceEquals(level, LastPreviewedLevel) && this.IsPreviewing)
                {
                    if (this.LabelsFetcher.OperationInProgress)
                    {
                        this.ExecuteCompleteRestartPreview = true;
                        this.CompleteRestartPreviewArgs = (dataHelper, level);
                        this.LabelsFetcher.Cancel();
                    }
                    else
                    {
                        this.CompleteRestartPreview(level, dataHelper);
                    }
                }
            }
            catch (Exception ex)
            {
                HandlePreviewException(ex);
            }
        }

        private void CompleteRestartPreview(ILevel level, IDataProviderHelper dataHelper)
        {
            // May be reached from the label-fetch continuation off the UI thread, so it re-queues
            // itself on the UI thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(this.CompleteRestartPreview, new object[] { level, dataHelper });
            }
            else
            {
                try
                {
                    Logger.Debug("CompleteRestartPreview");
                    // DisposePreview leaves a detached form open, so StartPreviewInternal's
                    // CreatePreviewForm reuses that form instead of creating a new one.
                    this.DisposePreview();
                    this.StartPreviewInternal(level, dataHelper);
                }
                catch (Exception ex)
                {
                    HandlePreviewException(ex);
                }
            }
        }

        public void StartPreview(ILevel level, IDataProviderHelper dataHelper)
        {
            try
            {
                this.StartPreviewInternal(level, dataHelper);
            }
            catch (Exception ex)
            {
                HandlePreviewException(ex);
            }
        }

        private void StartPreviewInternal(ILevel level, IDataProviderHelper dataHelper)
        {
            // Creating the controller first makes IsPreviewing true before anything else in the
            // start sequence runs.
            PlaylistPlayerService playerService = Utilities.UiUtil.CreatePlaylistPlayerServiceForms(this);
            this.PreviewController = PreviewControllerServiceHost.Current.Create(playerService);
            this.PreviewController.ErrorReported += this.PreviewController_ErrorReported;

            this.DataHelper = dataHelper;

            // ChromiumServices and EdgeServices are dereferenced directly here, so both must be
            // assigned before a preview starts.
            this.ChromiumServices.SetIsDebugEnabled(Properties.Settings.Default.EnableBrowserDebugging);
            this.EdgeServices.SetIsDebugEnabled(Properties.Settings.Default.EnableBrowserDebuggingEdge);
            PreviewControllerServiceHost.Current.ClearTrackedErrors();

            if (this.WantPreviewForm)
            {
                this.CreatePreviewForm();
            }
            else
            {
                // Docked mode: this control fills its parent and shows the container itself.
                this.Visible = true;
                this.Dock = DockStyle.Fill;
                this.ShowPreviewContainer();
            }
            this.UpdateEffectiveLocalTimeLabel();
            // Must run before GetCloudLabels, which decides whether to fetch labels from
            // deviceLabel.Visible as set here.
            this.InitDeviceLabel(dataHelper.Settings, level);
            // Repaints the control panel now, before any device dialog or fetch started below.
            _previewControlPanel.Update();

            // An existing timer is reused; DisposePreview is what disposes the timer and sets it
            // to null.
            if (_timer == null)
            {
                _timer = new System.Timers.Timer(1000);
                _timer.Elapsed += this.Timer_Elapsed;
            }
            _timer.Start();

            Task<IDictionary<string, string>> getLabelsTask = this.GetCloudLabels(dataHelper);
            // A task that is already complete means no fetch was needed, so the preview is
            // finished on this call's thread.
            if (getLabelsTask.IsCompleted)
            {
                this.HandleLabelsRetrieved(level, getLabelsTask.Result);
            }
            else
            {
                updateLabelsLabel.Visible = true;
                // The continuation runs for cancelled, faulted and successful tasks alike and may
                // run off the UI thread, which is why the handlers it reaches marshal their UI
                // work.
                getLabelsTask.ContinueWith(task => HandleGetCloudLabelsCompleted(level, task));
            }
        }

        /// <summary>
        /// Must run on the UI thread, since it shows a modal message box; the faulted-fetch path
        /// reaches it through BeginInvoke.
        /// </summary>
        private void HandlePreviewException(Exception ex)
        {
            Logger.Error("Unexpected exception while previewing.", ex);
            this.IsBusy = false;
            MessageBox.Show("There was an error previewing the content:\n\n" + ex.Message,
                "Content Experience Builder",
                buttons: MessageBoxButtons.OK,
                icon: MessageBoxIcon.Error);
            this.StopPreview(onlyIfDocked: false);
        }

        private void HandleGetCloudLabelsCompleted(ILevel level, Task<IDictionary<string, string>> task)
        {
            // Exception is non-null only for a faulted task, and each inner exception is logged
            // separately.
            if (task.Exception is AggregateException aggregateException)
            {
                foreach (Exception innerException in aggregateException.InnerExceptions)
                {
                    Logger.Error("Error while retrieving Cloud labels.", innerException);
                }
            }

            Logger.Debug(
                $"HandleGetCloudLabelsCompleted for {level} IsCanceled={task.IsCanceled} " +
                $"IsCompleted={task.IsCompleted} ExecuteCompleteRestartPreview={this.ExecuteCompleteRestartPreview}, " +
                $"ExecuteCompleteStopPreview={this.ExecuteCompleteStopPreview}");

            // The "Updating Labels..." text is hidden whatever the outcome.
            this.HideLabelsLabel();

            if (task.IsCanceled)
            {
                // Each flag is reset before its action runs, so a stop or restart requested during
                // that action starts from a clean state. If the task was cancelled with neither
                // flag set, nothing further happens here.
                if (this.ExecuteCompleteStopPreview)
                {
                    this.ExecuteCompleteStopPreview = false;
                    this.CompleteStopPreview();
                }
                else if (this.ExecuteCompleteRestartPreview)
                {
                    this.ExecuteCompleteRestartPreview = false;
                    // The stored tuple is (dataHelper, level), so Item2 is passed first.
                    this.CompleteRestartPreview(this.CompleteRestartPreviewArgs.Item2, this.CompleteRestartPreviewArgs.Item1);
                }
            }
            else if (task.IsFaulted)
            {
                // The base exception is marshalled to HandlePreviewException, which reports it and
                // stops the preview.
                this.BeginInvoke(this.HandlePreviewException, new object[] { task.Exception!.GetBaseException() });
            }
            else if (task.IsCompleted)
            {
                // Cancelled and faulted tasks are handled above, so this branch means the fetch
                // ran to completion. SelectedDevice was set by GetCloudLabels before the fetch
                // started.
                this.SelectedDevice!.UpdateLabels(task.Result);
                this.HandleLabelsRetrieved(level, task.Result);
            }
        }

        private void HideLabelsLabel()
        {
            if (this.InvokeRequired)
            {
                // Re-queues itself so the label's visibility is only changed on the UI thread.
                this.BeginInvoke(this.HideLabelsLabel);
            }
            else
            {
                this.updateLabelsLabel.Visible = false;
            }
        }

        public void StopPreview()
        {
            this.StopPreview(onlyIfDocked: false);
        }

        /// <summary>
        /// With onlyIfDocked set, a detached preview keeps running. A fetch in progress defers the
        /// stop to the cancelled continuation.
        /// </summary>
        public void StopPreview(bool onlyIfDocked)
        {
            Logger.Debug("Stopping preview.");

            if (onlyIfDocked && this.PreviewFormVisible)
            {
                return;
            }

            if (this.LabelsFetcher.OperationInProgress)
            {
                this.ExecuteCompleteStopPreview = true;   // after any remaining code in GetCloudLabels continuation
                this.LabelsFetcher.Cancel();
            }
            else
            {
                this.CompleteStopPreview();
            }
        }

        private void CompleteStopPreview()
        {
            if (this.InvokeRequired)
            {
                this.BeginInvoke(this.CompleteStopPreview);
            }
            else
            {
                // The pending error is cleared first, so the error button is disabled once the
                // preview is stopped.
                this.ClearPreviewError();

                if (_previewForm == null)
                {
                    this.DisposePreview();
                }
                else
                {
                    // Close raises PreviewForm_FormClosing, which docks the container again and,
                    // not being a user dock, calls StopPreview again. That call finds _previewForm
                    // null and takes the DisposePreview path.
                    this.ClosePreviewForm();
                }

                this.OnPreviewStopped();
            }
        }

        public void Initialize(IAccessTokenContainer accessTokenContainer)
        {
            // Supplies the token container that GetCloudAccessSettings puts into every cloud
            // request built here.
            this.AccessTokenContainer = accessTokenContainer;
        }

        private void DisposePreview()
        {
            if (_timer != null)
            {
                // The handler is detached before disposal so a tick that is already queued has
                // nothing left to call.
                _timer.Elapsed -= this.Timer_Elapsed;
                _timer.Dispose();
                _timer = null;
            }

            IPreviewController? previewController = this.PreviewController;
            // Cleared before disposal so IsPreviewing is already false while the old controller
            // shuts down.
            this.PreviewController = null;   // Mark as not previewing.

            if (previewController != null)
            {
                try
                {
                    // DisposeAsync is not awaited, so this catch only sees exceptions thrown
                    // before the call returns.
                    previewController.DisposeAsync();
                }
                catch (Exception ex)
                {
                    Logger.Error("PreviewViewModel: Error cleaning up previewer.", ex);
                }
            }

            // The floating form and SelectedDevice are left in place; only the docked view is
            // hidden.
            this.Visible = false;
            this.LastPreviewedLevel = null;
        }

        public void SendBarcode(string barcode)
        {
            // Only valid while a preview is running; otherwise PreviewController is null.
            this.PreviewController!.SendBarcode(barcode);
        }

        public void EditEffectiveLocalTime()
        {
            using var form = new EffectiveLocalTimeDialog();
            form.ShowDialog();
            // Cancelling the dialog leaves the effective time untouched and raises no event.
            if (form.DialogResult == DialogResult.OK)
            {
                if (form.WantsReset)
                {
                    // Reset removes the override; otherwise the chosen time becomes TimeSource's
                    // current time.
                    TimeSource.Current.Clear();
                }
                else
                {
                    TimeSource.Current.SetNow(form.EffectiveLocalTime);
                }

                this.UpdateEffectiveLocalTimeLabel();
                this.OnEffectiveLocalTimeChanged();
            }
        }

        public void ClearLabels()
        {
            this.SelectedDevice?.ClearLabels();
        }

        public event EventHandler? PreviewStopped;

        private void OnPreviewStopped()
        {
            this.PreviewStopped?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? PreviewStarted;

        private void RaiseOnPreviewStarted()
        {
            // IsBusy is cleared before subscribers run, so a handler may call
            // ClearCacheAndRestartPreview again.
            this.IsBusy = false;
            this.OnPreviewStarted();
        }

        private void OnPreviewStarted()
        {
            this.PreviewStarted?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? PreviewAttached;

        private void OnPreviewAttached()
        {
            this.PreviewAttached?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? PreviewDetached;

        private void OnPreviewDetached()
        {
            this.PreviewDetached?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler? EffectiveLocalTimeChanged;

        private void OnEffectiveLocalTimeChanged()
        {
            this.EffectiveLocalTimeChanged?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // These objects are created at run time and are not tracked by components, so they
            // need their own disposal.
            this.DisposeRuntimeControlsAndForms();

            base.Dispose(disposing);
        }

        #endregion

        private async void PreviewAdvanceButton_Click(object sender, EventArgs e)
        {
            // The handler is async void, so the disposed check guards a click that arrives after
            // disposal.
            if (this.IsDisposed)
            {
                return;
            }

            IEnumerable<IPreviewControllerRegionPlayer> regionPlayers;
            try
            {
                regionPlayers = await this.PreviewController!.RegionPlayers();
            }
            catch (Exception ex)
            {
                // Failures are shown through the error button rather than thrown, because an async
                // void handler has no caller to catch them.
                this.NotifyPreviewError(ex.Message);
                return;
            }

            // Old items are discarded before new ones are built, each with a fresh click handler.
            previewAdvanceContextMenu.Items.Clear();
            if (regionPlayers != null)
            {
                foreach (IPreviewControllerRegionPlayer regionPlayer in regionPlayers)
                {
                    var menuItem = new ToolStripMenuItem(regionPlayer.Name)
                    {
                        Tag = regionPlayer
                    };
                    menuItem.Click += this.PreviewAdvanceContextMenuItem_Click;
                    previewAdvanceContextMenu.Items.Add(menuItem);
                }

                // With several region players, the menu opens just below the button, at (0, 22) on
                // the tool strip for the 22-high button. With one player it advances directly;
                // with none nothing happens.
                if (previewAdvanceContextMenu.Items.Count > 1)
                {
                    Point location = new Point(0, _previewAdvanceButton.Height);
                    previewAdvanceContextMenu.Show(_previewToolStrip, location);
                }
                else if (previewAdvanceContextMenu.Items.Count == 1)
                {
                    await Advance(previewAdvanceContextMenu.Items[0]);
                }
            }
        }

        private async void PreviewAdvanceContextMenuItem_Click(object sender, EventArgs e)
        {
            // The panel is refreshed before the chosen region player advances.
            this.PreviewController!.UpdatePreviewPanel();
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            await this.Advance(menuItem);
        }

        private async Task Advance(ToolStripItem previewAdvanceMenuItem)
        {
            // The menu item's Tag carries the region player that was attached when the menu was
            // built.
            IPreviewControllerRegionPlayer? regionPlayer = (IPreviewControllerRegionPlayer)previewAdvanceMenuItem.Tag;
            await this.PreviewController!.Advance(regionPlayer, canWrap: true);
        }

        private void PreviewDetachButton_Click(object sender, EventArgs e)
        {
            // Detaching moves the container into a new floating form, and WantPreviewForm makes
            // later previews open detached too.
            if (_previewForm == null)
            {
                this.CreatePreviewForm();
                this.WantPreviewForm = true;
                this.OnPreviewDetached();
            }
            else
            {
                // The flag is raised around Close so that PreviewForm_FormClosing docks the
                // container without stopping the preview.
                _userRequestedPreviewDock = true;
                this.ClosePreviewForm();
                this.WantPreviewForm = false;
                _userRequestedPreviewDock = false;
                this.OnPreviewAttached();
            }
        }

        private void PreviewErrorButton_Click(object sender, EventArgs e)
        {
            // Does nothing unless an error is pending.
            if (!string.IsNullOrEmpty(_currentPreviewErrorMessage))
            {
                string s = _currentPreviewErrorMessage;
                // Shown for 10000 ms just below the tool strip. The error is cleared even when the
                // three-second throttle suppresses the tooltip.
                this.UpdateInfoToolTip("Preview Error", s, _previewToolStrip, new Point(0, _previewToolStrip.Height), ToolTipIcon.Warning, 10000);
                this.ClearPreviewError();
            }
        }

        private void EffectiveLocalTimeLinkLabel_Click(object sender, EventArgs e)
        {
            this.EditEffectiveLocalTime();
        }

        private void DeviceLinkLabel_Click(object sender, EventArgs e)
        {
            // DataHelper is set by StartPreviewInternal, and the link is only visible after a
            // preview has started.
            this.ShowSelectDeviceDialog(this.DataHelper!.Settings, out bool dialogAccepted);
            if (dialogAccepted && this.IsPreviewing)
            {
                // After an accepted device change, the current level is restarted so labels are
                // fetched for the new device.
                ILevel previouslyPreviewedLevel = this.LastPreviewedLevel!;
                this.StopPreview(onlyIfDocked: false);
                this.StartPreview(previouslyPreviewedLevel, this.DataHelper);
            }
        }

        private void UpdateInfoToolTip(string title, string message, IWin32Window relativeControl,
            Point location, ToolTipIcon icon, int durationMillis)
        {
            // Shows at most one tooltip every three seconds; calls in between are dropped.
            if (DateTime.Now - _infoToolTipLastShownTime > TimeSpan.FromSeconds(3))
            {
                if (_infoToolTip == null)
                {
                    // The icon is set only when the tooltip is created, so later calls keep the
                    // first icon.
                    _infoToolTip = new ToolTip
                    {
                        IsBalloon = false,
                        Active = true,
                        ToolTipIcon = icon,
                    };
                }

                _infoToolTip.ToolTipTitle = title;
                _infoToolTip.Show(message, relativeControl, location, durationMillis);
                _infoToolTipLastShownTime = DateTime.Now;
            }
        }

        private void UpdatePreviewErrorButton()
        {
            // The button is enabled exactly when a non-empty message is pending.
            _previewErrorButton.Enabled = !string.IsNullOrEmpty(_currentPreviewErrorMessage);
        }

        private void ClearPreviewError()
        {
            _currentPreviewErrorMessage = null;
            this.UpdatePreviewErrorButton();
        }

        private void UpdateEffectiveLocalTimeLabel()
        {
            if (effectiveLocalTimeLinkLabel.InvokeRequired)
            {
                // Uses a blocking Invoke, so a timer thread waits until the label has been
                // updated.
                effectiveLocalTimeLinkLabel.Invoke(new MethodInvoker(this.UpdateEffectiveLocalTimeLabel));
            }
            else
            {
                effectiveLocalTimeLinkLabel.Text = TimeSource.Current.Now.ToString(CultureInfo.CurrentCulture);
                // Repaints at once so the resized label is drawn before it is moved.
                effectiveLocalTimeLinkLabel.Update();

                // Right-aligns the time in the container, with its caption just to the left. For a
                // width of 536, a 120-wide time and a 27-wide caption, the lefts are 416 and 389.
                effectiveLocalTimeLinkLabel.Left = _previewContainer.ClientRectangle.Right
                                                   - effectiveLocalTimeLinkLabel.Width;
                effectiveLocalTimeLabel.Left = effectiveLocalTimeLinkLabel.Left - effectiveLocalTimeLabel.Width;
            }
        }

        private void InitDeviceLabel(DatabaseSettings? dbSettings, ILevel level)
        {
            if (deviceLinkLabel.InvokeRequired)
            {
                // Re-queues itself with the same arguments on the UI thread.
                deviceLinkLabel.Invoke(this.InitDeviceLabel, new object?[] { dbSettings, level });
            }
            else
            {
                // Possible cases:
                //
                // 1. No Cloud connection
                //    Don't show device label
                // 2. Cloud connection, Cloud channel
                //    Show device label
                // 3. Cloud connection, not Cloud channel
                //    Don't show device label

                bool isZalvatroCloudDatabase = dbSettings?.IsZalvatroCloudDatabase ?? false;
                bool isCloudChannel = false;

                if (isZalvatroCloudDatabase)
                {
                    // Selected a Channel or a component in a Channel.
                    if (level is Channel channel)
                    {
                        // A selected channel is checked directly; any other level uses its nearest
                        // ancestor channel, and a missing ancestor counts as not cloud.
                        isCloudChannel = IsCloudChannel(channel);
                    }
                    else
                    {
                        // Selected something else.
                        // See if we can find an ancestor Channel.
                        isCloudChannel = IsCloudChannel(level.FindFirstAncestor<Channel>());
                    }
                }

                // These visibility flags also decide whether GetCloudLabels asks for a device and
                // fetches labels.
                deviceLabel.Visible = isCloudChannel;
                deviceLinkLabel.Visible = isCloudChannel;

                if (isCloudChannel)
                {
                    // Positioned only when shown, because the layout depends on the
                    // effective-local-time label's position.
                    this.UpdateDeviceLabelLocation();
                }
            }
        }

        private static bool IsCloudChannel(Channel? channel)
        {
            bool isCloudChannel = false;
            // A null channel counts as not cloud.
            if (channel is not null)
            {
                isCloudChannel = channel.DeploymentType == MachineDeploymentType.Cloud;
            }

            return isCloudChannel;
        }

        private void UpdateDeviceLabel()
        {
            if (deviceLinkLabel.InvokeRequired)
            {
                deviceLinkLabel.Invoke(this.UpdateDeviceLabel);
            }
            else
            {
                // A hidden device label is neither refreshed nor moved.
                if (deviceLabel.Visible)
                {
                    this.UpdateDeviceLabelLocation();
                }
            }
        }

        private void UpdateDeviceLabelLocation()
        {
            // Shows the device name, or nothing when no device is selected.
            deviceLinkLabel.Text = this.SelectedDevice?.DeviceName ?? string.Empty;
            deviceLinkLabel.Update();
            // Packs right to left with a 10-pixel gap before the time caption. With the caption at
            // 389 and an 80-wide name, the link goes to 299 and the 45-wide "Device:" caption to
            // 254.
            deviceLinkLabel.Left = effectiveLocalTimeLabel.Left - deviceLinkLabel.Width - 10;
            deviceLabel.Left = deviceLinkLabel.Left - deviceLabel.Width;
        }

        private void PreviewActualSizeCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Applied at once while previewing; otherwise OnPreviewReady reads the check box when
            // the next preview starts.
            if (this.IsPreviewing)
            {
                this.PreviewController!.IsActualSize = _previewActualSizeCheckBox.Checked;
            }
        }

        private void CreatePreviewForm()
        {
            if (_previewForm == null)
            {
                _previewForm = this.NewDetachedForm();
                // The first detach places the form over this control, with a client area the size
                // of the container. Later detaches reuse the bounds saved on close.
                if (_lastPreviewFormBounds.IsEmpty)
                {
                    _previewForm.ClientSize = _previewContainer.Size;
                    _previewForm.Location = this.PointToScreen(new Point(0, 0));
                }
                else
                {
                    _previewForm.Bounds = _lastPreviewFormBounds;
                }

                _previewForm.FormClosing += this.PreviewForm_FormClosing;
                _previewForm.Text = "Preview";
            }

            // Adding the container here removes it from this control, since a control can have
            // only one parent.
            _previewForm.Controls.Add(_previewContainer);
            this.ShowPreviewContainer();

            _previewDetachButton.Image = Properties.Resources.DockIcon;
            _previewDetachButton.ToolTipText = "Dock";
            // Show is skipped when a reused form is already on screen, for example during a
            // restart.
            if (_previewForm.Visible == false)
            {
                _previewForm.Show(this);
            }
        }

        private void ClosePreviewForm()
        {
            _previewForm?.Close();
        }

        private void PreviewForm_FormClosing(object? sender, FormClosingEventArgs e)
        {
            if (_previewForm != null)
            {
                // Bounds are saved before the container is moved back into this control.
                _lastPreviewFormBounds = _previewForm.Bounds;
                this.Controls.Add(_previewContainer);
                this.Visible = true;
                this.Dock = DockStyle.Fill;
                this.ShowPreviewContainer();
                _previewDetachButton.Image = Properties.Resources.DetachIcon;
                _previewDetachButton.ToolTipText = "Detach";
                // Cleared before StopPreview so that the stop takes the docked DisposePreview
                // path.
                _previewForm = null;

                if (_userRequestedPreviewDock == false)
                {
                    // User clicked the X on the form.
                    this.StopPreview(onlyIfDocked: false);
                }
            }
        }

        private Form NewDetachedForm()
        {
            // The 300x100 client size is only a starting value; CreatePreviewForm replaces it.
            // Manual start position lets the assigned Location take effect.
            return new Form
            {
                Owner = this.FindForm(),
                ClientSize = new Size(300, 100),
                ControlBox = true,
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                MaximizeBox = false,
                MinimizeBox = false,
                ShowIcon = false,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
            };
        }

        private void Timer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
        {
            this.HandleTimerElapsed(e);
        }

        private void HandleTimerElapsed(System.Timers.ElapsedEventArgs e)
        {
            // Queued rather than blocking, so the timer thread never waits on the UI.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(_timerElapsedInvoker, e);
            }
            else
            {
                this.UpdateEffectiveLocalTimeLabel();
            }
        }

        private void DisposeRuntimeControlsAndForms()
        {
            // Disposes the floating form directly, without running the stop path through
            // FormClosing.
            if (_previewForm != null)
            {
                _previewForm.Dispose();
                _previewForm = null;
            }

            if (_infoToolTip != null)
            {
                _infoToolTip.Dispose();
                _infoToolTip = null;
            }

            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }

        private void PreviewController_ErrorReported(object? sender, FieldEventArgs<string> e)
        {
            this.NotifyPreviewError(e.Value);
        }

        private void NotifyPreviewError(string message)
        {
            if (this.InvokeRequired)
            {
                // Re-queues itself with the message on the UI thread.
                this.BeginInvoke(this.NotifyPreviewError, new[] { message });
            }
            else
            {
                // Only the latest error is kept; each new report replaces the previous text and
                // adds the same guidance lines.
                _currentPreviewErrorMessage = $"{message}\r\n\r\n" +
                                              $"To view the specifics of the error, open the Content Experience Builder log file.\r\n" +
                                              $"To allow the content to be played again, choose Tools|Settings and click the 'Clear Content Errors' button.";
                this.UpdatePreviewErrorButton();
            }
        }

        private void ShowPreviewContainer()
        {
            _previewContainer.Visible = true;
            _previewContainer.Dock = DockStyle.Fill;
        }

        private Task<IDictionary<string, string>> GetCloudLabels(IDataLookupHelper? dataHelper)
        {
            DatabaseSettings? dbSettings = dataHelper?.Settings;

            // Relies on InitDeviceLabel having run first in StartPreviewInternal.
            bool showDeviceLabel = this.deviceLabel.Visible;

            IDictionary<string, string> cloudLabels = new Dictionary<string, string>();
            Task<IDictionary<string, string>>? getLabelsTask = null;

            if (showDeviceLabel)
            {
                // With no device chosen yet, the user is asked for one. Whether the dialog was
                // accepted is ignored here; only SelectedDevice is checked afterwards.
                if (this.SelectedDevice == null)
                {
                    this.ShowSelectDeviceDialog(dbSettings, out bool dialogAccepted);
                }

                if (this.SelectedDevice == null)
                {
                    // Should normally not get here unless user hit "No" when prompted.
                    // Play with no cloud labels.
                    this.SelectedDevice = new CloudDeviceData(new DeviceViewModel());
                    // The placeholder device carries an empty label set, so the preview plays
                    // without cloud labels.
                    this.SelectedDevice.UpdateLabels(new Dictionary<string, string>());
                }

                // A fetch starts only when the controller needs labels at start and the device has
                // no label values; otherwise the device's current labels are used.
                if (this.PreviewController!.NeedsLabelsInitially && !this.SelectedDevice.LabelsHaveValues)
                {
                    CloudAccessSettings cloudSettings = this.GetCloudAccessSettings(dbSettings);
                    getLabelsTask = this.LabelsFetcher.GetLabelsForDevice(cloudSettings, this.SelectedDevice.DeviceId);
                }
                else
                {
                    cloudLabels = this.SelectedDevice.Labels;
                }
            }
            else
            {
                cloudLabels = new Dictionary<string, string>();
            }

            // Without a fetch, the labels come back as an already completed task, which
            // StartPreviewInternal handles synchronously.
            return getLabelsTask ?? Task.FromResult(cloudLabels);
        }

        private void ShowSelectDeviceDialog(DatabaseSettings? dbSettings, out bool dialogAccepted)
        {
            var cloudSettings = this.GetCloudAccessSettings(dbSettings);
            string previousDeviceId = this.SelectedDevice?.DeviceId ?? string.Empty;
            // The dialog preselects the previously chosen device, or none for a first selection.
            var vm = new DeviceListViewModel(cloudSettings, "Select Device", previousDeviceId, null);

            bool? result = new DeviceDialog(vm).ShowDialogFromWinForms(this);
            dialogAccepted = result.GetValueOrDefault();

            // An accepted dialog with nothing selected keeps the previous device.
            if (dialogAccepted && vm.SelectedItem != null)
            {
                this.SelectedDevice = new CloudDeviceData(vm.SelectedItem);
            }
        }

        private CloudAccessSettings GetCloudAccessSettings(DatabaseSettings? dbSettings)
        {
            var cloudSettings = new CloudAccessSettings
            {
                BaseUrl = Utilities.UiUtil.GetZalvatroCloudUrl(),
                TokenContainer = this.AccessTokenContainer,
                CompanyId = dbSettings?.ZalvatroCloudCompanyId ?? Guid.Empty
            };

            return cloudSettings;
        }

        private void HandleLabelsRetrieved(ILevel level, IDictionary<string, string> cloudLabels)
        {
            if (this.InvokeRequired)
            {
                // Re-queues itself on the UI thread; a call already on that thread continues
                // directly.
                this.BeginInvoke(this.HandleLabelsRetrieved, new object[] { level, cloudLabels });
            }
            else
            {
                // Refreshes the device name first, since a device may have just been chosen or
                // fetched.
                this.UpdateDeviceLabel();
                this.OnPreviewReady(level, cloudLabels);
            }
        }

        private void OnPreviewReady(ILevel level, IDictionary<string, string> cloudLabels)
        {
            PreviewData playlistAndContext =
                PreviewUtil.PlaylistAndContextForPreview(level, this.DataHelper!, out Guid layoutId);

            // The labels are applied to the playback context before the controller receives it.
            playlistAndContext.Context.UpdateCloudLabels(cloudLabels);

            // Initializes the PlayerPreviewService in PreviewControllerService.
            this.PreviewController!.Initialize(
                _previewContainer,
                this.ControlPanelHeight,
                this,
                playlistAndContext.PreviewPlaylist,
                playlistAndContext.Context,
                this.SelectedDevice?.DeviceId,
                layoutId);

            // Initialize can leave the controller uninitialized, and the control may already be
            // disposed. In either case the preview is stopped instead of started, so
            // PreviewStarted is never raised and IsBusy is cleared here.
            if (this.IsDisposed == false && this.PreviewController != null && this.PreviewController.IsInitialized)
            {
                // The check box state is applied before Start so playback begins at the chosen
                // size.
                this.PreviewController.IsActualSize = _previewActualSizeCheckBox.Checked;
                this.PreviewController.Start();

                this.LastPreviewedLevel = level;

                // LastPreviewedLevel is set before PreviewStarted is raised, so subscribers can
                // already see which level is playing.
                this.RaiseOnPreviewStarted();
            }
            else
            {
                this.IsBusy = false;
                this.StopPreview();
            }
        }
    }
}
