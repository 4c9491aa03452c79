/*
 * Connects the Windows service to the cloud licensing component: it builds one LicenseManager,
 * subscribes to its events, and turns each event into device status or settings changes,
 * deployment checks, uploads, or messages sent to the player's listeners. Cloud state flows in
 * through the event handlers (shadow deltas, tokens, deployment and software updates, screenshot
 * and log requests), and local state flows out through the notify, shadow-update and activation
 * methods. Log uploads share one in-progress flag: it is set when an upload is requested and
 * cleared only when a log-request upload completes. Dispose unhooks every handler before disposing
 * the license manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ContentPlayerService.Commands;
using ZALVATRO.BaseLicensing;
using ZALVATRO.DeviceManagement;
using ZALVATRO.PlayerCache;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.IPC;
using Newtonsoft.Json.Linq;

namespace ContentPlayerService
{
	internal class ServiceLicenseManager : IDisposable
	{
		private readonly ServiceMain _service;
		private readonly LicenseManager _licenseManager;
		private readonly LogFileProcessor _logFileProcessor;
		private readonly CloudDeploymentManager _cloudDeploymentManager;
		/// <summary>
		/// Set by the first LicenseStateChanged event, so only that first event can start the
		/// initial activation attempt.
		/// </summary>
		private bool _isLicenseStateInitialized;
		/// <summary>
		/// Held so Dispose can stop a still-running initial activation attempt.
		/// </summary>
		private CloudActivationAttempt _initialActivationAttempt;

		// True while ZALVATRO Cloud log upload in progress.
		private bool _logUploadToZalvatroCloudInProgress;

		// Gatekeeper for sending logs to ZALVATRO Cloud. If true, an upload is scheduled on the next signal.
		private readonly UploadTimeChecker _sendLogsToCloudTimeChecker;
		/// <summary>
		/// Reason stored by RegisterShutdownReason and consumed once by HandleShutdown.
		/// </summary>
		private PlayerCloseReason? _shutdownReason;

		public bool LogUploadToCloudInProgress => _logUploadToZalvatroCloudInProgress;

		public ServiceLicenseManager(ServiceMain service, LogFileProcessor logFileProcessor, DownloadService downloadService, DateTime serviceStartTimeUtc)
		{
			// _service is assigned before the LicenseManager is built, because
			// CreateMqttClientFactory reads DeviceSettings through it.
			_service = service ?? throw new ArgumentNullException(nameof(service));
			_logFileProcessor = logFileProcessor ?? throw new ArgumentNullException(nameof(logFileProcessor));
			_sendLogsToCloudTimeChecker = new UploadTimeChecker(DeviceSettings.SendLogsToZalvatroCloudInterval, serviceStartTimeUtc, "Upload logs to ZALVATRO Cloud");

			// CreateLegacyLicenseManager is passed as a factory method, so each legacy manager it
			// creates has this class's Activated handler attached.
			_licenseManager = new LicenseManager(new CloudLicenseCertificateStoreRepository(), 
				new DpapiProtector(), 
				CreateLegacyLicenseManager, 
				new CommandExecutorFactory(service),
				CreateMqttClientFactory(),
				PlayerVersion);
			// Needs the finished _licenseManager, so it is created second.
			_cloudDeploymentManager = new CloudDeploymentManager(service, _licenseManager, downloadService);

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
		}

		private DeviceSettings DeviceSettings => _service.DeviceSettings;

		private DeviceStatus DeviceStatus => _service.DeviceStatus;

		private ProfileSettings ProfileSettings => _service.ProfileSettingsFor(null);

		private void CleanDevice(bool notifyPlayer)
		{
			_service.CleanDevice(notifyPlayer);
		}

		private string PlayerVersion => _service.PlayerVersion;

		private MqttConnectionType PreferredMqttConnectionType
		{
			get
			{
				// Enum.TryParse without ignoreCase is case-sensitive, so the text must match an
				// enum member name exactly; null, empty or misspelled values fall back to Secure.
				if (!Enum.TryParse(DeviceSettings.PreferredMqttConnectionType, out MqttConnectionType result))
				{
					Logging.Logger.Warn("Could not parse PreferredMqttConnectionType value" + 
						$" \"{DeviceSettings.PreferredMqttConnectionType}\". Defaulting to {MqttConnectionType.Secure}.");
					result = MqttConnectionType.Secure;
				}

				return result;
			}
		}

		public string AccessToken => _licenseManager.AccessToken;

		public string DeviceId => _licenseManager.DeviceId;

		private string DeviceName => _licenseManager.DeviceName;

		public Task Initialize()
		{
			// The base URL is set before the license manager initializes; if DeviceSettings is
			// null, the base URL becomes null.
			Settings.BaseUrl = DeviceSettings?.ZalvatroCloudApiBaseUrl;
			return _licenseManager.Initialize();
		}

		public void TriggerFingerprintUpdate()
		{
			_licenseManager.TriggerAttributesUpdate();
		}

		public bool CheckUploadLogsToZalvatroCloud(DateTime signalTime)
		{
			// The returned value tells whether uploads are wanted at all, whether or not an upload
			// starts on this signal.
			var wantSendLogs = WantSendLogsToZalvatroCloud;
			if (!_logUploadToZalvatroCloudInProgress && wantSendLogs && _sendLogsToCloudTimeChecker.Check(signalTime, DeviceStatus.WhenLogsLastSentToZalvatroCloud))
			{
				// Not awaited; the in-progress flag is set at once, so later signals skip
				// scheduling until HandleLogUploadCompleted clears it.
				RequestLogUpload();
			}

			return wantSendLogs;
		}

		public async Task RequestLogUpload()
		{
			// The flag is set before awaiting, so a second signal that arrives during the request
			// sees the upload as already in progress.
			_logUploadToZalvatroCloudInProgress = true;
			await _licenseManager.RequestLogUpload();
		}

		public bool WantSendLogsToZalvatroCloud => IsCloudValid && DeviceSettings.WantSendLogsToZalvatroCloud;

		/// <summary>
		/// Only the Activated state counts as valid; any other state disables log uploads and cloud
		/// deployments.
		/// </summary>
		public bool IsCloudValid => _licenseManager.LicenseState == LicenseManagerLicenseState.Activated;

		public bool IsConfiguredForCloudDeployments => IsCloudValid && _cloudDeploymentManager.IsConfiguredForCloudDeployments;

		public async Task CheckDeployment(bool force)
		{
			try
			{
				await _cloudDeploymentManager.ProcessDeploymentAsync(force);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error checking ZALVATRO Cloud deployment.", ex);
				// Deployment failures are shown to the player as an error notice tagged with the
				// default profile's channel id; the send is not awaited.
				var notice = new PlayerRequestServiceMessage
				{
					MessageType = "Deployment",
					IsError = true,
					Text = ex.Message
				};
				notice.Attributes["ChannelId"] = ProfileSettings.DefaultProfileName;

				_service.SendRequestToListenersAsync<PlayerResponseSuccess>(notice);
			}
		}

		private LegacyLicenseManager CreateLegacyLicenseManager()
		{
			var manager = new LegacyLicenseManager(_service);
			manager.Activated += LegacyLicenseManager_Activated;
			return manager;
		}

		private IMqttClientFactory CreateMqttClientFactory()
		{
			return new MqttClientFactory(PreferredMqttConnectionType);
		}

		private void LegacyLicenseManager_Activated(object sender, FieldEventArgs<LegacyLicenseInstallResult> e)
		{
			var legacy = e.Value;
			LicenseActivationResult result;
			// Maps the legacy result onto an activation result: a null result becomes a generic
			// error, Error passes on its message body, Installed and Updated are successes, and
			// any other state throws.
			switch (legacy?.LicenseState)
			{
				case null:
					result = LicenseActivationResult.CreateError("An internal error occurred. See service log for details.");
					break;
				case LegacyLicenseState.Error:
					result = LicenseActivationResult.CreateError(legacy.MessageBody);
					break;
				case LegacyLicenseState.Installed:
				case LegacyLicenseState.Updated:
					result = LicenseActivationResult.CreateSuccess();
					break;
				default:
					throw new ArgumentException($"Unexpected {nameof(LegacyLicenseState)} value {legacy.LicenseState}");
			}

			SendLicenseActivationResultToPlayer(result);
		}

		private ShadowTranslator CreateShadowTranslator()
		{
			return new ShadowTranslator(DeviceSettings, ProfileSettings);
		}

		private void LicenseManager_CloudConnected(object sender, CloudConnectedEventArgs e)
		{
			// Fills the event args with the full settings shadow, which the license manager can
			// publish for the newly connected device.
			e.ShadowState = CreateShadowTranslator().EntireStateToShadow();
			NotifyPlayerCloudConnectionChanged(true);
		}

		private void LicenseManager_CloudDisconnected(object sender, EventArgs e)
		{
			NotifyPlayerCloudConnectionChanged(false);
		}

		private void NotifyPlayerCloudConnectionChanged(bool isConnected)
		{
			_service.SendRequestToListenersAsync<PlayerResponseSuccess>(new PlayerRequestCloudConnectionChanged
			{
				IsConnected = isConnected
			});
		}

		private void LicenseManager_ShadowUpdateDelta(object sender, ShadowUpdateDeltaEventArgs e)
		{
			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug($"Shadow delta received: {e.State}");
			}

			// A snapshot of the cloud channel settings is taken before Execute applies the delta,
			// so the old values can be passed on if the channel changes.
			var update = new DeviceSettingsUpdate(_service);

			// Compare cloud channel deployment settings before delta security settings are saved.
			var beforeDeploymentSettings = new CloudDeploymentSettings(DeviceSettings.ZalvatroCloudChannelId,
				DeviceSettings.ZalvatroCloudChannelVersion,
				DeviceSettings.ZalvatroCloudChannelType,
				DeviceSettings.ZalvatroCloudChannelName);

			var didChangeDeploymentSettings = false;
			var didChangeLabels = false;
			update.Execute(deviceSettings =>
			{
				var shadowTranslator = CreateShadowTranslator();

				// Translation errors are logged but do not stop the update; any deltas that did
				// translate are still applied.
				var errors = shadowTranslator.AssignShadowDeltas(e.State);
				if (errors.Any())
				{
					Logging.Logger.Warn("Translation from shadow document yielded the following errors:" +
										string.Join("", errors.Select(error => Environment.NewLine + error)));
				}

				// Only channel id or version changes count as a deployment change; changes to
				// channel type or name alone do not.
				didChangeDeploymentSettings = deviceSettings.IsDirty(nameof(deviceSettings.ZalvatroCloudChannelId)) ||
											  deviceSettings.IsDirty(nameof(deviceSettings.ZalvatroCloudChannelVersion));

				didChangeLabels = deviceSettings.IsDirty(nameof(deviceSettings.CheckZalvatroCloudLabels));
			});

			// Settings that are still dirty after applying the delta are returned as the new
			// reported state, so the cloud can reconcile with what the device actually holds.
			var dirtyShadow = CreateShadowTranslator().DirtyStateToShadow();
			e.NewState = dirtyShadow;

			if (Logging.IsDebugEnabled && dirtyShadow != null)
			{
				Logging.Logger.Debug($"Reconciling device settings. Dirty settings uploading:{(JObject.FromObject(dirtyShadow))}");
			}

			if (didChangeDeploymentSettings)
			{
				HandleDeploymentSettingsChange(beforeDeploymentSettings);
			}

			// Labels can only be fetched with an access token. Without one, the request stays
			// pending in CheckZalvatroCloudLabels until a token arrives.
			if (didChangeLabels && !string.IsNullOrEmpty(AccessToken))
			{
				EnsureLabelsDownloaded(_licenseManager);
			}

			// Runs after the deployment and label steps, which read the updated DeviceSettings.
			_service.CleanSettings(true, true);
		}

		private void HandleDeploymentSettingsChange(CloudDeploymentSettings cloudSettings)
		{
			// Three cases: cloud on with a token processes the deployment; cloud off rechecks a
			// cached remote deployment for the default profile; cloud on without a token records
			// the previous settings as actual and resets the version to "0".
			if (DeviceSettings.UseZalvatroCloud && !string.IsNullOrEmpty(AccessToken))
			{
				// Not awaited; the previous settings are passed in so the deployment manager can
				// compare them with the new channel.
				_cloudDeploymentManager.ProcessDeploymentAsync(cloudSettings: cloudSettings);
				return;
			}

			if (!DeviceSettings.UseZalvatroCloud)
			{
				const string channelId = ProfileSettings.DefaultProfileName;
				var cachedSettings = _service.DeploymentConfigurationManager.SettingsFor(channelId);
				var isRemote = cachedSettings?.IsRemote ?? false;
				if (isRemote)
				{
					_service.DeploymentManager.CheckDeployment(channelId, true, true);
				}
			}
			else
			{
				_cloudDeploymentManager.SetActualDeploymentSettings(cloudSettings);
				// Because a version of "0" differs from any real version string, a later
				// deployment update for the same channel passes the version-changed check in
				// LicenseManager_DeploymentUpdateReceived.
				DeviceSettings.ZalvatroCloudChannelVersion = "0";
			}
		}

		public async Task UpdateShadowIfDirty(IEnumerable<KeyValuePair<string, object>> state)
		{
			var document = ShadowTranslator.StateToShadow(state);
			// Sends nothing when the translated state is empty, which avoids an empty shadow
			// update.
			if (document.Any())
			{
				await _licenseManager.UpdateShadowAsync(document);
			}
		}

		private void LicenseManager_LicenseStateChanged(object sender, LicenseManagerLicenseStateChangedEventArgs e)
		{
			// Device status and player listeners are updated for every transition; only the work
			// below depends on whether this is the first event.
			UpdateDeviceStatusLicense(e.NewValue);

			_service.SendRequestToListenersAsync<PlayerResponseSuccess>(new PlayerRequestLicenseStateChanged
			{
				OldState = e.OldValue.ToString(),
				NewState = e.NewValue.ToString()
			});

			if (_isLicenseStateInitialized)
			{
				return;
			}

			_isLicenseStateInitialized = true;
			// Runs only on the first state event; for example, if the first state reported is not
			// Activated and no attempt exists yet, one background activation attempt starts.
			if (e.NewValue != LicenseManagerLicenseState.Activated && _initialActivationAttempt == null)
			{
				_initialActivationAttempt = new CloudActivationAttempt(this);
				_initialActivationAttempt.Run();
			}
		}

		private void UpdateDeviceStatusLicense(LicenseManagerLicenseState licenseState)
		{
			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug($"License state: {licenseState}");
			}

			DeviceStatus.LicenseState = licenseState.ToString();

			if (licenseState == LicenseManagerLicenseState.Activated)
			{
				// The cloud device id and name are recorded only while activated; any other state
				// clears them to null.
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

		private void LicenseManager_ScreenshotRequestReceived(object sender, FieldEventArgs<ScreenshotMessage> e)
		{
			// When screenshots are concealed, the player is never asked; a generated image is
			// uploaded in its place.
			if (DeviceSettings.IsScreenshotConcealed)
			{
				// Not awaited; SendConcealedScreenshot fetches the pending request from the
				// license manager instead of using e.Value, and returns early if none is pending.
				SendConcealedScreenshot();
				return;
			}
			
			var message = e.Value;

			var arguments = new NameValueCollection
			{
				{ "Width", message.Width.ToString() },
				{ "Height", message.Height.ToString() }
			};

			// Asks the player to capture and upload a screenshot at the requested width and
			// height.
			var command = PlayerCommand.CreatePlayerCommand("UploadScreenshot", PlayerCommandMetadata.DefaultInternalTimeToLive, arguments, false);
			_service.SendCommandToListenersAsync(command);
		}

		private async Task SendConcealedScreenshot()
		{
			ScreenshotMessage screenshotRequest = _licenseManager.CheckForPendingScreenshotMessage();
			if (screenshotRequest == null)
			{
				return;
			}

			try
			{
				using (var screenshotStream = new MemoryStream())
				{
					DummyScreenshotter screenShotter = new DummyScreenshotter(screenshotRequest.Width, screenshotRequest.Height);
					screenShotter.Write(screenshotStream);

					// Rewinds the stream after writing, so the upload reads the image from its
					// start.
					screenshotStream.Seek(0, SeekOrigin.Begin);

					await _licenseManager.UploadScreenshotAsync(screenshotRequest, screenshotStream, "concealed_screenshot_png");
				}
			}
			catch (Exception e)
			{
				Logging.Logger.Error("LicenseManager: Error uploading concealed screenshot.", e);
			}
		}

		private void LicenseManager_LogRequestReceived(object sender, FieldEventArgs<LogMessage> e)
		{
			// Log files are rolled before the upload, so the current service log is closed and
			// included in the file list.
			var logUploadFiles = BeginLogUpload();
			try
			{
				var message = e.Value;
				// The catch below handles only exceptions thrown while starting the upload;
				// failures of the upload task are handled in HandleLogUploadCompleted.
				_licenseManager.UploadLogsAsync(message, logUploadFiles).ContinueWith(t => HandleLogUploadCompleted(t, logUploadFiles));
			}
			catch (Exception error)
			{
				Logging.Logger.Error("Error uploading logs to ZALVATRO Cloud.", error);
				_service.BroadcastServiceMessage(PlayerResponseServiceMessage.Type.LogUploadToCloud, "Error uploading logs: " + error.Message, null, true);
			}
		}

		private void HandleLogUploadCompleted(Task task, IEnumerable<string> allLogUploadFiles)
		{
			var exception = task.Exception;
			// On failure, every inner exception is logged but only the first one's message is
			// broadcast, and the log files stay on disk for a later retry.
			if (exception != null)
			{
				foreach (var error in exception.InnerExceptions)
				{
					Logging.Logger.Error("Error uploading logs to ZALVATRO Cloud.", error);
				}
				_service.BroadcastServiceMessage(PlayerResponseServiceMessage.Type.LogUploadToCloud, "Error uploading logs: " + exception.InnerExceptions[0].Message, null, true);
			}
			else
			{
				foreach (var file in allLogUploadFiles)
				{
					try
					{
						// Each file is deleted separately, so one failed delete neither stops the
						// others nor turns the result into an error.
						File.Delete(file);
					}
					catch (Exception error)
					{
						Logging.Logger.Error("Failed to delete uploaded log.", error);
					}
				}
				_service.BroadcastServiceMessage(PlayerResponseServiceMessage.Type.LogUploadToCloud, "Logs sent.", null, false);
			}

			// The last-sent time is updated on failure as well as on success, so the time checker
			// waits a full interval before retrying.
			DeviceStatus.WhenLogsLastSentToZalvatroCloud = DateTime.UtcNow;
			CleanDevice(false);

			// Cleared last, after status is saved, so CheckUploadLogsToZalvatroCloud can schedule
			// the next upload.
			_logUploadToZalvatroCloudInProgress = false;
		}

		private void LicenseManager_TokenReceived(object sender, FieldEventArgs<TokenMessage> e)
		{
			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug("Device access token received: " + e.Value.Thumbprint);
			}

			// The sender is expected to be the LicenseManager that raised the event; its device id
			// is read from there.
			var manager = (LicenseManager) sender;
			var deviceId = manager.DeviceId;
			ZalvatroCloudUtils.CreateOrUpdateAccessToken(e.Value.Token, deviceId);
			// Not awaited; a pending label request is now fetched because a token exists.
			EnsureLabelsDownloaded(manager);

			_service.SendRequestToListenersAsync<PlayerResponseSuccess>(new PlayerRequestTokenReceived
			{
				AccessToken = e.Value.Token,
				DeviceId = deviceId
			});
		}

		private void LicenseManager_DeploymentUpdateReceived(object sender, FieldEventArgs<DeploymentMessage> e)
		{
			var newDeploymentName = e.Value?.DeploymentName;
			// Deployment names are compared ignoring case, and versions exactly: with channel id
			// "Lobby" and version "7", an update for "lobby" version "8" is processed, while
			// "lobby" version "7" or "Hall" version "8" is only logged.
			var isDeploymentNameMatched = string.Equals(newDeploymentName, DeviceSettings.ZalvatroCloudChannelId, StringComparison.InvariantCultureIgnoreCase);
			var newDeploymentVersion = e.Value?.DeploymentVersion;
			var isDeploymentVersionChanged = !string.Equals(newDeploymentVersion, DeviceSettings.ZalvatroCloudChannelVersion, StringComparison.Ordinal);
			if (isDeploymentNameMatched && isDeploymentVersionChanged)
			{
				_cloudDeploymentManager.ProcessDeploymentAsync(e.Value?.Url, newDeploymentVersion)
										.ContinueWith(HandleDeploymentCompleted);
				return;
			}

			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug($"Received inapplicable deployment update for deployment id '{newDeploymentName}' and version '{newDeploymentVersion}'.");
			}
		}

		private void LicenseManager_SoftwareUpdateReceived(object sender, SoftwareUpdateEventArgs e)
		{
			try
			{
				var folderPath = e.Directory.FullName;
				// The working directory is stored in device status before the update is executed.
				DeviceStatus.SoftwareUpdateWorkingDirectory = folderPath;
				if (Logging.IsDebugEnabled)
				{
					Logging.Logger.Debug("Software update downloaded to " + folderPath);
				}

				var connectionProperties = ZALVATRO.PlayerSoftwareUpdate.SoftwareUpdateConnectionProperties.FromLocalDirectory(folderPath);
				_service.ExecuteSoftwareUpdate(connectionProperties, e.EventId);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error executing software update.", ex);
				// Setting Cancel with a reason on the event args reports the failure back to the
				// license manager.
				e.CancelReason = ex.Message;
				e.Cancel = true;
			}
		}

		private void LicenseManager_LicenseDeactivated(object sender, EventArgs e)
		{
			// Marking labels uninitialized makes the next EnsureLabelsDownloaded call fetch labels
			// again.
			DeviceStatus.CloudLabelsInitialized = false;
			_service.CleanSettings(true, false, ProfileSettings.DefaultProfileName, false, false);
		}

		private async Task EnsureLabelsDownloaded(LicenseManager licenseManager)
		{
			try
			{
				// Fetches when a label check was requested or labels have never been loaded;
				// otherwise nothing is done.
				if (DeviceSettings.CheckZalvatroCloudLabels || !DeviceStatus.CloudLabelsInitialized)
				{
					var labels = await licenseManager.GetLabelsForDevice();
					DeviceStatus.SetCloudLabels(labels);
					// Clear a transient setting used to trigger getting labels for a newly deployed device.
					DeviceSettings.CheckZalvatroCloudLabels = false;
					// These flags are set only after a successful fetch; on an exception they keep
					// their old values, so the fetch is tried again on the next call.
					DeviceStatus.CloudLabelsInitialized = true;

					// The player is notified only when the cloud is in use, but the labels are
					// stored and settings saved either way.
					if (DeviceSettings.UseZalvatroCloud)
					{
						_service.SendRequestToListenersAsync<PlayerResponseSuccess>(new PlayerRequestCloudLabelsUpdated()
						{
							CloudLabels = new SerializableDictionary<string, string>(labels)
						});
					}

					_service.CleanSettings(true, false, ProfileSettings.DefaultProfileName, true, true);
				}
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error retrieving cloud labels.", ex);
			}
		}

		private static void HandleDeploymentCompleted(Task task)
		{
			// Only logs errors; deployment failures from pushed updates are not reported to the
			// player.
			var exception = task.Exception;
			if (exception != null)
			{
				foreach (var error in exception.InnerExceptions)
				{
					Logging.Logger.Error("Error while downloading deployment from ZALVATRO Cloud.", error);
				}
			}
		}

		public void ActivateLegacyLicense(string licenseKey)
		{
			_licenseManager.ActivateLegacyLicense(licenseKey);
		}

		public async Task<LicenseActivationResult> ActivateCloudLicenseUsingHardwareNumbers()
		{
			var activator = new HardwareNumberBasedActivator(PlayerVersion, PreferredMqttConnectionType);
			// ConfigureAwait(false) lets the rest of the activation run without returning to the
			// caller's context.
			return await ActivateCloudLicense(activator, 
				"Successfully activated cloud license via hardware ID.", 
				"Could not activate via hardware ID: not found.")
				.ConfigureAwait(false);
		}

		public async Task<LicenseActivationResult> ActivateCloudLicenseUsingInviteCode(string inviteCode)
		{
			var activator = new InviteCodeBasedActivator(PlayerVersion, PreferredMqttConnectionType, inviteCode);
			return await ActivateCloudLicense(activator, 
				"Successfully activated cloud license via invite code.", 
				"Could not activate via invite code: not found.")
				.ConfigureAwait(false);
		}

		private async Task<LicenseActivationResult> ActivateCloudLicense(CloudActivator activator,
			string successMessage,
			string failureMessage)
		{
			LicenseActivationResult result;
			try
			{
				await _licenseManager.ActivateCloudLicense(activator).ConfigureAwait(false);
				// A call that finishes but leaves the state not Activated is a Fail with the
				// caller's not-found text, which is different from an Error raised by an
				// exception.
				result = _licenseManager.LicenseState == LicenseManagerLicenseState.Activated 
					? LicenseActivationResult.CreateSuccess() 
					: LicenseActivationResult.CreateFail(failureMessage);
			}
			catch (Exception ex)
			{
				// JSON parse errors get a generic message instead of the parser's text; other
				// exceptions pass on their own message.
				result = LicenseActivationResult.CreateError((ex is Newtonsoft.Json.JsonReaderException) 
					? "An error occurred during activation. See log file for details." 
					: ex.Message);
			}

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

			// The player is told about every outcome, including Fail and Error, before the result
			// is returned.
			SendLicenseActivationResultToPlayer(result);
			return result;
		}

		private void SendLicenseActivationResultToPlayer(LicenseActivationResult result)
		{
			// The current settings and status objects are attached, so the player receives them
			// together with the result.
			var activationResponse = new PlayerRequestLicenseActivationResult
			{
				Success = result.Kind == LicenseActivationResultKind.Success,
				ErrorMessage = result.ErrorMessage,
				DeviceSettings = DeviceSettings,
				DeviceStatus = DeviceStatus
			};
			_service.SendRequestToListenersAsync<PlayerResponseSuccess>(activationResponse);
		}

		public void NotifyPlayerStarted()
		{
			_licenseManager.NotifyPlayerStarted();
		}

		public void NotifyPlayerStopped(PlayerCloseReason reason)
		{
			// The enum is passed to the license manager as its integer value.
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
				Logging.Logger.Debug("RegisterShutdownReason: " + reason);
			}
			_shutdownReason = reason;
		}

		public void HandleShutdown()
		{
			// The stored reason is used once and then cleared; with none stored, Undefined is
			// reported.
			var reason = _shutdownReason ?? PlayerCloseReason.Undefined;
			_shutdownReason = null;
			if (Logging.IsDebugEnabled)
			{
				Logging.Logger.Debug("HandleShutdown: " + reason);
			}
			NotifyPlayerStopped(reason);
		}

		public async Task<bool> CheckForPendingScreenshotMessage()
		{
			ScreenshotMessage screenshotMessage = _licenseManager.CheckForPendingScreenshotMessage();

			if (screenshotMessage == null)
			{
				// Returns true whenever a request was pending, even if the upload then fails,
				// because UploadScreenshotAsync logs its errors without rethrowing.
				return false;
			}

			await UploadScreenshotAsync(screenshotMessage);

			return true;
		}

		private async Task UploadScreenshotAsync(ScreenshotMessage screenshotMessage)
		{
			try
			{
				var screenshotCapturer = ScreenshotUploader.CreateFileOpenerForLocalScreenshot();
				FileOpenerResult result = await screenshotCapturer.ExecuteAsync();

				// Rethrows the opener's error so the catch below logs it and skips the upload.
				if (result.Error != null) { throw result.Error; }

				await _licenseManager.UploadScreenshotAsync(screenshotMessage, result.Stream, Path.GetFileName(result.Path));
			}
			catch (Exception e)
			{
				Logging.Logger.Error("LicenseManager: Error handling screenshot.", e);
			}
		}

		private IEnumerable<string> BeginLogUpload()
		{
			try
			{
				_logFileProcessor.RollLogFiles(LogFileType.ServiceLog);
			}
			catch (Exception e)
			{
				// A failed roll is reported to the player but does not stop the upload; the files
				// already listed are still returned.
				Logging.Logger.Error("Error rolling logs.", e);
				_service.BroadcastServiceMessage(PlayerResponseServiceMessage.Type.LogUploadToCloud, "Error rolling logs: " + e.Message, null, true);
			}

			return _logFileProcessor.AllLogUploadFiles;
		}

		#region IDisposable Support
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}

			// The field is cleared before disposing, so the attempt is disposed only once.
			var activationAttempt = _initialActivationAttempt;
			_initialActivationAttempt = null;
			activationAttempt?.Dispose();

			_cloudDeploymentManager.Dispose();

			// Handlers are removed before the license manager is disposed, so no event can reach
			// this instance during or after teardown.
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

			_licenseManager.Dispose();
		}
		#endregion
	}
}
