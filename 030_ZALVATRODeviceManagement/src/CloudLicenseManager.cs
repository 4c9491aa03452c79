/*
 * Keeps one cloud client connection alive for an activated cloud licence and passes its traffic on
 * to the rest of the player. Initialize either marks the licence Expired or, for an activated
 * licence, may first migrate it to WebSocket, then lazily creates the client and runs a connector.
 * The connector's result decides what follows: connected, deactivated, timed out or canceled.
 * Client events are re-raised as this manager's own events, and unexpected disconnects start a
 * fresh connect attempt. One lock guards the state, the client, the current connector and the
 * pending screenshot. Deactivate, a timeout and Dispose all tear down through the same pair of
 * steps: cancel the connector, then dispose the client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.Util;
using ZalvaTro.Base;
using ZALVATRO.UtilWebApiClient;
using IHttpClientFactory = ZALVATRO.UtilWebApiClient.IHttpClientFactory;

namespace ZALVATRO.DeviceManagement
{
    /// <summary>
    /// Owns the CloudClient it creates: only DisposeCloudClient unsubscribes from it and disposes
    /// it, and outside callers reach it only through the wrapper methods below.
    /// </summary>
    internal class CloudLicenseManager : IDisposable
    {
        /// <summary>
        /// Guards _state, _isStateInitialized, _cloudClient, _cloudClientConnector and
        /// _pendingScreenshotMessage; the State setter, SetCloudClientConnector and
        /// DisposeCloudClient release it before raising events, cancelling or disposing.
        /// </summary>
        private readonly object _lock = new object();

        private readonly CloudLicense _cloudLicense;
        private CloudClient _cloudClient;
        /// <summary>
        /// One instance is handed to every connector this manager creates, across all connect and
        /// reconnect attempts.
        /// </summary>
        private readonly CloudClientConnectionRetryStrategy _cloudClientConnectorRetryStrategy = new CloudClientConnectionRetryStrategy();
        /// <summary>
        /// The connect attempt in progress or last started; it is replaced and cancelled through
        /// SetCloudClientConnector and read by IsConnecting.
        /// </summary>
        private CloudClientConnector _cloudClientConnector;
        /// <summary>
        /// Latest screenshot request not yet collected; a newer request overwrites an older one
        /// that nobody took.
        /// </summary>
        private ScreenshotMessage _pendingScreenshotMessage;
        /// <summary>
        /// False until the State setter first runs, so the first assignment raises StateChanged
        /// even when it equals the enum's default value.
        /// </summary>
        private bool _isStateInitialized;
        private CloudLicenseManagerState _state;
        /// <summary>
        /// Set after one successful send in SendAttributesIfDirty; nothing in this class clears it,
        /// so attributes are sent at most once per manager.
        /// </summary>
        private bool _attributesSent;
        private string _playerVersion;
        private readonly ICommandExecutorFactory _commandExecutorFactory;
        private readonly IMqttClientFactory _mqttClientFactory;
        private readonly IHttpClientFactory _httpClientFactory;

        /// <summary>
        /// Stores the attributes, with the player version passed to the constructor, on the
        /// licence. Nothing is sent to the cloud here; SendAttributesIfDirty does the sending.
        /// </summary>
        public void TriggerAttributesUpdate()
        {
            // The boolean result of UpdatePlayerAttributes is ignored here, unlike in
            // SendAttributesIfDirty.
            var attributes = new PlayerAttributes(_playerVersion);
            _cloudLicense.UpdatePlayerAttributes(attributes);
        }

        public CloudLicenseManager(
            CloudLicense cloudLicense,
            string playerVersion,
            ICommandExecutorFactory commandExecutorFactory,
            IMqttClientFactory mqttClientFactory,
            IHttpClientFactory httpClientFactory)
        {
            // The licence and all three factories are required; playerVersion may be null and is
            // handed as is to PlayerAttributes.
            _cloudLicense = cloudLicense ?? throw new ArgumentNullException(nameof(cloudLicense));
            _playerVersion = playerVersion;
            _commandExecutorFactory = commandExecutorFactory ?? throw new ArgumentNullException(nameof(commandExecutorFactory));
            _mqttClientFactory = mqttClientFactory ?? throw new ArgumentNullException(nameof(mqttClientFactory));
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));

            LogCloudInstallationSerial();
        }

        private void LogCloudInstallationSerial()
        {
            // A null serial is only logged as "(unlicensed)"; the InstallationSerial property
            // itself still returns null.
            var installationSerial = _cloudLicense.InstallationSerial ?? "(unlicensed)";
            Logging.LogAdmin($"Cloud installation serial: {installationSerial}");
        }

        #region Events

        public event EventHandler<CloudLicenseManagerStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Runs synchronously on the thread that assigned State, after the lock has been released.
        /// </summary>
        protected virtual void OnStateChanged(CloudLicenseManagerStateChangedEventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }

        #endregion Events

        #region State

        /// <summary>
        /// The getter reads under the lock; the setter is private, so changes come only from
        /// Initialize, ConnectCloudClient, the disconnect handler and Deactivate.
        /// </summary>
        public CloudLicenseManagerState State
        {
            get
            {
                lock (_lock)
                {
                    return _state;
                }
            }
            private set
            {
                CloudLicenseManagerState oldState;
                bool firstStateWasSet;
                lock (_lock)
                {
                    oldState = _state;
                    _state = value;

                    // Captures whether any state had been set before this call.
                    firstStateWasSet = _isStateInitialized;
                    _isStateInitialized = true;
                }

                // Example: setting ValidButNotConnected when it is already ValidButNotConnected
                // raises nothing, but the very first assignment raises even if old and new are
                // equal, because firstStateWasSet is still false.
                if (oldState != value || !firstStateWasSet)
                {
                    OnStateChanged(new CloudLicenseManagerStateChangedEventArgs(oldState, value));
                }
            }
        }

        /// <summary>
        /// Must run before the wrappers that use DemandCloudClient, since this path and reconnects
        /// are the only places the client is created. For an activated licence the state becomes
        /// ValidButNotConnected before any network work, then migration, client creation and
        /// connection run in that order; any other licence state goes straight to Expired without a
        /// client.
        /// </summary>
        public async Task Initialize()
        {
            if (_cloudLicense.LicenseState == CloudLicenseState.Activated)
            {
                State = CloudLicenseManagerState.ValidButNotConnected;
                // Runs before EnsureCloudClientCreated, so the client is created from the licence
                // after any WebSocket migration.
                await CheckMqttConnectionType().ConfigureAwait(false);
                var cloudClient = EnsureCloudClientCreated();
                await ConnectCloudClient(cloudClient).ConfigureAwait(false);
            }
            else
            {
                State = CloudLicenseManagerState.Expired;
            }
        }

        /// <summary>
        /// Works in one direction only: a WebSocket preference migrates a licence that uses another
        /// type, while a TLS+ALPN preference with a WebSocket licence only logs a warning and the
        /// licence stays on WebSocket. Every other combination does nothing.
        /// </summary>
        private async Task CheckMqttConnectionType()
        {
            if (_mqttClientFactory.PreferredConnectionType == MqttConnectionType.WebSocket)
            {
                if (_cloudLicense.MqttConnectionType != MqttConnectionType.WebSocket)
                {
                    // A failed migration is logged and swallowed, so Initialize still connects
                    // using the licence's current connection type.
                    try
                    {
                        await new CloudLicenseMigrator(_cloudLicense, _httpClientFactory).Execute().ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Logging.Logger.Error("Error migrating Cloud license.", ex);
                    }
                }
            }
            else if (_mqttClientFactory.PreferredConnectionType == MqttConnectionType.TlsAlpn)
            {
                if (_cloudLicense.MqttConnectionType == MqttConnectionType.WebSocket)
                {
                    // warn about inability to change from websocket to TLS+ALPN
                    Logging.Logger.Warn("Preferred MQTT connection type is TLS+ALPN, but current Cloud license connects using WebSocket. Converting a connection type from WebSocket to TLS+ALPN is not supported. To use TLS+ALPN, deactivate this device and reactivate while keeping the preferred connection type setting as TLS+ALPN. In the meantime, ignoring preferred connection type and using WebSocket.");
                }
            }
        }

        #endregion State

        #region Connect

        /// <summary>
        /// Creates the client once under the lock and subscribes the eight handlers that
        /// DisposeCloudClient later removes; later calls return the same instance until it is
        /// disposed and set to null.
        /// </summary>
        private CloudClient EnsureCloudClientCreated()
        {
            lock (_lock)
            {
                // Create instance if required.
                if (_cloudClient == null)
                {
                    _cloudClient = _cloudLicense.CreateClient(_commandExecutorFactory, _mqttClientFactory, _httpClientFactory);

                    // Attach event handlers.
                    _cloudClient.Disconnected += CloudClient_Disconnected;
                    _cloudClient.ShadowUpdateDelta += CloudClient_ShadowUpdateDelta;
                    _cloudClient.ScreenshotRequestReceived += CloudClient_ScreenshotRequestReceived;
                    _cloudClient.LogRequestReceived += CloudClient_LogRequestReceived;
                    _cloudClient.StatusReceived += CloudClient_StatusReceived;
                    _cloudClient.TokenReceived += CloudClient_TokenReceived;
                    _cloudClient.DeploymentUpdateReceived += CloudClient_DeploymentUpdateReceived;
                    _cloudClient.SoftwareUpdateReceived += CloudClient_SoftwareUpdateReceived;
                }

                return _cloudClient;
            }
        }

        /// <summary>
        /// Does nothing once disposed. Each call builds a new connector and installs it, which
        /// cancels any connector still running, then awaits its result. Exceptions thrown while
        /// connecting are logged, and the state stays as it was.
        /// </summary>
        private async Task ConnectCloudClient(CloudClient cloudClient)
        {
            if (IsDisposed)
            {
                return;
            }

            try
            {
                var cloudClientConnector = new CloudClientConnector(cloudClient, _cloudClientConnectorRetryStrategy);
                // Installed before ExecuteAsync, so IsConnecting can see this attempt while it
                // runs.
                SetCloudClientConnector(cloudClientConnector);
                var connectionResult = await cloudClientConnector.ExecuteAsync().ConfigureAwait(false);

                switch (connectionResult)
                {
                    case CloudClientConnectionResult.Success:
                        State = CloudLicenseManagerState.ValidAndConnected;
                        Logging.Logger.Info("Cloud client successfully connected.");
                        //start receiving token messages
                        cloudClient.RequestToken();
                        // The client exists at this point; because of _attributesSent, a reconnect
                        // does not send the attributes again.
                        SendAttributesIfDirty();
                        break;

                    // Leaves the state unchanged, and no retry is started here.
                    case CloudClientConnectionResult.Canceled:
                        Logging.Logger.Info("Cloud client connection canceled.");
                        break;

                    case CloudClientConnectionResult.Deactivated:
                        Logging.LogAdmin("Cloud server indicated that the device has been deleted. Deactivating license.");
                        Deactivate();
                        break;

                    // Drops the connector and the client and raises ConnectionTimedOut; State
                    // stays ValidButNotConnected and nothing here retries.
                    case CloudClientConnectionResult.Timeout:
                        HandleConnectionTimedOut();
                        break;

                    // Any other result is ignored.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error($"Error connecting cloud client. State remains {CloudLicenseManagerState.ValidButNotConnected}.", ex);
            }
        }

        /// <summary>
        /// Unlike the Notify wrappers, which skip silently, this throws InvalidOperationException
        /// naming the caller when no client exists, for example before Initialize, after a timeout
        /// or after Deactivate.
        /// </summary>
        private CloudClient DemandCloudClient(string methodName)
        {
            lock (_lock)
            {
                return _cloudClient ?? throw new InvalidOperationException($"{methodName}: cloud client is null.");
            }
        }

        #endregion Connect

        #region Upload Log

        /// <summary>
        /// Returns without doing anything after Dispose, but throws through DemandCloudClient if
        /// the client was never created or has been torn down.
        /// </summary>
        public async Task RequestLogUpload()
        {
            if (IsDisposed)
            {
                return;
            }

            var cloudClient = DemandCloudClient(nameof(RequestLogUpload));
            await cloudClient.RequestLogUpload().ConfigureAwait(false);
        }

        #endregion Upload Log

        /// <summary>
        /// Follows the same disposed and missing-client rules as RequestLogUpload; the message and
        /// device names go straight to the client.
        /// </summary>
        public async Task PublishCommand(PlayerCommandMessage message, IEnumerable<string> deviceNames)
        {
            if (IsDisposed)
            {
                return;
            }

            var cloudClient = DemandCloudClient(nameof(PublishCommand));
            await cloudClient.PublishCommand(message, deviceNames).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends only when nothing was sent before and UpdatePlayerAttributes reports a change. If
        /// that call returns false, nothing is sent and _attributesSent stays false, so a later
        /// call can still send.
        /// </summary>
        public void SendAttributesIfDirty()
        {
            if (_attributesSent)
            {
                return;
            }

            var attributes = new PlayerAttributes(_playerVersion);
            if (_cloudLicense.UpdatePlayerAttributes(attributes))
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Device Management: Attributes have changed. Sending new values.");
                }

                var cloudClient = DemandCloudClient(nameof(SendAttributesIfDirty));
                cloudClient.SendAttributes(attributes);

                // Set only after SendAttributes returns, so an exception there leaves the flag
                // false.
                _attributesSent = true;
            }
            else
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Device Management: Attributes have not changed.");
                }
            }
        }

        /// <summary>
        /// Replacing the connector cancels the previous one outside the lock. Passing the current
        /// instance again is a no-op, and passing null cancels the old connector without installing
        /// a new one.
        /// </summary>
        private void SetCloudClientConnector(CloudClientConnector connector)
        {
            CloudClientConnector oldValue;
            lock (_lock)
            {
                if (_cloudClientConnector == connector)
                {
                    return;
                }

                oldValue = _cloudClientConnector;
                _cloudClientConnector = connector;
            }

            oldValue?.Cancel();
        }

        #region Event handlers

        /// <summary>
        /// Raised after a connect timeout, once both the connector and the client are gone.
        /// </summary>
        public event EventHandler ConnectionTimedOut;

        protected virtual void OnConnectionTimedOut(EventArgs e)
        {
            ConnectionTimedOut?.Invoke(this, e);
        }

        /// <summary>
        /// Clearing the connector first makes IsConnecting false. The client's handlers are removed
        /// before it is disposed, so its disconnect cannot start a reconnect, and subscribers are
        /// told last.
        /// </summary>
        private void HandleConnectionTimedOut()
        {
            SetCloudClientConnector(null);
            DisposeCloudClient();
            OnConnectionTimedOut(EventArgs.Empty);
        }

        /// <summary>
        /// Raised only when every deactivation step before it succeeded.
        /// </summary>
        public event EventHandler LicenseDeactivated;

        protected virtual void OnLicenseDeactivated(EventArgs e)
        {
            LicenseDeactivated?.Invoke(this, e);
        }

        /// <summary>
        /// Tears down in the same order as a timeout, then deactivates the licence and raises
        /// LicenseDeactivated. If any step throws, the rest of the try block is skipped and the
        /// error is logged, but State still becomes Expired.
        /// </summary>
        internal void Deactivate()
        {
            try
            {
                SetCloudClientConnector(null);
                DisposeCloudClient();
                _cloudLicense.Deactivate();

                OnLicenseDeactivated(EventArgs.Empty);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error deactivating cloud license.", ex);
            }

            State = CloudLicenseManagerState.Expired;
        }

        /// <summary>
        /// Reconnects only when the manager is not disposed, no connect attempt is running and the
        /// licence is still Activated. The reconnect is started without being awaited, so its
        /// outcome is handled entirely inside ConnectCloudClient.
        /// </summary>
        private void CloudClient_Disconnected(object sender, EventArgs e)
        {
            //If this manager is being disposed, do not try to reconnect.
            if (IsDisposed)
            {
                return;
            }

            //If connection is being made, the disconnect is due to a request for a new connection. the resulting error will be output in the connect and reconnect loop.
            if (IsConnecting == false)
            {
                Logging.Logger.Info("Cloud client connection closed unexpectedly. Attempting to reconnect.");
                if (_cloudLicense.LicenseState == CloudLicenseState.Activated)
                {
                    State = CloudLicenseManagerState.ValidButNotConnected;
                    var cloudClient = DemandCloudClient(nameof(CloudClient_Disconnected));
                    ConnectCloudClient(cloudClient);
                }
            }
        }

        /// <summary>
        /// Returns false when there is no connector, and true only while the current connector
        /// reports IsExecuting.
        /// </summary>
        private bool IsConnecting
        {
            get
            {
                lock (_lock)
                {
                    return _cloudClientConnector?.IsExecuting == true;
                }
            }
        }

        /// <summary>
        /// Subscriber exceptions are logged here, so they never propagate back into the cloud
        /// client's raising of the event.
        /// </summary>
        private void CloudClient_LogRequestReceived(object sender, FieldEventArgs<LogMessage> e)
        {
            try
            {
                OnLogRequestReceived(e);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error handling log request.", ex);
            }
        }

        #region LogRequestReceived

        public event EventHandler<FieldEventArgs<LogMessage>> LogRequestReceived;

        protected virtual void OnLogRequestReceived(FieldEventArgs<LogMessage> e)
        {
            LogRequestReceived?.Invoke(this, e);
        }

        #endregion ~LogRequestReceived

        /// <summary>
        /// Unlike the log, screenshot and status handlers, this handler and the token, deployment
        /// and software update relays do not catch subscriber exceptions.
        /// </summary>
        private void CloudClient_ShadowUpdateDelta(object sender, ShadowUpdateDeltaEventArgs e)
        {
            OnShadowUpdateDelta(e);
        }

        #region ShadowUpdated

        public event EventHandler<ShadowUpdateDeltaEventArgs> ShadowUpdateDelta;

        protected virtual void OnShadowUpdateDelta(ShadowUpdateDeltaEventArgs e)
        {
            ShadowUpdateDelta?.Invoke(this, e);
        }

        #endregion ~ShadowUpdated

        /// <summary>
        /// The message is stored before subscribers run, so a subscriber can collect it with
        /// CheckForPendingScreenshotMessage during the event.
        /// </summary>
        private void CloudClient_ScreenshotRequestReceived(object sender, FieldEventArgs<ScreenshotMessage> e)
        {
            try
            {
                SetPendingScreenshotMessage(e.Value);
                OnScreenshotRequestReceived(e);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error handling screenshot request.", ex);
            }
        }

        #region ScreenshotRequestReceived

        public event EventHandler<FieldEventArgs<ScreenshotMessage>> ScreenshotRequestReceived;

        protected virtual void OnScreenshotRequestReceived(FieldEventArgs<ScreenshotMessage> e)
        {
            ScreenshotRequestReceived?.Invoke(this, e);
        }

        #endregion ~ScreenshotRequestReceived

        private void SetPendingScreenshotMessage(ScreenshotMessage value)
        {
            lock (_lock)
            {
                _pendingScreenshotMessage = value;
            }
        }

        /// <summary>
        /// Take-and-clear: a second call returns null until another request arrives.
        /// </summary>
        private ScreenshotMessage ClearPendingScreenshotMessage()
        {
            lock (_lock)
            {
                var message = _pendingScreenshotMessage;
                _pendingScreenshotMessage = null;
                return message;
            }
        }

        private void CloudClient_StatusReceived(object sender, FieldEventArgs<StatusMessage> e)
        {
            try
            {
                HandleStatusReceived(e.Value);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error handling status message.", ex);
            }
        }

        /// <summary>
        /// Only a status of "deleted", compared case-insensitively, has any effect; it deactivates
        /// the licence just as a Deactivated connection result does.
        /// </summary>
        private void HandleStatusReceived(StatusMessage message)
        {
            if (string.Equals("deleted", message.Status, StringComparison.OrdinalIgnoreCase))
            {
                Logging.LogAdmin("Device deletion message received. Deactivating cloud license.");
                Deactivate();
            }
        }

        private void CloudClient_TokenReceived(object sender, FieldEventArgs<TokenMessage> e)
        {
            OnTokenReceived(e);
        }

        protected virtual void OnTokenReceived(FieldEventArgs<TokenMessage> e)
        {
            TokenReceived?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<TokenMessage>> TokenReceived;

        private void CloudClient_DeploymentUpdateReceived(object sender, FieldEventArgs<DeploymentMessage> e)
        {
            OnDeploymentUpdateReceived(e);
        }

        protected virtual void OnDeploymentUpdateReceived(FieldEventArgs<DeploymentMessage> e)
        {
            DeploymentUpdateReceived?.Invoke(this, e);
        }

        public event EventHandler<FieldEventArgs<DeploymentMessage>> DeploymentUpdateReceived;

        private void CloudClient_SoftwareUpdateReceived(object sender, SoftwareUpdateEventArgs e)
        {
            OnSoftwareUpdateReceived(e);
        }

        protected virtual void OnSoftwareUpdateReceived(SoftwareUpdateEventArgs e)
        {
            SoftwareUpdateReceived?.Invoke(this, e);
        }

        public event EventHandler<SoftwareUpdateEventArgs> SoftwareUpdateReceived;

        #endregion Event handlers

        #region Wrappers for cloud client

        /// <summary>
        /// The Notify methods return silently when disposed or not ValidAndConnected. They read
        /// _cloudClient without the lock, so if the client was cleared in the meantime the
        /// null-conditional call simply drops the notification.
        /// </summary>
        public void NotifyPlayerStarted()
        {
            if (IsDisposed)
            {
                return;
            }

            if (State != CloudLicenseManagerState.ValidAndConnected)
            {
                return;
            }

            var cloudClient = _cloudClient;
            cloudClient?.NotifyPlayerStarted();
        }

        /// <summary>
        /// Logs the reason at debug level on entry and again once both checks pass, so debug output
        /// shows whether the notification was dropped.
        /// </summary>
        public void NotifyPlayerStopped(int reason)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("CloudLicenseManager.NotifyPlayerStopped 4/6 " + reason.ToString());
            }

            if (IsDisposed)
            {
                return;
            }
            
            if (State != CloudLicenseManagerState.ValidAndConnected)
            {
                return;
            }

            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("CloudLicenseManager.NotifyPlayerStopped 5/6 " + reason.ToString());
            }
            
            var cloudClient = _cloudClient;
            cloudClient?.NotifyPlayerStopped(reason);
        }
        
        /// <summary>
        /// Reports InProgress with the given message and event id; NotifySoftwareUpdateFailed makes
        /// the same call with Failed.
        /// </summary>
        public void NotifySoftwareUpdateProgress(string message, string eventId)
        {
            if (IsDisposed)
            {
                return;
            }

            if (State != CloudLicenseManagerState.ValidAndConnected)
            {
                return;
            }

            var cloudClient = _cloudClient;
            cloudClient?.SendSoftwareUpdateStatus(SoftwareUpdateStatus.InProgress, message, eventId);
        }

        public void NotifySoftwareUpdateFailed(string message, string eventId)
        {
            if (IsDisposed)
            {
                return;
            }

            if (State != CloudLicenseManagerState.ValidAndConnected)
            {
                return;
            }

            var cloudClient = _cloudClient;
            cloudClient?.SendSoftwareUpdateStatus(SoftwareUpdateStatus.Failed, message, eventId);
        }

        /// <summary>
        /// Clears the pending message even when it then returns null because the client has gone,
        /// so a request stored before teardown is discarded. The nested lock taken by
        /// ClearPendingScreenshotMessage is on the same thread, which C# lock allows.
        /// </summary>
        public ScreenshotMessage CheckForPendingScreenshotMessage()
        {
            lock (_lock)
            {
                var message = ClearPendingScreenshotMessage();
                if (message != null && _cloudClient != null)
                {
                    return message;
                }

                return null;
            }
        }

        /// <summary>
        /// These async wrappers have no disposed or state check: they throw when no client exists,
        /// and otherwise return the client's task directly without awaiting it.
        /// </summary>
        public Task UploadScreenshotAsync(ScreenshotMessage message, Stream screenshotStream, string fileName)
        {
            var cloudClient = DemandCloudClient(nameof(UploadScreenshotAsync));
            return cloudClient.UploadScreenshot(message, screenshotStream, fileName);
        }

        public Task UploadLogsAsync(LogMessage message, IEnumerable<string> filePaths)
        {
            var cloudClient = DemandCloudClient(nameof(UploadLogsAsync));
            return cloudClient.UploadLogs(message, filePaths);
        }

        public Task<DeviceStatus> GetStatusAsync()
        {
            var cloudClient = DemandCloudClient(nameof(GetStatusAsync));
            return cloudClient.GetStatus();
        }

        public Task UpdateShadowAsync(object state)
        {
            var cloudClient = DemandCloudClient(nameof(UpdateShadowAsync));
            return cloudClient.UpdateShadow(state);
        }

        public Task<CloudDeploymentInfo> DownloadDeploymentAsync(string deploymentId, string version, string accessToken)
        {
            var cloudClient = DemandCloudClient(nameof(DownloadDeploymentAsync));
            return cloudClient.DownloadDeploymentAsync(deploymentId, version, accessToken);
        }

        public Task<string> DownloadDeploymentAsync(string signedUrl)
        {
            var cloudClient = DemandCloudClient(nameof(DownloadDeploymentAsync));
            return cloudClient.DownloadDeploymentAsync(signedUrl);
        }

        public Task<IDictionary<string, string>> GetLabelsForDevice(IAccessTokenContainer tokenContainer)
        {
            var cloudClient = DemandCloudClient(nameof(GetLabelsForDevice));
            return cloudClient.GetLabelsForDevice(tokenContainer);
        }

        #endregion Wrappers for cloud client

        #region IDisposable

        #region Properties

        public string DeviceId
        {
            get { return _cloudLicense.DeviceId; }
        }

        public string DeviceName
        {
            get { return _cloudLicense.DeviceName; }
        }

        public string CompanyId
        {
            get { return _cloudLicense.CompanyId; }
        }

        public string InstallationSerial
        {
            get { return _cloudLicense.InstallationSerial; }
        }
        #endregion Properties

        /// <summary>
        /// Set only in Dispose(true), and checked by the connect path, the public request methods,
        /// the Notify methods and the disconnect handler.
        /// </summary>
        private bool IsDisposed { get; set; }

        /// <summary>
        /// The finalizer passes false, which skips all teardown; the client is released only
        /// through Dispose().
        /// </summary>
        ~CloudLicenseManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Set first, so ConnectCloudClient and the disconnect handler return early from
                // this point on.
                IsDisposed = true;

                SetCloudClientConnector(null);
                DisposeCloudClient();
            }
        }

        /// <summary>
        /// Detaches the client under the lock so no other call can pick it up, then unsubscribes
        /// and disposes it outside the lock. A null or already disposed client is only cleared, and
        /// errors from disposing are logged rather than thrown.
        /// </summary>
        private void DisposeCloudClient()
        {
            CloudClient cloudClientToDispose;
            lock (_lock)
            {
                cloudClientToDispose = _cloudClient;
                _cloudClient = null;
            }

            if (cloudClientToDispose == null || cloudClientToDispose.IsDisposed)
            {
                return;
            }

            Logging.Logger.Info("Closing cloud client.");

            cloudClientToDispose.Disconnected -= CloudClient_Disconnected;
            cloudClientToDispose.ShadowUpdateDelta -= CloudClient_ShadowUpdateDelta;
            cloudClientToDispose.ScreenshotRequestReceived -= CloudClient_ScreenshotRequestReceived;
            cloudClientToDispose.LogRequestReceived -= CloudClient_LogRequestReceived;
            cloudClientToDispose.StatusReceived -= CloudClient_StatusReceived;
            cloudClientToDispose.TokenReceived -= CloudClient_TokenReceived;
            cloudClientToDispose.DeploymentUpdateReceived -= CloudClient_DeploymentUpdateReceived;
            cloudClientToDispose.SoftwareUpdateReceived -= CloudClient_SoftwareUpdateReceived;

            try
            {
                cloudClientToDispose.Dispose();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error disposing of cloud client.", ex);
            }
        }

        #endregion IDisposable
    }

    /// <summary>
    /// Carries the previous and the new state; on the very first assignment OldValue is the enum's
    /// default value.
    /// </summary>
    internal class CloudLicenseManagerStateChangedEventArgs : EventArgs
    {
        public CloudLicenseManagerState OldValue { get; }

        public CloudLicenseManagerState NewValue { get; }

        public CloudLicenseManagerStateChangedEventArgs(CloudLicenseManagerState oldValue, CloudLicenseManagerState newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
