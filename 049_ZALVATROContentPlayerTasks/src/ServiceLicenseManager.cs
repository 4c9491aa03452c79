/*
 * Connects the service to a LicenseManager that keeps the cloud license, connection and device
 * shadow. The constructor builds that manager and a CloudDeploymentManager on top of it, then
 * subscribes eleven handlers that Dispose later removes. Incoming cloud events (shadow deltas,
 * access token, deployment, screenshot and log requests, software updates, deactivation, timeouts)
 * become changes to MainTask's DeviceSettings and DeviceStatus and messages to the player's
 * listeners. Outgoing calls (activation, log upload requests, shadow updates, start/stop and
 * update-progress notices) go the other way. Initialize must run before the manager starts,
 * because it sets the static API base URL first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.IPC;
using ZALVATRO.DeviceManagement;
using ZALVATRO.DeviceManagement.Interface;
using ZALVATRO.ContentPlayerTasks.Commands;
using ZALVATRO.PlayerCache;
using ZALVATRO.PlayerSoftwareUpdate;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Owns the LicenseManager and CloudDeploymentManager it creates and disposes both; MainTask,
    /// LogFileProcessor, the certificate repository and the HTTP client factory are passed in and
    /// are not disposed here.
    /// </summary>
    class ServiceLicenseManager : IDisposable
    {
        readonly MainTask _mainTask;
        private readonly LicenseManager _licenseManager;
        private readonly LogFileProcessor _logFileProcessor;
        private readonly CloudDeploymentManager _cloudDeploymentManager;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Set on the first LicenseStateChanged event and never cleared, so the automatic
        /// activation check runs once per instance.
        /// </summary>
        private bool _isLicenseStateInitialized;
        /// <summary>
        /// Created only when the first license state is not Licensed; Dispose takes it, clears the
        /// field and disposes it.
        /// </summary>
        private CloudActivationAttempt _initialActivationAttempt;
        /// <summary>
        /// Set by RequestLogUpload and cleared only at the end of HandleLogUploadCompleted; while
        /// it is set, CheckUploadLogsToZalvatroCloud starts no new upload.
        /// </summary>
        private bool _logUploadToZalvatroCloudInProgress;
        private readonly UploadTimeChecker _sendLogsToCloudTimeChecker;
        /// <summary>
        /// Filled by RegisterShutdownReason and consumed by HandleShutdown; null there means
        /// PlayerClosing is reported.
        /// </summary>
        private PlayerCloseReason? _shutdownReason;

        public bool LogUploadToCloudInProgress
        {
            get { return _logUploadToZalvatroCloudInProgress; }
        }

        public ServiceLicenseManager(
            MainTask mainTask,
            ICloudLicenseCertificateRepository certRepo,
            LogFileProcessor logFileProcessor,
            DownloadService downloadService,
            DateTime serviceStartTimeUtc,
            IHttpClientFactory httpClientFactory)
        {
            // Assigned first because DeviceSettings and PreferredMqttConnectionType read through
            // _mainTask, and both are used further down in this constructor.
            _mainTask = mainTask;
            _logFileProcessor = logFileProcessor;
            // The interval is read once here, so later changes to SendLogsToZalvatroCloudInterval
            // do not affect this checker instance.
            _sendLogsToCloudTimeChecker = new UploadTimeChecker(
                DeviceSettings.SendLogsToZalvatroCloudInterval,
                serviceStartTimeUtc,
                "Upload logs to ZALVATRO Cloud");

            // Must be set before the LicenseManager is built, because CreateMqttClientFactory
            // reads this field rather than the parameter; a null factory throws here.
            _httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));

            var cloudStateFolderPath = Paths.LocalCloudPath;
            var localDataProtector = new DpapiProtector();
            var listeners = new ZALVATRO.ContentPlayerTasks.Commands.CommandExecutorFactory(mainTask);

            // CreateMqttClientFactory is called once here, so the preferred MQTT connection type
            // is read from DeviceSettings only at construction time, not on later reconnects.
            _licenseManager = new LicenseManager(
                cloudStateFolderPath,
                localDataProtector,
                certRepo,
                listeners,
                CreateMqttClientFactory(),
                httpClientFactory,
                PlayerVersion);

            // Shares the same LicenseManager, so deployment work and the event handlers below see
            // one license and token state.
            _cloudDeploymentManager = new CloudDeploymentManager(mainTask, _licenseManager, downloadService);

            // Handlers are attached only after both managers exist, because several handlers call
            // _cloudDeploymentManager; the same eleven are detached in Dispose.
            _licenseManager.CloudConnected += LicenseManager_CloudConnected;
            _licenseManager.CloudDisconnected += LicenseManager_CloudDisconnected;
            _licenseManager.ShadowUpdateDelta += LicenseManager_ShadowUpdateDelta;
            _licenseManager.LicenseStateChanged += LicenseManager_LicenseStateChanged;
            _licenseManager.ScreenshotRequestReceived += LicenseManager_ScreenshotRequestReceived;
            _licenseManager.LogRequestReceived += LicenseManager_LogRequestReceived;
            _licenseManager.TokenReceived += LicenseManager_TokenReceived;
            _licenseManager.DeploymentUpdateReceived += LicenseManager_DeploymentUpdateReceived;
            _licenseManager.SoftwareUpdateReceived += LicenseManager_SoftwareUpdateReceived;
            _licenseManager.LicenseDeactivated += LicenseManager_LicenseDeactivated;
            _licenseManager.ConnectionTimedOut += LicenseManager_ConnectionTimedOut;
        }

        private DeviceSettings DeviceSettings => _mainTask.DeviceSettings;
        private DeviceStatus DeviceStatus => _mainTask.DeviceStatus;
        private ProfileSettings ProfileSettings => _mainTask.DefaultProfileSettings;
        private void CleanDevice(bool notifyPlayer) => _mainTask.CleanDevice(notifyPlayer);

        private static string PlayerVersion => MainTask.PlayerVersion;

        /// <summary>
        /// Reparsed on every read. Enum.TryParse is case-sensitive here and also accepts numeric
        /// strings; a null or unmatched value is logged and falls back to the enum's zero value.
        /// </summary>
        private MqttConnectionType PreferredMqttConnectionType
        {
            get
            {
                if (!Enum.TryParse(DeviceSettings.PreferredMqttConnectionType, out MqttConnectionType connectionType))
                {
                    Logging.Logger.Warn(
                        $"Could not parse {nameof(DeviceSettings.PreferredMqttConnectionType)} value" +
                        $" \"{DeviceSettings.PreferredMqttConnectionType}\". Defaulting to {default(MqttConnectionType)}.");
                    connectionType = default;
                }
                return connectionType;
            }
        }

        public string AccessToken => _licenseManager.AccessToken;
        public string DeviceId => _licenseManager.DeviceId;
        string DeviceName => _licenseManager.DeviceName;

        /// <summary>
        /// The base URL is a static shared by the DeviceManagement library, so it is set before the
        /// LicenseManager starts. A null DeviceSettings gives a null URL instead of an exception.
        /// </summary>
        public Task Initialize()
        {
            global::ZALVATRO.DeviceManagement.Settings.BaseUrl = DeviceSettings?.ZalvatroCloudApiBaseUrl;
            return _licenseManager.Initialize();
        }

        public void TriggerFingerprintUpdate()
        {
            _licenseManager.TriggerAttributesUpdate();
        }

        /// <summary>
        /// Driven by a timer with its signal time. An upload starts only when none is running, logs
        /// are wanted, and the time checker accepts the gap since
        /// DeviceStatus.WhenLogsLastSentToZalvatroCloud. The return value reports only whether
        /// uploads are wanted, not whether one began.
        /// </summary>
        public bool CheckUploadLogsToZalvatroCloud(DateTime signalTime)
        {
            var wantSendLogs = WantSendLogsToZalvatroCloud;
            if (
                (!_logUploadToZalvatroCloudInProgress) &&
                wantSendLogs &&
                _sendLogsToCloudTimeChecker.Check(signalTime, DeviceStatus.WhenLogsLastSentToZalvatroCloud))
            {
                RequestLogUpload();
            }
            return wantSendLogs;
        }

        /// <summary>
        /// The flag is raised before the request, so a timer tick arriving during the request
        /// cannot start a second upload.
        /// </summary>
        public async Task RequestLogUpload()
        {
            _logUploadToZalvatroCloudInProgress = true;

            await _licenseManager.RequestLogUpload();
        }


        /// <summary>
        /// Each call gets two new GUID strings for the message's identifier arguments; the
        /// command's attributes come from AttributesWithoutDevice, and the target devices are
        /// passed separately as deviceNames.
        /// </summary>
        public async Task PublishCommand(PlayerCommand command, IEnumerable<string> deviceNames)
        {
            var message = new PlayerCommandMessage(
                command.Name,
                Guid.NewGuid().ToString(),
                Guid.NewGuid().ToString(),
                command.AttributesWithoutDevice());
            await _licenseManager.PublishCommand(message, deviceNames);
        }

        /// <summary>
        /// False whenever the license is not Licensed, regardless of the device setting.
        /// </summary>
        public bool WantSendLogsToZalvatroCloud
        {
            get { return IsCloudValid && DeviceSettings.WantSendLogsToZalvatroCloud; }
        }

        public bool IsCloudValid
        {
            get { return _licenseManager.LicenseState == LicenseManagerLicenseState.Licensed; }
        }

        /// <summary>
        /// Needs both a Licensed state and a deployment manager configured for cloud channels.
        /// </summary>
        public bool IsConfiguredForCloudDeployments
        {
            get { return IsCloudValid && _cloudDeploymentManager.IsConfiguredForCloudDeployments; }
        }

        /// <summary>
        /// Forces or allows a deployment check. Any exception is logged and sent to listeners as a
        /// Deployment error for the "(default)" channel instead of being rethrown to the caller.
        /// </summary>
        public async Task CheckDeployment(bool force)
        {
            try
            {
                await _cloudDeploymentManager.ProcessDeploymentAsync(force, null);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error checking ZALVATRO Cloud deployment.", ex);
                var message = new PlayerRequestServiceMessage
                {
                    MessageType = "Deployment",
                    IsError = true,
                    Text = ex.Message
                };
                message.Attributes["ChannelId"] = "(default)";
                _mainTask.SendRequestToListenersAsync<PlayerResponseSuccess>(message);
            }
        }

        private IMqttClientFactory CreateMqttClientFactory()
        {
            return new MqttClientFactory(PreferredMqttConnectionType, _httpClientFactory);
        }

        private ShadowTranslator CreateShadowTranslator()
        {
            return new ShadowTranslator(DeviceSettings, ProfileSettings);
        }

        /// <summary>
        /// Hands the whole current settings state back through e.ShadowState, then tells the player
        /// the cloud connection is up.
        /// </summary>
        private void LicenseManager_CloudConnected(object sender, CloudConnectedEventArgs e)
        {
            e.ShadowState = CreateShadowTranslator().EntireStateToShadow();
            NotifyPlayerCloudConnectionChanged(true);
        }

        private void LicenseManager_CloudDisconnected(object sender, EventArgs e)
        {
            NotifyPlayerCloudConnectionChanged(false);
        }

        /// <summary>
        /// Shared by the connect and disconnect handlers so the player gets the same message shape
        /// with only IsConnected differing.
        /// </summary>
        void NotifyPlayerCloudConnectionChanged(bool isConnected)
        {
            var message = new PlayerRequestCloudConnectionChanged
            {
                IsConnected = isConnected
            };
            _mainTask.SendRequestToListenersAsync<PlayerResponseSuccess>(message);
        }

        /// <summary>
        /// Applies a cloud shadow delta to DeviceSettings inside a DeviceSettingsUpdate, answers
        /// with the settings left dirty through e.NewState, reacts to channel and label changes,
        /// and ends with a CleanSettings call.
        /// </summary>
        private void LicenseManager_ShadowUpdateDelta(object sender, ShadowUpdateDeltaEventArgs e)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug(
                    "Shadow delta received: " +
                    JsonSerializer.Serialize(e.State));
            }

            var settingsUpdate = new DeviceSettingsUpdate(_mainTask);
            var didChangeDeploymentSettings = false;
            var didChangeLabels = false;

            // Captured before the delta is applied, so HandleDeploymentSettingsChange receives the
            // channel values that the delta replaced.
            var oldDeploymentSettings = new CloudDeploymentSettings(
                        DeviceSettings.ZalvatroCloudChannelId,
                        DeviceSettings.ZalvatroCloudChannelVersion,
                        DeviceSettings.ZalvatroCloudChannelType,
                        DeviceSettings.ZalvatroCloudChannelName);

            settingsUpdate.Execute(deviceSettings =>
            {
                var translator = CreateShadowTranslator();
                // Translation problems are logged as one warning with one line per error, but the
                // update still goes ahead with whatever was assigned.
                var problems = translator.AssignShadowDeltas(e.State);
                if (problems.Any())
                {
                    Logging.Logger.Warn(
                        "Translation from shadow document yielded the following errors:" +
                        string.Join(
                            string.Empty,
                            problems.Select(error => Environment.NewLine + error)));
                }
                // Only channel id and version count as a deployment change; a delta that alters
                // only channel type or name does not reach HandleDeploymentSettingsChange.
                didChangeDeploymentSettings =
                    deviceSettings.IsDirty(nameof(DeviceSettings.ZalvatroCloudChannelId)) ||
                    deviceSettings.IsDirty(nameof(DeviceSettings.ZalvatroCloudChannelVersion));
                didChangeLabels = deviceSettings.IsDirty(nameof(DeviceSettings.CheckZalvatroCloudLabels));
            });

            // Upload settings that are now set to a "dirty" state. This is
            // done so that, if the change in settings was due to a user
            // command (i.e. a change in the ZALVATRO Cloud web app), then we
            // will not overwrite that user command with old information --
            // the accepted convention is to ACK the command so that our view
            // of the world again syncs with the cloud's. We have to do this
            // for settings that are set every time the player loads, like
            // player version, so that those are still tracked. But we only
            // want to do this when there was actually a change in value.
            e.NewState = CreateShadowTranslator().DirtyStateToShadow();
            if (Logging.IsDebugEnabled && e.NewState != null)
            {
                Logging.Logger.Debug(
                    $"Reconciling device settings. Dirty settings uploading:" + JsonSerializer.Serialize(e.NewState));
            }

            // Runs after e.NewState has already been built from the dirty settings.
            if (didChangeDeploymentSettings)
            {
                HandleDeploymentSettingsChange(oldDeploymentSettings);
            }
            // Labels are fetched here only once an access token is held; without one,
            // CheckZalvatroCloudLabels stays set and TokenReceived starts the fetch later.
            if (didChangeLabels && !string.IsNullOrEmpty(AccessToken))
            {
                EnsureLabelsDownloaded();
            }

            var layoutsUpdated = true;
            var scheduleModified = true;
            var cleanScheduleMedia = false;
            var startPlayer = true;
            _mainTask.CleanSettings(layoutsUpdated, scheduleModified, string.Empty, cleanScheduleMedia, startPlayer);
        }

        /// <summary>
        /// Chooses between three cases: cloud mode with a token forces a cloud deployment,
        /// non-cloud mode re-checks the "(default)" configuration if it is remote, and cloud mode
        /// without a token records the old settings and resets the version.
        /// </summary>
        private void HandleDeploymentSettingsChange(CloudDeploymentSettings cloudSettings)
        {

            if (DeviceSettings.UseZalvatroCloud && !string.IsNullOrEmpty(AccessToken))
            {
                // The only condition where we do "ZalvatroCloud" is if the
                // access token has been received. We can send the access
                // token via the API, so this might happen where the local
                // service does not have it..
                _cloudDeploymentManager.ProcessDeploymentAsync(true, cloudSettings);
                return;
            }

            // Outside cloud mode, a missing or non-remote "(default)" configuration leads to no
            // deployment action at all.
            if (!DeviceSettings.UseZalvatroCloud)
            {
                // If we're converting from ZalvatroCloud, we need to restore the
                // previously-used channel id. If the channel still exists,
                // and has previously had downloaded content, it will show up
                // very quickly. 
                var targetConfigurationId = "(default)";

                var targetConfiguration =
                    _mainTask.DeploymentConfigurationManager.SettingsFor(targetConfigurationId);

                // A null configuration gives false through the null-coalescing operator, so no
                // check is started.
                if (targetConfiguration?.IsRemote ?? false)
                {
                    _mainTask.DeploymentManager.CheckDeployment(
                        targetConfigurationId,
                        force: true);
                    return;
                }
            }
            else
            {
                // We got some version of this message without a valid access
                // token. We assume this is because the shadow delta is out of
                // sync with this instance and this message is destined for
                // another instance. 
                //
                // For example, this instance has been deactivated, and then
                // simultaneously ZalvatroCloudChannelVersion fell into the 0
                // state, and the license manager received this shadow delta
                // before it got the updated attributes.
                _cloudDeploymentManager.SetActualDeploymentSettings(cloudSettings);
                // With the version at "0", a later DeploymentUpdateReceived for this channel with
                // any other version counts as different and starts a download.
                DeviceSettings.ZalvatroCloudChannelVersion = "0";
            }
        }

        /// <summary>
        /// Sends only when translation yields at least one entry, so an empty result makes no call
        /// to the license manager.
        /// </summary>
        public async Task UpdateShadowIfDirty(IEnumerable<KeyValuePair<string, object>> state)
        {
            var shadow = ShadowTranslator.StateToShadow(state);
            if (shadow.Any())
            {
                await _licenseManager.UpdateShadowAsync(shadow);
            }
        }

        /// <summary>
        /// Updates and caches the license state in DeviceStatus, tells the player the old and new
        /// states, and on the first event may start activation.
        /// </summary>
        private void LicenseManager_LicenseStateChanged(object sender, LicenseManagerLicenseStateChangedEventArgs e)
        {
            UpdateDeviceStatusLicense(e.NewValue);

            var message = new PlayerRequestLicenseStateChanged
            {
                OldState = e.OldValue.ToString(),
                NewState = e.NewValue.ToString()
            };
            _mainTask.SendRequestToListenersAsync<PlayerResponseSuccess>(message);

            if (!_isLicenseStateInitialized)
            {
                // registration of events with the license manager is incredibly convoluted
                // and the entrails of the factory provide no way to tell when it is ok to
                // attempt to activate, such as in this construct.

                _isLicenseStateInitialized = true;
                // Only the first state change can start the automatic attempt, and only when it is
                // not Licensed; later unlicensed states, such as after deactivation, start nothing
                // here.
                if (e.NewValue != LicenseManagerLicenseState.Licensed && _initialActivationAttempt == null)
                {
                    _initialActivationAttempt = new CloudActivationAttempt(this);
                    _initialActivationAttempt.Run();
                }
            }
        }

        /// <summary>
        /// The cloud device id and name are cached only while Licensed and cleared for every other
        /// state. CleanDevice is called with notifyPlayer false.
        /// </summary>
        private void UpdateDeviceStatusLicense(LicenseManagerLicenseState licenseState)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug($"License state: {licenseState}");
            }
            DeviceStatus.LicenseState = licenseState.ToString();

            // cache for player
            if (licenseState == LicenseManagerLicenseState.Licensed)
            {
                DeviceStatus.CloudDeviceId = DeviceId;
                DeviceStatus.CloudDeviceName = DeviceName;
            }
            else
            {
                DeviceStatus.CloudDeviceId = null;
                DeviceStatus.CloudDeviceName = null;
            }
            CleanDevice(false);
        }

        /// <summary>
        /// With screenshots concealed, a generated image is uploaded directly; otherwise an
        /// UploadScreenshot command carrying the requested width and height goes to the player
        /// listeners.
        /// </summary>
        private void LicenseManager_ScreenshotRequestReceived(object sender, FieldEventArgs<ScreenshotMessage> e)
        {
            if (DeviceSettings.IsScreenshotConcealed)
            {
                SendConcealedScreenshot();
            }
            else
            {
                var screenshotMessage = e.Value;
                var name = "UploadScreenshot";
                var attributes = new NameValueCollection
                {
                    { "Width", screenshotMessage.Width.ToString() },
                    { "Height", screenshotMessage.Height.ToString() }
                };
                var timeToLive = PlayerCommandMetadata.DefaultInternalTimeToLive;
                var isLegacy = false;
                var command = PlayerCommand.CreatePlayerCommand(name, timeToLive, attributes, isLegacy);
                _mainTask.SendCommandToListenersAsync(command);
            }
        }

        /// <summary>
        /// Reads the pending message from the license manager again rather than using the event's
        /// value; when none is pending nothing is uploaded. Errors are logged, not rethrown.
        /// </summary>
        private async Task SendConcealedScreenshot()
        {
            var screenshotMessage = _licenseManager.CheckForPendingScreenshotMessage();
            if (screenshotMessage != null)
            {
                try
                {
                    using var screenshotStream = new MemoryStream();
                    var screenshotter = new DummyScreenshotter(
                        screenshotMessage.Width,
                        screenshotMessage.Height);

                    screenshotter.Write(screenshotStream);

                    // Rewound to the start so the upload reads the whole image just written, not
                    // an empty tail.
                    screenshotStream.Seek(0, SeekOrigin.Begin);

                    await _licenseManager.UploadScreenshotAsync(
                        screenshotMessage,
                        screenshotStream,
                        "concealed_screenshot_png");
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("LicenseManager: Error uploading concealed screenshot.", ex);
                }
            }
        }

        /// <summary>
        /// Rolls the logs, starts the upload, and attaches HandleLogUploadCompleted as a
        /// continuation. The catch handles only exceptions thrown while starting the upload;
        /// failures of the upload task itself arrive at HandleLogUploadCompleted.
        /// </summary>
        private void LicenseManager_LogRequestReceived(object sender, FieldEventArgs<LogMessage> e)
        {
            var allLogUploadFiles = BeginLogUpload();
            try
            {
                var logMessage = e.Value;
                _licenseManager.UploadLogsAsync(logMessage, allLogUploadFiles)
                    .ContinueWith(
                        (t) => HandleLogUploadCompleted(t, allLogUploadFiles)
                    );
            }
            catch (Exception exc)
            {
                Logging.Logger.Error("Error uploading logs to ZALVATRO Cloud.", exc);
                _mainTask.BroadcastServiceMessage(
                    "LogUploadToCloud",
                    $"Error uploading logs: {exc.Message}",
                    null,
                    true);
            }
        }

        /// <summary>
        /// Every inner exception is logged but only the first message is broadcast. Files are
        /// deleted only after success, and a file that cannot be deleted is logged while the rest
        /// are still tried.
        /// </summary>
        private void HandleLogUploadCompleted(Task task, IEnumerable<string> allLogUploadFiles)
        {
            var ex = task.Exception;
            if (ex != null)
            {
                foreach (var innerEx in ex.InnerExceptions)
                {
                    Logging.Logger.Error("Error uploading logs to ZALVATRO Cloud.", innerEx);
                }

                _mainTask.BroadcastServiceMessage(
                    "LogUploadToCloud",
                    $"Error uploading logs: {ex.InnerExceptions[0].Message}",
                    null,
                    true);
            }
            else
            {
                foreach (var path in allLogUploadFiles)
                {
                    try
                    {
                        File.Delete(path);
                    }
                    catch (Exception exc)
                    {
                        Logging.Logger.Error("Failed to delete uploaded log.", exc);
                    }
                }
                _mainTask.BroadcastServiceMessage(
                    "LogUploadToCloud",
                    "Logs sent.", 
                    null,
                    false);
            }
            // Stamped after failures as well, so the time CheckUploadLogsToZalvatroCloud passes to
            // the time checker moves forward either way.
            DeviceStatus.WhenLogsLastSentToZalvatroCloud = DateTime.UtcNow;
            CleanDevice(false);

            // Cleared last, after the status has been saved, so a new upload cannot begin while
            // this one is still being recorded.
            _logUploadToZalvatroCloudInProgress = false;
        }

        /// <summary>
        /// Logs only the thumbprint. Stores the token with the current device id, starts a label
        /// fetch without waiting for it, and passes the token and id to the listeners.
        /// </summary>
        private void LicenseManager_TokenReceived(object sender, FieldEventArgs<TokenMessage> e)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("Device access token received: " + e.Value.Thumbprint);
            }

            var token = e.Value.Token;
            var deviceId = _licenseManager.DeviceId;

            ZalvatroCloudUtils.CreateOrUpdateAccessToken(token, deviceId);

            // send a request to download labels now that we have the token.
            _ = EnsureLabelsDownloaded();

            var message = new PlayerRequestTokenReceived
            {
                AccessToken = token,
                DeviceId = deviceId,
            };

            _mainTask.SendRequestToListenersAsync<PlayerResponseSuccess>(message);
        }

        /// <summary>
        /// The channel id match ignores case, but the version comparison is ordinal and
        /// case-sensitive. For example, settings "lobby"/"4" with an update "Lobby"/"5" start a
        /// download, while a repeat of "4" is only logged.
        /// </summary>
        private void LicenseManager_DeploymentUpdateReceived(object sender, FieldEventArgs<DeploymentMessage> e)
        {
            var name = e.Value.DeploymentName;
            var nameIsCorrect = string.Equals(
                name,
                DeviceSettings.ZalvatroCloudChannelId,
                StringComparison.InvariantCultureIgnoreCase);

            var version = e.Value.DeploymentVersion;
            var versionIsDifferent = !string.Equals(version, DeviceSettings.ZalvatroCloudChannelVersion);

            if (nameIsCorrect && versionIsDifferent)
            {
                // Not awaited; HandleDeploymentCompleted logs any failure of the download task.
                _ = _cloudDeploymentManager.ProcessDeploymentAsync(e.Value.Url, version)
                    .ContinueWith(HandleDeploymentCompleted);
            }
            else
            {
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug($"Received inapplicable deployment update for deployment id '{name}' and version '{version}'.");
                }
            }
        }

        /// <summary>
        /// Records the download folder in DeviceStatus before starting the update; any exception
        /// cancels through the event args, with its message as CancelReason.
        /// </summary>
        private void LicenseManager_SoftwareUpdateReceived(object sender, SoftwareUpdateEventArgs e)
        {
            try
            {
                var directoryPath = e.Directory.FullName;
                DeviceStatus.SoftwareUpdateWorkingDirectory = directoryPath;
                if (Logging.IsDebugEnabled)
                {
                    Logging.Logger.Debug("Software update downloaded to " + directoryPath);
                }

                var connectionProperties = SoftwareUpdateConnectionProperties.FromLocalDirectory(directoryPath);

                _mainTask.ExecuteSoftwareUpdate(
                    connectionProperties,
                    // 030's update event carries no relaunch choice: the player is not relaunched after each reboot.
                    false,
                    e.EventId);
            }
            catch (Exception exc)
            {
                Logging.Logger.Error("Error executing software update.", exc);
                e.CancelReason = exc.Message;
                e.Cancel = true;
            }
        }

        private void LicenseManager_LicenseDeactivated(object sender, EventArgs e)
        {
            // Clearing this flag forces EnsureLabelsDownloaded to refetch after the next
            // activation, even if CheckZalvatroCloudLabels is false.
            DeviceStatus.CloudLabelsInitialized = false;
            // Saves the device state with neither the cloud nor the player notified.
            _mainTask.CleanSettings(
                wantCleanDevice: true,
                wantCleanProfile: false,
                profileName: null,
                notifyCloud: false,
                notifyPlayer: false);
        }

        /// <summary>
        /// Acts only when network watching is enabled; exceptions from the unavailability action
        /// are logged and kept from the license manager's event call.
        /// </summary>
        private void LicenseManager_ConnectionTimedOut(object sender, EventArgs e)
        {
            if (DeviceSettings.WatchNetworkAvailability)
            {
                try
                {
                    _mainTask.PerformNetworkUnavailabilityAction();
                }
                catch (Exception exc)
                {
                    Logging.Logger.Error("Unexpected exception performing network unavailability action.", exc);
                }
            }
        }

        /// <summary>
        /// Fetches when CheckZalvatroCloudLabels is set or labels are not yet initialized. On
        /// success both flags change, so later calls skip the fetch until one is set again. A
        /// failed fetch is logged and leaves both flags as they were.
        /// </summary>
        async Task EnsureLabelsDownloaded()
        {
            try
            {
                if (DeviceSettings.CheckZalvatroCloudLabels || !DeviceStatus.CloudLabelsInitialized)
                {
                    var cloudLabels = await _licenseManager.GetLabelsForDevice();
                    DeviceStatus.SetCloudLabels(cloudLabels);
                    DeviceSettings.CheckZalvatroCloudLabels = false;
                    DeviceStatus.CloudLabelsInitialized = true;

                    // player reloads labels, settings,
                    // and decides whether to restart player.
                    if (DeviceSettings.UseZalvatroCloud)
                    {
                        var message = new PlayerRequestCloudLabelsUpdated()
                        {
                            CloudLabels = new SerializableDictionary<string, string>(cloudLabels)
                        };
                        // The player is notified of new labels only in cloud mode, but the
                        // CleanSettings call below runs with notifyPlayer true in either mode.
                        _mainTask.SendRequestToListenersAsync<PlayerResponseSuccess>(message);
                    }

                    var layoutsUpdated = true;
                    var scheduleModified = false;
                    _mainTask.CleanSettings(
                        wantCleanDevice: true,
                        wantCleanProfile: false,
                        profileName: null,
                        notifyCloud: false,
                        notifyPlayer: true);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error retrieving cloud labels.", ex);
            }
        }

        /// <summary>
        /// Only logs failures: each inner exception of a faulted deployment task gets its own error
        /// entry.
        /// </summary>
        private static void HandleDeploymentCompleted(Task task)
        {
            var ex = task.Exception;
            if (ex != null)
            {
                foreach (var innerEx in ex.InnerExceptions)
                {
                    Logging.Logger.Error("Error while downloading deployment from ZALVATRO Cloud.", innerEx);
                }
            }
        }

        public async Task<LicenseActivationResult> ActivateCloudLicenseUsingHardwareNumbers()
        {
            // Built with a null third argument, unlike the invite-code activator, which receives
            // the code there.
            var activator = new HardwareNumberBasedActivator(PlayerVersion, PreferredMqttConnectionType, null);

            const string successMessage = "Successfully activated cloud license via hardware ID.";
            const string failureMessage = "Could not activate via hardware ID: not found.";

            var result = await ActivateCloudLicense(
                activator,
                successMessage,
                failureMessage
            ).ConfigureAwait(false);
            return result;
        }

        public async Task<LicenseActivationResult> ActivateCloudLicenseUsingInviteCode(string inviteCode)
        {
            var activator = new InviteCodeBasedActivator(
                PlayerVersion,
                PreferredMqttConnectionType,
                inviteCode);

            const string successMessage = "Successfully activated cloud license via invite code.";
            const string failureMessage = "Could not activate via invite code: not found.";

            var result = await ActivateCloudLicense(
                activator,
                successMessage,
                failureMessage
            ).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// True for the duration of ActivateCloudLicense and reset in its finally block, even when
        /// activation throws.
        /// </summary>
        public bool ActivationInProcess { get; private set; }

        /// <summary>
        /// Gives Success when the state is Licensed after activation, Fail when activation returned
        /// but the state is not Licensed, and Error when it threw. Each outcome is logged with its
        /// own message and sent to the player before being returned.
        /// </summary>
        private async Task<LicenseActivationResult> ActivateCloudLicense(
            CloudActivator activator,
            string successMessage,
            string failureMessage)
        {
            LicenseActivationResult result;
            try
            {
                ActivationInProcess = true;
                // Because of ConfigureAwait(false), the logging and the player message after this
                // await may run on a thread-pool thread rather than the caller's context.
                await _licenseManager.ActivateCloudLicense(activator)
                    .ConfigureAwait(false);

                // In "success" case, connection should still be in progress/complete,
                // and subsequently acks will be sent to the player
                result = _licenseManager.LicenseState == LicenseManagerLicenseState.Licensed
                    ? LicenseActivationResult.CreateSuccess()
                    : LicenseActivationResult.CreateFail(failureMessage);
            }
            catch (Exception ex)
            {
                // JsonException text is replaced by a generic message pointing to the log; every
                // other exception's message is passed through as is.
                result = LicenseActivationResult.CreateError(
                    ex is JsonException
                        ? "An error occurred during activation. See log file for details."
                        : ex.Message);
            }
            finally
            {
                ActivationInProcess = false;
            }

            // logging of success/failure/error handled here instead of at call site 
            // so it can be localized to where the actual activation logic occurs.
            switch (result.Kind)
            {
                case LicenseActivationResultKind.Success:
                    Logging.Logger.Info(successMessage);
                    break;
                case LicenseActivationResultKind.Fail:
                    Logging.Logger.Info(failureMessage);
                    break;
                case LicenseActivationResultKind.Error:
                    Logging.Logger.Error("Error activating Cloud license: " + result.ErrorMessage);
                    break;
            }

            SendLicenseActivationResultToPlayer(result);
            return result;
        }

        private void SendLicenseActivationResultToPlayer(LicenseActivationResult result)
        {
            // Sends the current DeviceSettings and DeviceStatus objects along with the outcome.
            var message = new PlayerRequestLicenseActivationResult
            {
                Success = result.Kind == LicenseActivationResultKind.Success,
                ErrorMessage = result.ErrorMessage,
                DeviceSettings = DeviceSettings,
                DeviceStatus = DeviceStatus
            };
            _mainTask.SendRequestToListenersAsync<PlayerResponseSuccess>(message);
        }

        public void NotifyPlayerStarted()
        {
            _licenseManager.NotifyPlayerStarted();
        }

        public void NotifyPlayerStopped(PlayerCloseReason reason)
        {
            // The close reason is sent as its underlying integer value.
            _licenseManager.NotifyPlayerStopped((int)reason);
        }

        public void NotifySoftwareUpdateProgress(string message, string eventId)
        {
            _licenseManager.NotifySoftwareUpdateProgress(message, eventId);
        }

        public void NotifySoftwareUpdateFailed(string message, string eventId)
        {
            _licenseManager.NotifySoftwareUpdateFailed(message, eventId);
        }

        public void RegisterShutdownReason(PlayerCloseReason reason)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("RegisterShutdownReason: " + reason.ToString());
            }
            _shutdownReason = reason;
        }

        /// <summary>
        /// Consumes the registered reason once: it is reset to null, so a second call without a new
        /// registration reports PlayerClosing.
        /// </summary>
        public void HandleShutdown()
        {
            var reason = _shutdownReason ?? PlayerCloseReason.PlayerClosing;
            _shutdownReason = null;
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug("HandleShutdown: " + reason.ToString());
            }
            NotifyPlayerStopped(reason);
        }

        /// <summary>
        /// Returns true whenever a pending message existed, even if the upload then failed, because
        /// UploadScreenshotAsync logs errors instead of throwing.
        /// </summary>
        public async Task<bool> CheckForPendingScreenshotMessage()
        {
            var screenshotMessage = _licenseManager.CheckForPendingScreenshotMessage();
            if (screenshotMessage == null)
            {
                return false;
            }
            await UploadScreenshotAsync(screenshotMessage);
            return true;
        }

        /// <summary>
        /// An opener error is thrown into the catch so it is logged like any other failure. The
        /// uploaded name is only the file name of the local screenshot path.
        /// </summary>
        private async Task UploadScreenshotAsync(ScreenshotMessage screenshotMessage)
        {
            FileOpenerResult? screenshotOpenResult = null;
            try
            {
                screenshotOpenResult = await ScreenshotUploader.CreateFileOpenerForLocalScreenshot().ExecuteAsync();
                if (screenshotOpenResult.Error != null)
                {
                    throw screenshotOpenResult.Error;
                }

                await _licenseManager.UploadScreenshotAsync(
                    screenshotMessage,
                    screenshotOpenResult.Stream,
                    Path.GetFileName(screenshotOpenResult.Path));
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("LicenseManager: Error handling screenshot.", ex);
            }
            finally
            {
                // Disposes the stream after success or failure; if opening threw, the result is
                // null and nothing is disposed.
                screenshotOpenResult?.Stream?.Dispose();
            }
        }

        private IEnumerable<string> BeginLogUpload()
        {
            try
            {
                _logFileProcessor.RollLogFiles(ZalvaTro.Base.LogFileType.All);
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error rolling logs.", ex);
                _mainTask.BroadcastServiceMessage(
                    "LogUploadToCloud",
                    $"Error rolling logs: {ex.Message}",
                    null,
                    true);
                //Do not return, log rolling is not essential, uploading the logs is!
            }
            // The file list is read after the roll attempt, so files produced by a successful roll
            // are included in the upload.
            return _logFileProcessor.AllLogUploadFiles;
        }

        #region IDisposable Support
        /// <summary>
        /// Standard dispose pattern; no finalizer is declared here, so the SuppressFinalize call
        /// only matters for a derived type that adds one.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The field is cleared before disposal, so a second Dispose finds null and skips
                // the attempt.
                var initialTask = _initialActivationAttempt;
                _initialActivationAttempt = null;
                initialTask?.Dispose();

                // Disposed before the LicenseManager, which it was given at construction.
                _cloudDeploymentManager.Dispose();

                // Handlers are detached before the LicenseManager is disposed, so events it raises
                // while shutting down no longer reach this object.
                _licenseManager.CloudConnected -= LicenseManager_CloudConnected;
                _licenseManager.CloudDisconnected -= LicenseManager_CloudDisconnected;
                _licenseManager.ShadowUpdateDelta -= LicenseManager_ShadowUpdateDelta;
                _licenseManager.LicenseStateChanged -= LicenseManager_LicenseStateChanged;
                _licenseManager.ScreenshotRequestReceived -= LicenseManager_ScreenshotRequestReceived;
                _licenseManager.LogRequestReceived -= LicenseManager_LogRequestReceived;
                _licenseManager.TokenReceived -= LicenseManager_TokenReceived;
                _licenseManager.DeploymentUpdateReceived -= LicenseManager_DeploymentUpdateReceived;
                _licenseManager.SoftwareUpdateReceived -= LicenseManager_SoftwareUpdateReceived;
                _licenseManager.LicenseDeactivated -= LicenseManager_LicenseDeactivated;
                _licenseManager.ConnectionTimedOut -= LicenseManager_ConnectionTimedOut;
                _licenseManager.Dispose();
            }
        }
        #endregion

    }
}
