using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Layers;
using ZALVATRO.PlayerCache;
using static Logging;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ContentPlayerService {
	/// <summary>
	/// Provides functionality to download and cache deployments and content for the Content Player Service.
	/// </summary>
	internal class ServiceDeploymentManager : IDisposable {

		private readonly object _lock = new object();

		private readonly DeploymentConfigurationManager _configurationManager;
		private readonly DeploymentStatusManager _statusManager;
		private readonly IDownloadService _downloadService;
		private readonly DateTime _serviceStartUtcTime;
		private readonly ImmediateDownloadManager _immediateDownloadManager;
		private readonly ILayerFactory _layerFactory;

		/// <summary>
		/// Provides access to the remote deployment site, if there is one.
		/// </summary>
		private RemoteDeployClient _remoteDeployClient;
		/// <summary>
		/// Provides access to the remote command list.
		/// </summary>
		private RemoteCommandClient _remoteCommandClient;
		/// <summary>
		/// Basic status uploader.
		/// </summary>
		private StatusUploader _statusUploader;
		/// <summary>
		/// Basic log uploader
		/// </summary>
		private PlayLogUploader _playLogUploader;
		/// <summary>
		/// Retains information about new deployments received from all sources.
		/// </summary>
		private readonly List<DeploymentConfiguration> _newConfigurations = new List<DeploymentConfiguration>();
		/// <summary>
		/// Specifies the amount of time to keep client sockets open after an idle timeout has occurred.
		/// </summary>
		private TimeSpan _timeout = TimeSpan.FromSeconds(60);
		/// <summary>
		/// The amount of time that we would ideally like to spend transferring a chunk of data from client to host,
		/// or from host to client, when using a chunked transfer protocol.
		/// </summary>
		private TimeSpan _preferredChunkTransferDuration = TimeSpan.FromSeconds(1.5);
		/// <summary>
		/// The initial chunk size to use for chunked transfer.
		/// </summary>
		private int _initialChunkSize = 131072;
		/// <summary>
		/// Specifies the number of transactions that are performed between performance bias samples.
		/// </summary>
		private int _chunkSizeSampleInterval = 15;
		/// <summary>
		/// The current index of the download. This is guarded by a lock.
		/// </summary>
		private int _currentDownloadingFile = -1;
		/// <summary>
		/// Stores the local manifest object while downloading manifest entries.
		/// </summary>
		private LocalContentManifest _localManifest;
		/// <summary>
		/// Indicates that a background refresh of deployment configurations is in progress.
		/// </summary>
		private bool _isRefreshingDeploymentConfigs;
		/// <summary>
		/// Outstanding player commands.
		/// </summary>
		private readonly List<DeploymentCommand> _pendingCommands = new List<DeploymentCommand>();
		private readonly TimeSpan DeploymentFailureTimeout = TimeSpan.FromMinutes(1);
		private readonly List<string> _drivesBeingChecked = new List<string>();
		private DriveDetector _driveDetector;
		private DeployToDiskClient _deployToDiskClient;
		private PushDeploymentListener _pushDeploymentListener;
		private DateTime _whenStatusLastFailed = DateTime.MinValue;
		private DateTime _whenPlayLogsLastFailed = DateTime.MinValue;

		#region Construction and Destruction

		/// <summary>
		/// Initializes a new instance of <see cref="ServiceDeploymentManager"/>.
		/// </summary>
		/// <param name="configurationManager"></param>
		/// <param name="statusManager">The status manager through which to raise events.</param>
		/// <param name="downloadService">The <see cref="DownloadService"/> to utilize.</param>
		/// <param name="serviceStartUtcTime">The UTC time when the service was started.</param>
		internal ServiceDeploymentManager(DeploymentConfigurationManager configurationManager, DeploymentStatusManager statusManager, DownloadService downloadService, DateTime serviceStartUtcTime) {
			_configurationManager = configurationManager;
			_statusManager = statusManager;
			_downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
			_serviceStartUtcTime = serviceStartUtcTime;
			_layerFactory = new LayerFactory();
			_immediateDownloadManager = new ImmediateDownloadManager(downloadService);
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the amount of time to keep client sockets open after an idle timeout has occurred.
		/// </summary>
		public TimeSpan Timeout {
			get {
				lock (_lock) {
					return _timeout;
				}
			}
			set {
				lock (_lock) {
					_timeout = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the amount of time that we would ideally like to spend transferring a chunk of data from client to host,
		/// or from host to client, when using a chunked transfer protocol.
		/// </summary>
		public TimeSpan PreferredChunkTransferDuration {
			get {
				lock (_lock) {
					return _preferredChunkTransferDuration;
				}
			}
			set {
				lock (_lock) {
					_preferredChunkTransferDuration = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the initial chunk size to use for chunked transfer.
		/// </summary>
		public int InitialChunkSize {
			get {
				lock (_lock) {
					return _initialChunkSize;
				}
			}
			set {
				lock (_lock) {
					_initialChunkSize = value;
				}
			}
		}

		/// <summary>
		/// Gets or sets the number of transactions that are performed between performance bias samples.
		/// </summary>
		public int ChunkSizeSampleInterval {
			get {
				lock (_lock) {
					return _chunkSizeSampleInterval;
				}
			}
			set {
				lock (_lock) {
					_chunkSizeSampleInterval = value;
				}
			}
		}

		#endregion
		#region Configuration Management

		/// <summary>
		/// Removes stale data for the specified <paramref name="channelId"/>.
		/// </summary>
		/// <param name="channelId"></param>
		public void CleanConfiguration(string channelId) {
			DeploymentConfiguration conf = FindConfiguration(channelId);
			if (conf == null) {
				Logging.Logger.Error($"CleanConfiguration: configuration with name \"{channelId}\" does not exist. Ignoring.");
				return;
			}
			WriteIfDirty(conf, out bool _, out bool _);
		}

		private DeploymentConfiguration FindConfiguration(string channelId) {
			return _configurationManager.FindConfiguration(channelId);
		}

		private IEnumerable<DeploymentConfiguration> AllConfigurations {
			get {
				return _configurationManager.AllConfigurations;
			}
		}

		private void AddConfiguration(DeploymentConfiguration conf) {
			_configurationManager.AddConfiguration(conf);
		}

		private IEnumerable<Subscription> MainSubscriptions {
			get {
				return _configurationManager.MainSubscriptions;
			}
		}

		private void SetConfigurations(IEnumerable<DeploymentConfiguration> allConfigs) {
			_configurationManager.SetConfigurations(allConfigs);
		}

		/// <summary>
		/// This is called after all configurations have been loaded, or after new settings have been stored.
		/// </summary>
		/// <param name="channelId"></param>
		/// <returns></returns>
		private DeploymentConfiguration FindOrCreateConfiguration(string channelId) {
			return _configurationManager.FindOrCreateConfiguration(channelId);
		}

		private static Subscription FindSubscription(IEnumerable<Subscription> subscriptions, string channelId) {
			return DeploymentConfigurationManager.FindSubscription(subscriptions, channelId);
		}

		private DeploymentConfiguration FindCurrentConfiguration(string channelId) {
			return _configurationManager.FindCurrentConfiguration(channelId);
		}

		/// <summary>
		/// Writes updated status and settings files, as needed, for all configurations owned by this <see cref="ServiceDeploymentManager"/>.
		/// </summary>
		public void CleanAllConfigurations(bool notify = false) {
			bool anyDirty = false;
			foreach (DeploymentConfiguration conf in AllConfigurations) {
				WriteIfDirty(conf, out bool wasSettingsDirty, out bool wasStatusDirty);
				if (wasSettingsDirty || wasStatusDirty) {
					anyDirty = true;
				}
			}
			if (notify && anyDirty) {
				OnDeploymentConfigurationsChanged();
			}
		}

		/// <summary>
		/// Persists the specified <paramref name="conf"/> if needed, raising events as appropriate.
		/// </summary>
		/// <param name="conf">The <see cref="DeploymentConfiguration"/> to persist if needed.</param>
		/// <param name="wasSettingsDirty">Returns a value that indicates whether settings were dirty prior to this method-call.</param>
		/// <param name="wasStatusDirty">Returns a value that indicates whether status was dirty prior to this method-call.</param>
		private void WriteIfDirty(DeploymentConfiguration conf, out bool wasSettingsDirty, out bool wasStatusDirty) {
			wasSettingsDirty = conf.Settings.IsDirty();
			wasStatusDirty = conf.Status.IsDirty;
			if (wasSettingsDirty) {
				WriteSettingsToFile(conf);
			}
			if (wasStatusDirty) {
				WriteStatusToFile(conf);
			}
			if (wasSettingsDirty || wasStatusDirty) {
				OnStatusOrSettingsSaved(conf.ChannelId);
			}
		}

		/// <summary>
		/// Writes the specified <paramref name="conf"/> out to its <see cref="DeploymentSettings"/> file.
		/// </summary>
		/// <param name="conf">The configuration to be written to file.</param>
		private void WriteSettingsToFile(DeploymentConfiguration conf) {
			try {
				var ser = new XmlSerializer<DeploymentSettings>();
				ser.ToFile(conf.Settings, Paths.DeploymentSettingsPath(conf.ChannelId), Paths.DeploymentSettingsBackupPath(conf.ChannelId));
				conf.Settings.Clean();
			}
			catch (Exception ex) {
				Logging.Logger.Error($"Failed to write settings file for configuration \"{conf.ChannelId}\".", ex);
			}
		}

		/// <summary>
		/// Writes the specified <paramref name="conf"/> out to its <see cref="DeploymentStatus"/> file.
		/// </summary>
		/// <param name="conf">The configuration to be written to file.</param>
		private void WriteStatusToFile(DeploymentConfiguration conf) {
			try {
				var ser = new XmlSerializer<DeploymentStatus>();
				ser.ToFile(conf.Status, Paths.DeploymentStatusPath(conf.ChannelId));
				conf.Status.MarkClean();
			}
			catch (Exception ex) {
				Logging.Logger.Error($"Failed to write status file for configuration \"{conf.ChannelId}\".", ex);
			}
		}

		/// <summary>
		/// Occurs when status or settings files have been saved.
		/// </summary>
		public event EventHandler<FieldEventArgs<string>> StatusOrSettingsSaved;

		private void OnStatusOrSettingsSaved(string channelId) {
			StatusOrSettingsSaved?.Invoke(this, FieldEventArgs.Create(channelId));
		}

		/// <summary>
		/// Occurs when the deployment configurations have been replaced by new background objects.
		/// </summary>
		public event EventHandler DeploymentConfigurationsChanged;

		/// <summary>
		/// Raises the <see cref="DeploymentConfigurationsChanged"/> event.
		/// </summary>
		private void OnDeploymentConfigurationsChanged() {
			DeploymentConfigurationsChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The placeholder deployment shows the channel ID as text in one 640×480 region, scheduled
		/// to play always. It is used when a channel has no configuration yet.
		/// </summary>
		private static DeploymentData CreateDefaultDeploymentData(string channelId) {
			var textContent = new TextContent {
				Name = "Channel ID Text",
				Text = channelId,
				Duration = TimeSpan.Zero,
				SuggestedRecurrence = Recurrence.CreatePlayAlways()
			};

			var template = new FormatTemplate() {
				Name = "Basic Template",
				Size = new System.Drawing.Size(640, 480),
				SuggestedRecurrence = Recurrence.CreatePlayAlways()
			};

			var templateRegion = new FormatTemplateRegion {
				Name = "Main",
				Size = template.Size,
				Location = new System.Drawing.Point(0, 0)
			};
			template.AddRegion(templateRegion);
			template.SequenceRegionId = templateRegion.UniqueId;

			var scheduledText = new ScheduledContent() {
				Content = textContent
			};
			scheduledText.AddRecurrence(Recurrence.CreatePlayAlways());


			var scheduledTemplate = new ScheduledFormatTemplate() {
				Content = template
			};
			scheduledTemplate.AddRecurrence(Recurrence.CreatePlayAlways());

			// The template's first scheduled content receives the text, so the recurrence must be
			// added before this call.
			scheduledTemplate.ScheduledContents.First().AddContent(scheduledText);


			var playlist = new Playlist();
			playlist.AddScheduledTemplate(scheduledTemplate);

			var machine = new Machine {
				Name = Environment.MachineName,
				ComputerName = Environment.MachineName,
				Playlist = playlist
			};

			var company = new Company();
			company.AddPlayer(machine);

			var result = new DeploymentData() {
				AvailableContent = new TextContent[] { textContent },
				AvailableTemplates = new FormatTemplate[] { template },
				Company = company
			};

			return result;
		}

		#endregion
		#region Public Access

		/// <summary>
		/// Updates the specified configuration's settings, creating default data and a new configuration if needed.
		/// </summary>
		/// <param name="channelId">The <see cref="DeploymentConfiguration"/> ID, or <c>null</c> to specify the main configuration.</param>
		/// <param name="newSettings"></param>
		internal void UpdateOrCreateConfiguration(string channelId, DeploymentSettings newSettings) {
			DeploymentConfiguration conf = FindConfiguration(channelId);
			if (conf == null) {
				//Initialize a new default configuration, combining the current settings with the newSettings parameter.
				DeploymentData defaultData = CreateDefaultDeploymentData(channelId);
				EnsureChannelDirectoriesExist(channelId);
				var dse = new XmlSerializer<DeploymentData>();
				var di = new FileInfo(Paths.DeploymentPath(channelId));
				using (FileStream stream = di.Create()) {
					// Connection properties are excluded when the default deployment is written to
					// disk.
					defaultData.Company.SerializationFlags = SerializationFlags.ExcludeConnectionProperties;
					dse.ToStream(defaultData, stream);
				}
				DeploymentUtil.WriteDeploymentDataLite(channelId, defaultData, di.FullName, dse);
				conf = new DeploymentConfiguration(channelId, defaultData, null, null);
				conf.Settings.Assign(newSettings);
				conf.Settings.SetDirty();
				conf.Status.MarkDirty();
				WriteIfDirty(conf, out bool _, out bool _);
				AddConfiguration(conf);
			}
			else {
				// The configuration counts as changed when the ID, the remote flag or the
				// connection properties differ. Null connection properties only match null. A
				// change cancels a running remote download and clears status timestamps, so the
				// next check fetches everything again.
				bool configsChanged = !Paths.AreChannelIdsEqual(newSettings.IdRaw, conf.Settings.IdRaw) || newSettings.IsRemote != conf.Settings.IsRemote || !((newSettings.ConnectionProperties != null) ? newSettings.ConnectionProperties.Matches(conf.Settings.ConnectionProperties) : conf.Settings.ConnectionProperties == null);
				if (configsChanged && IsRemoteDeployBusy) {
					Logging.Logger.Warn($"Deployment settings update caused cancellation of remote deployment check.");
					CancelRemoteDeploy();
				}
				conf.Settings.Assign(newSettings);
				if (configsChanged) {
					conf.Status.ClearTimestamps();
				}

				CleanConfiguration(channelId);
			}
		}

		/// <summary>
		/// Checks the pending command queue and options and executes one item as needed.
		/// </summary>
		private void CheckPendingCommands() {
			DeploymentCommand command = null;
			lock (_lock) {
				// Only one queued command is removed per call. It executes outside the lock
				// because executing it may start checks that take the lock again.
				if (IsCheckingDeployment || IsDisposed) {
					return;
				}
				if (_pendingCommands.Count > 0) {
					command = _pendingCommands[0];
					_pendingCommands.RemoveAt(0);
				}
			}
			if (command != null) {
				try {
					command.Execute(this);
				}
				catch (Exception ex) {
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Error executing pending command " + command, ex));
				}
			}
		}

		/// <summary>
		/// Enqueues the specified <paramref name="command"/> for later execution, if it is not already enqueued.
		/// </summary>
		/// <param name="command"></param>
		private void EnqueueCommand(DeploymentCommand command) {
			EnqueueCommand(command, false);
		}

		/// <summary>
		/// Enqueues the specified <paramref name="command"/> for later execution, if it is not already enqueued,
		/// with options to override default behavior.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="forceEnqueue">Specify <c>true</c> to force enqueue the specified <see cref="DeploymentCommand"/>,
		/// even when a remote deployment check is detected to be in progress.</param>
		private void EnqueueCommand(DeploymentCommand command, bool forceEnqueue) {
			DeploymentProgressEventArgs evNoticeArgs = null;
			lock (_lock) {
				var dcCommand = command as CheckRemoteDeployCommand;
				// A check for the channel already being downloaded is dropped, unless forceEnqueue
				// is set, and only a progress notice is raised. That notice is raised after the
				// lock is released.
				if (!forceEnqueue && dcCommand != null && IsRemoteDeployClientChecking(dcCommand.ChannelId)) {
					string message = "Currently checking " + ForWhat(dcCommand.ChannelId);
					Logging.Logger.Info(message + ". Command ignored.");
					evNoticeArgs = new DeploymentProgressEventArgs(message, dcCommand.ChannelId);
				}
				else {
					// Duplicates are found through Equals on the command. An equal command that is
					// already queued is not added a second time.
					var foundCommand = _pendingCommands.FirstOrDefault(x => x.Equals(command));
					if (foundCommand == null) {
						_pendingCommands.Add(command);
						Logging.Logger.Info("Queued request: " + command);
					}
					else if (foundCommand is CheckRemoteDeployCommand found && dcCommand != null && !found.Force && dcCommand.Force) {
						found.Force = true;
						Logging.Logger.Info($"{command} already in queue. Upgraded to refresh.");
					}
					if (dcCommand != null) {
						evNoticeArgs = new DeploymentProgressEventArgs("Queued request: " + command, dcCommand.ChannelId);
					}
				}
			}
			if (evNoticeArgs != null) {
				_statusManager.RaiseProgress(evNoticeArgs);
			}
		}

		/// <summary>
		/// Checks for updates.
		/// </summary>
		/// <remarks>
		/// <para><see cref="ServiceDeploymentManager"/> may only check one deployment at a time.</para>
		/// </remarks>
		public void Check(DeviceSettings deviceSettings, DeviceStatus deviceStatus, PlayerProfileManager profileManager, bool isConfiguredForCloudDeployments) {
			DateTime dtUtc = DateTime.UtcNow;

			// Subscriptions are only considered on a tick where the main deployment check did not
			// start. Because only one deployment check runs at a time, the main channel always
			// takes precedence.
			if (!IsCheckingDeployment && !StartMainDeploymentCheckIfNeeded(dtUtc, isConfiguredForCloudDeployments)) {
				StartSubscriptionsDeploymentCheckIfNeeded(dtUtc);
			}
			// Command checks use their own client and field, so they may run alongside a
			// deployment check.
			if (!IsCheckingCommands) {
				StartCommandCheckIfNeeded(dtUtc, isConfiguredForCloudDeployments);
			}
			StartStatusOrPlaylogUploadIfNeeded(dtUtc, deviceSettings, deviceStatus, profileManager, isConfiguredForCloudDeployments);
			// Pending commands run last, and CheckPendingCommands does nothing while a deployment
			// check is busy. An item queued because of a busy manager therefore waits until the
			// busy operation has cleared.
			CheckPendingCommands();
		}

		/// <summary>
		/// Returns a value indicating whether a deployment check was started.
		/// </summary>
		/// <param name="utcNow">The current UTC time.</param>
		/// <returns></returns>
		private bool StartMainDeploymentCheckIfNeeded(DateTime utcNow, bool isConfiguredForCloudDeployments) {
			DeploymentConfiguration conf = FindConfiguration(null);
			bool result = false, isRetry = false;
			if (conf != null && conf.Settings.IsRemote && !isConfiguredForCloudDeployments) {
				// The retry test is evaluated first so that isRetry is known. It is passed on as
				// invokedFromCommand, which stops a failed retry from also entering the normal
				// failure timeout.
				isRetry = IsDeploymentCheckRetryNeeded(null, utcNow);
				result = isRetry || NeedDeploymentCheck(null, utcNow);
			}
			if (result) {
				if (Logging.IsDebugEnabled) Logging.Logger.Debug("Need to check main deployment.");
				StartDeploymentCheck(null, isRetry);
			}
			return result;
		}

		/// <summary>
		/// Returns a value indicating whether a command check was started.
		/// </summary>
		/// <param name="utcNow"></param>
		/// <param name="isConfiguredForCloudDeployments"></param>
		/// <returns></returns>
		private bool StartCommandCheckIfNeeded(DateTime utcNow, bool isConfiguredForCloudDeployments) {
			DeploymentConfiguration conf = FindConfiguration(null);
			if (conf != null && conf.Settings.IsRemote && !isConfiguredForCloudDeployments && NeedCheckForCommands(utcNow)) {
				if (Logging.IsDebugEnabled) Logging.Logger.Debug("Need to check main deployment for commands.");
				StartCommandCheck();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns a value indicating whether a deployment check has been started.
		/// </summary>
		/// <param name="utcNow"></param>
		/// <returns></returns>
		private bool StartSubscriptionsDeploymentCheckIfNeeded(DateTime utcNow) {
			IEnumerable<Subscription> subscriptions = MainSubscriptions;
			if (subscriptions == null) {
				return false;
			}
			// Only the first subscription that needs a check is started on each tick. The others
			// are picked up on later ticks once the manager is idle again.
			var sub = subscriptions.FirstOrDefault(x => NeedDeploymentCheck(x.DeploymentId, utcNow));
			if (sub != null) {
				if (Logging.IsDebugEnabled) Logging.Logger.Debug("Subscription " + sub + " needs to be checked.");
				try {
					StartDeploymentCheck(sub.DeploymentId, false);
					return true;
				}
				catch (Exception ex) {
					Logging.Logger.Error("Error starting deployment check.", ex);
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Error starting deployment check.", ex, sub.DeploymentId));
				}
			}
			return false;
		}

		/// <summary>
		/// Checks to see if a status or screen shot upload is needed based on requirements and settings. Starts the uploader as needed.
		/// </summary>
		/// <param name="utcNow">The current UTC time.</param>
		private void StartStatusOrPlaylogUploadIfNeeded(DateTime utcNow, DeviceSettings deviceSettings, DeviceStatus deviceStatus, PlayerProfileManager profileManager, bool isConfiguredForCloudDeployments) {
			var statusContainer = new StatusContainer(deviceSettings, deviceStatus, profileManager, _configurationManager);
			DeploymentConfiguration defaultProfileConf = statusContainer.DeploymentConfigurationForProfile(null);
			if (defaultProfileConf == null) {
				Logging.Logger.Error("Check: Channel configuration for default profile not found.");
				return;
			}
			if (defaultProfileConf.Settings.IsRemote && !deviceSettings.UseZalvatroServices && !isConfiguredForCloudDeployments) {
				var itemsToUpload = CheckStatusOrScreenshotUpdated(utcNow, deviceStatus.StatusUploadTime, defaultProfileConf, statusContainer);
				if (itemsToUpload != null) {
					StartStatusUploadCheck(utcNow, deviceStatus.StatusUploadTime, itemsToUpload.Value, statusContainer, defaultProfileConf);
					return;
				}
				// Play logs upload only when no status upload started on this tick and when the
				// polling interval is positive and has passed since the last upload.
				if (defaultProfileConf.Settings.IsLogUploadEnabled && !IsPlayLogUploadInTimeout(utcNow) && defaultProfileConf.Settings.PollingInterval > TimeSpan.Zero && utcNow - deviceStatus.PlayLogUploadTime > defaultProfileConf.Settings.PollingInterval) {
					StartPlayLogUploadCheck(utcNow, deviceStatus.PlayLogUploadTime, defaultProfileConf);
				}
			}
		}
		/// <summary>
		/// Checks to see if the status screenshot is updated for the specified time, or if status has been updated since the specified time.
		/// </summary>
		/// <param name="utcNow">The time to consider now.</param>
		/// <param name="utcLastStatusUploadTime">The last known status-upload time.</param>
		/// <param name="defaultProfileConf">The deployment-configuration for the main (default) profile.</param>
		/// <param name="statusContainer">Checks generalized status conditions.</param>
		/// <returns>Returns a value indicating which items also need to be uploaded, or <c>null</c> if none of them need to be uploaded right now.</returns>
		private StatusDataItems? CheckStatusOrScreenshotUpdated(DateTime utcNow, DateTime utcLastStatusUploadTime, DeploymentConfiguration defaultProfileConf, StatusContainer statusContainer) {
			StatusDataItems? result = null;
			// A status interval of zero turns status and screenshot uploads off. After a failure,
			// uploads pause for DeploymentFailureTimeout.
			if (!IsStatusUploadInTimeout(utcNow) && defaultProfileConf.Settings.StatusPollingInterval > TimeSpan.Zero && utcNow - utcLastStatusUploadTime > defaultProfileConf.Settings.StatusPollingInterval) {
				string screenshotPath = Path.Combine(Paths.LocalContentPlayerServiceLogPath, "screenshot.png");
				if (defaultProfileConf.Settings.IsScreenshotUploadEnabled && File.Exists(screenshotPath) && File.GetLastWriteTimeUtc(screenshotPath) > utcLastStatusUploadTime) {
					result = StatusDataItems.Screenshot;
				}
				if (defaultProfileConf.Settings.IsStatusUploadEnabled && statusContainer.StatusUpdatedSince(utcLastStatusUploadTime)) {
					// The flags combine. A screenshot newer than the last upload together with
					// updated status gives Screenshot | Status.
					result = (result == null) ? StatusDataItems.Status : (result | StatusDataItems.Status);
				}
			}
			return result;
		}


		/// <summary>
		/// Returns a value indicating whether the specified deployment needs to be checked.
		/// </summary>
		/// <param name="channelId">The <see cref="DeploymentConfiguration.ChannelId"/> of the configuration to test.</param>
		/// <param name="dtUtc">The effective UTC time of the test.</param>
		/// <returns></returns>
		private bool NeedDeploymentCheck(string channelId, DateTime dtUtc) {
			if (!IsDeploymentStale(channelId, dtUtc)) {
				return false;
			}

			DeploymentSettings settings = SettingsFor(channelId);
			if (settings == null) {
				//If settings is null, we are initializing the service, and we
				//need to let any stale deployment check pass through.
				return true;
			}

			if (settings.IsHighPriority) {
				return true;
			}

			return !IsDeploymentInTimeout(channelId, dtUtc) && IsDeploymentInWindow(channelId, dtUtc);
		}

		/// <summary>
		/// Returns a value indicating whether a stale deployment-check should be considered and retried.
		/// </summary>
		/// <param name="channelId"></param>
		/// <param name="dtUtc"></param>
		/// <returns>Returns a value that indicates whether a stale deployment-check should be considered and retried.</returns>
		private bool IsDeploymentCheckRetryNeeded(string channelId, DateTime dtUtc) {
			bool result = false;
			var conf = _configurationManager.FindConfiguration(channelId);
			if (conf == null) {
				return result;
			}

			DeploymentSettings settings = conf.Settings;
			DeploymentStatus status = conf.Status;

			// All five conditions must hold for a retry. Retries must be configured, and the last
			// error must be newer than the last successful check and newer than service start, so
			// errors from before a restart are ignored. The retry interval must have passed since
			// the error, and the count must not exceed the limit. With CheckRetryCount 3, attempts
			// run while the counter is 0 through 3, which means up to four retries.
			if (settings.CheckRetryConfigured
				  && status.RemoteDeploymentLastErrorTime > status.RemoteDeploymentLastCheckTime
				  && status.RemoteDeploymentLastErrorTime > _serviceStartUtcTime
				  && dtUtc - status.RemoteDeploymentLastErrorTime > settings.CheckRetryInterval
				  && status.DeploymentCheckRetryCount <= settings.CheckRetryCount
			  ) {
				Logging.Logger.Debug(string.Format("Retrying deployment check: attempt {0} of {1}.", status.DeploymentCheckRetryCount, settings.CheckRetryCount));
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Returns a value indicating whether the specified deployment is stale.
		/// </summary>
		/// <param name="channelId"></param>
		/// <param name="dtUtc"></param>
		/// <returns></returns>
		private bool IsDeploymentStale(string channelId, DateTime dtUtc) {
			var conf = _configurationManager.FindConfiguration(channelId);
			if (conf == null) {
				return true;
			}

			TimeSpan pollingInterval = conf.Settings.PollingInterval;
			// A zero or negative polling interval turns periodic checking off. Such a deployment
			// is never stale, although a missing configuration is always stale.
			if (pollingInterval <= TimeSpan.Zero) {
				return false;
			}

			DeploymentStatus status = StatusFor(channelId);
			return status == null || dtUtc - status.RemoteDeploymentLastCheckTime > pollingInterval;
		}

		/// <summary>
		/// Returns a value indicating whether the specified deployment is in timeout.
		/// </summary>
		/// <param name="channelId"></param>
		/// <param name="dtUtc"></param>
		/// <returns></returns>
		private bool IsDeploymentInTimeout(string channelId, DateTime dtUtc) {
			DeploymentStatus status = StatusFor(channelId);
			if (status == null) {
				Logging.Logger.Error("IsDeploymentInTimeout: configuration " + ForWhat(channelId) + " not found.");
				return false;
			}
			return IsInTimeout(status.RemoteDeploymentLastErrorTime, dtUtc);
		}

		/// <summary>
		/// Returns a value indicating whether the specified deployment is currently inside a download window.
		/// </summary>
		/// <param name="channelId"></param>
		/// <param name="dtUtc"></param>
		/// <returns></returns>
		private bool IsDeploymentInWindow(string channelId, DateTime dtUtc) {
			DeploymentSettings settings = SettingsFor(channelId);
			if (settings == null) {
				Logging.Logger.Error("IsDeploymenInWindow: No configuration found for channelId \"" + channelId + "\".");
				return false;
			}
			Recurrence[] schedule = settings.PollingSchedule;
			// Without a schedule, checks are always inside the window. Schedules are evaluated in
			// local time.
			return schedule == null || schedule.Length == 0 || Recurrence.ScheduleOccursOn(schedule, dtUtc.ToLocalTime());
		}

		/// <summary>
		/// Returns a value indicating whether we need to check for commands.
		/// </summary>
		/// <param name="dtUtc"></param>
		/// <returns></returns>
		private bool NeedCheckForCommands(DateTime dtUtc) {
			if (!IsCommandCheckStale(dtUtc)) {
				return false;
			}
			if (SettingsFor(null) == null) {
				//If settings is null, we are initializing the service, and we
				//need to let any stale deployment check pass through.
				return true;
			}
			return !IsCommandCheckInTimeout(dtUtc) && IsCommandCheckInWindow(dtUtc);
		}

		private bool IsCommandCheckStale(DateTime dtUtc) {
			// Commands are a special case, because commands are retrieved through the DeploymentConfiguration.DeploySettings associated with the
			// default profile.  The DeploymentConfiguration.DeploySettings are really tied to channel checks, but we attempt to deal
			// with a minor inconsistency here to prevent an extra main command check from being completed.
			DeploymentConfiguration conf = FindConfiguration(null);
			// Command checks have their own timer only when separate command polling is enabled
			// with a positive interval. Otherwise commands come with deployment checks and this
			// always reports not stale.
			if (conf == null || !IsSeparateCommandPollingEnabled(conf.Settings)) {
				return false;
			}
			DeploymentStatus status = conf.Status;
			return status == null || dtUtc - status.RemoteCommandsLastCheckTime > conf.Settings.CommandPollingInterval;
		}

		private bool IsSeparateCommandPollingEnabled(DeploymentSettings settings) {
			return settings.IsCommandPollingEnabled && settings.CommandPollingInterval > TimeSpan.Zero;
		}

		private bool IsCommandCheckInWindow(DateTime dtUtc) {
			DeploymentSettings settings = SettingsFor(null);
			if (settings == null) {
				Logging.Logger.Error("IsCommandCheckInWindow: No configuration found for main deployment.");
				return false;
			}
			Recurrence[] schedule = settings.PollingSchedule;
			// Commands follow the polling schedule only when that option is on. Otherwise they are
			// always inside the window.
			return !settings.WantUsePollingScheduleForCommands || schedule == null || schedule.Length == 0 || Recurrence.ScheduleOccursOn(schedule, dtUtc.ToLocalTime());
		}

		private bool IsCommandCheckInTimeout(DateTime dtUtc) {
			DeploymentStatus status = StatusFor(null);
			if (status == null) {
				Logging.Logger.Error("IsCommandCheckInTimeout: No configuration found for main deployment.");
				return false;
			}
			return IsInTimeout(status.RemoteCommandsLastErrorTime, dtUtc);
		}

		/// <summary>
		/// Reconstructs the deployment configurations on background threads, using existing pointers.
		/// </summary>
		public void RefreshDeploymentConfigurations() {
			lock (_lock) {
				// A refresh may proceed while a remote download is running, but not while copying
				// from disk or while another refresh is running.
				if (IsCheckingDeploymentWithReason(out BusyReason busyReason, out string reasonText) && busyReason != BusyReason.DownloadingRemoteDeployment) {
					Logging.Logger.Warn("A deployment refresh was requested, but the deployment manager is busy. Reason: " + reasonText);
					return;
				}
				_isRefreshingDeploymentConfigs = true;
			}
			try {
				var deploymentAttributesSerializer = new XmlSerializer<DeploymentAttributes>();
				var deploymentDataSerializer = new XmlSerializer<DeploymentData>();
				var dsSerializer = new XmlSerializer<DeploymentSettings>();
				var dsSeriaizer = new XmlSerializer<DeploymentStatus>();
				IEnumerable<string> channelIds = Directory.GetDirectories(Paths.LocalDeploymentManagerChannelRoot).Select(dir => Path.GetFileName(dir));
				foreach (string channelId in channelIds) {
					// A channel still caching immediate downloads is skipped. Its files stay
					// staged for a later refresh.
					if (_immediateDownloadManager.IsChannelBusy(channelId)) {
						Logging.Logger.WarnFormat("Channel \"{0}\" is busy and cannot be committed.", channelId);
						continue;
					}
					try {
						new DeploymentCommitter(channelId, Paths.LocalDeploymentManagerContentPath(channelId), _statusManager) {
							SourceCacheDirectory = Paths.LocalDeploymentManagerCachePath(channelId),
							SourceAttributesPath = NewAttributesPath(channelId),
							SourceDeploymentPath = NewDeploymentDataPath(channelId),
							SourceManifestPath = NewManifestPath(channelId),
							SourceActivationPath = NewDynamicActivationPath(channelId),
							SourceSettingsPath = NewDeploymentSettingsPath(channelId),
							SourceStatusPath = NewDeploymentStatusPath(channelId),
							SourceCloudManifestPath = NewCloudManifestPath(channelId)
						}.Execute(deploymentAttributesSerializer, deploymentDataSerializer, dsSerializer, dsSeriaizer);
						string channelUpdPath = Paths.LocalDeploymentManagerPath(channelId);
						// The staging folder is removed only once the committer has left it empty.
						if (Directory.Exists(channelUpdPath) && IO.IsDirectoryEmpty(channelUpdPath)) {
							try {
								Directory.Delete(channelUpdPath);
							}
							catch (Exception ex) {
								Logging.Logger.Error($"Error deleting empty DeploymentManager folder \"{channelUpdPath}\".", ex);
							}
						}
					}
					catch (Exception ex) {
						Logging.Logger.Error("Error committing new channel deployment files for channel ID \"" + channelId + "\".", ex);
					}
				}
				// Push deployments are committed separately, from the push folder into the push
				// content path.
				var pushCommitter = new DeploymentCommitter(null, Paths.LocalPushDeploymentContentPath, _statusManager) {
					SourceAttributesPath = Paths.PushDeploymentNewAttributesPath,
					SourceDeploymentPath = Paths.PushDeploymentNewDeploymentPath
				};
				pushCommitter.Execute(deploymentAttributesSerializer, deploymentDataSerializer, dsSerializer, dsSeriaizer);
				// After a push commit, the main deployment time is reset to DateTime.MinValue, so
				// the next remote check does not treat the server copy as already held.
				if (pushCommitter.DidCommitData) {
					var status = StatusFor(null);
					if (status != null) {
						status.DeploymentTime = DateTime.MinValue;
					}
				}
				lock (_lock) {
					// Pending new configurations are dropped because everything staged has just
					// been committed.
					_newConfigurations.Clear();
				}
				var deploys = new List<DeploymentConfiguration>();
				foreach (string channelId in DeploymentUtil.AllChannelIds) {
					try {
						var existingConf = FindConfiguration(channelId);
						DeploymentSettings newSettings;
						DeploymentStatus newStatus;
						// Channels without a configuration read their settings and status from
						// disk. Missing files become new objects marked dirty, so defaults are
						// written out below.
						if (existingConf == null) {
							newSettings = dsSerializer.FromFile(Paths.DeploymentSettingsPath(channelId), Paths.DeploymentSettingsBackupPath(channelId));
							if (newSettings == null) {
								newSettings = new DeploymentSettings();
								newSettings.SetDirty();
							}
							else {
								newSettings.Clean();
							}
							newStatus = dsSeriaizer.FromFile(Paths.DeploymentStatusPath(channelId));
							if (newStatus == null) {
								newStatus = new DeploymentStatus();
								newStatus.MarkDirty();
							}
							else {
								newStatus.MarkClean();
							}
						}
						else {
							newSettings = existingConf.Settings;
							newStatus = existingConf.Status;
						}
						DeploymentData newData = DeploymentUtil.DeploymentDataLiteFromFile(channelId, deploymentDataSerializer);
						if (newData == null) {
							Logging.Logger.Warn("DeploymentManager: deployment file could not be loaded for " + ForWhat(channelId) + ". Ignoring.");
							// A channel whose deployment file cannot be loaded is left out of the
							// new set. Its stored time is reset so a later check downloads it
							// again.
							newStatus.DeploymentTime = DateTime.MinValue;
							continue;
						}

						string attributesPath = Paths.AttributesPath(channelId);
						DeploymentAttributes newAttributes = null;
						if (File.Exists(attributesPath)) {
							try {
								newAttributes = DeploymentUtil.DeploymentAttributesFromFile(attributesPath, deploymentAttributesSerializer);
							}
							catch (Exception ex) {
								_statusManager.RaiseError(new DeploymentErrorEventArgs("Error deserializing deployment attributes.", ex, channelId));
							}
						}
						// Missing or unreadable attributes reset the attributes time, so the next
						// check requests them again.
						if (newAttributes == null) {
							newStatus.AttributesTime = DateTime.MinValue;
						}

						string activationPath = Paths.DynamicActivationPath(channelId);
						DynamicActivationData newActivation = null;
						if (File.Exists(activationPath)) {
							try {
								newActivation = DeploymentUtil.DynamicActivationDataFromFile(activationPath);
							}
							catch (Exception ex) {
								RaiseDynamicActivationError(new DeploymentErrorEventArgs("Error deserializing dynamic activation data.", ex, channelId));
							}
						}
						var conf = new DeploymentConfiguration(channelId, newData, newAttributes, newActivation);
						// Dirty flags are copied with the values, so the CleanAllConfigurations
						// call below still writes anything unsaved.
						conf.Settings.AssignAndInheritDirty(newSettings);
						conf.Status.AssignAndInheritDirty(newStatus);
						deploys.Add(conf);
					}
					catch (Exception ex) {
						Logging.Logger.Error("Error processing deployment " + ForWhat(channelId) + ".", ex);
					}
				}
				// The whole configuration set is replaced in one call. Channels that failed to
				// load are no longer present.
				SetConfigurations(deploys);
				CleanAllConfigurations();
			}
			finally {
				lock (_lock) {
					_isRefreshingDeploymentConfigs = false;
				}
			}
		}

		/// <summary>
		/// Attempts to remove all cached content for the specified <paramref name="channelId"/>.
		/// </summary>
		/// <param name="channelId"></param>
		internal static void PurgeCache(string channelId) {
			var cacheRoot = new DirectoryInfo(Paths.LocalContentCachePath(channelId));
			if (cacheRoot.Exists) {
				foreach (DirectoryInfo subDir in cacheRoot.GetDirectories()) {
					try {
						subDir.Delete(true);
					}
					catch (Exception ex) {
						Logging.Logger.Warn($"PurgeCache: Error while attempting to delete \"{subDir.FullName}\".", ex);
						continue;
					}
				}
				foreach (FileInfo file in cacheRoot.GetFiles()) {
					try {
						file.Delete();
					}
					catch (Exception ex) {
						Logging.Logger.Warn($"PurgeCache: Error while attempting to delete \"{file.FullName}\".", ex);
						continue;
					}
				}
			}
		}

		/// <summary>
		/// Determines if any task is busy, indicates a reason for being busy, and returns <c>true</c> if busy otherwise <c>false</c>.
		/// </summary>
		/// <param name="busyReason"></param>
		/// <param name="reasonText"></param>
		/// <returns></returns>
		private bool IsCheckingDeploymentWithReason(out BusyReason busyReason, out string reasonText) {
			reasonText = null;
			busyReason = BusyReason.NotBusy;
			lock (_lock) {
				if (_remoteDeployClient != null) {
					reasonText = "Deployment downloading for " + ClientChannelId(_remoteDeployClient);
					busyReason = BusyReason.DownloadingRemoteDeployment;
				}
				else if (_deployToDiskClient != null) {
					reasonText = "Copying deploy-to-disk data";
					busyReason = BusyReason.CopyingToDisk;
				}
				else if (_isRefreshingDeploymentConfigs) {
					reasonText = "Committing local deployments";
					busyReason = BusyReason.CommittingLocalDeployments;
				}
			}
			return busyReason != BusyReason.NotBusy;
		}
		private enum BusyReason {
			NotBusy = 0,
			DownloadingRemoteDeployment = 1,
			CopyingToDisk = 2,
			CommittingLocalDeployments = 3
		}
		public bool IsCheckingDeployment {
			get {
				lock (_lock) {
					return IsRemoteDeployBusy || _deployToDiskClient != null || _isRefreshingDeploymentConfigs || _immediateDownloadManager.IsBusy;
				}
			}
		}
		public bool IsRemoteDeployBusy {
			get {
				lock (_lock) {
					return _remoteDeployClient != null;
				}
			}
		}
		private bool IsCheckingCommands {
			get {
				lock (_lock) {
					return _remoteCommandClient != null;
				}
			}
		}

		private bool IsRemoteDeployClientChecking(string channelId) {
			lock (_lock) {
				return _remoteDeployClient != null && Paths.AreChannelIdsEqual(channelId, ClientChannelId(_remoteDeployClient));
			}
		}

		/// <summary>
		/// Checks for an update if not already checking.
		/// Check for an update from the remote host for the channel with the specified <see cref="channelId"/>.
		/// </summary>
		/// <param name="channelId">The <see cref="DeploymentConfiguration.ChannelId"/> of the configuration to check.</param>
		/// <param name="force">Specify <c>true</c> to bypass attribute and time checking.</param>
		/// <remarks>
		/// <para><see cref="ServiceDeploymentManager"/> may only check one deployment at a time. If the manager is currently checking a
		/// deployment, this method enqueues a check command which will run as soon as the current check completes.</para>
		/// <para>Enqueued force-checks will upgrade an existing non-forced check to a forced check.</para>
		/// </remarks>
		public void CheckDeployment(string channelId, bool force) {
			CheckDeployment(channelId, force, false);
		}

		/// <summary>
		/// Checks for an update if not already checking.
		/// Check for an update from the remote host for the channel with the specified <see cref="channelId"/>.
		/// </summary>
		/// <param name="channelId">The <see cref="DeploymentConfiguration.ChannelId"/> of the configuration to check.</param>
		/// <param name="force">Specify <c>true</c> to bypass attribute and time checking.</param>
		/// <param name="forceEnqueue">Specify <c>true</c> to force a remote deploy check to be added to the queue, even if it is currently being checked.</param>
		/// <remarks>
		/// <para><see cref="ServiceDeploymentManager"/> may only check one deployment at a time. If the manager is currently checking a
		/// deployment, this method enqueues a check command which will run as soon as the current check completes.</para>
		/// <para>Enqueued force-checks will upgrade an existing non-forced check to a forced check.</para>
		/// </remarks>
		public void CheckDeployment(string channelId, bool force, bool forceEnqueue) {
			// While any deployment work is busy the request is only queued. Otherwise status
			// timestamps are cleared when forcing, the retry counter is reset, and the check
			// starts at once.
			if (IsCheckingDeployment) {
				EnqueueCommand(new CheckRemoteDeployCommand(channelId, force), forceEnqueue);
			}
			else {
				DeploymentStatus status = StatusFor(channelId);
				if (force && status != null) {
					status.ClearTimestamps();
				}
				if (status != null) {
					status.DeploymentCheckRetryCount = 0;
				}
				// Status changes are saved before the check starts, so cleared timestamps are on
				// disk even if the check fails early.
				CleanConfiguration(channelId);
				// Direct calls are always flagged as invoked from a command. The same flag decides
				// whether a configured retry suppresses the failure timeout.
				StartDeploymentCheck(channelId, true);
				CheckPendingCommands();
			}
		}

		private void StartDeploymentCheck(string channelId, bool invokedFromCommand) {
			lock (_lock) {
				if (IsCheckingDeployment) {
					Logging.Logger.Error("StartDeploymentCheck: IsCheckingDeployment was true. Ignoring request.");
					return;
				}
				// The configuration is created when missing, so a first check for a new channel
				// has settings and status to update.
				DeploymentConfiguration conf = FindOrCreateConfiguration(channelId);
				//If this is a one-to-many subscription, pull subscription data from DeploymentConfiguration.DeploySettings
				if (!Paths.IsDefaultChannel(channelId)) {
					// For a non-default channel, polling, priority and connection settings are
					// copied from the matching main subscription on every check. A subscription
					// that no longer exists cancels the check.
					var sub = FindSubscription(MainSubscriptions, channelId);
					if (sub == null) {
						Logging.Logger.Error("StartDeploymentCheck: Subscription \"" + channelId + "\" not found. Ignoring request.");
						return;
					}
					// The subscription polling interval is a number of seconds. A value of 300
					// becomes a five-minute interval.
					conf.Settings.PollingInterval = TimeSpan.FromSeconds(sub.PollingInterval);
					conf.Settings.IsHighPriority = sub.IsHighPriority;
					conf.Settings.ConnectionProperties = (sub.ConnectionProperties == null) ? null : sub.ConnectionProperties.Clone() as SftpConnectionProperties;
				}

				EnsureChannelDirectoriesExist(channelId);
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerRoot);
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerChannelRoot);
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerPath(channelId));
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerContentPath(channelId));
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerCachePath(channelId));

				try {
					// When commands have no separate polling interval, they are fetched together
					// with the deployment files. When separate polling is enabled, the command
					// check handles them.
					_remoteDeployClient = new RemoteDeployClient(_layerFactory) {
						CheckEntity = IsSeparateCommandPollingEnabled(conf.Settings)
							? RemoteDeployClient.Entity.DeploymentFiles
							: RemoteDeployClient.Entity.DeploymentFiles | RemoteDeployClient.Entity.Commands,
						UserData = new RemoteDeployUserData(channelId, invokedFromCommand)
					};
					InitializeRemoteDeployClient(_remoteDeployClient);

					var props = conf.Settings.ConnectionProperties;
					if (props != null) {
						_remoteDeployClient.ConnectionProperties = props.Clone() as SftpConnectionProperties;
						_remoteDeployClient.FatalError += RemoteDeployClient_FatalError;
						_remoteDeployClient.Ready += RemoteDeployClient_Ready;
						_remoteDeployClient.DeploymentChecked += RemoteDeployClient_DeploymentChecked;
						_remoteDeployClient.ConnectionClosed += RemoteDeployClient_ConnectionClosed;
						_remoteDeployClient.ContentFileDownloadProgress += RemoteDeployClient_ContentFileDownloadProgress;
						_remoteDeployClient.ContentFileDownloadComplete += RemoteDeployClient_ContentFileDownloadComplete;
						_remoteDeployClient.Connect();
					}
					else {
						// Without connection properties there is no remote site. The transaction
						// is completed immediately from existing data, which still lets dynamic
						// activation run.
						CompleteRemoteClientDeploymentDownload(_remoteDeployClient);
					}
				}
				catch (Exception ex) {
					// A start failure disposes the client first. That clears IsRemoteDeployBusy
					// before the error is raised.
					Logging.Logger.Error("Error checking " + ForWhat(channelId) + ".", ex);
					DisposeRemoteDeployClient();
					HandleDeploymentCheckError(new DeploymentErrorEventArgs("Error: " + ex.Message, ex, channelId), invokedFromCommand, null, null, null);
				}
			}
		}

		private void StartCommandCheck() {
			lock (_lock) {
				if (IsCheckingCommands) {
					Logging.Logger.Error("StartDeploymentCheck: IsCheckingCommands was true. Ignoring request.");
					return;
				}
				EnsureChannelDirectoriesExist(null);
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerRoot);
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerChannelRoot);
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerPath(null));
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerContentPath(null));
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerCachePath(null));

				try {
					var conf = FindOrCreateConfiguration(null);
					var commandConnProps = conf.Settings.ConnectionProperties;
					if (commandConnProps == null) {
						Logging.Logger.Error("ServiceDeploymentManager: can't start command check, because connection properties are null.");
						return;
					}
					_remoteCommandClient = new RemoteCommandClient(commandConnProps, conf.Settings.IdExpanded) {
						Timeout = Timeout,
						PreferredChunkTransferDuration = PreferredChunkTransferDuration,
						InitialChunkSize = InitialChunkSize,
						ChunkSizeSampleInterval = ChunkSizeSampleInterval
					};
					_remoteCommandClient.Canceled += RemoteCommandClient_Canceled;
					_remoteCommandClient.Completed += RemoteCommandClient_Completed;
					_remoteCommandClient.Error += RemoteCommandClient_Error;
					_remoteCommandClient.Progress += RemoteCommandClient_Progress;
					_remoteCommandClient.Start();
				}
				catch (Exception ex) {
					Logging.Logger.Error("Error initializing client to check commands.", ex);
					DisposeRemoteCommandClient();
					HandleCommandCheckError(new DeploymentErrorEventArgs("Error: " + ex.Message, ex, null));
				}
			}
		}
		private void RemoteCommandClient_Canceled(object sender, EventArgs e) {
			RemoteCommandClient client;
			lock (_lock) {
				client = (RemoteCommandClient)sender;
				// A client canceled through DisposeRemoteCommandClient has already cleared the
				// field. It is only cleared here when it still refers to this sender, so a newer
				// client is never removed.
				if (client == _remoteCommandClient) {
					//If the client was canceled naturally, this field will already be null.
					_remoteCommandClient = null;
				}
			}
			DisposeRemoteCommandClient(client);
		}
		private void RemoteCommandClient_Completed(object sender, EventArgs e) {
			RemoteCommandClient client = (RemoteCommandClient)sender;
			var dtUtcNow = DateTime.UtcNow;
			DeploymentStatus status = StatusFor(null);
			// The command check time is saved even when nothing was downloaded, which restarts the
			// command polling interval.
			status.RemoteCommandsLastCheckTime = dtUtcNow;
			if (client.DidDownloadCommands) {
				status.RemoteCommandsCheckResult = DeploymentCheckResult.DownloadedUpdates;
				status.RemoteCommandsLastDeploymentTime = dtUtcNow;
			}
			else {
				status.RemoteCommandsCheckResult = DeploymentCheckResult.NoUpdates;
			}
			// DateTime.MinValue records success without clearing the stored error fields.
			SetCommandCheckError(DateTime.MinValue, null);
			lock (_lock) {
				if (client == _remoteCommandClient) {
					//If the client was completed naturally, this field will already be null.
					_remoteCommandClient = null;
				}
			}
			DisposeRemoteCommandClient(client);
			OnCheckCompleted(new DeploymentCheckedEventArgs(null, null, null, client.DidDownloadCommands));
			CleanConfiguration(null);
		}
		private void RemoteCommandClient_Progress(object sender, DeploymentProgressEventArgs e) {
			_statusManager.RaiseProgress(e);
		}
		private void RemoteCommandClient_Error(object sender, DeploymentErrorEventArgs e) {
			RemoteCommandClient client;
			lock (_lock) {
				client = (RemoteCommandClient)sender;
				if (client == _remoteCommandClient) {
					//If the client was error naturally, this field will already be null.
					_remoteCommandClient = null;
				}
			}
			DisposeRemoteCommandClient(client);
			HandleCommandCheckError(e);
		}

		internal static void EnsureChannelDirectoriesExist(string channelId) {
			IO.EnsureDirectoryExists(Paths.LocalPushDeploymentContentPath);
			IO.EnsureDirectoryExists(Paths.LocalChannelRoot);
			IO.EnsureDirectoryExists(Paths.LocalChannelPath(channelId));
			IO.EnsureDirectoryExists(Paths.LocalContentPath(channelId));
			IO.EnsureDirectoryExists(Paths.LocalContentCachePath(channelId));
		}

		private void InitializeRemoteDeployClient(RemoteDeployClient client) {
			client.Timeout = Timeout;
			client.DestroySocketsOnTimeout = true;
			client.PreferredChunkTransferDuration = PreferredChunkTransferDuration;
			client.InitialChunkSize = InitialChunkSize;
			client.ChunkSizeSampleInterval = ChunkSizeSampleInterval;
		}

		/// <summary>
		/// Cannot be sure deployment files will be present.
		/// </summary>
		private void RemoteDeployClient_Ready(object sender, EventArgs e) {
			lock (_lock) {
				var client = (RemoteDeployClient)sender;
				string channelId = ClientChannelId(client);
				// Each client callback tests both disposals because a client may be canceled or
				// replaced while its event is still being delivered.
				if (!IsDisposed && !client.IsDisposed) {
					try {
						DeploymentConfiguration conf = FindConfiguration(channelId);
						if (conf == null) {
							throw new InvalidOperationException("Configuration not found for \"" + channelId + "\". Canceling.");
						}
						// The default channel is requested from the server under its expanded ID.
						// Subscriptions use their own channel ID.
						string checkChannelId = Paths.IsDefaultChannel(channelId) ? conf.Settings.IdExpanded : channelId;
						// The stored deployment, attributes and commands times are sent, so the
						// server can report only what is newer.
						client.CheckDeploymentData(checkChannelId, conf.Status.DeploymentTime, conf.Status.AttributesTime, conf.Status.CommandsTime);
					}
					catch (Exception ex) {
						DisposeRemoteDeployClient();
						HandleDeploymentCheckError(new DeploymentErrorEventArgs("Error: " + ex.Message, ex, channelId), InvokedFromCommand(client));
						CheckPendingCommands();
						return;
					}
					RaiseProgress("Checking for new data", client);
				}
				else {
					DisposeRemoteDeployClient();
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Canceled", null, channelId));
					CheckPendingCommands();
				}
			}
		}
		private void RaiseProgress(string message, RemoteDeployClient client) {
			_statusManager.RaiseProgress(new DeploymentProgressEventArgs(message, ClientChannelId(client)));
		}
		public event EventHandler<DeploymentReceivedEventArgs> NewDeploymentReceived;
		protected virtual void OnNewDeploymentReceived(DeploymentReceivedEventArgs e) {
			NewDeploymentReceived?.Invoke(this, e);
		}

		private void HandleDeploymentCheckError(DeploymentErrorEventArgs e, bool invokedFromCommand = false, string hash = null, ContentManifestEntry cme = null, DateTime? deploymentTime = null) {
			var utcNow = DateTime.UtcNow;

			DeploymentStatus status = StatusFor(e.ChannelId);
			if (status == null) {
				Logging.Logger.Error("SetDeploymentCheckError: configuration for \"" + e.ChannelId + "\" not found while checking file hash.");
			}
			bool allowTimeout = true;

			// SetDeploymentCheckError throws ArgumentNullException when status is null, so it is
			// only called when status was found.
			if (status != null) {
				SetDeploymentCheckError(status, utcNow, e.Message);
			}

			DeploymentSettings settings = SettingsFor(e.ChannelId);
			// The retry counter grows on every failed check while retries are configured.
			// IsDeploymentCheckRetryNeeded compares it against CheckRetryCount, and a successful
			// check resets it to zero.
			if (settings != null && status != null && settings.CheckRetryConfigured) {
				++status.DeploymentCheckRetryCount;
				// For a command-invoked check with retries configured, no TimeoutUntil is set on
				// the error, so the retry interval alone decides when the next attempt happens.
				if (invokedFromCommand) {
					//Retry intervals override command requests as well.
					allowTimeout = false;
				}
			}

			// Only upload content hash results if a content hash error has occcured 
			if (hash != null && cme != null && status != null) {
				// A hash already in BadHashes means the same bad file was seen on an earlier
				// attempt. The server deployment time is then accepted into status and the list is
				// cleared, so the next check stops asking for this deployment. It also suppresses
				// the failure timeout. A hash seen for the first time is only recorded, so one
				// more attempt happens.
				if (status.BadHashes.Contains(hash)) {
					Logging.Logger.Error("Bad file hash has been set on the server.");
					allowTimeout = false;
					// deploymentTime.Value is read only on this path, which is reached only when
					// hash and cme are both passed. The only caller that passes them also passes
					// client.DeploymentTimeUtc.
					status.DeploymentTime = deploymentTime.Value;
					status.BadHashes.Clear();
				}
				else {
					status.BadHashes.Add(hash);
				}
			}

			CleanConfiguration(e.ChannelId);
			// TimeoutUntil is the error time plus DeploymentFailureTimeout. An error at 10:00:00
			// reports a timeout until 10:01:00.
			if (allowTimeout) {
				e.TimeoutUntil = DeploymentTimeoutUntil(e.ChannelId, utcNow);
			}
			_statusManager.RaiseError(e);
		}

		private void HandleCommandCheckError(DeploymentErrorEventArgs e) {
			var utcNow = DateTime.UtcNow;
			SetCommandCheckError(utcNow, e.Message);
			CleanConfiguration(null);
			e.TimeoutUntil = CommandTimeoutUntil(utcNow);
			_statusManager.RaiseError(e);
		}

		protected virtual void RaiseDynamicActivationError(DeploymentErrorEventArgs e) {
			_statusManager.RaiseError(e);
		}

		private void RemoteDeployClient_FatalError(object sender, FatalErrorEventArgs e) {
			var client = (RemoteDeployClient)sender;
			HandleDeploymentCheckError(new DeploymentErrorEventArgs(e.Message, e.Exception, ClientChannelId(client)), InvokedFromCommand(client));
			DisposeRemoteDeployClient();
			CheckPendingCommands();
		}

		private void RemoteDeployClient_ConnectionClosed(object sender, EventArgs e) {
			DisposeRemoteDeployClient();
		}

		/// <summary>
		/// May or may not have new deployment data.
		/// </summary>
		private void RemoteDeployClient_DeploymentChecked(object sender, EventArgs e) {
			lock (_lock) {
				var client = (RemoteDeployClient)sender;
				string channelId = ClientChannelId(client);
				if (!IsDisposed && !client.IsDisposed) {
					try {
						// No remote data means nothing new was found. The transaction is completed
						// without downloading content.
						if (client.RemoteDeploymentData == null) {
							StatusFor(channelId);
							CompleteRemoteClientDeploymentDownload(client);
						}
						else {
							RaiseProgress("Received new data", client);
							BeginContentFileDownload(client);
						}
					}
					catch (Exception ex) {
						DisposeRemoteDeployClient();
						HandleDeploymentCheckError(new DeploymentErrorEventArgs("Error: " + ex.Message, ex, channelId), InvokedFromCommand(client));
						CheckPendingCommands();
					}
				}
				else {
					DisposeRemoteDeployClient();
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Canceled", null, channelId));
					CheckPendingCommands();
				}
			}
		}

		/// <summary>
		/// Occurs when a check is complete.
		/// </summary>
		public event EventHandler<DeploymentCheckedEventArgs> CheckCompleted;

		/// <summary>
		/// Raises the <see cref="CheckCompleted"/> event.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnCheckCompleted(DeploymentCheckedEventArgs e) {
			CheckCompleted?.Invoke(this, e);
		}

		private void BeginContentFileDownload(RemoteDeployClient client) {
			string channelId = ClientChannelId(client);
			SftpDeploymentData sdd = client.RemoteDeploymentData;

			var localManifest = new LocalContentManifest(channelId, sdd.ContentManifest, sdd.ManifestOptions);
			localManifest.Initialize();

			lock (_lock) {
				_localManifest = localManifest;
				_currentDownloadingFile = -1;
			}
			DownloadNextEntryAsync(client);
		}

		private void RemoteDeployClient_ContentFileDownloadComplete(object sender, RemoteDeployFileTransferEventArgs e) {
			lock (_lock) {
				var client = (RemoteDeployClient)sender;
				string channelId = ClientChannelId(client);
				string errorHash = null;
				if (!IsDisposed && !client.IsDisposed) {
					try {
						if (e.Stream != null) {
							e.Stream.Close();
						}
						// Downloaded files land in the temp folder under their expected hash
						// value. That is the file compared and, on mismatch, deleted so a later
						// attempt starts without it.
						string path = Path.Combine(Path.GetTempPath(), e.Entry.HashValue);
						// A hash mismatch is turned into an exception so the catch below disposes
						// the client and records the failing hash through
						// HandleDeploymentCheckError.
						if (!LocalContentManifest.CompareFiles(path, e.Entry)) {
							errorHash = LocalContentManifest.GetHashValue(path, e.Entry);
							System.IO.File.Delete(path);
							throw new Exception("Invalid content file: computed hash value " + errorHash + " does not match expected hash value " + e.Entry.HashValue + ".");
						}
						DownloadNextEntryAsync(client);
					}
					catch (Exception ex) {
						DisposeRemoteDeployClient();
						HandleDeploymentCheckError(new DeploymentErrorEventArgs("Error: " + ex.Message, ex, channelId), InvokedFromCommand(client), errorHash, e.Entry, client.DeploymentTimeUtc);
						CheckPendingCommands();
					}
				}
				else {
					DisposeRemoteDeployClient();
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Canceled", null, channelId));
					CheckPendingCommands();
				}
			}
		}

		/// <summary>
		/// No work performed.
		/// </summary>
		private void RemoteDeployClient_ContentFileDownloadProgress(object sender, RemoteDeployFileTransferEventArgs e) {
		}

		/// <summary>
		/// Starts an asynchronous task to download the next content file.
		/// </summary>
		/// <param name="client"></param>
		private void DownloadNextEntryAsync(RemoteDeployClient client) {
			// The next download runs on a thread-pool task rather than inside the completion
			// handler. The callback takes _lock itself, so the handler that queued it can release
			// its lock first.
			_ = Task.Factory.StartNew(DownloadNextEntryCallback, client);
		}

		/// <summary>
		/// Callback for downloading the next entry.
		/// </summary>
		/// <param name="arg"></param>
		private void DownloadNextEntryCallback(object arg) {
			lock (_lock) {
				//When this method is invoked, get the length and details (part name and section) of the next file in the queue.
				//Do not begin another transfer unless the idle period is not over.
				var client = (RemoteDeployClient)arg;
				if (!IsDisposed && !client.IsDisposed) {
					try {
						// The index starts at -1 and is advanced before the bounds test, so the
						// first callback asks for entry 0. Each completed, hash-verified file
						// posts this callback again to fetch the next entry. With three missing
						// entries, the calls see 0, 1 and 2 and download; the fourth sees 3 and
						// finishes the deployment.
						++_currentDownloadingFile;
						// MissingEntries is re-enumerated on every callback. The index is only
						// meaningful while that sequence stays the same for the whole download, so
						// nothing may add to or remove from it between callbacks.
						if (_currentDownloadingFile < _localManifest.MissingEntries.Count()) {
							// Download the next .tar file in the list.
							ContentManifestEntry entry = _localManifest.MissingEntries.ElementAt(_currentDownloadingFile);
							// The "Downloading new content" progress message is raised only for
							// the first file, not once per file.
							if (_currentDownloadingFile == 0) {
								RaiseProgress("Downloading new content", client);
							}
							client.DownloadContentFile(entry, Path.GetTempPath());
						}
						else {
							// All done, we can get out of here and decompress the data...
							PrepareContentDirectory(client);
							// The manifest and index are reset only after PrepareContentDirectory
							// has used the manifest. Reversing these two steps would hand a null
							// manifest to the preparer.
							_localManifest = null;
							_currentDownloadingFile = -1;
							CompleteRemoteClientDeploymentDownload(client);
						}
					}
					catch (Exception ex) {
						string channelId = ClientChannelId(client);
						DisposeRemoteDeployClient();
						HandleDeploymentCheckError(new DeploymentErrorEventArgs("Content file error: " + ex.Message, ex, channelId), InvokedFromCommand(client));
						Logging.Logger.Error("DownloadeNextEntryCallback error.", ex);
						CheckPendingCommands();
					}
				}
				else {
					DisposeRemoteDeployClient();
					CheckPendingCommands();
				}
			}
		}

		/// <summary>
		/// Finalize the content directory and clean up stale files that are unused.
		/// </summary>
		/// <param name="client"></param>
		private void PrepareContentDirectory(RemoteDeployClient client) {
			lock (_lock) {
				string channelId = ClientChannelId(client);
				var deployCheck = new ContentDirectoryPreparer(_localManifest, channelId);
				deployCheck.Execute();
				DeploymentStatus status = StatusFor(channelId);
				if (status == null) {
					Logging.Logger.Error("PrepareContentDirectory: Null status for \"" + channelId + "\".");
					return;
				}
				status.SetDownloadedFiles(_localManifest.MissingEntries);
			}
		}

		/// <summary>
		/// Finishes the download of deployment data by files in the <see cref="Paths.LocalDeploymentManagerPath"/> folder.
		/// </summary>
		/// <param name="client"></param>
		private void CompleteRemoteClientDeploymentDownload(RemoteDeployClient client) {
			string channelId = ClientChannelId(client);
			DeploymentAttributes newAttributes = client.DeploymentAttributes;
			if (newAttributes != null) {
				WriteNewAttributes(channelId, newAttributes);
				StatusFor(channelId).AttributesTime = client.AttributesTimeUtc;
			}

			DeploymentData newData = client.RemoteDeploymentData?.Deployment;
			bool newDataPresent = false;
			Machine machine;
			if (newData != null) {
				WriteNewDeploymentData(channelId, newData);
				if (newData.WantUnusedContentDeleted) {
					WriteNewManifest(channelId, client.RemoteDeploymentData.ContentManifest);
				}
				StatusFor(channelId).DeploymentTime = client.DeploymentTimeUtc;
				machine = newData.FindMachine();
				newDataPresent = true;
			}
			else {
				// Without new data, the machine is looked up in a newer retained deployment first,
				// then in the current configuration. Activation is then evaluated against the most
				// recent data.
				DeploymentConfiguration foundConf = FindNewConfiguration(channelId);
				if (foundConf == null || foundConf.Data == null) {
					foundConf = FindConfiguration(channelId);
				}
				machine = foundConf != null && foundConf.Data != null ? foundConf.Data.FindMachine() : null;
			}
			if (machine != null && machine.IsDynamicallyActivated) {
				var ctx = new BasicContext(machine, null);
				var conf = FindConfiguration(channelId);
				// Conditional request headers are sent only when no new deployment arrived. A new
				// deployment always fetches activation data in full.
				var downloader = new DynamicUrlDownloader(machine.ActivationUrl, ctx, _downloadService) {
					UserState = client,
					IfNoneMatch = newDataPresent ? null : conf?.ActivationData?.ETag,
					IfModifiedSince = newDataPresent ? null : conf?.ActivationData?.LastModifiedDate
				};
				downloader.Completed += DynamicActivationDownloader_Completed;
				downloader.FatalError += DynamicActivationDownloader_FatalError;
				downloader.ExecuteAsync();
			}
			else {
				CompleteRemoteClientTransaction(client, null);
			}
		}

		private void DynamicActivationDownloader_FatalError(object sender, FieldEventArgs<DynamicUrlDownloadException> e) {
			var downloader = (DynamicUrlDownloader)sender;
			DynamicUrlDownloadException ex = e.Value;
			lock (_lock) {
				var client = (RemoteDeployClient)ex.UserState;
				string channelId = ClientChannelId(client);
				if (!IsDisposed && !client.IsDisposed) {
					RaiseDynamicActivationError(new DeploymentErrorEventArgs("Error downloading dynamic activation data: " + ex.Message, null, channelId));
					downloader.Dispose();
					CompleteRemoteClientTransaction(client, null);
				}
				else {
					CleanConfiguration(channelId);
					DisposeRemoteDeployClient();
					RaiseDynamicActivationError(new DeploymentErrorEventArgs("Canceled", null, channelId));
					downloader.Dispose();
					CheckPendingCommands();
				}
			}
		}
		private void DynamicActivationDownloader_Completed(object sender, FieldEventArgs<DynamicUrlDownloadResult> e) {
			DynamicUrlDownloadResult result = e.Value;
			lock (_lock) {
				var downloader = (DynamicUrlDownloader)sender;
				var client = (RemoteDeployClient)result.UserState;
				string channelId = ClientChannelId(client);
				Channel chan = downloader.Context.Channel;
				if (!IsDisposed && !client.IsDisposed) {
					DynamicActivationData newActivation = null;
					// When the server reports the data as unmodified there is no stream to
					// process, and the current activation is kept.
					if (!result.NotModified) {
						newActivation = ProcessDynamicActivationData(result, channelId, chan);
						try {
							result.Stream.Dispose();
						}
						catch { }
					}


					try {
						downloader.Dispose();
					}
					catch { }
					CompleteRemoteClientTransaction(client, newActivation);
				}
				else {
					CleanConfiguration(channelId);
					DisposeRemoteDeployClient();
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Canceled", null, channelId));
					downloader.Dispose();
					CheckPendingCommands();
				}
			}
		}

		/// <summary>
		/// Executes XPath query and checks output against previously written result. Writes a new dynamic activation file if nothing is found.
		/// </summary>
		/// <param name="downloadResult"></param>
		/// <param name="channelId"></param>
		/// <param name="channel"></param>
		/// <returns>The new/updated data.</returns>
		private DynamicActivationData ProcessDynamicActivationData(DynamicUrlDownloadResult downloadResult, string channelId, Channel channel) {
			DynamicActivationData newActivation = null;
			try {
				string result;
				if (string.IsNullOrEmpty(channel.ActivationXPath)) {
					using (var sr = new StreamReader(downloadResult.Stream)) {
						result = sr.ReadToEnd();
					}
				}
				else {
					var doc = new XmlDocument();
					doc.Load(downloadResult.Stream);
					var ns = new XmlNamespaceManager(doc.NameTable);
					try {
						result = doc.SelectSingleNode(channel.ActivationXPath, ns)?.InnerText;
					}
					catch (Exception ex) {
						Logging.Logger.Warn("Dynamic activation processing for channel " + ForWhat(channelId) + " failed. Check your XPath syntax.", ex);
						result = null;
					}
				}
				// A missing XPath node or a failed XPath evaluation is stored as an empty string,
				// not as null.
				result = result == null ? string.Empty : result.Trim();
				newActivation = new DynamicActivationData(channel) {
					ReturnedValue = result,
					ETag = downloadResult.ETag,
					LastModifiedDate = downloadResult.LastModifiedDate
				};

				// A retained but uncommitted configuration is compared first. Only when it has no
				// activation data is the committed configuration used.
				DeploymentConfiguration newConf = FindNewConfiguration(channelId);
				if (newConf == null || newConf.ActivationData == null) {
					newConf = FindCurrentConfiguration(channelId);
				}
				// Logically equal activation data is discarded, so an unchanged value does not
				// produce a new deployment event.
				if (newConf != null && newConf.ActivationData != null && newConf.ActivationData.Equals(newActivation)) {
					//They are logically equal, so we should ignore this data.
					newActivation = null;
				}
				else {
					WriteNewDynamicActivation(channelId, newActivation);
					if (newConf != null) {
						bool? isMatchResult = newConf.ActivationData?.Matches(newActivation);
						if (isMatchResult.GetValueOrDefault()) {
							//They are logically equal, so we should ignore this data.
							newActivation = null;
						}
					}
				}

				// When the value is discarded, only the caching headers of the current activation
				// data are refreshed, so later requests stay conditional.
				if (newActivation == null) {
					//Update the conf anyway
					DeploymentConfiguration foundConf = FindConfiguration(channelId);
					if (foundConf?.ActivationData != null) {
						foundConf.ActivationData.ETag = downloadResult.ETag;
						foundConf.ActivationData.LastModifiedDate = downloadResult.LastModifiedDate;
					}
				}
			}
			catch (Exception ex) {
				RaiseDynamicActivationError(new DeploymentErrorEventArgs("Error: " + ex.Message, ex, channelId));
			}
			return newActivation;
		}

		/// <summary>
		/// Completes the current RemoteDeploy client transaction.
		/// </summary>
		/// <param name="client"></param>
		private void CompleteRemoteClientTransaction(RemoteDeployClient client, DynamicActivationData newActivation) {
			string channelId = ClientChannelId(client);
			DeploymentData newData = client.RemoteDeploymentData?.Deployment;
			DeploymentAttributes newAttributes = client.DeploymentAttributes;
			bool didDownloadCommands = client.DidDownloadCommands;
			//1. Set the DeploymentSettings.RemoteDeploymentLastCheckTime value, and possibly the RemoteCommandLastCheckTime value.
			//2. Write any changes to DeploymentSettings and DeploymentStatus files for this client, and then set them to null.
			var dtUtcNow = DateTime.UtcNow;
			DeploymentStatus status = StatusFor(channelId);
			if (status == null) {
				Logging.Logger.Error("CompleteRemoteClientTransaction: configuration for \"" + channelId + "\" not found.");
			}
			else {
				// The check time is stamped before the client is disposed and the result is
				// published. Polling staleness is measured from this moment.
				status.RemoteDeploymentLastCheckTime = dtUtcNow;
				status.RemoteDeploymentCheckResult = (newData == null) ? DeploymentCheckResult.NoUpdates : DeploymentCheckResult.DownloadedUpdates;
				//Clear the last number of retries sucessfully completed on a timeout.
				status.DeploymentCheckRetryCount = 0;
				if (newData != null) {
					status.RemoteDeploymentLastDeploymentTime = dtUtcNow;
				}
				SetDeploymentCheckError(status, DateTime.MinValue, null);
			}
			// The client is disposed before CheckCompleted is raised, so handlers already see the
			// manager as not busy and can start a new check.
			DisposeRemoteDeployClient();
			OnCheckCompleted(new DeploymentCheckedEventArgs(channelId, newData, newAttributes, didDownloadCommands));
			CleanConfiguration(channelId);

			//3. If anything new was obtained, then create a new configuration, or store the new data on the existing new configuration.
			if (newData != null || newAttributes != null || newActivation != null) {
				// The new deployment is retained only when at least one part changed, which is the
				// precondition RetainNewDeployment checks.
				RetainNewDeployment(channelId, newData, newAttributes, newActivation);
			}
			CheckPendingCommands();
		}

		private void SetDeploymentCheckError(DeploymentStatus status, DateTime whenLastFailed, string errorMessage) {
			if (status == null) {
				throw new ArgumentNullException(nameof(status));
			}
			// Passing DateTime.MinValue records no error. The previous error time and message stay
			// in status, and only a real failure time overwrites them.
			if (whenLastFailed > DateTime.MinValue) {
				status.RemoteDeploymentLastErrorTime = whenLastFailed;
				status.RemoteDeploymentLastErrorMessage = errorMessage;
				status.RemoteDeploymentCheckResult = DeploymentCheckResult.Error;
			}
		}

		private void SetCommandCheckError(DateTime whenLastFailed, string errorMessage) {
			DeploymentStatus status = StatusFor(null);
			if (status == null) {
				Logging.Logger.Error("SetCommandCheckError: main configuration not found.");
				return;
			}
			// Same rule as for deployments: DateTime.MinValue leaves the stored command error
			// untouched.
			if (whenLastFailed > DateTime.MinValue) {
				status.RemoteCommandsLastErrorTime = whenLastFailed;
				status.RemoteCommandsLastErrorMessage = errorMessage;
				status.RemoteCommandsCheckResult = DeploymentCheckResult.Error;
			}
		}

		#endregion
		#region Utility Methods and Properties

		/// <summary>
		/// Client channel IDs pass through MassageChannelId, so comparisons use the same form as
		/// Paths.
		/// </summary>
		private static string ClientChannelId(RemoteDeployClient client) {
			var client2 = (client.UserData as RemoteDeployUserData);
			return Paths.MassageChannelId(client2?.ChannelId);
		}

		private static bool InvokedFromCommand(RemoteDeployClient client) {
			var data = (client.UserData as RemoteDeployUserData);
			return data == null ? false : data.InvokedFromCommand;
		}

		private class RemoteDeployUserData {
			public string ChannelId { get; }
			public bool InvokedFromCommand { get; }
			public RemoteDeployUserData(string channelId, bool invokedFromCommand) {
				this.ChannelId = channelId;
				this.InvokedFromCommand = invokedFromCommand;
			}
		}

		private static string ForWhat(string channelId) {
			return DeploymentUtil.ForWhat(channelId);
		}

		private DeploymentSettings SettingsFor(string channelId) {
			return _configurationManager.SettingsFor(channelId);
		}

		private DeploymentStatus StatusFor(string channelId) {
			return _configurationManager.StatusFor(channelId);
		}

		public void CancelRemoteDeploy() {
			DisposeRemoteDeployClient();
		}

		/// <summary>
		/// Disposes the current <see cref="RemoteDeployClient"/> and sets it to <c>null</c> if it has not already been done.
		/// </summary>
		private void DisposeRemoteDeployClient() {
			// The field is taken and cleared under the lock, but the client is disposed outside
			// it. Concurrent callers therefore dispose each client at most once.
			RemoteDeployClient client;
			lock (_lock) {
				client = _remoteDeployClient;
				_remoteDeployClient = null;
			}
			if (client != null) {
				client.FatalError -= RemoteDeployClient_FatalError;
				client.Ready -= RemoteDeployClient_Ready;
				client.DeploymentChecked -= RemoteDeployClient_DeploymentChecked;
				client.ConnectionClosed -= RemoteDeployClient_ConnectionClosed;
				client.ContentFileDownloadProgress -= RemoteDeployClient_ContentFileDownloadProgress;
				client.ContentFileDownloadComplete -= RemoteDeployClient_ContentFileDownloadComplete;
				client.Dispose();
			}
		}

		private void DisposeRemoteCommandClient() {
			RemoteCommandClient client;
			lock (_lock) {
				client = _remoteCommandClient;
				_remoteCommandClient = null;
			}
			DisposeRemoteCommandClient(client);
		}

		/// <summary>
		/// Disposes the specified <paramref name="client"/>.
		/// </summary>
		/// <param name="client"></param>
		private void DisposeRemoteCommandClient(RemoteCommandClient client) {
			if (client != null) {
				client.Canceled -= RemoteCommandClient_Canceled;
				client.Completed -= RemoteCommandClient_Completed;
				client.Error -= RemoteCommandClient_Error;
				client.Progress -= RemoteCommandClient_Progress;
				client.Dispose();
			}
		}

		/// <summary>
		/// Returns the time when a deployment timeout ends.
		/// </summary>
		/// <param name="dtUtc">The current UTC time.</param>
		/// <returns></returns>
		private DateTime? DeploymentTimeoutUntil(string channelId, DateTime dtUtc) {
			DateTime? result;
			DeploymentStatus status = StatusFor(channelId);
			if (status == null) {
				Logging.Logger.Error("DeploymentTimeoutUntil: configuration \"" + channelId + "\" not found.");
				result = null;
			}
			else {
				// The end of the timeout is derived from the stored error time, not from dtUtc.
				// SetDeploymentCheckError must therefore run before this is read, as
				// HandleDeploymentCheckError does.
				result = status.RemoteDeploymentLastErrorTime + DeploymentFailureTimeout;
			}
			return result;
		}

		private DateTime? CommandTimeoutUntil(DateTime dtUtc) {
			DateTime? result;
			DeploymentStatus status = StatusFor(null);
			if (status == null) {
				Logging.Logger.Error("CommandTimeoutUntil: main configuration not found.");
				result = null;
			}
			else {
				result = status.RemoteCommandsLastErrorTime + DeploymentFailureTimeout;
			}
			return result;
		}

		private bool IsInTimeout(DateTime whenLastFailed, DateTime dtUtc) {
			// A failure at 10:00:00 keeps this true until just before 10:01:00. A stored time of
			// DateTime.MinValue, meaning no failure recorded, gives a huge difference, so the
			// result is then always false.
			return dtUtc - whenLastFailed < DeploymentFailureTimeout;
		}

		#endregion
		#region Deploy To Disk

		public void StartMonitoringDeployToDiskFromWindowedApplication() {
			lock (_lock) {
				if (_driveDetector == null) {
					_driveDetector = new DriveDetector();
					InitializeDriveDetector();
				}
			}
		}
		/// <summary>
		/// Only the first call creates the detector. Later calls, from either entry point, keep the
		/// existing one.
		/// </summary>
		public void StartMonitoringDeployToDiskFromService(ServiceBase service, IntPtr serviceHandle) {
			lock (_lock) {
				if (_driveDetector == null) {
					_driveDetector = new DriveDetector(service, serviceHandle);
					InitializeDriveDetector();
				}
			}
		}

		private void InitializeDriveDetector() {
			_driveDetector.DeviceArrived += DriveDetector_DeviceArrived;
		}

		private void DisposeDriveDetector() {
			DriveDetector driveDetector;
			lock (_lock) {
				driveDetector = _driveDetector;
				_driveDetector = null;
			}
			if (driveDetector != null) {
				driveDetector.DeviceArrived -= DriveDetector_DeviceArrived;
				driveDetector.Dispose();
			}
		}

		/// <summary>
		/// Passes messages to the drive detector.
		/// </summary>
		/// <param name="m"></param>
		public void DriveDetectorWndProc(ref Message m) {
			// Windows messages are forwarded only while a detector exists. Without one they are
			// ignored.
			lock (_lock) {
				if (_driveDetector != null) {
					_driveDetector.WndProc(ref m);
				}
			}
		}

		private void DriveDetector_DeviceArrived(object sender, DriveDetector.DeviceArrivedEventArgs e) {
			lock (_lock) {
				// Each drive is checked only once while its check is pending. The drive is removed
				// from the list when the client is disposed or when starting the check fails.
				if (!_drivesBeingChecked.Contains(e.Drive)) {
					Logging.Logger.Info("Device arrived on " + e.Drive);
					if (DeployToDiskClient.IsDeployToDisk(e.Drive)) {
						Logging.Logger.Info("Found deploy-to-disk directory on " + e.Drive);
						_drivesBeingChecked.Add(e.Drive);
						_ = Task.Factory.StartNew(CheckForDeployToDiskDeploymentCallback, e.Drive);
					}
				}
			}
		}

		private void CheckForDeployToDiskDeploymentCallback(object arg) {
			lock (_lock) {
				string drive = (string)arg;
				try {
					StartDeployToDiskCheck(drive);
				}
				catch (Exception ex) {
					// Removing the drive on failure lets the same drive be detected again later.
					_drivesBeingChecked.Remove(drive);
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Error retrieving deploy-to-disk deployment", ex));
				}
			}
		}

		internal void StartDeployToDiskCheck(string drive) {
			DeployToDiskClient client;
			lock (_lock) {
				// Deploy-to-disk waits in the queue while other deployment work runs, because
				// _deployToDiskClient also counts as busy.
				if (IsCheckingDeployment) {
					EnqueueCommand(new DeployToDiskCommand(drive));
					return;
				}
				client = _deployToDiskClient = new DeployToDiskClient(drive);
			}
			client.Completed += DeployToDiskClient_Completed;
			client.Canceled += DeployToDiskClient_Canceled;
			client.Execute(delegate (DeploymentData data, DeploymentAttributes attributes) {
				// The callback cancels a conflicting remote download and empties the staging
				// folder before the client copies into it.
				string channelId = ChannelIdFromPushDeployment();
				CancelRemoteDeployIfConflict(channelId, "deploy-to-disk");
				CleanDeploymentManagerDirectory(channelId);
				return Paths.LocalDeploymentManagerPath(channelId);
			});
		}

		private void CancelRemoteDeployIfConflict(string channelId, string description) {
			lock (_lock) {
				if (_remoteDeployClient != null && Paths.AreChannelIdsEqual(ClientChannelId(_remoteDeployClient), channelId)) {
					// Cancel downloading a remote deployment, since we have a new one.
					Logging.Logger.Warn("A " + description + " deployment for " + ForWhat(channelId) + " has been received, but a remote deployment is currently downloading for the same channel. Canceling the remote deployment operation.");
					CancelRemoteDeploy();
				}
			}
		}

		/// <summary>
		/// Push and deploy-to-disk deployments always target this fixed channel ID.
		/// </summary>
		protected internal static string ChannelIdFromPushDeployment() {
			//In the past we have had an issue with a bad machine record. We used to dynamically name it. Now we have a static name since we
			//will quite likely need to support some legacy deploy-to-disk configurations at least for a time.
			return "(default)";
		}

		private void DeployToDiskClient_Completed(object sender, EventArgs e) {
			var client = (DeployToDiskClient)sender;
			if (client.IsDisposed) {
				return;
			}
			// When the manager is disposed before completion, the client is disposed without
			// retaining anything.
			if (IsDisposed) {
				DisposeDeployToDiskClient();
				return;
			}
			DeploymentAttributes newAttributes = client.DeploymentAttributes;
			DeploymentData newData = client.DeploymentData;
			string channelId = ChannelIdFromPushDeployment();
			DisposeDeployToDiskClient();
			OnCheckCompleted(new DeploymentCheckedEventArgs(channelId, newData, newAttributes, false));
			if (newData != null || newAttributes != null) {
				RetainNewDeployment(channelId, newData, newAttributes, null);
			}
			CheckPendingCommands();
		}

		private void DeployToDiskClient_Canceled(object sender, FatalErrorEventArgs e) {
			Logging.Logger.Error("DeployToDiskClient operation was canceled.", e.Exception);
			DisposeDeployToDiskClient();
			CheckPendingCommands();
		}

		private void DisposeDeployToDiskClient() {
			DeployToDiskClient d;
			lock (_lock) {
				d = _deployToDiskClient;
				_deployToDiskClient = null;
				if (d != null) {
					_drivesBeingChecked.Remove(d.Drive);
				}
			}
			if (d != null) {
				d.Completed -= DeployToDiskClient_Completed;
				d.Canceled -= DeployToDiskClient_Canceled;
				d.Dispose();
			}
		}

		private void WriteNewAttributes(string channelId, DeploymentAttributes newAttributes) {
			var dse = new XmlSerializer<DeploymentAttributes>();
			dse.ToFile(newAttributes, NewAttributesPath(channelId));
		}

		private void WriteNewDeploymentData(string channelId, DeploymentData newData) {
			newData.Company.SerializationFlags = SerializationFlags.ExcludeConnectionProperties;
			var dse = new XmlSerializer<DeploymentData>();
			dse.ToFile(newData, NewDeploymentDataPath(channelId));
		}

		private void WriteNewSettings(string channelId, DeploymentSettings newSettings) {
			var dse = new XmlSerializer<DeploymentSettings>();
			dse.ToFile(newSettings, NewDeploymentSettingsPath(channelId));
		}

		private void WriteNewManifest(string channelId, ContentManifest newManifest) {
			var dse = new XmlSerializer<ContentManifest>();
			dse.ToFile(newManifest, NewManifestPath(channelId));
		}

		private void WriteNewDynamicActivation(string channelId, DynamicActivationData dad) {
			var dse = new XmlSerializer<DynamicActivationData>();
			dse.ToFile(dad, NewDynamicActivationPath(channelId));
		}

		private static string NewDeploymentDataPath(string channelId) {
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "NewDeployment.xml");
		}

		private static string NewManifestPath(string channelId) {
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "Manifest.xml");
		}

		private static string NewAttributesPath(string channelId) {
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "DeploymentAttributes.xml");
		}

		private static string NewDynamicActivationPath(string channelId) {
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "DynamicActivation.xml");
		}

		private static string NewDeploymentSettingsPath(string channelId) {
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "DeploymentSettings.xml");
		}

		private static string NewDeploymentStatusPath(string channelId) {
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "DeploymentStatus.xml");
		}

		private static string NewCloudManifestPath(string channelId) {
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "CloudManifest.xml");
		}

		private DeploymentConfiguration FindNewConfiguration(string channelId) {
			lock (_lock) {
				return _newConfigurations.FirstOrDefault(x => Paths.AreChannelIdsEqual(x.ChannelId, channelId));
			}
		}

		/// <summary>
		/// Stores a new data-object to this <see cref="ServiceDeploymentManager"/> new-data collection, if such an object
		/// does not already exist. Store the new data-object to the new <see cref="DeploymentConfiguration"/> already
		/// existing by the same name within this <see cref="ServiceDeploymentManager"/> if such an object exists.
		/// </summary>
		/// <param name="newData"></param>
		/// <param name="newAttributes"></param>
		private async Task RetainNewDeployment(string channelId, DeploymentData newData, DeploymentAttributes newAttributes, DynamicActivationData newActivation) {
			// At least one of the three parts must be non-null. Otherwise nothing is retained.
			if (newData == null && newAttributes == null && newActivation == null) {
				Logging.Logger.Error("RetainNewDeployment: pre-condition failed. Ignoring.");
				return;
			}
			if (newData != null) {
				// We can start downloading immediate installs now...
				try {
					// Only new deployment data goes through the immediate download cache. That
					// step may change the destination channel and data that are then retained.
					var ev = await _immediateDownloadManager.CacheImmediateDownloadUrls(channelId, newData, newAttributes, newActivation);
					RetainNewDeploymentInternal(ev.DestChannelId, ev.NewData, ev.NewAttributes, ev.NewActivationData);
				}
				catch (Exception ex) {
					Logging.Logger.Error($"Error storing new deployment for channel {channelId}.", ex);
				}
			}
			else {
				RetainNewDeploymentInternal(channelId, newData, newAttributes, newActivation);
			}
		}

		/// <summary>
		/// Storges a new data-object to this <see cref="ServiceDeploymentManager"/> new-data collection, if such an object
		/// does not already exist. Store the new data-object to the new <see cref="DeploymentConfiguration"/> already
		/// existing by the same name within this <see cref="ServiceDeploymentManager"/> if such an object exists.
		/// </summary>
		/// <param name="channelId"></param>
		/// <param name="newData"></param>
		/// <param name="newAttributes"></param>
		/// <param name="newActivation"></param>
		private void RetainNewDeploymentInternal(string channelId, DeploymentData newData, DeploymentAttributes newAttributes, DynamicActivationData newActivation) {
			string destChannelId;
			//1. Build a list of new deployments, so that additional check commands may be provided within the deployment.
			//2. Push the new data out to all matching profile configurations.
			lock (_lock) {
				// Repeated arrivals for the same channel are merged into one pending
				// configuration. Each non-null part replaces the previous one.
				DeploymentConfiguration newConf = FindNewConfiguration(channelId);
				if (newConf == null) {
					_newConfigurations.Add(new DeploymentConfiguration(channelId, newData, newAttributes, newActivation));
				}
				else {
					if (newData != null) {
						newConf.Data = newData;
					}
					if (newAttributes != null) {
						newConf.Attributes = newAttributes;
					}
					if (newActivation != null) {
						newConf.ActivationData = newActivation;
					}
				}
				//Inherit things from the last official configuration.
				DeploymentConfiguration existingConf = FindCurrentConfiguration(channelId);
				// Missing parts are filled from the committed configuration, so the event always
				// carries a complete deployment. These filled values are not stored in the pending
				// configuration.
				if (existingConf != null) {
					if (newData == null) {
						newData = existingConf.Data;
					}
					if (newAttributes == null) {
						newAttributes = existingConf.Attributes;
					}
					if (newActivation == null) {
						newActivation = existingConf.ActivationData;
					}
				}
			}
			if (newData == null) {
				Logging.Logger.Error("RetainNewDeployment: \"newData\" was null.");
				return;
			}
			// The event is raised for the channel the committer will write to, which may differ
			// from the channel the data arrived on.
			destChannelId = DeploymentCommitter.DestinationChannelId(channelId, newData);
			OnNewDeploymentReceived(new DeploymentReceivedEventArgs(destChannelId, newData, newAttributes, newActivation));
		}

		#endregion
		#region Push Deployment

		#region Private

		private PushDeploymentListener PushDeploymentListener {
			get {
				lock (_lock) {
					return _pushDeploymentListener;
				}
			}
		}

		/// <summary>
		/// Initializes internal deploy-to-disk object.
		/// </summary>
		public void StartMonitoringPushDeploy() {
			lock (_lock) {
				if (_pushDeploymentListener == null) {
					IO.EnsureDirectoryExists(Paths.LocalPushDeploymentPath);
					IO.EnsureDirectoryExists(Paths.LocalPushDeploymentContentPath);
					_pushDeploymentListener = new PushDeploymentListener(Paths.LocalPushDeploymentPath);
					_pushDeploymentListener.CommandReceived += PushDeploymentListener_CommandReceived;
					_pushDeploymentListener.DeploymentReceived += PushDeploymentListener_DeploymentReceived;
				}
				// Files already in the push folder are processed on start, so pushes made while
				// monitoring was off are not missed.
				_pushDeploymentListener.IsEnabled = true;

				// Any file already exists? Process it!
				_pushDeploymentListener.ProcessExistingFiles(Paths.LocalPushDeploymentPath);
			}
		}

		private async void PushDeploymentListener_CommandReceived(object sender, FieldEventArgs<string> e) {
			if (IsDisposed) {
				return;
			}
			// The command file is opened exclusively and must not be empty. Opening is retried
			// every 500 ms for up to one minute, about 120 attempts, which covers a writer that is
			// still writing.
			var opener = new FileOpener(e.Value) {
				Access = FileAccess.Read,
				RequireNonZeroFileSize = true,
				RetryInterval = TimeSpan.FromMilliseconds(500),
				Share = FileShare.None,
				Timeout = TimeSpan.FromMinutes(1)
			};
			try {
				HandleCommandOpened(await opener.ExecuteAsync());
			}
			catch (Exception ex) {
				Logging.Logger.Error("PushDeploymentListener_CommandReceived: error awaiting opener.", ex);
			}
		}

		private void HandleCommandOpened(FileOpenerResult result) {
			if (IsDisposed) {
				return;
			}
			if (result.Stream != null) {
				try {
					ReadPlayerCommand(result.Stream);
				}
				catch (Exception ex) {
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Error handling new command.", ex));
				}
				finally {
					try {
						result.Stream.Dispose();
						// The command file is deleted after reading, even when parsing failed, so
						// it is not processed again.
						File.Delete(result.Path);
					}
					catch (Exception ex) {
						Logging.Logger.Warn($"Problem deleting command file '{result.Path}'.", ex);
					}
				}
			}
			else {
				_statusManager.RaiseError(new DeploymentErrorEventArgs("Unable to open command file at " + result.Path, result.Error));
			}
		}

		private void ReadPlayerCommand(Stream stream) {
			var serplayer = new XmlSerializer<List<PlayerCommand>>();
			List<PlayerCommand> commandList = serplayer.FromStream(stream);
			// An empty command list raises no event.
			if (commandList.Any()) {
				OnPlayerCommandsReceived(new FieldEventArgs<IEnumerable<PlayerCommand>>(commandList));
			}
		}

		private void PushDeploymentListener_DeploymentReceived(object sender, EventArgs e) {
			if (IsDisposed) {
				return;
			}
			_ = Task.Run(CheckPushDeploy);
		}

		public void StopMonitoringPushDeploy() {
			DisposePushDeploymentListener();
		}

		private void DisposePushDeploymentListener() {
			PushDeploymentListener d;
			lock (_lock) {
				d = _pushDeploymentListener;
				_pushDeploymentListener = null;
			}
			if (d != null) {
				d.CommandReceived -= PushDeploymentListener_CommandReceived;
				d.DeploymentReceived -= PushDeploymentListener_DeploymentReceived;
				d.Dispose();
			}
		}

		/// <summary>
		/// Check if a push deployment case exists in the Push Deploy folder
		/// </summary>
		internal async void CheckPushDeploy() {
			lock (_lock) {
				if (IsDisposed) {
					return;
				}
				// A push that arrives while the manager is busy is queued, and the queued command
				// calls this method again later.
				if (IsCheckingDeployment) {
					EnqueueCommand(new CheckPushDeployCommand());
					return;
				}
			}

			try {
				var pushReader = new PushDeploymentReader();
				await pushReader.ExecuteAsync();
				await HandlePushReaderCompleted(pushReader);
			}
			catch (Exception ex) {
				Logging.Logger.Error("CheckPushDeploy: error awaiting PushDeploymentReader.", ex);
			}
			finally {
				// The listener is always told that handling is complete, even after an error, so
				// it can accept further pushes.
				PushDeploymentListener?.CompleteHandlingDeployment();
			}
		}

		private async Task HandlePushReaderCompleted(PushDeploymentReader pushReader) {
			if (IsDisposed) {
				return;
			}
			if (pushReader.AttributesError != null) {
				// Could not deserialize attribute file, ignore it and just use deault...
				_statusManager.RaiseError(new DeploymentErrorEventArgs("Error deserializing deployment attributes.", pushReader.AttributesError));
			}

			if (pushReader.DataError != null) {
				_statusManager.RaiseError(new DeploymentErrorEventArgs("Error checking push deploy.", pushReader.DataError));
			}
			else if (pushReader.Data != null || pushReader.Attributes != null) {
				// Got data, cancel remote download if currently deploying the
				// default one at the moment.
				string channelId = ChannelIdFromPushDeployment();
				CancelRemoteDeployIfConflict(channelId, "push");
				// Got deployment data, move the deployment files to their proper location and notify.
				if (await MovePushDeploymentFilesWithRetry(channelId, 30, TimeSpan.FromMilliseconds(1000))) {
					await RetainNewDeployment(channelId, pushReader.Data, pushReader.Attributes, null);
				}
			}
		}
		private async Task<bool> MovePushDeploymentFilesWithRetry(string channelId, int maxAttempts, TimeSpan retryInterval) {
			bool result = false;
			int iAttempt = 1;
			while (iAttempt <= maxAttempts) {
				try {
					MovePushDeploymentFiles(channelId);
					result = true;
				}
				catch (Exception ex) {
					string message = $"Failed to process push deployment. Attempt {iAttempt} of {maxAttempts}.";
					Logging.Logger.Warn(message, ex);
					result = false;
				}
				if (result) {
					if (iAttempt > 1) {
						Logging.Logger.WarnFormat("Push deployment was processed, but it took {0} tries.", iAttempt);
					}
					break;
				}
				// There is no wait after the final attempt.
				if (iAttempt < maxAttempts) {
					await Task.Delay(retryInterval);
				}
				++iAttempt;
			}
			if (!result) {
				Logging.Logger.Error("Push deployment retry limit exceeded. Aborting operation.");
			}
			return result;
		}

		/// <summary>
		/// The staging folder is emptied first, so only files from this push are committed.
		/// </summary>
		private void MovePushDeploymentFiles(string channelId) {
			//This is sort of a test, but it might be the only way to ensure proper donwload time handling from a push deployment.
			CleanDeploymentManagerDirectory(channelId);
			// Move all the content file
			IO.MoveDirectoryContents(Paths.LocalPushDeploymentContentPath, Paths.LocalDeploymentManagerContentPath(channelId));
			// Move the deployment & attribute files
			IO.MoveDirectoryContents(Paths.LocalPushDeploymentPath, Paths.LocalDeploymentManagerPath(channelId), false);
		}

		private static void CleanDeploymentManagerDirectory(string channelId) {
			//This is sort of a test, but it might be the only way to ensure proper donwload time handling from a push deployment.
			try {
				// Cleaning runs only when the staging folder exists. A missing content subfolder
				// is created so the move has a target.
				if (Directory.Exists(Paths.LocalDeploymentManagerPath(channelId))) {
					string path;
					path = Paths.LocalDeploymentManagerContentPath(channelId);
					if (Directory.Exists(path)) {
						IO.DeleteFilesAndSubdirectories(path);
					}
					else {
						Directory.CreateDirectory(path);
					}
					IO.DeleteFiles(Paths.LocalDeploymentManagerPath(channelId));
				}
			}
			catch (Exception ex) {
				Logging.Logger.Error("Error cleaning deployment-manager directory for " + ForWhat(channelId) + ".", ex);
			}
		}

		#endregion
		#region Public

		/// <summary>
		/// Notification that the service received new commands sent from the Management Client.
		/// </summary>
		public event EventHandler<FieldEventArgs<IEnumerable<PlayerCommand>>> PlayerCommandsReceived;

		/// <summary>
		/// Rasies the <see cref="PlayerCommandsReceived"/> event.
		/// </summary>
		/// <param name="e">A PlayerCommand list.</param>
		protected virtual void OnPlayerCommandsReceived(FieldEventArgs<IEnumerable<PlayerCommand>> e) {
			PlayerCommandsReceived?.Invoke(this, e);
		}

		#endregion
		#endregion
		#region Status Upload

		public event EventHandler<FieldEventArgs<StatusUploadInfo>> StatusUploaded;
		protected virtual void OnStatusUploaded(FieldEventArgs<StatusUploadInfo> e) {
			StatusUploaded?.Invoke(this, e);
		}

		private bool IsStatusUploadInTimeout(DateTime dtUtc) {
			lock (_lock) {
				return IsInTimeout(_whenStatusLastFailed, dtUtc);
			}
		}

		private void SetWhenStatusLastFailed(DateTime value) {
			lock (_lock) {
				_whenStatusLastFailed = value;
			}
		}

		private void ClearWhenStatusLastFailed() {
			lock (_lock) {
				_whenStatusLastFailed = DateTime.MinValue;
			}
		}

		internal void StartStatusUploadCheck(DateTime dtUtc, DateTime lastStatusUploadTimeUtc, StatusDataItems itemsToUpload, StatusContainer statusContainer, DeploymentConfiguration deploymentConf) {
			StatusUploader uploader;
			List<string> pathList;
			lock (_lock) {
				// Only one status uploader runs at a time. A request that arrives during an upload
				// is queued as a command instead.
				if (_statusUploader != null) {
					EnqueueCommand(new UploadStatusCommand(lastStatusUploadTimeUtc, itemsToUpload, statusContainer, deploymentConf));
					return;
				}
				if (deploymentConf.Settings.ConnectionProperties == null) {
					Logging.Logger.Error("StartStatusUploadCheck: can't start status upload, because connection properties are null.");
					return;
				}
				var client = new RemoteDeployClient(_layerFactory) {
					ConnectionProperties = deploymentConf.Settings.ConnectionProperties.Clone() as SftpConnectionProperties
				};
				InitializeRemoteDeployClient(client);
				uploader = _statusUploader = new StatusUploader(client);
			}
			pathList = new List<string>(2);
			if ((itemsToUpload & StatusDataItems.Status) != 0) {
				string combinedStatusPath = Path.Combine(Path.GetTempPath(), "Status.xml");
				bool wasWritten = statusContainer.WriteCombinedStatusToFile(combinedStatusPath);
				// Status is uploaded only when the combined file was actually written.
				if (wasWritten) {
					pathList.Add(combinedStatusPath);
				}
			}
			if ((itemsToUpload & StatusDataItems.Screenshot) != 0) {
				string screenshotPath = Path.Combine(Paths.LocalContentPlayerServiceLogPath, "screenshot.png");
				pathList.Add(screenshotPath);
			}
			uploader.Completed += StatusUploader_Completed;
			uploader.Error += StatusUploader_Error;
			uploader.Progress += StatusUploader_Progress;
			uploader.Upload(pathList, dtUtc, lastStatusUploadTimeUtc, deploymentConf.Settings.IdExpanded);
		}

		private void StatusUploader_Completed(object sender, EventArgs e) {
			Logging.Logger.Info("Completing status upload check.");
			StatusUploadInfo info;
			lock (_lock) {
				// A completion from an uploader that has already been replaced is ignored, so it
				// cannot clear the failure time or report an upload.
				if (sender != _statusUploader) {
					Logging.Logger.Error("StatusUploader_Completed: sender != _statusUploader");
					return;
				}
				ClearWhenStatusLastFailed();
				info = _statusUploader.UploadInfo;
			}
			DisposeStatusUploader();
			OnStatusUploaded(new FieldEventArgs<StatusUploadInfo>(info));
		}


		private void StatusUploader_Error(object sender, DeploymentErrorEventArgs e) {
			var utcNow = DateTime.UtcNow;
			SetWhenStatusLastFailed(utcNow);
			// Error events carry the end of the upload pause, which is one minute after the
			// failure.
			e.TimeoutUntil = utcNow + DeploymentFailureTimeout;
			DisposeStatusUploader();
			_statusManager.RaiseError(e);
			CheckPendingCommands();
		}

		private void StatusUploader_Progress(object sender, DeploymentProgressEventArgs e) {
			_statusManager.RaiseProgress(e);
		}

		private void DisposeStatusUploader() {
			StatusUploader uploader;
			lock (_lock) {
				uploader = _statusUploader;
				_statusUploader = null;
			}
			if (uploader != null) {
				uploader.Completed -= StatusUploader_Completed;
				uploader.Error -= StatusUploader_Error;
				uploader.Progress -= StatusUploader_Progress;
				uploader.Dispose();
			}
		}
		#endregion
		#region Play Log Upload

		public event EventHandler<FieldEventArgs<PlayLogUploadInfo>> PlayLogUploaded;
		protected virtual void OnPlayLogUploaded(FieldEventArgs<PlayLogUploadInfo> e) {
			PlayLogUploaded?.Invoke(this, e);
		}

		private void ClearWhenPlayLogsLastFailed() {
			lock (_lock) {
				_whenPlayLogsLastFailed = DateTime.MinValue;
			}
		}

		private bool IsPlayLogUploadInTimeout(DateTime dtUtc) {
			lock (_lock) {
				return IsInTimeout(_whenPlayLogsLastFailed, dtUtc);
			}
		}

		private void SetWhenPlayLogsLastFailed(DateTime value) {
			lock (_lock) {
				_whenPlayLogsLastFailed = value;
			}
		}
		internal void StartPlayLogUploadCheck(DateTime dtUtc, DateTime lastUploadTimeUtc, DeploymentConfiguration deploymentConf) {
			string path = Paths.LocalContentPlayerProfileLogPath();
			if (!Directory.Exists(path)) {
				Logging.Logger.Error("StartPlayLogUploadCheck: Log directory \"" + path + "\" does not exist.");
				return;
			}
			PlayLogUploader uploader;
			lock (_lock) {
				// Only one play-log upload runs at a time. Later requests are queued.
				if (_playLogUploader != null) {
					EnqueueCommand(new UploadPlayLogsCommand(lastUploadTimeUtc, deploymentConf));
					return;
				}
				if (deploymentConf.Settings.ConnectionProperties == null) {
					Logging.Logger.Error("StartPlayLogUploadCheck: can't start play log upload, because connection properties are null.");
					return;
				}
				RemoteDeployClient client = new RemoteDeployClient(_layerFactory) {
					ConnectionProperties = deploymentConf.Settings.ConnectionProperties.Clone() as SftpConnectionProperties
				};
				InitializeRemoteDeployClient(client);
				uploader = _playLogUploader = new PlayLogUploader(client);
			}
			uploader.Completed += PlayLogUploader_Completed;
			uploader.Error += PlayLogUploader_Error;
			uploader.Progress += PlayLogUploader_Progress;
			uploader.Upload(path, dtUtc, lastUploadTimeUtc, deploymentConf.Settings.IdExpanded);
		}

		private void PlayLogUploader_Progress(object sender, DeploymentProgressEventArgs e) {
			_statusManager.RaiseProgress(e);
		}

		private void PlayLogUploader_Error(object sender, DeploymentErrorEventArgs e) {
			var utcNow = DateTime.UtcNow;
			SetWhenPlayLogsLastFailed(utcNow);
			e.TimeoutUntil = utcNow + DeploymentFailureTimeout;
			DisposePlayLogUploader();
			_statusManager.RaiseError(e);
			CheckPendingCommands();
		}

		private void PlayLogUploader_Completed(object sender, EventArgs e) {
			Logging.Logger.Info("Completing play log upload check.");
			PlayLogUploadInfo info;
			lock (_lock) {
				// A completion from a stale uploader is ignored, as for status uploads.
				if (sender != _playLogUploader) {
					Logging.Logger.Error("PlayLogUploader_Completed: sender != _playLogUploader");
					return;
				}
				info = _playLogUploader.UploadInfo;
				ClearWhenPlayLogsLastFailed();
			}
			DisposePlayLogUploader();
			OnPlayLogUploaded(new FieldEventArgs<PlayLogUploadInfo>(info));
		}

		private void DisposePlayLogUploader() {
			PlayLogUploader uploader;
			lock (_lock) {
				uploader = _playLogUploader;
				_playLogUploader = null;
			}
			if (uploader != null) {
				uploader.Completed -= PlayLogUploader_Completed;
				uploader.Error -= PlayLogUploader_Error;
				uploader.Progress -= PlayLogUploader_Progress;
				uploader.Dispose();
			}
		}

		#endregion
		#region Destruction

		/// <summary>
		/// Returns a value indicating whether this object has been disposed.
		/// </summary>
		public bool IsDisposed { get; private set; }

		///<summary>
		/// Frees unmanaged resources and calls <see cref="Dispose(bool)"/> to run major teardown.
		///</summary>
		~ServiceDeploymentManager() {
			Dispose(false);
		}

		/// <summary>
		/// Disposes resource used by this component.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Cleans up all resources either by the garbage collector or programmatically.
		/// </summary>
		/// <param name="disposing">Indicates whether the method has been explicitly invoked from consuming code
		/// (or through a 'using' block) rather than through a garbage collection.</param>
		protected virtual void Dispose(bool disposing) {
			// Managed parts are released only on an explicit Dispose. From the finalizer only the
			// flag is set.
			if (!IsDisposed) {
				if (disposing) {
					DisposePushDeploymentListener();
					DisposeDeployToDiskClient();
					DisposeRemoteDeployClient();
					DisposePlayLogUploader();
					DisposeStatusUploader();
					DisposeDriveDetector();
				}
			}
			// The flag is set on every path. Client callbacks test it and stop their work once it
			// is set.
			IsDisposed = true;
		}
		#endregion
	}
}
