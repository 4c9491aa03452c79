/*
 * Drives a single screenshot panel for the player status view. GetScreenshotCommand looks up the
 * machine and asks the status retriever for a screenshot, then shows the panel with a waiting
 * message. The retriever's StatusReceived event loads the returned stream into an Image, and
 * StatusError puts a formatted error in the panel text. SaveScreenshotCommand writes the current
 * image as PNG to a path from the dialog service, and CloseScreenshotCommand releases the image
 * and hides the panel. The panel flag and the screenshot field together decide which requests and
 * events are acted on, and Cleanup unsubscribes from and disposes the retriever.
 */
namespace ContentManager.UI.ViewModels.PlayerStatus
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using CommunityToolkit.Mvvm.Input;
    using ContentManager.DataModel;
    using ZALVATRO.ContentManagerShared.NetworkMonitor;
    using ZalvaTro.UtilWpf.ViewModels;

    /// <summary>
    /// Player Status screenshot view model class
    /// </summary>
    public class PlayerStatusScreenshotViewModel : MvvmViewModelBase
    {
        /// <summary>
        /// Owned by this view model: subscribed to in the constructor, then unsubscribed and
        /// disposed in Cleanup.
        /// </summary>
        private readonly IStatusRetriever _statusRetriever;
        private readonly IDataLookupHelper _dataHelper;
        private readonly IPlayerStatusViewDialogRequests _dialogRequests;
        private bool _isScreenshotPanelVisible;
        private string _screenshotPanelText;
        /// <summary>
        /// At most one image is held; every path that replaces it calls DisposeScreenshot first.
        /// </summary>
        private Image? _screenshot;
        private IRelayCommand? _closeScreenshotCommand;
        private IRelayCommand? _getScreenshotCommand;
        private IRelayCommand? _saveScreenshotCommand;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayerStatusScreenshotViewModel" /> class.
        /// </summary>
        /// <param name="statusRetriever">The retriever.</param>
        public PlayerStatusScreenshotViewModel(IStatusRetriever statusRetriever, IDataLookupHelper dataHelper, IPlayerStatusViewDialogRequests dialogRequests)
        {
            _dataHelper = dataHelper;
            _dialogRequests = dialogRequests;
            _statusRetriever = statusRetriever ?? throw new ArgumentNullException(nameof(statusRetriever));
            // Events can arrive before any screenshot is requested; retriever_StatusReceived
            // ignores them while the panel is hidden.
            _statusRetriever.StatusReceived += retriever_StatusReceived;
            _statusRetriever.StatusError += retriever_StatusError;
        }

        #endregion Constructors

        /// <summary>
        /// Gets the close screenshot command.
        /// </summary>
        public IRelayCommand CloseScreenshotCommand
        {
            get
            {
                // Created lazily once, so every binding gets the same command instance.
                if (_closeScreenshotCommand == null)
                {
                    _closeScreenshotCommand = new RelayCommand(CloseScreenshot);
                }

                return _closeScreenshotCommand;
            }
        }

        /// <summary>
        /// Gets the get screenshot command.
        /// </summary>
        public IRelayCommand GetScreenshotCommand
        {
            get
            {
                if (_getScreenshotCommand == null)
                {
                    // CanGetScreenshot is the can-execute check, so the command is enabled only
                    // for device data with a non-blank device name that reports a screenshot
                    // available.
                    _getScreenshotCommand = new RelayCommand<PlayerStatusDeviceRequestData>(GetScreenshot, CanGetScreenshot);
                }

                return _getScreenshotCommand;

            }
        }

        /// <summary>
        /// Gets the save screenshot command.
        /// </summary>
        public IRelayCommand SaveScreenshotCommand
        {
            get
            {
                if (_saveScreenshotCommand == null)
                {
                    _saveScreenshotCommand = new RelayCommand(SaveScreenshot);
                }

                return _saveScreenshotCommand;

            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is screenshot panel visible.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is screenshot panel visible; otherwise, <c>false</c>.
        /// </value>
        public bool IsScreenshotPanelVisible
        {
            get { return _isScreenshotPanelVisible; }
            private set { SetProperty(ref _isScreenshotPanelVisible, value); }
        }

        /// <summary>
        /// Gets the screenshot panel text.
        /// </summary>
        /// <value>The screenshot panel text.</value>
        public string ScreenshotPanelText
        {
            get { return _screenshotPanelText; }
            private set { SetProperty(ref _screenshotPanelText, value); }
        }

        /// <summary>
        /// Gets the screenshot.
        /// </summary>
        /// <value>The screenshot.</value>
        public Image? Screenshot
        {
            get
            {
                return _screenshot;
            }

            private set
            {
                // The old image is disposed first, and a clone is stored so the caller keeps
                // ownership of the image it passed; assigning null only clears.
                DisposeScreenshot();
                if (value != null)
                {
                    _screenshot = (Image)value.Clone();
                    OnPropertyChanged("Screenshot");
                }
            }
        }

        private void SetScreenshot(Stream? screenshotStream)
        {
            DisposeScreenshot();
            if (screenshotStream != null)
            {
                _screenshot = Image.FromStream(screenshotStream);
                OnPropertyChanged(nameof(Screenshot));
            }
        }

        /// <summary>
        /// Cleans up any WPF resources belonging to this object for the benefit
        /// of garbage collecting a WPF window.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (_statusRetriever != null)
            {
                _statusRetriever.StatusReceived -= retriever_StatusReceived;
                _statusRetriever.StatusError -= retriever_StatusError;
                // After this the retriever is disposed, so the instance must not be used for
                // further requests.
                _statusRetriever.Dispose();
            }

            DisposeScreenshot();
        }

        private void DisposeScreenshot()
        {
            var screenshot = _screenshot;
            if (screenshot != null)
            {
                screenshot.Dispose();
                _screenshot = null;

                // Notification is raised only when an image was actually released, so clearing an
                // already empty field is silent.
                OnPropertyChanged(nameof(Screenshot));
            }
        }

        private void CloseScreenshot()
        {
            DisposeScreenshot();
            // Hiding the panel resets the gate that GetScreenshot and retriever_StatusReceived
            // check, so a new request can be made.
            IsScreenshotPanelVisible = false;
        }

        private bool CanGetScreenshot(PlayerStatusDeviceRequestData deviceData)
        {
            return deviceData != null &&
                !string.IsNullOrWhiteSpace(deviceData.DeviceName) &&
                deviceData.IsScreenshotAvailable;
        }

        private void GetScreenshot(PlayerStatusDeviceRequestData deviceData)
        {
            // A visible panel means a request is pending or an image is shown, so a repeated click
            // does not start a second fetch.
            if (IsScreenshotPanelVisible)
            {
                return;
            }

            var machineId = deviceData.MachineId;

            // The screenshot request needs the machine, so look it up by its id
            var machine = _dataHelper.FindMachine(machineId);
            if (machine != null)
            {
                // The call's result is not used here; the screenshot or error comes back through
                // the retriever's events.
                _statusRetriever.FetchDeviceStatusDataAsync(
                    StatusDataItems.Screenshot, machine, deviceData.DeviceName);
                IsScreenshotPanelVisible = true;
                ScreenshotPanelText = "Retrieving screenshot...";
                return;
            }
            // On a failed lookup the panel stays hidden and the failure is only logged.
            Logging.Logger.ErrorFormat("MachineId {0} was not valid in GetScreenshot.", machineId);
        }

        private void SaveScreenshot()
        {
            var screenshot = Screenshot;
            if (screenshot is null)
            {
                return;
            }

            // Any earlier error text is cleared before the attempt and is replaced again only if
            // saving throws.
            ScreenshotPanelText = null;

            try
            {
                var path = _dialogRequests.ShowFileSaveDialog();
                // A null or empty path from the dialog means nothing is written.
                if (!string.IsNullOrEmpty(path))
                {
                    // Failures from the dialog or from Save land in the catch below and are shown
                    // as panel text rather than thrown.
                    screenshot.Save(path, ImageFormat.Png);
                }
            }
            catch (Exception e)
            {
                ScreenshotPanelText = "Unable to save screenshot.";
                Logging.Logger.Error("Unexpected error saving screenshot.", e);
            }
        }

        private void retriever_StatusError(object? sender, MachineStatusDataRequestErrorEventArgs e)
        {
            if (e.Error != null)
            {
                // Only events that carry an Error are reported; the "status-ScreenshotError"
                // resource is a format string that gets the device name.
                Logging.Logger.Warn($"Error retrieving screenshot for {e.MachineStatusRequest.DeploymentIdentifier.Name}.", e.Error);
                var statusFormatText = (string)System.Windows.Application.Current.FindResource("status-ScreenshotError");
                ScreenshotPanelText = string.Format(statusFormatText!, e.MachineStatusRequest.DeviceName);
            }
        }

        /// <summary>
        /// A status is accepted only while the panel is visible and no image is loaded, so the
        /// first screenshot wins. A reply arriving after the panel was closed is dropped because
        /// the panel is hidden.
        /// </summary>
        private void retriever_StatusReceived(object? sender, PlayerStatusEventArgs e)
        {
            // Only update this vm once!
            if (Screenshot is null && IsScreenshotPanelVisible)
            {
                // Screenshot
                if (e.StatusData is { } statusData &&
                    statusData.Screenshot is { })
                {
                    SetScreenshot(statusData.Screenshot);
                    // Clearing the text removes the "Retrieving screenshot..." message once the
                    // image is shown.
                    ScreenshotPanelText = null;
                }
            }
        }
    }
}
