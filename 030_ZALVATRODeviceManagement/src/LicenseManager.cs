using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ContentManager.Util;
using ZalvaTro.Base;
using IHttpClientFactory = ZALVATRO.UtilWebApiClient.IHttpClientFactory;

namespace ZALVATRO.DeviceManagement
{
    /// <summary>
    /// The device's licence as the player sees it. Demo and LegacyLicensed come only from a legacy
    /// licence; <see cref="LicenseManager"/> itself reports Licensed for an activated cloud licence
    /// and Unlicensed otherwise.
    /// </summary>
    public enum LicenseManagerLicenseState
    {
        Unlicensed,
        Demo,
        LegacyLicensed,
        Licensed
    }

    public class LicenseManagerLicenseStateChangedEventArgs : EventArgs
    {
        public LicenseManagerLicenseState OldValue { get; }

        public LicenseManagerLicenseState NewValue { get; }

        public LicenseManagerLicenseStateChangedEventArgs(LicenseManagerLicenseState oldValue, LicenseManagerLicenseState newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

    /// <summary>
    /// Keeps the device's cloud licence: reads the stored licence, activates a new one through the
    /// cloud's certificate activation, and relays the events of the licence's cloud connection with
    /// itself as sender. A legacy licence key cannot be validated here, so it is always refused.
    /// </summary>
    public class LicenseManager : ILicenseActivator, IAccessTokenContainer, IDisposable
    {
        private readonly object _lock = new object();
        private readonly ICloudLicenseRepository _repo;
        private readonly ICommandExecutorFactory _commandExecutorFactory;
        private readonly IMqttClientFactory _mqttClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly string _playerVersion;
        private CloudLicenseManager _cloudLicenseManager;
        private LicenseManagerLicenseState _licenseState;
        private bool _isLicenseStateInitialized;
        private bool _isCloudConnected;
        private string _accessToken;

        public LicenseManager(
            string cloudStateFolderPath,
            IDataProtector dataProtector,
            ICloudLicenseCertificateRepository certRepo,
            ICommandExecutorFactory commandExecutorFactory,
            IMqttClientFactory mqttClientFactory,
            IHttpClientFactory httpClientFactory,
            string playerVersion)
        {
            _repo = new CloudLicenseRepository(cloudStateFolderPath, dataProtector, certRepo);
            _commandExecutorFactory = commandExecutorFactory ?? throw new ArgumentNullException(nameof(commandExecutorFactory));
            _mqttClientFactory = mqttClientFactory ?? throw new ArgumentNullException(nameof(mqttClientFactory));
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            _playerVersion = playerVersion;
        }

        #region Licence state

        public static string LicenseStateDescription(LicenseManagerLicenseState state, int demoDaysRemaining = -1)
        {
            switch (state)
            {
                case LicenseManagerLicenseState.Licensed:
                    return "Application licensed";
                case LicenseManagerLicenseState.LegacyLicensed:
                    return "Application licensed (legacy)";
                case LicenseManagerLicenseState.Demo:
                    return demoDaysRemaining < 0
                        ? "Demo license"
                        : $"Demo license ({demoDaysRemaining} {(demoDaysRemaining == 1 ? "day" : "days")} remaining)";
                default:
                    return "License expired or invalid";
            }
        }

        public event EventHandler<LicenseManagerLicenseStateChangedEventArgs> LicenseStateChanged;

        public event EventHandler ActivatedWithoutOperation;

        public LicenseManagerLicenseState LicenseState
        {
            get
            {
                lock (_lock)
                {
                    return _licenseState;
                }
            }
        }

        /// <summary>
        /// The first state is always reported, so listeners learn it even when it is Unlicensed.
        /// </summary>
        private void SetLicenseState(LicenseManagerLicenseState value)
        {
            LicenseManagerLicenseState oldValue;
            bool wasInitialized;
            lock (_lock)
            {
                oldValue = _licenseState;
                _licenseState = value;
                wasInitialized = _isLicenseStateInitialized;
                _isLicenseStateInitialized = true;
            }

            if (oldValue != value || !wasInitialized)
            {
                LicenseStateChanged?.Invoke(this, new LicenseManagerLicenseStateChangedEventArgs(oldValue, value));
            }
        }

        /// <summary>
        /// Reads the stored cloud licence and, when it is activated, connects it.
        /// </summary>
        public Task Initialize()
        {
            return UseCloudLicense(new CloudLicense(_repo)).Initialize();
        }

        #endregion Licence state

        #region Activation

        /// <summary>
        /// A legacy key is refused. A cloud operation activates with its invite code, or with the
        /// device's hardware ID when the code is empty; a refusal or error fails the operation.
        /// </summary>
        public void Activate(LicenseActivationOperation op)
        {
            if (op == null)
            {
                throw new ArgumentNullException(nameof(op));
            }

            if (!string.IsNullOrEmpty(op.LegacyLicenseKey))
            {
                Logging.Logger.Warn("Legacy license key refused: legacy license keys cannot be validated.");
                op.SetFailure(new NotSupportedException("Legacy license keys cannot be validated. Activate with an invite code instead."));
                return;
            }

            CloudActivator activator = string.IsNullOrEmpty(op.InviteCode)
                ? new HardwareNumberBasedActivator(_playerVersion, _mqttClientFactory.PreferredConnectionType)
                : new InviteCodeBasedActivator(_playerVersion, _mqttClientFactory.PreferredConnectionType, op.InviteCode);
            _ = CompleteActivation(op, activator);
        }

        private async Task CompleteActivation(LicenseActivationOperation op, CloudActivator activator)
        {
            try
            {
                string refusal = await TryActivateCloudLicense(activator).ConfigureAwait(false);
                if (refusal == null)
                {
                    op.SetSuccess();
                }
                else
                {
                    op.SetFailure(new Exception(refusal));
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error activating cloud license.", ex);
                op.SetFailure(ex);
            }
        }

        /// <summary>
        /// A refusal from the cloud is logged and leaves the licence state as it was; errors throw.
        /// On success the new licence is stored and starts connecting, without waiting for the
        /// connection.
        /// </summary>
        public Task ActivateCloudLicense(CloudActivator activator)
        {
            return TryActivateCloudLicense(activator);
        }

        /// <returns>Null when the licence was activated; otherwise why it was not.</returns>
        private async Task<string> TryActivateCloudLicense(CloudActivator activator)
        {
            if (activator == null)
            {
                throw new ArgumentNullException(nameof(activator));
            }

            var response = await activator.ExecuteAsync(_httpClientFactory).ConfigureAwait(false);
            if (response is ActivationFailure failure)
            {
                Logging.Logger.Warn($"Cloud license activation refused ({(int)failure.StatusCode}): {failure.Message}");
                return failure.Message;
            }

            // CloudLicense reads as Expired when the licence could not be stored.
            var cloudLicense = new CloudLicense(_repo, (ActivationSuccess)response);
            var initializing = UseCloudLicense(cloudLicense).Initialize();
            _ = initializing.ContinueWith(
                t => Logging.Logger.Error("Error connecting activated cloud license.", t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);

            return cloudLicense.LicenseState == CloudLicenseState.Activated
                ? null
                : "The activated license could not be stored. See log file for details.";
        }

        #endregion Activation

        #region Cloud licence manager

        /// <summary>
        /// Replaces the current licence's manager (disposing the old one) with one for the given
        /// licence; the caller initializes it.
        /// </summary>
        private CloudLicenseManager UseCloudLicense(CloudLicense cloudLicense)
        {
            var manager = new CloudLicenseManager(cloudLicense, _playerVersion, _commandExecutorFactory, _mqttClientFactory, _httpClientFactory);
            manager.StateChanged += CloudLicenseManager_StateChanged;
            manager.ShadowUpdateDelta += CloudLicenseManager_ShadowUpdateDelta;
            manager.ScreenshotRequestReceived += CloudLicenseManager_ScreenshotRequestReceived;
            manager.LogRequestReceived += CloudLicenseManager_LogRequestReceived;
            manager.TokenReceived += CloudLicenseManager_TokenReceived;
            manager.DeploymentUpdateReceived += CloudLicenseManager_DeploymentUpdateReceived;
            manager.SoftwareUpdateReceived += CloudLicenseManager_SoftwareUpdateReceived;
            manager.LicenseDeactivated += CloudLicenseManager_LicenseDeactivated;
            manager.ConnectionTimedOut += CloudLicenseManager_ConnectionTimedOut;

            CloudLicenseManager oldManager;
            lock (_lock)
            {
                oldManager = _cloudLicenseManager;
                _cloudLicenseManager = manager;
            }

            DisposeCloudLicenseManager(oldManager);
            return manager;
        }

        private void DisposeCloudLicenseManager(CloudLicenseManager manager)
        {
            if (manager == null)
            {
                return;
            }

            manager.StateChanged -= CloudLicenseManager_StateChanged;
            manager.ShadowUpdateDelta -= CloudLicenseManager_ShadowUpdateDelta;
            manager.ScreenshotRequestReceived -= CloudLicenseManager_ScreenshotRequestReceived;
            manager.LogRequestReceived -= CloudLicenseManager_LogRequestReceived;
            manager.TokenReceived -= CloudLicenseManager_TokenReceived;
            manager.DeploymentUpdateReceived -= CloudLicenseManager_DeploymentUpdateReceived;
            manager.SoftwareUpdateReceived -= CloudLicenseManager_SoftwareUpdateReceived;
            manager.LicenseDeactivated -= CloudLicenseManager_LicenseDeactivated;
            manager.ConnectionTimedOut -= CloudLicenseManager_ConnectionTimedOut;
            manager.Dispose();
        }

        private CloudLicenseManager CurrentCloudLicenseManager
        {
            get
            {
                lock (_lock)
                {
                    return _cloudLicenseManager;
                }
            }
        }

        private CloudLicenseManager DemandCloudLicenseManager(string methodName)
        {
            return CurrentCloudLicenseManager ?? throw new InvalidOperationException($"{methodName}: the license manager is not initialized.");
        }

        #endregion Cloud licence manager

        #region Events

        public event EventHandler<CloudConnectedEventArgs> CloudConnected;
        public event EventHandler CloudDisconnected;
        public event EventHandler<ShadowUpdateDeltaEventArgs> ShadowUpdateDelta;
        public event EventHandler<FieldEventArgs<ScreenshotMessage>> ScreenshotRequestReceived;
        public event EventHandler<FieldEventArgs<LogMessage>> LogRequestReceived;
        public event EventHandler<FieldEventArgs<TokenMessage>> TokenReceived;
        public event EventHandler<FieldEventArgs<DeploymentMessage>> DeploymentUpdateReceived;
        public event EventHandler<SoftwareUpdateEventArgs> SoftwareUpdateReceived;
        public event EventHandler LicenseDeactivated;
        public event EventHandler ConnectionTimedOut;

        /// <summary>
        /// Maps the cloud licence's state onto the licence state, and reports the connection
        /// coming and going. On connect, a shadow state a CloudConnected handler hands back is
        /// published.
        /// </summary>
        private void CloudLicenseManager_StateChanged(object sender, CloudLicenseManagerStateChangedEventArgs e)
        {
            SetLicenseState(e.NewValue == CloudLicenseManagerState.Expired
                ? LicenseManagerLicenseState.Unlicensed
                : LicenseManagerLicenseState.Licensed);

            bool isConnected = e.NewValue == CloudLicenseManagerState.ValidAndConnected;
            bool wasConnected;
            lock (_lock)
            {
                wasConnected = _isCloudConnected;
                _isCloudConnected = isConnected;
            }

            if (isConnected && !wasConnected)
            {
                var args = new CloudConnectedEventArgs();
                CloudConnected?.Invoke(this, args);
                if (args.ShadowState != null)
                {
                    _ = UpdateShadowAsync(args.ShadowState).ContinueWith(
                        t => Logging.Logger.Error("Error publishing shadow state on connect.", t.Exception),
                        TaskContinuationOptions.OnlyOnFaulted);
                }
            }
            else if (wasConnected && !isConnected)
            {
                CloudDisconnected?.Invoke(this, EventArgs.Empty);
            }
        }

        private void CloudLicenseManager_ShadowUpdateDelta(object sender, ShadowUpdateDeltaEventArgs e)
        {
            ShadowUpdateDelta?.Invoke(this, e);
        }

        private void CloudLicenseManager_ScreenshotRequestReceived(object sender, FieldEventArgs<ScreenshotMessage> e)
        {
            ScreenshotRequestReceived?.Invoke(this, e);
        }

        private void CloudLicenseManager_LogRequestReceived(object sender, FieldEventArgs<LogMessage> e)
        {
            LogRequestReceived?.Invoke(this, e);
        }

        private void CloudLicenseManager_TokenReceived(object sender, FieldEventArgs<TokenMessage> e)
        {
            lock (_lock)
            {
                _accessToken = e.Value.Token;
            }

            TokenReceived?.Invoke(this, e);
        }

        private void CloudLicenseManager_DeploymentUpdateReceived(object sender, FieldEventArgs<DeploymentMessage> e)
        {
            DeploymentUpdateReceived?.Invoke(this, e);
        }

        private void CloudLicenseManager_SoftwareUpdateReceived(object sender, SoftwareUpdateEventArgs e)
        {
            SoftwareUpdateReceived?.Invoke(this, e);
        }

        private void CloudLicenseManager_LicenseDeactivated(object sender, EventArgs e)
        {
            LicenseDeactivated?.Invoke(this, e);
        }

        private void CloudLicenseManager_ConnectionTimedOut(object sender, EventArgs e)
        {
            ConnectionTimedOut?.Invoke(this, e);
        }

        #endregion Events

        #region Wrappers for the cloud licence manager

        /// <summary>
        /// The device's access token for the cloud's REST services, once the cloud has sent it.
        /// </summary>
        public string AccessToken
        {
            get
            {
                lock (_lock)
                {
                    return _accessToken;
                }
            }
        }

        public string DeviceId => CurrentCloudLicenseManager?.DeviceId;

        public string DeviceName => CurrentCloudLicenseManager?.DeviceName;

        public void TriggerAttributesUpdate()
        {
            DemandCloudLicenseManager(nameof(TriggerAttributesUpdate)).TriggerAttributesUpdate();
        }

        public Task RequestLogUpload()
        {
            return DemandCloudLicenseManager(nameof(RequestLogUpload)).RequestLogUpload();
        }

        public Task PublishCommand(PlayerCommandMessage message, IEnumerable<string> deviceNames)
        {
            return DemandCloudLicenseManager(nameof(PublishCommand)).PublishCommand(message, deviceNames);
        }

        public Task UpdateShadowAsync(object state)
        {
            return DemandCloudLicenseManager(nameof(UpdateShadowAsync)).UpdateShadowAsync(state);
        }

        public ScreenshotMessage CheckForPendingScreenshotMessage()
        {
            return CurrentCloudLicenseManager?.CheckForPendingScreenshotMessage();
        }

        public Task UploadScreenshotAsync(ScreenshotMessage message, Stream screenshotStream, string fileName)
        {
            return DemandCloudLicenseManager(nameof(UploadScreenshotAsync)).UploadScreenshotAsync(message, screenshotStream, fileName);
        }

        public Task UploadLogsAsync(LogMessage message, IEnumerable<string> filePaths)
        {
            return DemandCloudLicenseManager(nameof(UploadLogsAsync)).UploadLogsAsync(message, filePaths);
        }

        public Task<IDictionary<string, string>> GetLabelsForDevice()
        {
            return DemandCloudLicenseManager(nameof(GetLabelsForDevice)).GetLabelsForDevice(this);
        }

        public Task<string> DownloadDeploymentAsync(string signedUrl)
        {
            return DemandCloudLicenseManager(nameof(DownloadDeploymentAsync)).DownloadDeploymentAsync(signedUrl);
        }

        public Task<CloudDeploymentInfo> DownloadDeploymentAsync(string deploymentId, string version)
        {
            return DemandCloudLicenseManager(nameof(DownloadDeploymentAsync)).DownloadDeploymentAsync(deploymentId, version, AccessToken);
        }

        public void NotifyPlayerStarted()
        {
            CurrentCloudLicenseManager?.NotifyPlayerStarted();
        }

        public void NotifyPlayerStopped(int reason)
        {
            CurrentCloudLicenseManager?.NotifyPlayerStopped(reason);
        }

        public void NotifySoftwareUpdateProgress(string message, string eventId)
        {
            CurrentCloudLicenseManager?.NotifySoftwareUpdateProgress(message, eventId);
        }

        public void NotifySoftwareUpdateFailed(string message, string eventId)
        {
            CurrentCloudLicenseManager?.NotifySoftwareUpdateFailed(message, eventId);
        }

        #endregion Wrappers for the cloud licence manager

        public void Dispose()
        {
            CloudLicenseManager manager;
            lock (_lock)
            {
                manager = _cloudLicenseManager;
                _cloudLicenseManager = null;
            }

            DisposeCloudLicenseManager(manager);
        }
    }
}
