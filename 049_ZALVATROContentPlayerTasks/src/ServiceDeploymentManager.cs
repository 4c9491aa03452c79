using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZALVATRO.ContentManagerShared.NetworkMonitor;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.Download.Context;
using ZalvaTro.Download;
using ZALVATRO.PlayerCache;
using System.Windows.Forms;
using ZalvaTro.Download.Layers;

namespace ZALVATRO.ContentPlayerTasks
{
	/// <summary>
	/// Every client, uploader, listener and detector this class creates is stored in a field under
	/// _lock, subscribed to here, and later detached and disposed by a matching Dispose helper that
	/// takes the field and nulls it inside the lock.
	/// </summary>
	internal class ServiceDeploymentManager: IDisposable
	{
		/// <summary>
		/// downloadService is the only argument checked for null. Its layer factory is kept for
		/// every RemoteDeployClient built here. serviceStartUtcTime lets
		/// IsDeploymentCheckRetryNeeded ignore errors recorded before this service run.
		/// </summary>
		internal ServiceDeploymentManager(DeploymentConfigurationManager configurationManager, DeploymentStatusManager statusManager, DownloadService downloadService, DateTime serviceStartUtcTime)
		{
			_configurationManager = configurationManager;
			_statusManager = statusManager;
			_downloadService = downloadService ?? throw new ArgumentNullException("downloadService");
			_serviceStartUtcTime = serviceStartUtcTime;
			_layerFactory = downloadService.DownloadContext.LayerFactory;
			_immediateDownloadManager = new ImmediateDownloadManager(downloadService);
		}

		# region Properties

		/// <summary>
		/// Network timeout copied into each RemoteDeployClient and RemoteCommandClient when it is
		/// created, so changing it affects only clients created afterwards. Defaults to 60 seconds.
		/// </summary>
		public TimeSpan Timeout
		{
			get
			{
				lock (_lock)
				{
					return _timeout;
				}
			}
			set
			{
				lock (_lock)
				{
					_timeout = value;
				}
			}
		}

		/// <summary>
		/// Chunk-timing value handed to new clients at creation (default 1.5 seconds); clients that
		/// already exist keep the value they were given.
		/// </summary>
		public TimeSpan PreferredChunkTransferDuration
		{
			get
			{
				lock (_lock)
				{
					return _preferredChunkTransferDuration;
				}
			}
			set
			{
				lock (_lock)
				{
					_preferredChunkTransferDuration = value;
				}
			}
		}

		/// <summary>
		/// Starting chunk size given to new clients; the field default is 128 * 1024 = 131072.
		/// </summary>
		public int InitialChunkSize
		{
			get
			{
				lock (_lock)
				{
					return _initialChunkSize;
				}
			}
			set
			{
				lock (_lock)
				{
					_initialChunkSize = value;
				}
			}
		}

		/// <summary>
		/// Sampling interval given to new clients; defaults to 15.
		/// </summary>
		public int ChunkSizeSampleInterval
		{
			get
			{
				lock (_lock)
				{
					return _chunkSizeSampleInterval;
				}
			}
			set
			{
				lock (_lock)
				{
					_chunkSizeSampleInterval = value;
				}
			}
		}

		# endregion

		# region Configuration Methods

		/// <summary>
		/// Saves the settings and status of one channel if either is dirty. An unknown channel is
		/// logged and ignored. Most code paths that change a status call this afterwards so the
		/// change is kept on disk.
		/// </summary>
		public void CleanConfiguration(string channelId)
		{
			DeploymentConfiguration conf = FindConfiguration(channelId);
			if (conf == null)
			{
				Logging.Logger.Error("CleanConfiguration: configuration with name \"" + channelId + "\" does not exist. Ignoring.");
				return;
			}

			bool wasSettingsDirty, wasStatusDirty;
			WriteIfDirty(conf, out wasSettingsDirty, out wasStatusDirty);
		}
		
		/// <summary>
		/// The private members from here to FindCurrentConfiguration forward to the configuration
		/// manager. Throughout this class a null channel id is passed for the default (main)
		/// configuration, as FindConfiguration(null) shows.
		/// </summary>
		private DeploymentConfiguration FindConfiguration(string channelId)
		{
			return _configurationManager.FindConfiguration(channelId);
		}
		
		private IEnumerable<DeploymentConfiguration> AllConfigurations
		{
			get
			{
				return _configurationManager.AllConfigurations;
			}
		}

		private void AddConfiguration(DeploymentConfiguration conf)
		{
			_configurationManager.AddConfiguration(conf);
		}

		private IEnumerable<Subscription> MainSubscriptions
		{
			get
			{
				return _configurationManager.MainSubscriptions;
			}
		}

		private void SetConfigurations(IEnumerable<DeploymentConfiguration> allConfigs)
		{
			_configurationManager.SetConfigurations(allConfigs);
		}
		
		private DeploymentConfiguration FindOrCreateConfiguration(string channelId)
		{
			return _configurationManager.FindOrCreateConfiguration(channelId);
		}

		private Subscription FindSubscription(
			IEnumerable<Subscription> subscriptions,
			string channelId)
		{
			return DeploymentConfigurationManager.FindSubscription(subscriptions, channelId);
		}

		/// <summary>
		/// Looks up the committed configuration, as opposed to FindNewConfiguration, which searches
		/// the deployments retained in _newConfigurations that are not yet committed.
		/// </summary>
		private DeploymentConfiguration FindCurrentConfiguration(string channelId)
		{
			return _configurationManager.FindCurrentConfiguration(channelId);
		}

		/// <summary>
		/// Writes every dirty configuration. DeploymentConfigurationsChanged is raised only when
		/// notify is true and at least one configuration was dirty. StatusOrSettingsSaved is raised
		/// per channel by WriteIfDirty whether or not notify is set.
		/// </summary>
		public void CleanAllConfigurations(bool notify = false)
		{
			bool isAnyDirty = false;
			foreach (var conf in AllConfigurations)
			{
				bool wasSettingsDirty, wasStatusDirty;
				WriteIfDirty(conf, out wasSettingsDirty, out wasStatusDirty);
				if (wasSettingsDirty || wasStatusDirty)
				{
					isAnyDirty = true;
				}
			}

			if (notify && isAnyDirty)
			{
				OnDeploymentConfigurationsChanged();
			}
		}

		/// <summary>
		/// The dirty flags are read before writing, so the out values report the state before the
		/// save. Both write helpers catch their own exceptions and mark the object clean only after
		/// a successful write, so a failed write leaves it dirty and the next call tries again.
		/// StatusOrSettingsSaved is still raised after a failed write.
		/// </summary>
		private void WriteIfDirty(DeploymentConfiguration conf, out bool wasSettingsDirty, out bool wasStatusDirty)
		{
			wasSettingsDirty = conf.Settings.IsDirty();
			wasStatusDirty = conf.Status.IsDirty;

			if (wasSettingsDirty)
			{
				WriteSettingsToFile(conf);
			}

			if (wasStatusDirty)
			{
				WriteStatusToFile(conf);
			}

			if (wasSettingsDirty || wasStatusDirty)
			{
				OnStatusOrSettingsSaved(conf.ChannelId);
			}
		}

		/// <summary>
		/// Settings are written with a backup path, which RefreshDeploymentConfigurations also
		/// passes when reading them back. Clean runs only if ToFile returns without throwing.
		/// </summary>
		private void WriteSettingsToFile(DeploymentConfiguration conf)
		{
			try
			{
				var xs = new XmlSerializer<DeploymentSettings>();
				xs.ToFile(conf.Settings, Paths.DeploymentSettingsPath(conf.ChannelId), Paths.DeploymentSettingsBackupPath(conf.ChannelId));
				conf.Settings.Clean();
			}
			catch (Exception e)
			{
				Logging.Logger.Error("Failed to write settings file for configuration \"" + conf.ChannelId + "\".", e);
			}
		}

		/// <summary>
		/// Status is written without a backup file; MarkClean runs only after a successful write.
		/// </summary>
		private void WriteStatusToFile(DeploymentConfiguration conf)
		{
			try
			{
				var xs = new XmlSerializer<DeploymentStatus>();
				xs.ToFile(conf.Status, Paths.DeploymentStatusPath(conf.ChannelId));
				conf.Status.MarkClean();
			}
			catch (Exception e)
			{
				Logging.Logger.Error("Failed to write status file for configuration \"" + conf.ChannelId + "\".", e);
			}
		}

		public event EventHandler<ContentManager.Util.FieldEventArgs<string>> StatusOrSettingsSaved;

		private void OnStatusOrSettingsSaved(string channelId)
		{
			// Copying the delegate to a local first means an unsubscribe on another thread between
			// the null check and the call cannot turn the call into a null dereference.
			EventHandler<FieldEventArgs<string>> handler = StatusOrSettingsSaved;
			if (null != handler)
			{
				handler(this, FieldEventArgs.Create(channelId));
			}
		}

		public event EventHandler DeploymentConfigurationsChanged;

		private void OnDeploymentConfigurationsChanged()
		{
			EventHandler handler = DeploymentConfigurationsChanged;
			if (null != handler)
			{
				handler(this, EventArgs.Empty);
			}
		}

		# endregion

		# region Method: CreateDefaultDeploymentData

		/// <summary>
		/// Builds a minimal deployment for a channel that has no deployment yet: one 640x480
		/// template with one region covering all of it, showing a text item whose text is the
		/// channel id. Every piece uses a play-always recurrence, and the playlist belongs to a
		/// machine named after the local computer inside a new company.
		/// </summary>
		private static DeploymentData CreateDefaultDeploymentData(string channelId)
		{
			// Create simple text content area containing the channel ID.
			TextContent textContent = new TextContent()
			{
				Name						= "Channel ID Text",
				Text						= channelId,
				Duration					= TimeSpan.Zero,
				SuggestedRecurrence			= Recurrence.CreatePlayAlways(),
			};

			FormatTemplate template = new FormatTemplate()
			{
				Name					= "Basic Template",
				Size					= new Size(640, 480),
				SuggestedRecurrence		= Recurrence.CreatePlayAlways(),
			};

			// The region has the template's size at the origin, so it fills the whole template.
			// Its UniqueId becomes the template's SequenceRegionId below.
			FormatTemplateRegion templateRegion = new FormatTemplateRegion()
			{
				Name						= "Main",
				Size						= template.Size,
				Location					= new Point(0, 0),
			};
			template.AddRegion(templateRegion);
			template.SequenceRegionId		= templateRegion.UniqueId;

			ScheduledContent scheduledContent = new ScheduledContent()
			{
				Content						= textContent,
			};
			scheduledContent.AddRecurrence(Recurrence.CreatePlayAlways());

			ScheduledFormatTemplate scheduledTemplate = new ScheduledFormatTemplate()
			{
				Content				= template,
			};
			scheduledTemplate.AddRecurrence(Recurrence.CreatePlayAlways());
			// First() throws InvalidOperationException on an empty sequence, so this relies on
			// ScheduledContents already holding an entry once the recurrence has been added.
			scheduledTemplate.ScheduledContents.First().AddContent(scheduledContent);

			Playlist playlist = new Playlist();
			playlist.AddScheduledTemplate(scheduledTemplate);

			Machine machine = new Machine()
			{
				Name						= System.Environment.MachineName,
				ComputerName				= System.Environment.MachineName,
				Playlist					= playlist,
			};

			Company company = new Company();
			company.AddPlayer(machine);

			// The text content and the template are also listed as available, alongside the
			// company that holds the machine and playlist.
			DeploymentData data = new DeploymentData()
			{
				AvailableContent			= new[] { textContent },
				AvailableTemplates			= new[] { template },
				Company						= company,
			};

			return data;
		}

		# endregion

		/// <summary>
		/// Handles two cases. For an unknown channel it creates folders, writes a default
		/// deployment file and its lite copy, builds a configuration, forces both settings and
		/// status to be saved, and registers it. For a known channel it detects whether the
		/// channel's identity or connection changed, cancels a running remote download in that
		/// case, copies in the new settings, clears status timestamps, and saves.
		/// </summary>
		internal void UpdateOrCreateConfiguration(string channelId, DeploymentSettings newSettings)
		{
			DeploymentConfiguration conf = FindConfiguration(channelId);

			// If there's no configuration file, create one.
			if (conf == null)
			{
				// Create and write local deployment file.
				var data = CreateDefaultDeploymentData(channelId);
				// The channel folders must exist before FileInfo.Create can open the deployment
				// path.
				EnsureChannelDirectoriesExist(channelId);

				var xs = new XmlSerializer<DeploymentData>();
				var fileInfo = new FileInfo(Paths.DeploymentPath(channelId));
				// FileInfo.Create truncates an existing file, so any older deployment file at this
				// path is replaced.
				using (FileStream stream = fileInfo.Create())
				{
					// The company's serialization flags are set to BaseLevels before serializing,
					// as WriteNewDeploymentData also does.
					data.Company.SerializationFlags = SerializationFlags.BaseLevels;
					xs.ToStream(data, stream);
				}

				// Write lite deployment.
				DeploymentUtil.WriteDeploymentDataLite(Paths.DeploymentLitePath(channelId), data, fileInfo.FullName, xs);

				// Create configuration.
				conf = new DeploymentConfiguration(channelId, data, attributes: null, activationData: null);
				// A new configuration is not assumed to be dirty, so SetDirty and MarkDirty are
				// called to make WriteIfDirty write both files right away.
				conf.Settings.Assign(newSettings);
				conf.Settings.SetDirty();
				conf.Status.MarkDirty();

				bool wasSettingsDirty, wasStatusDirty;
				WriteIfDirty(conf, out wasSettingsDirty, out wasStatusDirty);

				// Enqueue configuration.
				AddConfiguration(conf);

				return;
			}

			// The channel counts as changed when the raw ids differ under
			// Paths.AreChannelIdsEqual, when IsRemote flips, or when the connection properties
			// differ. Both null counts as unchanged; a non-null new value must Match the old one.
			// Example: old properties non-null and new null gives true, because neither branch of
			// the inner test holds.
			bool channelChanged
				= !Paths.AreChannelIdsEqual(newSettings.IdRaw, conf.Settings.IdRaw)
				|| (newSettings.IsRemote != conf.Settings.IsRemote)
				|| (!(newSettings.ConnectionProperties == null && conf.Settings.ConnectionProperties == null || newSettings.ConnectionProperties != null && newSettings.ConnectionProperties.Matches(conf.Settings.ConnectionProperties)));

			// Cancel remote deployment because a new channel settings file was received, which may potentially affect the remote channel being checked.
			if (channelChanged && IsRemoteDeployBusy)
			{
				Logging.Logger.Warn("Deployment settings update caused cancellation of remote deployment check.");
				CancelRemoteDeploy();
			}

			// Assign new settings to original.
			conf.Settings.Assign(newSettings);

			// Destroy existing file hashes if needed.
			if (channelChanged)
			{
				// Timestamps recorded against the previous channel or connection are cleared, so
				// they are not reused with the new settings.
				conf.Status.ClearTimestamps();
			}

			// Write files.
			CleanConfiguration(channelId);
		}

		/// <summary>
		/// Runs at most one queued command per call, oldest first, and only when no deployment
		/// activity is in progress and the manager is not disposed. Many completion and error
		/// handlers call this, so the queue drains one command per finished operation. The command
		/// runs outside the lock because Execute receives this manager and can start new operations
		/// that take the lock.
		/// </summary>
		private void CheckPendingCommands()
		{
			DeploymentCommand command = null;
			
			lock (_lock)
			{
				if (IsCheckingDeployment || IsDisposed)
				{
					return;
				}

				if (_pendingCommands.Count > 0)
				{
					command = _pendingCommands[0];
					// The command is removed under the lock before it runs, so two concurrent
					// callers cannot both pick the same command.
					_pendingCommands.RemoveAt(0);
				}
			}

			if (command != null)
			{
				try
				{
					command.Execute(this);
				}
				catch (Exception e)
				{
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Error executing pending command " + command, e));
				}
			}
		}

		private void EnqueueCommand(DeploymentCommand command)
		{
			EnqueueCommand(command, false);
		}

		/// <summary>
		/// A CheckRemoteDeployCommand for the channel that is already downloading is dropped, with
		/// only a progress message, unless forceEnqueue is set. Other commands are compared with
		/// Equals against the queue, so duplicates are not added twice. If the queued duplicate is
		/// a non-forced check and the new one is forced, the queued one is upgraded in place.
		/// Progress is raised after the lock is released.
		/// </summary>
		private void EnqueueCommand(DeploymentCommand command, bool forceEnqueue)
		{
			DeploymentProgressEventArgs progressArgs = null;

			lock (_lock)
			{
				CheckRemoteDeployCommand checkCommand = command as CheckRemoteDeployCommand;

				if (!forceEnqueue && checkCommand != null && IsDownloadClientChecking(checkCommand.ChannelId))
				{
					string message;
					message = "Currently checking " + ForWhat(checkCommand.ChannelId);
					
					Logging.Logger.Info(message + ". Command ignored.");
					
					progressArgs = new DeploymentProgressEventArgs(message, checkCommand.ChannelId);
				}
				else
				{
					DeploymentCommand existingCommand = _pendingCommands.FirstOrDefault(
						x => x.Equals(command));

					if (existingCommand == null)
					{
						_pendingCommands.Add(command);
						Logging.Logger.Info("Queued request: " + command);
					}
					else
					{
						// See if a non-forced check command can be upgraded to a forced one:
						CheckRemoteDeployCommand existingCheck = existingCommand as CheckRemoteDeployCommand;
						// Example: a queued check for channel A with Force false, followed by a
						// request for A with Force true, sets Force on the queued entry instead of
						// adding a second one.
						if (existingCheck != null && checkCommand != null && !existingCheck.Force && checkCommand.Force)
						{
							existingCheck.Force = true;
							Logging.Logger.Info(command + " already in queue. Upgraded to refresh.");
						}
					}

					if (checkCommand != null)
					{
						progressArgs = new DeploymentProgressEventArgs("Queued request: " + command, checkCommand.ChannelId);
					}
				}
			}

			if (progressArgs != null)
			{
				_statusManager.RaiseProgress(progressArgs);
			}
		}

		/// <summary>
		/// Periodic entry point. A main deployment check takes precedence, and subscription checks
		/// are considered only in a round where the main check was not started. The command check
		/// runs independently, then uploads are considered, and finally one queued command may run.
		/// </summary>
		public void Check(
			DeviceSettings deviceSettings,
			DeviceStatus deviceStatus,
			PlayerProfileManager profileManager,
			bool isConfiguredForCloudDeployments)
		{
			// One timestamp is used for every decision in this round, so all the interval
			// comparisons agree with each other.
			DateTime utcNow = DateTime.UtcNow;

			if (!IsCheckingDeployment)
			{
				if (! StartMainDeploymentCheckIfNeeded(utcNow, isConfiguredForCloudDeployments))
				{
					StartSubscriptionsDeploymentCheckIfNeeded(utcNow);
				}
			}
			
			if (!IsCheckingCommands)
			{
				StartCommandCheckIfNeeded(utcNow, isConfiguredForCloudDeployments);
			}

			StartStatusOrPlaylogUploadIfNeeded(utcNow, deviceSettings, deviceStatus, profileManager, isConfiguredForCloudDeployments);
			CheckPendingCommands();
		}

		# region Main Deployment Related Methods

		/// <summary>
		/// Considered only when a default configuration exists, is remote, and the device is not
		/// configured for cloud deployments. A pending retry bypasses the staleness, timeout and
		/// schedule tests in NeedDeploymentCheck. The return value reports that a start was
		/// requested, even if StartDeploymentCheck then declines it.
		/// </summary>
		private bool StartMainDeploymentCheckIfNeeded(DateTime utcNow, bool isConfiguredForCloudDeployments)
		{
			DeploymentConfiguration defaultProfileConf = FindConfiguration(null);
			bool needDeploymentCheck = false;
			bool deploymentRetryCheck = false;

			if (defaultProfileConf != null && defaultProfileConf.Settings.IsRemote && !isConfiguredForCloudDeployments)
			{
				deploymentRetryCheck = IsDeploymentCheckRetryNeeded(null, utcNow);
				needDeploymentCheck = deploymentRetryCheck || NeedDeploymentCheck(null, utcNow);
			}
			if (needDeploymentCheck)
			{
				if (Logging.IsDebugEnabled)
				{
					Logging.Logger.Debug("Need to check main deployment.");
				}
				StartDeploymentCheck(null, deploymentRetryCheck);
			}
			return needDeploymentCheck;
		}

		/// <summary>
		/// Applies the same default-configuration, remote and cloud conditions as the main
		/// deployment check, and then asks NeedCheckForCommands whether the command poll is due.
		/// </summary>
		private bool StartCommandCheckIfNeeded(DateTime utcNow, bool isConfiguredForCloudDeployments)
		{
			DeploymentConfiguration defaultProfileConf = FindConfiguration(null);
			if (defaultProfileConf != null && defaultProfileConf.Settings.IsRemote && !isConfiguredForCloudDeployments)
			{
				if (NeedCheckForCommands(utcNow))
				{
					if (Logging.IsDebugEnabled)
					{
						Logging.Logger.Debug("Need to check main deployment for commands.");
					}
					StartCommandCheck();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Starts at most one subscription check per call: the first subscription whose check is
		/// due. Later subscriptions are picked up in later rounds once the download client is free.
		/// A failure to start is logged and reported for that subscription's id.
		/// </summary>
		private bool StartSubscriptionsDeploymentCheckIfNeeded(DateTime utcNow)
		{
			var subscriptions = MainSubscriptions;
			if (subscriptions == null)
			{
				return false;
			}

			Subscription sub = subscriptions.FirstOrDefault(
				sub => NeedDeploymentCheck(sub.DeploymentId, utcNow)
			);

			if (sub != null)
			{
				if (Logging.IsDebugEnabled)
				{
					Logging.Logger.Debug("Subscription " + sub + " needs to be checked.");
				}

				try
				{
					StartDeploymentCheck(sub.DeploymentId, false);
					return true;
				}
				catch (Exception e)
				{
					Logging.Logger.Error("Error starting deployment check.", e);
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Error starting deployment check.", e, sub.DeploymentId));
				}
			}

			return false;
		}
		
		# endregion

		# region Upload Methods

		/// <summary>
		/// Runs only for a remote default configuration when neither UseZalvatroServices nor cloud
		/// deployments are enabled. A due status or screenshot upload wins the round; play logs are
		/// considered only when no status items were chosen.
		/// </summary>
		private void StartStatusOrPlaylogUploadIfNeeded(DateTime utcNow, DeviceSettings deviceSettings, DeviceStatus deviceStatus, PlayerProfileManager profileManager, bool isConfiguredForCloudDeployments)
		{
			var statusContainer = new StatusContainer(deviceSettings, deviceStatus, profileManager, _configurationManager);
			DeploymentConfiguration defaultProfileConf = statusContainer.DeploymentConfigurationForProfile(null);
			if (defaultProfileConf == null)
			{
				Logging.Logger.Error("Check: Channel configuration for default profile not found.");
				return;
			}

			if (defaultProfileConf.Settings.IsRemote && !deviceSettings.UseZalvatroServices && !isConfiguredForCloudDeployments)
			{
				StatusDataItems? itemsToUpload = CheckStatusOrScreenshotUpdated(utcNow, deviceStatus.StatusUploadTime, defaultProfileConf, statusContainer);
				if (itemsToUpload != null)
				{
					StartStatusUploadCheck(
						dtUtc: utcNow,
						lastStatusUploadTimeUtc: deviceStatus.StatusUploadTime,
						itemsToUpload: (StatusDataItems)itemsToUpload,
						statusContainer: statusContainer,
						deploymentConf: defaultProfileConf
					);
					return;
				}
				else
				{
					if (defaultProfileConf.Settings.IsLogUploadEnabled && !IsPlayLogUploadInTimeout(utcNow))
					{
						TimeSpan logUploadInterval = defaultProfileConf.Settings.PollingInterval;
						// Play logs use the deployment PollingInterval, and zero or a negative
						// value disables them. Example: interval 5 minutes, last play-log upload
						// 10:00, now 10:06; the 6 minutes elapsed exceed 5, so an upload starts.
						if (logUploadInterval > TimeSpan.Zero && utcNow - deviceStatus.PlayLogUploadTime > logUploadInterval)
						{
							StartPlayLogUploadCheck(
								dtUtc: utcNow,
								lastUploadTimeUtc: deviceStatus.PlayLogUploadTime,
								deploymentConf: defaultProfileConf
							);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when nothing should be uploaded. Nothing is chosen during the one-minute
		/// timeout after a failed status upload, or when StatusPollingInterval is not positive, or
		/// when that interval has not yet passed. Within a due interval, the screenshot is included
		/// only if it is enabled and its file was written after the last upload; status is included
		/// only if enabled and the container reports a change since then.
		/// </summary>
		private StatusDataItems? CheckStatusOrScreenshotUpdated(DateTime utcNow, DateTime utcLastStatusUploadTime, DeploymentConfiguration defaultProfileConf, StatusContainer statusContainer)
		{
			StatusDataItems? itemsToUpload = null;
			if (!IsStatusUploadInTimeout(utcNow))
			{
				TimeSpan statusInterval = defaultProfileConf.Settings.StatusPollingInterval;
				if (statusInterval > TimeSpan.Zero && utcNow - utcLastStatusUploadTime > statusInterval)
				{
					var screenshotFile = Path.Combine(Paths.LocalContentPlayerServiceLogPath, "screenshot.png");
					if (defaultProfileConf.Settings.IsScreenshotUploadEnabled && File.Exists(screenshotFile) && 
						File.GetLastWriteTimeUtc(screenshotFile) > utcLastStatusUploadTime)
					{
						itemsToUpload = StatusDataItems.Screenshot;
					}

					if (defaultProfileConf.Settings.IsStatusUploadEnabled && statusContainer.StatusUpdatedSince(utcLastStatusUploadTime, null))
					{
						// The nullable flags cannot be combined while null, so the first item is
						// assigned and a second is OR-ed in. Example: screenshot and status both
						// qualify, giving Screenshot | Status.
						itemsToUpload = itemsToUpload == null ? StatusDataItems.Status : itemsToUpload | StatusDataItems.Status;
					}
				}
			}

			return itemsToUpload;
		}

		# endregion

		# region Step: Check pre-conditions (if needed)

		/// <summary>
		/// A check is needed only for a stale deployment. Missing settings force a check. A
		/// high-priority channel ignores both the one-minute failure timeout and the polling
		/// schedule. Any other channel must be outside the timeout and inside its schedule window.
		/// </summary>
		private bool NeedDeploymentCheck(string channelId, DateTime dtUtc)
		{
			if (!IsDeploymentStale(channelId, dtUtc))
			{
				return false;
			}

			DeploymentSettings settings = SettingsFor(channelId);
			if (settings == null)
			{
				return true;
			}

			if (settings.IsHighPriority)
			{
				return true;
			}

			bool needCheckForTimeout = IsDeploymentInTimeout(channelId, dtUtc);
			return !needCheckForTimeout && IsDeploymentInWindow(channelId, dtUtc);
		}

		/// <summary>
		/// A retry requires retries to be configured; the last error to be newer than the last
		/// successful check time and newer than service start; CheckRetryInterval to have passed
		/// since that error; and the retry counter to be at most CheckRetryCount. Example: interval
		/// 30 s, error at 10:00:00, now 10:00:31, counter 2, CheckRetryCount 3 gives a retry.
		/// HandleDeploymentCheckError increments the counter, and CheckDeployment and
		/// CompleteRemoteClientTransaction reset it.
		/// </summary>
		private bool IsDeploymentCheckRetryNeeded(string channelId, DateTime dtUtc)
		{
			bool retryNeeded = false;

			DeploymentConfiguration conf = _configurationManager.FindConfiguration(channelId);
			if (conf == null)
			{
				return retryNeeded;
			}

			DeploymentSettings settings = conf.Settings;
			DeploymentStatus status = conf.Status;

			if (settings.CheckRetryConfigured
				&& status.RemoteDeploymentLastErrorTime > status.RemoteDeploymentLastCheckTime
				&& status.RemoteDeploymentLastErrorTime > _serviceStartUtcTime
				&& dtUtc - status.RemoteDeploymentLastErrorTime > settings.CheckRetryInterval
				&& status.DeploymentCheckRetryCount <= settings.CheckRetryCount)
			{
				Logging.Logger.Debug($"Retrying deployment check: attempt {status.DeploymentCheckRetryCount} of {settings.CheckRetryCount}.");
				retryNeeded = true;
			}

			return retryNeeded;
		}
		
		/// <summary>
		/// An unknown channel counts as stale, so StartDeploymentCheck can create its configuration
		/// through FindOrCreateConfiguration. A polling interval of zero or less turns polling off.
		/// Example: interval 10 minutes, last check 09:00, now 09:11 gives stale.
		/// </summary>
		private bool IsDeploymentStale(string channelId, DateTime dtUtc)
		{
			DeploymentConfiguration conf = _configurationManager.FindConfiguration(channelId);
			if (conf == null)
			{
				return true;
			}

			DeploymentSettings settings = conf.Settings;
			TimeSpan pollInterval = settings.PollingInterval;
			if (pollInterval <= TimeSpan.Zero)
			{
				return false;
			}

			DeploymentStatus status = StatusFor(channelId);
			return status == null || (dtUtc - status.RemoteDeploymentLastCheckTime > pollInterval);
		}

		/// <summary>
		/// Missing status is logged and reported as not in timeout, so it does not block a check by
		/// itself.
		/// </summary>
		private bool IsDeploymentInTimeout(string channelId, DateTime dtUtc)
		{
			DeploymentStatus status = StatusFor(channelId);
			if (status == null)
			{
				Logging.Logger.Error("IsDeploymentInTimeout: configuration " + ForWhat(channelId) + " not found.");
				return false;
			}

			return IsInTimeout(status.RemoteDeploymentLastErrorTime, dtUtc);
		}

		/// <summary>
		/// A null or empty schedule means the check may run at any time. Otherwise the UTC time is
		/// converted to local time before matching the recurrences.
		/// </summary>
		private bool IsDeploymentInWindow(string channelId, DateTime dtUtc)
		{
			DeploymentSettings settings = SettingsFor(channelId);
			if (settings == null)
			{
				Logging.Logger.Error("IsDeploymenInWindow: No configuration found for channelId \"" + channelId + "\".");
				return false;
			}

			Recurrence[] schedule = settings.PollingSchedule;
			return schedule == null || schedule.Length == 0 || Recurrence.ScheduleOccursOn(schedule, dtUtc.ToLocalTime());
		}

		/// <summary>
		/// Mirrors NeedDeploymentCheck for the command poll of the default configuration, without a
		/// high-priority bypass.
		/// </summary>
		private bool NeedCheckForCommands(DateTime dtUtc)
		{
			if (!IsCommandCheckStale(dtUtc))
			{
				return false;
			}

			DeploymentSettings settings = SettingsFor(null);
			if (settings == null)
			{
				return true;
			}

			bool needCheckForTimeout = IsCommandCheckInTimeout(dtUtc);
			return !needCheckForTimeout && IsCommandCheckInWindow(dtUtc);
		}
		
		/// <summary>
		/// Commands are polled separately only when command polling is enabled with a positive
		/// interval. Otherwise this returns false, and StartDeploymentCheck requests commands
		/// together with the deployment instead.
		/// </summary>
		private bool IsCommandCheckStale(DateTime dtUtc)
		{
			DeploymentConfiguration conf = FindConfiguration(null);
			if (conf == null)
			{
				return false;
			}
			DeploymentSettings settings = conf.Settings;
			
			if (!IsSeparateCommandPollingEnabled(settings))
			{
				return false;
			}
			
			DeploymentStatus status = conf.Status;
			return status == null || (dtUtc - status.RemoteCommandsLastCheckTime > conf.Settings.CommandPollingInterval); 
		}

		private bool IsSeparateCommandPollingEnabled(DeploymentSettings settings)
		{
			return settings.IsCommandPollingEnabled && settings.CommandPollingInterval > TimeSpan.Zero;
		}
		
		/// <summary>
		/// The deployment PollingSchedule restricts command checks only when
		/// WantUsePollingScheduleForCommands is set; otherwise commands may be checked at any time.
		/// </summary>
		private bool IsCommandCheckInWindow(DateTime dtUtc)
		{
			DeploymentSettings settings = SettingsFor(null);
			if (settings == null)
			{
				Logging.Logger.Error("IsCommandCheckInWindow: No configuration found for main deployment.");
				return false;
			}

			var schedule = settings.PollingSchedule;
			return !settings.WantUsePollingScheduleForCommands || schedule == null || schedule.Length == 0 || Recurrence.ScheduleOccursOn(schedule, dtUtc.ToLocalTime());
		}
		
		private bool IsCommandCheckInTimeout(DateTime dtUtc)
		{
			DeploymentStatus status = StatusFor(null);
			if (status == null)
			{
				Logging.Logger.Error("IsCommandCheckInTimeout: No configuration found for main deployment.");
				return false;
			}

			return IsInTimeout(status.RemoteCommandsLastErrorTime, dtUtc);
		}

		# endregion

		# region Step: AggregateLocalDeployments

		/// <summary>
		/// Commits staged files and reloads every configuration from disk. It is refused while busy
		/// for any reason except an active remote download. The refreshing flag, set under the
		/// lock, makes IsCheckingDeployment report busy until the finally block clears it, so
		/// pending commands and new checks wait. Per-channel failures are logged and that channel
		/// is skipped, so one bad channel does not stop the others.
		/// </summary>
		public void RefreshDeploymentConfigurations()
		{
			lock (_lock)
			{
				BusyReason busyReason;
				string reasonText;
				if (IsCheckingDeploymentWithReason(out busyReason, out reasonText) && busyReason != BusyReason.DownloadingRemoteDeployment)
				{
					// This method should NOT be called if an active remote deployment is in progress, because we could be calling this method from
					// within a callback of the client, which can deadlock the service when we check the client UserData below if the client gets disposed.
					Logging.Logger.Warn("A deployment refresh was requested, but the deployment manager is busy. Reason: " + reasonText);
					return;
				}

				_isRefreshingDeploymentConfigs = true;
			}

			try
			{
				var attributeSerializer = new XmlSerializer<DeploymentAttributes>();
				var dataSerializer = new XmlSerializer<DeploymentData>();
				var settingsSerializer = new XmlSerializer<DeploymentSettings>();
				var statusSerializer = new XmlSerializer<DeploymentStatus>();

				// Copy NewDeployment.xml (if it exists) to Deployment.xml in corresponding folder.
				var channelIds = Directory.GetDirectories(Paths.LocalDeploymentManagerChannelRoot).Select(dir => Path.GetFileName(dir));
				foreach (string channelId in channelIds)
				{
					// Channels the immediate download manager is still working on are left staged,
					// to be committed on a later refresh.
					if (_immediateDownloadManager.IsChannelBusy(channelId))
					{
						Logging.Logger.WarnFormat("Channel \"{0}\" is busy and cannot be committed.", channelId);
						continue;
					}

					try
					{
						// The committer moves the staged files that the Write helpers at the end
						// of this class placed in the channel's deployment-manager folder into the
						// channel's live locations, using the same New...Path names.
						var committer = new DeploymentCommitter(channelId, Paths.LocalDeploymentManagerContentPath(channelId), _statusManager)
						{
							SourceCacheDirectory = Paths.LocalDeploymentManagerCachePath(channelId),
							SourceAttributesPath = NewAttributesPath(channelId),
							SourceDeploymentPath = NewDeploymentDataPath(channelId),
							SourceManifestPath = NewManifestPath(channelId),
							SourceActivationPath = NewDynamicActivationPath(channelId),
							SourceSettingsPath = NewDeploymentSettingsPath(channelId),
							SourceStatusPath = NewDeploymentStatusPath(channelId),
							SourceCloudManifestPath = NewCloudManifestPath(channelId),
						};
						committer.Execute(attributeSerializer, dataSerializer, settingsSerializer, statusSerializer);

						// Remove the deployment-manager folder if it is left empty.
						var deploymentManagerPath = Paths.LocalDeploymentManagerPath(channelId);
						// An empty deployment-manager folder is deleted; if the delete fails, it
						// is logged and the refresh continues.
						if (Directory.Exists(deploymentManagerPath) && IO.IsDirectoryEmpty(deploymentManagerPath))
						{
							try
							{
								Directory.Delete(deploymentManagerPath);
							}
							catch (Exception e)
							{
								Logging.Logger.Error("Error deleting empty DeploymentManager folder \"" + deploymentManagerPath + "\".", e);
							}
						}
					}
					catch (Exception e)
					{
						Logging.Logger.Error("Error committing new channel deployment files for channel ID \"" + channelId + "\".", e);
					}
				}

				// Commit push deployment files.
				var pushCommitter = new DeploymentCommitter(null, Paths.LocalPushDeploymentContentPath, _statusManager)
				{
					SourceAttributesPath = Paths.PushDeploymentNewAttributesPath,
					SourceDeploymentPath = Paths.PushDeploymentNewDeploymentPath,
					// No need for local manifest, settings, or status
					// No need to record content manifest because no remote client is being used.
				};
				// Push deployments are committed with a null channel id and only attributes and
				// deployment sources, so no manifest, settings, status or activation files are
				// involved.
				pushCommitter.Execute(attributeSerializer, dataSerializer, settingsSerializer, statusSerializer);
				if (pushCommitter.DidCommitData)
				{
					// NOTE: This does not commit the deployment time for the main deployment!
					// It is written to the master NewDeployment.xml to be used elsewhere, and to
					// Deployment.xml once the update completes in the callback. This achieves the 
					// desired behavior of not committing the deployment if it fails.
					DeploymentStatus mainStatus = StatusFor(null);
					if (mainStatus != null)
					{
						// Setting the main DeploymentTime to MinValue means the main deployment is
						// not recorded as current after a push commit.
						mainStatus.DeploymentTime = DateTime.MinValue;
					}
				}

				lock (_lock)
				{
					// Retained new configurations are dropped here. Until
					// RetainNewDeploymentInternal adds entries again, FindNewConfiguration returns
					// null and lookups fall back to the loaded configurations.
					_newConfigurations.Clear();
				}

				// Load disk files into memory.
				var loadedConfigs = new List<DeploymentConfiguration>();
				foreach (var channelId in DeploymentUtil.AllChannelIds)
				{
					try
					{
						//
						// Has configuration already been loaded from local file?
						//
						DeploymentConfiguration loadedConfig = FindConfiguration(channelId);

						//
						// Load settings and status to determine whether a remote deployment should be started.
						//
						DeploymentSettings settings;
						DeploymentStatus status;
						// A channel not yet in memory reads its settings and status from disk. A
						// missing file yields a fresh object marked dirty, so
						// CleanAllConfigurations at the end writes it out. A channel already in
						// memory reuses its objects, which keeps unsaved changes.
						if (loadedConfig == null)
						{
							settings = settingsSerializer.FromFile(Paths.DeploymentSettingsPath(channelId), Paths.DeploymentSettingsBackupPath(channelId));
							if (settings == null)
							{
								settings = new DeploymentSettings();
								settings.SetDirty();
							}
							else
							{
								settings.Clean();
							}

							status = statusSerializer.FromFile(Paths.DeploymentStatusPath(channelId));
							if (status == null)
							{
								status = new DeploymentStatus();
								status.MarkDirty();
							}
							else
							{
								status.MarkClean();
							}
						}
						else
						{
							settings = loadedConfig.Settings;
							status = loadedConfig.Status;
						}

						//
						// See if any new configurations exist.
						//
						DeploymentData data = DeploymentUtil.DeploymentDataLiteFromFile(Paths.DeploymentPath(channelId), Paths.DeploymentLitePath(channelId), dataSerializer);
						// Without a readable deployment file the channel is left out of
						// loadedConfigs, so SetConfigurations below does not include it.
						if (data == null)
						{
							Logging.Logger.Warn($"DeploymentManager: deployment file could not be loaded for " + ForWhat(channelId) + ". Ignoring.");
							status.DeploymentTime = DateTime.MinValue;
							continue;
						}

						//
						// Read the attributes file, if it exists, to potentially use in the status string.
						//
						string path = Paths.AttributesPath(channelId);
						DeploymentAttributes attributes = null;
						if (File.Exists(path))
						{
							try
							{
								attributes = DeploymentUtil.DeploymentAttributesFromFile(path, attributeSerializer);
							}
							catch (Exception e)
							{
								_statusManager.RaiseError(new DeploymentErrorEventArgs("Error deserializing deployment attributes.", e, channelId));
							}
						}

						// With no readable attributes, AttributesTime is reset, so the next
						// CheckDeploymentData call in DownloadClient_Ready passes MinValue for
						// attributes.
						if (attributes == null)
						{
							status.AttributesTime = DateTime.MinValue;
						}

						//
						// Read dynamic activation file.
						//
						var dynActivationPath = Paths.DynamicActivationPath(channelId);
						DynamicActivationData dynActivation = null;
						if (File.Exists(dynActivationPath))
						{
							try
							{
								dynActivation = DeploymentUtil.DynamicActivationDataFromFile(dynActivationPath);
							}
							catch (Exception e)
							{
								// Activation read errors go through the virtual
								// RaiseDynamicActivationError, which a subclass can override,
								// rather than straight to the status manager.
								RaiseDynamicActivationError(new DeploymentErrorEventArgs("Error deserializing dynamic activation data.", e, channelId));
							}
						}

						//
						// Integrate everything into the configuration object.
						//
						var loadedConfiguration = new DeploymentConfiguration(channelId, data, attributes, dynActivation);
						// AssignAndInheritDirty carries the dirty flags over, so settings or
						// status created above still get saved by CleanAllConfigurations.
						loadedConfiguration.Settings.AssignAndInheritDirty(settings);
						loadedConfiguration.Status.AssignAndInheritDirty(status);

						//
						// Add loaded configuration to list.
						//
						loadedConfigs.Add(loadedConfiguration);
					}
					catch (Exception e)
					{
						Logging.Logger.Error("Error processing deployment " + ForWhat(channelId) + ".", e);
					}
				}

				//
				// Set new configurations.
				//
				SetConfigurations(loadedConfigs);

				//
				// Write changes, if needed.
				//
				CleanAllConfigurations(notify: false);
			}
			finally
			{
				lock (_lock)
				{
					_isRefreshingDeploymentConfigs = false;
				}
			}
		}

		/// <summary>
		/// Deletes every subdirectory, recursively, and then every top-level file in the channel's
		/// content cache, leaving the cache folder itself in place. Each failed delete is logged as
		/// a warning and skipped. A missing cache folder is a no-op.
		/// </summary>
		internal static void PurgeCache(string channelId)
		{
			var dir = new DirectoryInfo(Paths.LocalContentCachePath(channelId));

			if (dir.Exists)
			{
				foreach (var sub in dir.GetDirectories())
				{
					try
					{
						sub.Delete(recursive: true);
					}
					catch (Exception e)
					{
						Logging.Logger.Warn("PurgeCache: Error while attempting to delete \"" + sub.FullName + "\".", e);
					}
				}

				foreach (var file in dir.GetFiles())
				{
					try
					{
						file.Delete();
					}
					catch (Exception e)
					{
						Logging.Logger.Warn("PurgeCache: Error while attempting to delete \"" + file.FullName + "\".", e);
					}
				}
			}
		}

		/// <summary>
		/// Why the manager is busy, in the priority order that IsCheckingDeploymentWithReason tests
		/// them.
		/// </summary>
		enum BusyReason
		{
			NotBusy,
			DownloadingRemoteDeployment,
			CopyingToDisk,
			CommittingLocalDeployments,
		}

		/// <summary>
		/// Reports only the first matching reason: download client, then deploy-to-disk client,
		/// then refresh. Unlike IsCheckingDeployment, it does not consider the immediate download
		/// manager.
		/// </summary>
		private bool IsCheckingDeploymentWithReason(out BusyReason busyReason, out string reasonText)
		{
			reasonText = null;
			busyReason = BusyReason.NotBusy;

			lock (_lock)
			{
				if (_downloadClient != null)
				{
					reasonText = "Deployment downloading for " + ClientChannelId(_downloadClient);
					busyReason = BusyReason.DownloadingRemoteDeployment;
				}
				else if (_deployToDiskClient != null)
				{
					reasonText = "Copying deploy-to-disk data";
					busyReason = BusyReason.CopyingToDisk;
				}
				else if (_isRefreshingDeploymentConfigs)
				{
					reasonText = "Committing local deployments";
					busyReason = BusyReason.CommittingLocalDeployments;
				}
			}

			return busyReason != BusyReason.NotBusy;
		}
		
		/// <summary>
		/// True while a remote download, a deploy-to-disk copy, a configuration refresh or an
		/// immediate download is in progress. New deployment checks and queued commands wait while
		/// it is true.
		/// </summary>
		public bool IsCheckingDeployment
		{
			get
			{
				lock (_lock)
				{
					return IsRemoteDeployBusy || _deployToDiskClient != null || _isRefreshingDeploymentConfigs || _immediateDownloadManager.IsBusy;
				}
			}
		}

		public bool IsRemoteDeployBusy
		{
			get
			{
				lock (_lock)
				{
					return _downloadClient != null;
				}
			}
		}

		/// <summary>
		/// The command client is tracked separately, so a command check can run while a deployment
		/// check is in progress.
		/// </summary>
		private bool IsCheckingCommands
		{
			get
			{
				lock (_lock)
				{
					return _remoteCommandClient != null;
				}
			}
		}

		/// <summary>
		/// Compares channel ids with Paths.AreChannelIdsEqual, so differently written forms of the
		/// same id still match.
		/// </summary>
		private bool IsDownloadClientChecking(string channelId)
		{
			lock (_lock)
			{
				return _downloadClient != null && Paths.AreChannelIdsEqual(channelId, ClientChannelId(_downloadClient));
			}
		}
		
		public void CheckDeployment(string channelId, bool force)
		{
			CheckDeployment(channelId, force, false);
		}

		/// <summary>
		/// When busy, the request is queued as a CheckRemoteDeployCommand. Otherwise force clears
		/// the status timestamps, the retry counter is reset, the status is saved, the check starts
		/// marked as invoked from a command, and one queued command may then run.
		/// </summary>
		public void CheckDeployment(string channelId, bool force, bool forceEnqueue)
		{
			if (IsCheckingDeployment)
			{
				EnqueueCommand(new CheckRemoteDeployCommand(channelId, force), forceEnqueue);
				return;
			}

			var shouldClearTimestamps = force;
			var status = StatusFor(channelId);

			if (shouldClearTimestamps && status != null)
			{
				status.ClearTimestamps();
			}

			if (status != null)
			{
				status.DeploymentCheckRetryCount = 0;
			}

			CleanConfiguration(channelId);
			StartDeploymentCheck(channelId, true);
			CheckPendingCommands();
		}

		/// <summary>
		/// All setup happens under _lock, so client event handlers, which also lock, cannot run
		/// their bodies until setup is finished. For a channel other than the default, polling
		/// interval, priority and connection properties are refreshed from its main subscription,
		/// and the request is dropped if that subscription is missing. Setup failures dispose the
		/// client and report a check error.
		/// </summary>
		private void StartDeploymentCheck(string channelId, bool invokedFromCommand)
		{
			lock (_lock)
			{
				if (IsCheckingDeployment)
				{
					Logging.Logger.Error("StartDeploymentCheck: IsCheckingDeployment was true. Ignoring request.");
					return;
				}

				DeploymentConfiguration profileConf = FindOrCreateConfiguration(channelId);

				//
				// Update any settings that may have changed remotely.
				//
				if (!Paths.IsDefaultChannel(channelId))
				{
					var subscription = FindSubscription(MainSubscriptions, channelId);
					if (subscription == null)
					{
						Logging.Logger.Error("StartDeploymentCheck: Subscription \"" + channelId + "\" not found. Ignoring request.");
						return;
					}
					// The subscription's PollingInterval is in seconds; for example 300 becomes a
					// five-minute TimeSpan.
					profileConf.Settings.PollingInterval = TimeSpan.FromSeconds(subscription.PollingInterval);
					profileConf.Settings.IsHighPriority = subscription.IsHighPriority;
					// The properties are cloned so later changes to the subscription object do not
					// alter the stored settings.
					profileConf.Settings.ConnectionProperties = subscription.ConnectionProperties == null ? null : (SftpConnectionProperties)subscription.ConnectionProperties.Clone();
				}

				// Always ensure directories exist, in case push deployment happens.
				EnsureChannelDirectoriesExist(channelId);

				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerRoot);
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerChannelRoot);
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerPath(channelId));
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerContentPath(channelId));
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerCachePath(channelId));

				// Commands are requested together with the deployment only when separate command
				// polling is off; otherwise StartCommandCheck fetches them on their own interval.
				try
				{
					// NOTE: If this client logic changes, also review the ZALVATRO.ContentPlayerTasks.ServiceCommandLine.CommandLineRunner 
					// because some of this logic is repeated there.
					_downloadClient = new RemoteDeployClient(_layerFactory)
					{
						CheckEntity = IsSeparateCommandPollingEnabled(profileConf.Settings) ? (RemoteDeployClient.Entity.Deployment | RemoteDeployClient.Entity.Attributes) : RemoteDeployClient.Entity.Commands | (RemoteDeployClient.Entity.Deployment | RemoteDeployClient.Entity.Attributes),
						UserData = new DownloadClientUserData(channelId, invokedFromCommand: invokedFromCommand),
					};
					InitializeRemoteDeployClient(_downloadClient);


					SftpConnectionProperties connectionProperties = profileConf.Settings.ConnectionProperties;
					if (connectionProperties != null)
					{
						_downloadClient.ConnectionProperties = (SftpConnectionProperties)connectionProperties.Clone();

						// Handlers are attached before Connect, so events raised during or right
						// after connecting reach this manager.
						_downloadClient.FatalError                  += DownloadClient_FatalError;
						_downloadClient.Ready                        += DownloadClient_Ready;
						_downloadClient.DeploymentChecked            += DownloadClient_DeploymentChecked;
						_downloadClient.ConnectionClosed             += DownloadClient_ConnectionClosed;
						_downloadClient.ContentFileDownloadProgress  += DownloadClient_ContentFileDownloadProgress;
						_downloadClient.ContentFileDownloadComplete  += DownloadClient_ContentFileDownloadComplete;
						
						_downloadClient.Connect();
					}
					else
					{
						// Without connection properties nothing is contacted; completing right
						// away uses local configuration data, and may still fetch dynamic
						// activation.
						CompleteRemoteClientDeploymentDownload(_downloadClient);
					}
				}
				catch (Exception e)
				{
					Logging.Logger.Error("Error checking " + ForWhat(channelId) + ".", e);
					DisposeDownloadClient();
					HandleDeploymentCheckError(new DeploymentErrorEventArgs("Error: " + e.Message, e, channelId), invokedFromCommand);
				}
			}
		}

		/// <summary>
		/// Sets up the separate command poll for the default configuration under the lock. Missing
		/// connection properties return after logging, without setting an error time, so the next
		/// due round tries again. The client gets the same timeout and chunk settings as the
		/// deployment clients.
		/// </summary>
		private void StartCommandCheck()
		{
			lock (_lock)
			{
				if (IsCheckingCommands)
				{
					Logging.Logger.Error("StartDeploymentCheck: IsCheckingCommands was true. Ignoring request.");
					return;
				}

				// Ensure directories exist for push deploy.
				EnsureChannelDirectoriesExist(null);
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerRoot);
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerChannelRoot);
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerPath(null));
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerContentPath(null));
				IO.EnsureDirectoryExists(Paths.LocalDeploymentManagerCachePath(null));

				try
				{
					DeploymentConfiguration profileConf = FindOrCreateConfiguration(null);

					//
					// Start download if there are connection properties.
					//
					SftpConnectionProperties connectionProperties = profileConf.Settings.ConnectionProperties;
					if (connectionProperties == null)
					{
						Logging.Logger.Error("ServiceDeploymentManager: can't start command check, because connection properties are null.");
						return;
					}
					_remoteCommandClient = new RemoteCommandClient(connectionProperties, profileConf.Settings.IdExpanded, _downloadService.DownloadContext.LayerFactory)
					{
						Timeout = Timeout,
						PreferredChunkTransferDuration = PreferredChunkTransferDuration,
						InitialChunkSize = InitialChunkSize,
						ChunkSizeSampleInterval = ChunkSizeSampleInterval,
					};

					_remoteCommandClient.Canceled += RemoteCommandClient_Canceled;
					_remoteCommandClient.Completed += RemoteCommandClient_Completed;
					_remoteCommandClient.Error += RemoteCommandClient_Error;
					_remoteCommandClient.Progress += RemoteCommandClient_Progress;

					_remoteCommandClient.Start();
				}
				catch (Exception e)
				{
					Logging.Logger.Error("Error initializing client to check commands.", e);
					DisposeRemoteCommandClient();
					HandleCommandCheckError(new DeploymentErrorEventArgs("Error: " + e.Message, e, null));
				}
			}
		}

		/// <summary>
		/// The field is cleared only if it still points at this sender, so a later client stored in
		/// the field is not lost. The sender is disposed either way.
		/// </summary>
		private void RemoteCommandClient_Canceled(object sender, EventArgs e)
		{
			RemoteCommandClient client = sender as RemoteCommandClient;
			if (client == null)
			{
				Logging.Logger.Error("RemoteCommandClient_Canceled: sender type mismatch.");
				return;
			}

			lock (_lock)
			{
				if (client == _remoteCommandClient)
				{
					_remoteCommandClient = null;
				}
			}

			if (client != null)
			{
				DisposeRemoteCommandClient(client);
			}
		}

		/// <summary>
		/// Records the check time and result on the default status, releases the client, raises
		/// CheckCompleted with a null channel and whether commands were downloaded, then saves the
		/// status.
		/// </summary>
		private void RemoteCommandClient_Completed(object sender, EventArgs e)
		{
			RemoteCommandClient client = sender as RemoteCommandClient;
			if (client == null)
			{
				Logging.Logger.Error("RemoteCommandClient_Completed: sender type mismatch.");
				return;
			}

			DateTime utcStart = DateTime.UtcNow;

			DeploymentStatus status = StatusFor(null);
			if (status == null)
			{
				Logging.Logger.Error("RemoteCommandClient_Completed: status for default channel was null.");
			}
			else
			{
				status.RemoteCommandsLastCheckTime = utcStart;
				if (client.DidDownloadCommands)
				{
					status.RemoteCommandsCheckResult = DeploymentCheckResult.DownloadedSuccess;
					status.RemoteCommandsLastDeploymentTime = utcStart;
				}
				else
				{
					status.RemoteCommandsCheckResult = DeploymentCheckResult.NoChanges;
				}
			}

			SetCommandCheckError(DateTime.MinValue, null);

			lock (_lock)
			{
				if (client == _remoteCommandClient)
				{
					_remoteCommandClient = null;
				}
			}

			DisposeRemoteCommandClient(client);
			OnCheckCompleted(new DeploymentCheckedEventArgs(null, null, null, client.DidDownloadCommands));
			CleanConfiguration(null);
		}

		private void RemoteCommandClient_Progress(object sender, DeploymentProgressEventArgs e)
		{
			_statusManager.RaiseProgress(e);
		}

		/// <summary>
		/// Releases the client, then records a command error that starts the one-minute timeout.
		/// </summary>
		private void RemoteCommandClient_Error(object sender, DeploymentErrorEventArgs e)
		{
			RemoteCommandClient client = sender as RemoteCommandClient;
			if (client == null)
			{
				Logging.Logger.Error("RemoteCommandClient_Error: sender type mismatch.");
				return;
			}

			lock (_lock)
			{
				if (client == _remoteCommandClient)
				{
					_remoteCommandClient = null;
				}
			}

			DisposeRemoteCommandClient(client);
			HandleCommandCheckError(e);
		}

		/// <summary>
		/// Creates parent folders before their children; the push-deployment content folder is
		/// created for every channel.
		/// </summary>
		internal static void EnsureChannelDirectoriesExist(string channelId)
		{
			//
			// Ensure push-deployment directory exists.
			//
			IO.EnsureDirectoryExists(Paths.LocalPushDeploymentContentPath);

			//
			// Ensure configuration directories exist.
			//
			IO.EnsureDirectoryExists(Paths.LocalChannelRoot);
			IO.EnsureDirectoryExists(Paths.LocalChannelPath(channelId));
			IO.EnsureDirectoryExists(Paths.LocalContentPath(channelId));
			IO.EnsureDirectoryExists(Paths.LocalContentCachePath(channelId));
		}

		/// <summary>
		/// Copies the current tunables into a client and makes it destroy its sockets on timeout.
		/// </summary>
		private void InitializeRemoteDeployClient(RemoteDeployClient client)
		{
			client.Timeout = this.Timeout;
			client.DestroySocketsOnTimeout = true;
			client.PreferredChunkTransferDuration = this.PreferredChunkTransferDuration;
			client.InitialChunkSize = this.InitialChunkSize;
			client.ChunkSizeSampleInterval = this.ChunkSizeSampleInterval;
		}

		/// <summary>
		/// Sends the stored deployment, attributes and commands times to the server so only newer
		/// data comes back. If the manager or client was disposed, the check is reported as
		/// canceled. Any failure disposes the client and reports it. Progress is raised after the
		/// lock is released.
		/// </summary>
		private void DownloadClient_Ready(object sender, EventArgs e)
		{
			RemoteDeployClient client = sender as RemoteDeployClient;
			if (client == null)
			{
				Logging.Logger.Error("DownloadClient_Ready: sender type mismatch.");
				return;
			}

			lock (_lock)
			{
				string channelId = ClientChannelId(client);

				if (IsDisposed || client.IsDisposed)
				{
					DisposeDownloadClient();
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Canceled", null, channelId));
					CheckPendingCommands();
					return;
				}

				try
				{
					DeploymentConfiguration conf = FindConfiguration(channelId);
					if (conf == null)
					{
						throw new InvalidOperationException("Configuration not found for \"" + channelId + "\". Canceling.");
					}

					// For the default channel the id sent to the server is the expanded id from
					// settings; other channels are sent under their own id.
					string actualChannelId = Paths.IsDefaultChannel(channelId) ? conf.Settings.IdExpanded : channelId;

					client.CheckDeploymentData(
						actualChannelId,
						conf.Status.DeploymentTime,
						conf.Status.AttributesTime,
						conf.Status.CommandsTime
					);
				}
				catch (Exception e1)
				{
					DisposeDownloadClient();
					HandleDeploymentCheckError(new DeploymentErrorEventArgs("Error: " + e1.Message, e1, channelId), invokedFromCommand: InvokedFromCommand(client));
					CheckPendingCommands();
					return; 
				}
			}

			RaiseProgress("Checking for new data", client);
		}

		private void RaiseProgress(string message, RemoteDeployClient client)
		{
			_statusManager.RaiseProgress(new DeploymentProgressEventArgs(message, ClientChannelId(client)));
		}
		
		public event EventHandler<DeploymentReceivedEventArgs> NewDeploymentReceived;
		
		protected virtual void OnNewDeploymentReceived(DeploymentReceivedEventArgs e)
		{
			EventHandler<DeploymentReceivedEventArgs> eh = NewDeploymentReceived;
			if (eh != null)
			{
				eh(this, e);
			}
		}

		/// <summary>
		/// Records the error time and message on the channel status. With retries configured, the
		/// retry counter is increased, and a check invoked from a command does not get
		/// TimeoutUntil. Hash tracking: the first time a hash fails it is remembered. When the same
		/// hash fails again, the failing deployment's time is stored as DeploymentTime, the list is
		/// cleared, and TimeoutUntil is not set. The status is saved before the error is raised.
		/// </summary>
		private void HandleDeploymentCheckError(
			DeploymentErrorEventArgs e, bool invokedFromCommand = false,
			string hash = null,
			ContentManifestEntry manifestEntry = null,
			DateTime? deploymentTime = null)
		{
			var nowUtc = DateTime.UtcNow;
			var status = StatusFor(e.ChannelId);
			if (status == null)
			{
				Logging.Logger.Error("SetDeploymentCheckError: configuration for \"" + e.ChannelId + "\" not found while checking file hash.");
			}
			else
			{
				SetDeploymentCheckError(status, nowUtc, e.Message);
			}
			
			bool retain = true;

			DeploymentSettings settings = SettingsFor(e.ChannelId);
			if (settings != null && status != null && settings.CheckRetryConfigured)
			{
				status.DeploymentCheckRetryCount++;
				// no sense in retrying remote commands from the same thread, because that's handled by BeginMonitor instead
				if (invokedFromCommand)
				{
					retain = false;
				}
			}

			if (hash != null && manifestEntry != null && status != null)
			{
				// Example: a file fails with computed hash H, so BadHashes becomes {H}. The next
				// attempt fails with H again, so DeploymentTime takes the client's deployment time
				// and BadHashes is emptied.
				if (status.BadHashes.Contains(hash))
				{
					Logging.Logger.Error("Bad file hash has been set on the server.");

					retain = false;

					if (deploymentTime.HasValue)
					{
						status.DeploymentTime = deploymentTime.Value;
					}

					status.BadHashes.Clear();
				}
				else
				{
					status.BadHashes.Add(hash);
				}
			}

			CleanConfiguration(e.ChannelId);

			if (retain)
			{
				// TimeoutUntil is the recorded error time plus DeploymentFailureTimeout (one
				// minute), the same window IsDeploymentInTimeout uses.
				e.TimeoutUntil = DeploymentTimeoutUntil(e.ChannelId, nowUtc);
			}
			_statusManager.RaiseError(e);
		}

		/// <summary>
		/// Records the command error on the default status, saves it, and sets TimeoutUntil one
		/// minute after the error.
		/// </summary>
		private void HandleCommandCheckError(DeploymentErrorEventArgs e)
		{
			DateTime nowUtc = DateTime.UtcNow;
			SetCommandCheckError(nowUtc, e.Message);
			
			CleanConfiguration(null);

			e.TimeoutUntil = CommandTimeoutUntil(nowUtc);
			_statusManager.RaiseError(e);
		}
		
		protected virtual void RaiseDynamicActivationError(DeploymentErrorEventArgs e)
		{
			_statusManager.RaiseError(e);
		}

		/// <summary>
		/// The error is handled before the client is disposed, because InvokedFromCommand and the
		/// channel id are read from the client's UserData.
		/// </summary>
		private void DownloadClient_FatalError(object sender, FatalErrorEventArgs e)
		{
			var client = sender as RemoteDeployClient;
			if (client == null)
			{
				Logging.Logger.Error("DownloadClient_FatalError: sender type mismatch.");
				return;
			}

			HandleDeploymentCheckError(new DeploymentErrorEventArgs(e.Message, e.Exception, ClientChannelId(client)), invokedFromCommand: InvokedFromCommand(client));
			DisposeDownloadClient();
			CheckPendingCommands(); 
		}

		/// <summary>
		/// Releases the current download client; no error is reported and the queue is not drained
		/// here.
		/// </summary>
		private void DownloadClient_ConnectionClosed(object sender, EventArgs e)
		{
			DisposeDownloadClient();
		}
		
		/// <summary>
		/// With no remote deployment data the check completes at once; otherwise the missing
		/// content files are downloaded first. A failure disposes the client, reports the error and
		/// lets the next queued command run.
		/// </summary>
		private void DownloadClient_DeploymentChecked(object sender, EventArgs e)
		{
			RemoteDeployClient client = sender as RemoteDeployClient;
			if (client == null)
			{
				Logging.Logger.Error("DownloadClient_DeploymentChecked: sender type mismatch.");
				return;
			}

			lock (_lock)
			{
				string channelId = ClientChannelId(client);

				if (IsDisposed || client.IsDisposed)
				{
					DisposeDownloadClient();
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Canceled", null, channelId));
					CheckPendingCommands();
					return;
				}

				try
				{
					if (client.RemoteDeploymentData == null)
					{
						_ = StatusFor(channelId);
						CompleteRemoteClientDeploymentDownload(client);
					}
					else
					{
						RaiseProgress("Received new data", client);
						BeginContentFileDownload(client);
					}
					return;
				}
				catch (Exception e1)
				{
					DisposeDownloadClient();
					HandleDeploymentCheckError(new DeploymentErrorEventArgs("Error: " + e1.Message, e1, channelId), invokedFromCommand: InvokedFromCommand(client));
					CheckPendingCommands(); 
					return;
				}
			}
		}

		public event EventHandler<DeploymentCheckedEventArgs> CheckCompleted;
		
		protected virtual void OnCheckCompleted(DeploymentCheckedEventArgs e)
		{
			EventHandler<DeploymentCheckedEventArgs> eh = CheckCompleted;
			if (eh != null)
			{
				eh(this, e);
			}
		}

		/// <summary>
		/// Builds the local manifest of content files that are still missing and stores it in the
		/// client's UserData. The file index is reset to -1 so the first DownloadNextEntryAsync
		/// moves it to 0.
		/// </summary>
		private void BeginContentFileDownload(RemoteDeployClient client)
		{
			string channelId = ClientChannelId(client);
			SftpDeploymentData data = client.RemoteDeploymentData;

			var localManifest = new LocalContentManifest(channelId, data.ContentManifest, data.ManifestOptions);
			localManifest.Initialize();

			DownloadClientUserData userData = (DownloadClientUserData)client.UserData;
			userData.ResetFileIndex();
			userData.LocalManifest = localManifest;

			DownloadNextEntryAsync(client);
		}
		
		/// <summary>
		/// Verifies each downloaded file, stored in the temp folder under its expected hash,
		/// against its manifest entry. On a mismatch the file is deleted and the computed hash is
		/// passed to HandleDeploymentCheckError for bad-hash tracking. On success the next entry is
		/// scheduled.
		/// </summary>
		private void DownloadClient_ContentFileDownloadComplete(object sender, RemoteDeployFileTransferEventArgs e)
		{
			RemoteDeployClient client = sender as RemoteDeployClient;
			if (client == null)
			{
				Logging.Logger.Error("DownloadClient_ContentFileDownloadComplete: sender type mismatch.");
				return;
			}

			lock (_lock)
			{
				string channelId = ClientChannelId(client);
				if (IsDisposed || client.IsDisposed)
				{
					DisposeDownloadClient();
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Canceled", null, channelId));
					CheckPendingCommands();
					return;
				}

				string computedHash = null;

				try
				{
					// The transfer stream is closed before the file is read back for comparison or
					// deleted.
					e.Stream?.Close();

					string filePath = Path.Combine(Path.GetTempPath(), e.Entry.HashValue);
					if (!LocalContentManifest.CompareFiles(filePath, e.Entry))
					{
						computedHash = LocalContentManifest.GetHashValue(filePath, e.Entry);

						File.Delete(filePath);
						throw new Exception($"Invalid content file: computed hash value {computedHash} does not match expected hash value {e.Entry.HashValue}.");
					}

					DownloadNextEntryAsync(client);
				}
				catch (Exception e1)
				{
					DisposeDownloadClient();
					HandleDeploymentCheckError(new DeploymentErrorEventArgs("Error: " + e1.Message, e1, channelId), invokedFromCommand: InvokedFromCommand(client), hash: computedHash, manifestEntry: e.Entry, deploymentTime: client.DeploymentTimeUtc);
					CheckPendingCommands(); 
					return;
				}
			}
		}

		private void DownloadClient_ContentFileDownloadProgress(object sender, RemoteDeployFileTransferEventArgs e)
		{
			// not implemented
		}

		/// <summary>
		/// Runs the next step on a thread-pool task, so the completion handler returns before the
		/// next download starts.
		/// </summary>
		private void DownloadNextEntryAsync(RemoteDeployClient client)
		{
			var _unused = Task.Factory.StartNew(() => DownloadNextEntryCallback(client));
		}

		/// <summary>
		/// Example with three missing entries: the index steps through 0, 1 and 2, downloading each
		/// in turn. At 3 it reaches Count, so the content directory is prepared and the check
		/// completes. Each step re-enumerates MissingEntries through Count and ElementAt.
		/// </summary>
		private void DownloadNextEntryCallback(RemoteDeployClient client)
		{
			lock (_lock)
			{
				if (IsDisposed || client.IsDisposed)
				{
					DisposeDownloadClient();
					// Already reported error, don't need to report error here.
					CheckPendingCommands(); 
					return;
				}

				try
				{
					DownloadClientUserData userData = (DownloadClientUserData)client.UserData;
					var localManifest = userData.LocalManifest;

					userData.IncrementFileIndex();

					if (userData.FileIndex < localManifest.MissingEntries.Count())
					{
						var entry = localManifest.MissingEntries.ElementAt(userData.FileIndex);
						if (userData.FileIndex == 0)
						{
							RaiseProgress("Downloading new content", client);
						}
						client.DownloadContentFile(entry, Path.GetTempPath());
						return;
					}
					else
					{
						// All files are downloaded, now finalize stuff.
						this.PrepareContentDirectory(client, localManifest);
						userData.ResetFileIndex();
						CompleteRemoteClientDeploymentDownload(client);
						return;
					}
				}
				catch (Exception e)
				{
					string channelId = ClientChannelId(client);
					DisposeDownloadClient();
					HandleDeploymentCheckError(new DeploymentErrorEventArgs("Content file error: " + e.Message, e, channelId), invokedFromCommand: InvokedFromCommand(client));
					Logging.Logger.Error("DownloadeNextEntryCallback error.", e);
					CheckPendingCommands(); 
				}
			}
		}

		/// <summary>
		/// Called while _lock is already held; C# lock is re-entrant for the same thread, so taking
		/// it again here does not block.
		/// </summary>
		private void PrepareContentDirectory(RemoteDeployClient client, LocalContentManifest localManifest)
		{
			lock (_lock)
			{
				string channelId = ClientChannelId(client);

				var preparer = new ContentDirectoryPreparer(localManifest, channelId);
				preparer.Execute();
				var status = StatusFor(channelId);
				if (status == null)
				{
					Logging.Logger.Error("PrepareContentDirectory: Null status for \"" + channelId + "\".");
				}
				else
				{
					status.SetDownloadedFiles(localManifest.MissingEntries);
				}
			}
		}

		/// <summary>
		/// Stages new attributes and deployment data in the deployment-manager folder and updates
		/// the matching times. The manifest is staged only when the deployment asks for unused
		/// content to be deleted. The current machine comes from the new data, or else from a
		/// retained new configuration, or else from the committed one. A dynamically activated
		/// machine triggers an asynchronous activation download whose handlers finish the
		/// transaction; otherwise it finishes here.
		/// </summary>
		private void CompleteRemoteClientDeploymentDownload(RemoteDeployClient client)
		{
			string channelId = ClientChannelId(client);

			DeploymentAttributes newAttributes = client.DeploymentAttributes;

			Machine machine;
			bool gotNewData = false;

			if (newAttributes != null)
			{
				WriteNewAttributes(channelId, newAttributes);
				var status = StatusFor(channelId);
				if (status != null)
				{
					status.AttributesTime = client.AttributesTimeUtc;
				}
			}

			if (client.RemoteDeploymentData != null && client.RemoteDeploymentData.Deployment != null)
			{
				var newData = client.RemoteDeploymentData.Deployment;
				WriteNewDeploymentData(channelId, newData);
				
				if (newData.WantUnusedContentDeleted)
				{
					WriteNewManifest(channelId, client.RemoteDeploymentData.ContentManifest);
				}

				var status = StatusFor(channelId);
				if (status != null)
				{
					status.DeploymentTime = client.DeploymentTimeUtc;
				}
				machine = newData.FindMachine();
				gotNewData = true;
			}
			else
			{
				// No remote deployment, so read local deployment configuration to find current machine.
				DeploymentConfiguration conf = FindNewConfiguration(channelId);
				// A retained new configuration without data falls back to the committed one.
				if (conf?.Data == null)
				{
					conf = FindConfiguration(channelId);
				}
				machine = conf?.Data?.FindMachine();
			}

			if (machine != null && machine.IsDynamicallyActivated)
			{
				// Fetch the device dynamic activation data.
				IPlayerContext context = new BasicContext(machine, null);
				DeploymentConfiguration conf = FindConfiguration(channelId);
				// Conditional-request values are sent only when no new deployment arrived, so new
				// deployment data causes the activation data to be fetched in full.
				var downloader = new DynamicUrlDownloader(machine.ActivationUrl, context, _downloadService)
				{
					UserState = client,
          IfNoneMatch = !gotNewData ? conf?.ActivationData?.ETag : null,
					IfModifiedSince = !gotNewData ? conf?.ActivationData?.LastModifiedDate : null,
				};
				downloader.Completed += DynamicActivationDownloader_Completed;
				downloader.FatalError += DynamicActivationDownloader_FatalError;
				downloader.PerformAsyncExecution();
				return;
			}

			CompleteRemoteClientTransaction(client, null);
		}

		/// <summary>
		/// An activation failure is reported but does not fail the deployment: the transaction
		/// completes with no new activation data. If the manager or client was disposed, it is
		/// reported as canceled instead.
		/// </summary>
		private void DynamicActivationDownloader_FatalError(object sender, FieldEventArgs<DynamicUrlDownloadException> e)
		{
			var downloader = sender as DynamicUrlDownloader;
			if (downloader == null)
			{
				Logging.Logger.Error("DynamicActivationDownloader_FatalError: sender type mismatch.");
				return;
			}

			DynamicUrlDownloadException error = e.Value;

			lock (_lock)
			{
				// Dynamic activation is not critical, so complete this as a success, but be sure to report the error.
				var client = (RemoteDeployClient)error.UserState;
				string channelId = ClientChannelId(client);

				if (IsDisposed || client.IsDisposed)
				{
					CleanConfiguration(channelId);
					DisposeDownloadClient();
					RaiseDynamicActivationError(new DeploymentErrorEventArgs("Canceled", null, channelId));
					downloader.Dispose();
					CheckPendingCommands();
					return;
				}

				RaiseDynamicActivationError(new DeploymentErrorEventArgs("Error downloading dynamic activation data: " + error.Message, null, channelId));
				downloader.Dispose();
				CompleteRemoteClientTransaction(client, null);
			}
		}

		/// <summary>
		/// A NotModified reply yields no new activation data. Otherwise the response is processed
		/// and its stream disposed. Errors from disposing the stream or the downloader are
		/// swallowed, so the transaction still completes.
		/// </summary>
		private void DynamicActivationDownloader_Completed(object sender, FieldEventArgs<DynamicUrlDownloadResult> e)
		{
			var downloader = sender as DynamicUrlDownloader;
			if (downloader == null)
			{
				Logging.Logger.Error("DynamicActivationDownloader_Completed: sender type mismatch.");
				return;
			}

			DynamicUrlDownloadResult result = e.Value;

			lock (_lock)
			{
				// Dynamic activation is not critical, so complete this as a success.
				var client = (RemoteDeployClient)result.UserState;

				string channelId = ClientChannelId(client);
				Channel channel = downloader.Context.Channel;

				if (IsDisposed || client.IsDisposed)
				{
					CleanConfiguration(channelId);
					DisposeDownloadClient();
					_statusManager.RaiseError(new DeploymentErrorEventArgs("Canceled", null, channelId));
					downloader.Dispose();
					CheckPendingCommands();
					return;
				}

				DynamicActivationData activationData = null;

				if (!result.NotModified)
				{
					activationData = ProcessDynamicActivationData(result, channelId, channel);

					try
					{
						result.Stream.Dispose();
					}
					catch
					{
					}
				}

				try
				{
					downloader.Dispose();
				}
				catch
				{
				}
				CompleteRemoteClientTransaction(client, activationData);
			}
		}

		/// <summary>
		/// With no XPath the whole response body is the value; otherwise the response is loaded as
		/// XML and the first node matching the XPath gives it. The value is trimmed, and null
		/// becomes an empty string. The result is compared with the retained new configuration's
		/// activation data, or else the committed configuration's. If nothing changed, null is
		/// returned and only the ETag and Last-Modified values are refreshed on the committed
		/// configuration.
		/// </summary>
		private DynamicActivationData ProcessDynamicActivationData(DynamicUrlDownloadResult downloadResult, string channelId, Channel channel)
		{
			DynamicActivationData activationData = null;
			try
			{
				string returnedValue;
				if (string.IsNullOrEmpty(channel.ActivationXPath))
				{
					// No XPath, so assume that the content is just the returned value.
					using (StreamReader reader = new StreamReader(downloadResult.Stream))
					{
						returnedValue = reader.ReadToEnd();
					}
				}
				else
				{
					// Parse as XML.
					var document = new System.Xml.XmlDocument();
					document.Load(downloadResult.Stream);

					// The namespace manager has no prefixes registered, so an XPath that uses a
					// prefix throws, and the catch below turns that into a null value.
					var manager = new System.Xml.XmlNamespaceManager(document.NameTable);

					try
					{
						returnedValue = document.SelectSingleNode(channel.ActivationXPath, manager)?.InnerText;
					}
					catch (Exception e)
					{
						Logging.Logger.Warn("Dynamic activation processing for channel " + ForWhat(channelId) + " failed. Check your XPath syntax.", e);
						returnedValue = null;
					}
				}

				returnedValue = returnedValue?.Trim() ?? string.Empty;

				// New activation data.
				activationData = new DynamicActivationData(channel)
				{
					ReturnedValue = returnedValue,
					ETag = downloadResult.ETag,
					LastModifiedDate = downloadResult.LastModifiedDate,
				};

				// If value is the same as the last one or a default, then discard.
				DeploymentConfiguration currentConf = FindNewConfiguration(channelId);
				if (currentConf?.ActivationData == null)
				{
					currentConf = FindCurrentConfiguration(channelId);
				}

				// An Equals match means nothing changed, so no file is written.
				if (currentConf != null && (currentConf.ActivationData?.Equals(activationData) == true))
				{
					// Last returned value is the same, or the default was returned.
					// No change.
					activationData = null;
				}
				else
				{
					// Write the activation data and wait to see if it passes the playlist query.
					WriteNewDynamicActivation(channelId, activationData);

					// The value has already been written as a staged file above; a Matches result
					// still reports no new activation to the caller.
					if (currentConf != null && currentConf.ActivationData?.Matches(activationData) == true)
					{
						// The new value has already been passed off to anything else that would need to deal with it, so
						// we should consider it's the same as what we're already using.
						activationData = null;
					}
				}

				if (activationData == null)
				{
					// Update the current configuration activationData to ensure no-change is still good for multiple iterations.
					DeploymentConfiguration conf = FindConfiguration(channelId);
					if (conf?.ActivationData != null)
					{
						conf.ActivationData.ETag = downloadResult.ETag;
						conf.ActivationData.LastModifiedDate = downloadResult.LastModifiedDate;
					}
				}
			}
			catch (Exception e)
			{
				RaiseDynamicActivationError(new DeploymentErrorEventArgs("Error: " + e.Message, e, channelId));
			}

			return activationData;
		}

		/// <summary>
		/// Final step of every remote deployment check. It records the check time and result,
		/// resets the retry counter, disposes the client before raising CheckCompleted, saves the
		/// status, and hands any new data, attributes or activation to RetainNewDeployment. Then
		/// one queued command may run.
		/// </summary>
		private void CompleteRemoteClientTransaction(RemoteDeployClient client, DynamicActivationData newActivation)
		{
			string channelId = ClientChannelId(client);
			DeploymentData data = client.RemoteDeploymentData?.Deployment;
			DeploymentAttributes attributes = client.DeploymentAttributes;
			bool didDownloadCommands = client.DidDownloadCommands;

			DateTime utcStart = DateTime.UtcNow;
			var status = StatusFor(channelId);
			if (status == null)
			{
				Logging.Logger.Error("CompleteRemoteClientTransaction: configuration for \"" + channelId + "\" not found.");
			}
			else
			{
				status.RemoteDeploymentLastCheckTime = utcStart;
				status.RemoteDeploymentCheckResult = data == null ? DeploymentCheckResult.NoChanges : DeploymentCheckResult.DownloadedSuccess;
				status.DeploymentCheckRetryCount = 0;

				if (data != null)
				{
					status.RemoteDeploymentLastDeploymentTime = utcStart;
				}

				SetDeploymentCheckError(status, DateTime.MinValue, null);
			}

			DisposeDownloadClient();
			OnCheckCompleted(new DeploymentCheckedEventArgs(channelId, data, attributes, didDownloadCommands));
			CleanConfiguration(channelId);

			if (data != null || attributes != null || newActivation != null)
			{
				RetainNewDeployment(channelId, data, attributes, newActivation);
			}

			CheckPendingCommands();
		}

		/// <summary>
		/// Writes only when the time is later than MinValue; passing MinValue leaves the stored
		/// error time, message and result unchanged.
		/// </summary>
		private void SetDeploymentCheckError(DeploymentStatus status, DateTime whenLastFailed, string errorMessage)
		{
			if (whenLastFailed > DateTime.MinValue)
			{
				status.RemoteDeploymentLastErrorTime = whenLastFailed;
				status.RemoteDeploymentLastErrorMessage = errorMessage;
				status.RemoteDeploymentCheckResult = DeploymentCheckResult.DownloadedError;
			}
		}

		/// <summary>
		/// Same rule as SetDeploymentCheckError, applied to the command fields of the default
		/// status.
		/// </summary>
		private void SetCommandCheckError(DateTime whenLastFailed, string errorMessage)
		{
			DeploymentStatus status = StatusFor(null);
			if (status == null)
			{
				Logging.Logger.Error("SetCommandCheckError: main configuration not found.");
				return;
			}

			if (whenLastFailed > DateTime.MinValue)
			{
				status.RemoteCommandsLastErrorTime = whenLastFailed;
				status.RemoteCommandsLastErrorMessage = errorMessage;
				status.RemoteCommandsCheckResult = DeploymentCheckResult.DownloadedError;
			}
		}

		/// <summary>
		/// The id is read from the client's UserData and normalized by MassageChannelId; a missing
		/// UserData passes null.
		/// </summary>
		private static string ClientChannelId(RemoteDeployClient client)
		{
			return Paths.MassageChannelId(((DownloadClientUserData)client.UserData)?.ChannelId);
		}

		private static bool InvokedFromCommand(RemoteDeployClient client)
		{
			return ((DownloadClientUserData)client.UserData)?.InvokedFromCommand ?? false;
		}

		private static string ForWhat(string channelId)
		{
			return DeploymentUtil.ForWhat(channelId);
		}
		
		/// <summary>
		/// Per-client state carried in RemoteDeployClient.UserData: the channel, whether a command
		/// started the check, and the position in the missing-file list. FileIndex -1 means no file
		/// has been requested yet.
		/// </summary>
		private class DownloadClientUserData
		{
			public DownloadClientUserData(string channelId, bool invokedFromCommand)
			{
				ChannelId = channelId;
				InvokedFromCommand = invokedFromCommand;
			}

			public string ChannelId { get; }

			public bool InvokedFromCommand { get; }

			public int FileIndex { get; private set; } = -1;

			public LocalContentManifest LocalManifest { get; set; }

			public void ResetFileIndex()
			{
				FileIndex = -1;
			}

			public void IncrementFileIndex()
			{
				FileIndex++;
			}
		}

		private DeploymentSettings SettingsFor(string channelId)
		{
			return _configurationManager.SettingsFor(channelId);
		}

		private DeploymentStatus StatusFor(string channelId)
		{
			return _configurationManager.StatusFor(channelId);
		}

		public void CancelRemoteDeploy()
		{
			DisposeDownloadClient();
		}

		/// <summary>
		/// The field is taken and nulled inside the lock, so concurrent callers cannot dispose the
		/// same client twice. Handlers are detached before Dispose, so the client's later events do
		/// not reach this manager.
		/// </summary>
		private void DisposeDownloadClient()
		{
			RemoteDeployClient client;
			lock (_lock)
			{
				client = _downloadClient;
				_downloadClient = null;
			}

			if (client != null)
			{
				client.FatalError                 -= DownloadClient_FatalError;
				client.Ready                      -= DownloadClient_Ready;
				client.DeploymentChecked          -= DownloadClient_DeploymentChecked;
				client.ConnectionClosed           -= DownloadClient_ConnectionClosed;
				client.ContentFileDownloadProgress-= DownloadClient_ContentFileDownloadProgress;
				client.ContentFileDownloadComplete-= DownloadClient_ContentFileDownloadComplete;
				client.Dispose();
			}
		}

		private void DisposeRemoteCommandClient()
		{
			RemoteCommandClient client;
			lock (_lock)
			{
				client = _remoteCommandClient;
				_remoteCommandClient = null;
			}

			if (client != null)
			{
				DisposeRemoteCommandClient(client);
			}
		}

		private void DisposeRemoteCommandClient(RemoteCommandClient client)
		{
			client.Canceled -= RemoteCommandClient_Canceled;
			client.Completed -= RemoteCommandClient_Completed;
			client.Error -= RemoteCommandClient_Error;
			client.Progress -= RemoteCommandClient_Progress;
			client.Dispose();
		}

		/// <summary>
		/// The timeout ends one minute after the recorded error; a missing status gives null.
		/// </summary>
		private DateTime? DeploymentTimeoutUntil(string channelId, DateTime dtUtc)
		{
			DateTime? timeoutUntil;
			DeploymentStatus status = StatusFor(channelId);
			if (status == null)
			{
				Logging.Logger.Error("DeploymentTimeoutUntil: configuration \"" + channelId + "\" not found.");
				timeoutUntil = null;
			}
			else
			{
				timeoutUntil = status.RemoteDeploymentLastErrorTime + DeploymentFailureTimeout;
			}
			return timeoutUntil;
		}

		private DateTime? CommandTimeoutUntil(DateTime dtUtc)
		{
			DateTime? timeoutUntil;
			DeploymentStatus status = StatusFor(null);
			if (status == null)
			{
				Logging.Logger.Error("CommandTimeoutUntil: main configuration not found.");
				timeoutUntil = null;
			}
			else
			{
				timeoutUntil = status.RemoteCommandsLastErrorTime + DeploymentFailureTimeout;
			}
			return timeoutUntil;
		}

		/// <summary>
		/// Example: failure at 10:00:00 and now 10:00:45, so 45 seconds is under one minute and
		/// this is in timeout. A failure time of MinValue gives a huge difference, so it is not.
		/// </summary>
		private bool IsInTimeout(DateTime whenLastFailed, DateTime dtUtc)
		{
			return (dtUtc - whenLastFailed) < DeploymentFailureTimeout;
		}

		/// <summary>
		/// The factory is called only while no detector is stored; if it returns null, a later call
		/// tries again.
		/// </summary>
		public void StartMonitoringDeployToDisk(Func<DriveDetector> driveDetectorFactory)
		{
			lock (_lock)
			{
				// Always initialize.
				if (_driveDetector == null)
				{
					_driveDetector = driveDetectorFactory();
					if (_driveDetector != null)
					{
						_driveDetector.DeviceArrived += DriveDetector_DeviceArrived;
					}
				}
			}
		}

		private void DisposeDriveDetector()
		{
			DriveDetector detector;
			lock (_lock)
			{
				detector = _driveDetector;
				_driveDetector = null;
			}

			if (detector != null)
			{
				detector.DeviceArrived -= DriveDetector_DeviceArrived;
				detector.Dispose();
			}
		}

		/// <summary>
		/// Window messages are forwarded only when the detector is the WinForms implementation; any
		/// other detector ignores them.
		/// </summary>
		public void DriveDetectorWndProc(ref Message m)
		{
			WinFormsDriveDetector detector;
			lock (_lock)
			{
				detector = _driveDetector as WinFormsDriveDetector;
			}

			detector?.WndProc(ref m);
		}

		/// <summary>
		/// A drive already being checked is ignored. A drive with a deploy-to-disk folder is
		/// recorded before its task starts, so a repeated arrival is not processed twice. The entry
		/// is removed by DisposeDeployToDiskClient or by the task's error path.
		/// </summary>
		private void DriveDetector_DeviceArrived(object sender, DeviceArrivedEventArgs e)
		{
			lock (_lock)
			{
				if (!_drivesBeingChecked.Contains(e.Drive))
				{
					Logging.Logger.Info("Device arrived on " + e.Drive);

					if (DeployToDiskClient.IsDeployToDisk(e.Drive))
					{
						Logging.Logger.Info("Found deploy-to-disk directory on " + e.Drive);

						_drivesBeingChecked.Add(e.Drive);

						var _unused = Task.Factory.StartNew(() => CheckForDeployToDiskDeploymentTask(e.Drive));
					}
				}
			}
		}

		/// <summary>
		/// Errors thrown by the check remove the drive from the set and are reported, so the same
		/// drive can be checked again when it next arrives.
		/// </summary>
		private void CheckForDeployToDiskDeploymentTask(string drive)
		{
			try
			{
				StartDeployToDiskCheck(drive);
				return;
			}
			catch (Exception e)
			{
				lock (_lock)
				{
					_drivesBeingChecked.Remove(drive);
				}
				_statusManager.RaiseError(new DeploymentErrorEventArgs("Error retrieving deploy-to-disk deployment", e));
			}
		}

		/// <summary>
		/// Queues a DeployToDiskCommand when busy. Otherwise the client is stored under the lock,
		/// which keeps IsCheckingDeployment true during the copy. The Execute callback cancels a
		/// remote download for the same channel, empties the deployment-manager folder, and returns
		/// it as the destination. A failure disposes the client and lets the next queued command
		/// run.
		/// </summary>
		internal void StartDeployToDiskCheck(string drive)
		{
			DeployToDiskClient client;

			lock (_lock)
			{
				//
				// Enqueue the command if PWP is busy with other deployment checks.
				//
				if (IsCheckingDeployment)
				{
					EnqueueCommand(new DeployToDiskCommand(drive));
					return;
				}

				//
				// Start to check deploy-to-disk folder.
				//
				client = _deployToDiskClient = new DeployToDiskClient(drive);
			}
			try
			{
				var result = client.Execute((data, attributes) =>
				{
					string actualChannelId = ChannelIdFromPushDeployment();

					// Cancel ongoing download because we just got a priority deploy via drive.
					CancelRemoteDeployIfConflict(actualChannelId, "deploy-to-disk");

					// Clean deployment folder before copying files.
					CleanDeploymentManagerDirectory(actualChannelId);

					return Paths.LocalDeploymentManagerPath(actualChannelId);
				});

				HandleDeployToDiskClientCompleted(result);
			}
			catch (Exception e)
			{
				Logging.Logger.Error("DeployToDiskClient operation failed.", e);
				DisposeDeployToDiskClient();
				CheckPendingCommands();
			}
		}

		/// <summary>
		/// The client is disposed before CheckCompleted is raised; new data or attributes are then
		/// passed to RetainNewDeployment.
		/// </summary>
		private void HandleDeployToDiskClientCompleted(DeployToDiskClientResult result)
		{
			if (IsDisposed)
			{
				DisposeDeployToDiskClient();
				return;
			}

			string actualChannelId = ChannelIdFromPushDeployment();

			DisposeDeployToDiskClient();
			OnCheckCompleted(new DeploymentCheckedEventArgs(actualChannelId, result.DeploymentData, result.DeploymentAttributes, false));

			if (result.DeploymentData != null || result.DeploymentAttributes != null)
			{
				RetainNewDeployment(actualChannelId, result.DeploymentData, result.DeploymentAttributes, null);
			}

			CheckPendingCommands(); 
		}

		/// <summary>
		/// Cancels the remote download only when it targets the same channel, compared with
		/// AreChannelIdsEqual; downloads for other channels continue.
		/// </summary>
		private void CancelRemoteDeployIfConflict(string channelId, string description)
		{
			lock (_lock)
			{
				if (_downloadClient != null && Paths.AreChannelIdsEqual(ClientChannelId(_downloadClient), channelId))
				{
					Logging.Logger.Warn("A " + description + " deployment for " + ForWhat(channelId) + " has been received, but a remote deployment is currently downloading for the same channel. Canceling the remote deployment operation.");
					CancelRemoteDeploy();
				}
			}
		}

		/// <summary>
		/// Push and deploy-to-disk deployments are both applied under this fixed channel id.
		/// </summary>
		protected internal static string ChannelIdFromPushDeployment()
		{
			return "(default)";
		}

		private void DisposeDeployToDiskClient()
		{
			DeployToDiskClient client;
			lock (_lock)
			{
				client = _deployToDiskClient;
				_deployToDiskClient = null;

				if (client != null)
				{
					_drivesBeingChecked.Remove(client.Drive);
				}
			}
			client?.Dispose();
		}

		/// <summary>
		/// The staged file names below match the Source paths passed to DeploymentCommitter in
		/// RefreshDeploymentConfigurations.
		/// </summary>
		private void WriteNewAttributes(string channelId, DeploymentAttributes newAttributes)
		{
			var xs = new XmlSerializer<DeploymentAttributes>();
			xs.ToFile(newAttributes, NewAttributesPath(channelId));
		}

		private void WriteNewDeploymentData(string channelId, DeploymentData newData)
		{
			newData.Company.SerializationFlags = SerializationFlags.BaseLevels;
				
			var xs = new XmlSerializer<DeploymentData>();
			xs.ToFile(newData, NewDeploymentDataPath(channelId));
		}
		
		private void WriteNewSettings(string channelId, DeploymentSettings newSettings)
		{
			var xs = new XmlSerializer<DeploymentSettings>();
			xs.ToFile(newSettings, NewDeploymentSettingsPath(channelId));
		}

		private void WriteNewManifest(string channelId, ContentManifest newManifest)
		{
			var xs = new XmlSerializer<ContentManifest>();
			xs.ToFile(newManifest, NewManifestPath(channelId));
		}

		private void WriteNewDynamicActivation(string channelId, DynamicActivationData dad)
		{
			var xs = new XmlSerializer<DynamicActivationData>();
			xs.ToFile(dad, NewDynamicActivationPath(channelId));
		}

		private static string NewDeploymentDataPath(string channelId)
		{
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "NewDeployment.xml");
		}

		private static string NewManifestPath(string channelId)
		{
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "Manifest.xml");
		}

		private static string NewAttributesPath(string channelId)
		{
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "DeploymentAttributes.xml");
		}

		private static string NewDynamicActivationPath(string channelId)
		{
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "DynamicActivation.xml");
		}

		private static string NewDeploymentSettingsPath(string channelId)
		{
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "DeploymentSettings.xml");
		}

		private static string NewDeploymentStatusPath(string channelId)
		{
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "DeploymentStatus.xml");
		}

		private static string NewCloudManifestPath(string channelId)
		{
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "CloudManifest.xml");
		}

		private DeploymentConfiguration FindNewConfiguration(string channelId)
		{
			lock (_lock)
			{
				return _newConfigurations.FirstOrDefault(x => Paths.AreChannelIdsEqual(x.ChannelId, channelId));
			}
		}
		
		/// <summary>
		/// New deployment data first goes through the immediate download manager, which returns the
		/// destination channel and the data, attributes and activation to keep. Failures there are
		/// logged and nothing is retained. Attribute- or activation-only updates are retained
		/// directly.
		/// </summary>
		private async Task RetainNewDeployment(string channelId, DeploymentData newData, DeploymentAttributes newAttributes, DynamicActivationData newActivation)
		{
			if (newData == null && newAttributes == null && newActivation == null)
			{
				Logging.Logger.Error("RetainNewDeployment: pre-condition failed. Ignoring.");
				return;
			}

			if (newData != null)
			{
				try
				{
					var result = await _immediateDownloadManager.CacheImmediateDownloadUrls(channelId, newData, newAttributes, newActivation);
					RetainNewDeploymentInternal(result.DestChannelId, result.NewData, result.NewAttributes, result.NewActivationData);
				}
				catch (Exception e)
				{
					Logging.Logger.Error("Error storing new deployment for channel " + channelId + ".", e);
				}
			}
			else
			{
				RetainNewDeploymentInternal(channelId, newData, newAttributes, newActivation);
			}
		}

		/// <summary>
		/// Merges the non-null parts into the retained configuration for the channel, or adds a new
		/// one. Missing parts are then filled from the committed configuration before
		/// NewDeploymentReceived is raised outside the lock. Example: an attributes-only update
		/// takes its data from the committed configuration; with no committed data, an error is
		/// logged and no event is raised.
		/// </summary>
		private void RetainNewDeploymentInternal(string channelId, DeploymentData newData, DeploymentAttributes newAttributes, DynamicActivationData newActivation)
		{
			lock (_lock)
			{
				DeploymentConfiguration conf = FindNewConfiguration(channelId);
				if (conf == null)
				{
					_newConfigurations.Add(new DeploymentConfiguration(channelId, newData, newAttributes, newActivation));
				}
				else
				{
					if (newData != null)
					{
						conf.Data = newData;
					}
					if (newAttributes != null)
					{
						conf.Attributes = newAttributes;
					}
					if (newActivation != null)
					{
						conf.ActivationData = newActivation;
					}
				}
				
				//
				// Attempt to supplement missing new values from current configuration.
				//
				var currentConf = FindCurrentConfiguration(channelId);
				if (currentConf != null)
				{
					newData = newData ?? currentConf.Data;
					newAttributes = newAttributes ?? currentConf.Attributes;
					newActivation = newActivation ?? currentConf.ActivationData;
				}
			}

			if (newData == null)
			{
				Logging.Logger.Error("RetainNewDeployment: \"newData\" was null.");
				return;
			}

			string destChannelId = DeploymentCommitter.DestinationChannelId(channelId, newData);

			OnNewDeploymentReceived(new DeploymentReceivedEventArgs(destChannelId, newData, newAttributes, newActivation));
		}

		/// <summary>
		/// The listener is created once and enabled on every call. Files already waiting in the
		/// push folder are processed after the lock is released.
		/// </summary>
		public void StartMonitoringPushDeploy()
		{
			PushDeploymentListener listener;

			lock (_lock)
			{
				if (_pushDeploymentListener == null)
				{
					IO.EnsureDirectoryExists(Paths.LocalPushDeploymentPath);
					IO.EnsureDirectoryExists(Paths.LocalPushDeploymentContentPath);

					_pushDeploymentListener = new PushDeploymentListener(Paths.LocalPushDeploymentPath);
					_pushDeploymentListener.CommandReceived += PushDeploymentListener_CommandReceived;
					_pushDeploymentListener.DeploymentReceived += PushDeploymentListener_DeploymentReceived;
				}

				_pushDeploymentListener.IsEnabled = true;
				listener = _pushDeploymentListener;
			}

			listener.ProcessExistingFiles(Paths.LocalPushDeploymentPath);
		}

		/// <summary>
		/// Opens the command file read-only with no sharing, requiring a non-empty file and
		/// retrying every 500 ms for up to a minute, so a file still being written is waited for.
		/// Exceptions are caught here because an async void method has no caller to receive them.
		/// </summary>
		private async void PushDeploymentListener_CommandReceived(
			object sender,
			FieldEventArgs<string> e)
		{
			if (IsDisposed)
			{
				return;
			}

			FileOpener opener = new FileOpener(e.Value)
			{
				Access = FileAccess.Read,
				RequireNonZeroFileSize = true,
				RetryInterval = TimeSpan.FromMilliseconds(500),
				Share = FileShare.None,
				Timeout = TimeSpan.FromMinutes(1),
			};

			try
			{
				var result = await opener.ExecuteAsync();
				HandleCommandOpened(result);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("PushDeploymentListener_CommandReceived: error awaiting opener.", ex);
			}
		}

		/// <summary>
		/// The stream is disposed and the command file deleted in the finally block, even when
		/// parsing failed. A failed open is reported with the opener's error.
		/// </summary>
		private void HandleCommandOpened(
			FileOpenerResult result)
		{
			if (IsDisposed)
			{
				return;
			}

			if (result.Stream != null)
			{
				try
				{
					ReadPlayerCommand(result.Stream);
				}
				catch (Exception ex)
				{
					_statusManager.RaiseError(new DeploymentErrorEventArgs(
						"Error handling new command.",
						ex));
				}
				finally
				{
					// Read everything we need?  Get rid of it.
					try
					{
						result.Stream.Dispose();
						System.IO.File.Delete(result.Path);
					}
					catch (Exception ieex)
					{
						Logging.Logger.Warn(
							string.Format(
								"Problem deleting command file '{0}'.",
								result.Path),
							ieex);
					}
				}

				return;
			}

			_statusManager.RaiseError(new DeploymentErrorEventArgs(
				"Unable to open command file at " + result.Path,
				result.Error));
		}

		/// <summary>
		/// An empty command list raises no event.
		/// </summary>
		private void ReadPlayerCommand(
			Stream stream)
		{
			var xsr = new XmlSerializer<List<PlayerCommand>>();
			List<PlayerCommand> data = xsr.FromStream(stream);

			if (data.Any())
			{
				OnPlayerCommandsReceived(new FieldEventArgs<IEnumerable<PlayerCommand>>(data));
			}
		}

		/// <summary>
		/// The push check runs on the thread pool, so the listener's event returns at once.
		/// </summary>
		private void PushDeploymentListener_DeploymentReceived(object sender, EventArgs e)
		{
			if (IsDisposed)
			{
				return;
			}

			Task.Run(CheckPushDeploy);
		}

		public void StopMonitoringPushDeploy()
		{
			DisposePushDeploymentListener();
		}

		private void DisposePushDeploymentListener()
		{
			PushDeploymentListener listener;
			lock (_lock)
			{
				listener = _pushDeploymentListener;
				_pushDeploymentListener = null;
			}

			if (listener != null)
			{
				listener.CommandReceived -= PushDeploymentListener_CommandReceived;
				listener.DeploymentReceived -= PushDeploymentListener_DeploymentReceived;
				listener.Dispose();
			}
		}

		/// <summary>
		/// Queues a CheckPushDeployCommand when busy. The disposed and queued paths return before
		/// the try block, so CompleteHandlingDeployment runs only after the reader was started,
		/// whether it succeeded or failed.
		/// </summary>
		internal async void CheckPushDeploy()
		{
			lock (_lock)
			{
				if (IsDisposed)
				{
					return;
				}

				if (IsCheckingDeployment)
				{
					EnqueueCommand(new CheckPushDeployCommand());
					return;
				}
			}

			try
			{
				var reader = new PushDeploymentReader();
				var pushResult = await reader.ExecuteAsync();
				await HandlePushReaderCompleted(pushResult);
			}
			catch (Exception e)
			{
				Logging.Logger.Error("CheckPushDeploy: error awaiting PushDeploymentReader.", e);
			}
			finally
			{
				_pushDeploymentListener?.CompleteHandlingDeployment();
			}
		}

		/// <summary>
		/// Attribute errors are reported but do not stop the deployment; a data error stops it.
		/// Otherwise a conflicting remote download is canceled, the files are moved with up to 30
		/// attempts one second apart, and only a successful move retains the deployment.
		/// </summary>
		private async Task HandlePushReaderCompleted(PushDeploymentReaderResult pushResult)
		{
			if (IsDisposed)
			{
				return;
			}

			if (pushResult.AttributesError != null)
			{
				_statusManager.RaiseError(new DeploymentErrorEventArgs("Error deserializing deployment attributes.", pushResult.AttributesError));
			}
			if (pushResult.DataError != null)
			{
				_statusManager.RaiseError(new DeploymentErrorEventArgs("Error checking push deploy.", pushResult.DataError));
			}
			else if (pushResult.Data != null || pushResult.Attributes != null)
			{
				string channelId = ChannelIdFromPushDeployment();

				CancelRemoteDeployIfConflict(channelId, "push");

				bool didMoveFiles = await MovePushDeploymentFilesWithRetry(channelId, maxAttempts: 30, retryInterval: TimeSpan.FromSeconds(1));
				if (didMoveFiles)
				{
					await RetainNewDeployment(channelId, pushResult.Data, pushResult.Attributes, null);
				}
			}
		}

		/// <summary>
		/// Example with 30 attempts and one second between them: at most 29 waits, about 29
		/// seconds. Success on attempt 3 logs a warning with the attempt count; exhausting all
		/// attempts logs an error and returns false.
		/// </summary>
		private async Task<bool> MovePushDeploymentFilesWithRetry(string channelId, int maxAttempts, TimeSpan retryInterval)
		{
			bool result = false;
			int iAttempt = 1;
			while (iAttempt <= maxAttempts)
			{
				try
				{
					MovePushDeploymentFiles(channelId);
					result = true;
				}
				catch (Exception e)
				{
					string message = string.Format("Failed to process push deployment. Attempt {0} of {1}.", iAttempt, maxAttempts);
					Logging.Logger.Warn(message, e);
					result = false;
				}

				if (result == true)
				{
					if (iAttempt > 1)
					{
						Logging.Logger.WarnFormat("Push deployment was processed, but it took {0} tries.", iAttempt);
					}
					break;
				}

				if (iAttempt < maxAttempts)
				{
					await Task.Delay(retryInterval);
				}
				iAttempt++;
			}

			if (result == false)
			{
				Logging.Logger.Error("Push deployment retry limit exceeded. Aborting operation.");
			}
			return result;
		}

		/// <summary>
		/// The content folder moves with its subdirectories, then only the top-level files of the
		/// push folder move. That keeps the push content folder, whose contents were already moved,
		/// from being moved as a whole.
		/// </summary>
		private void MovePushDeploymentFiles(string channelId)
		{
			// First clean the old stuff out.
			CleanDeploymentManagerDirectory(channelId);

			IO.MoveDirectoryContents(
				Paths.LocalPushDeploymentContentPath,
				Paths.LocalDeploymentManagerContentPath(channelId),
				includeSubdirectories: true, callback: null);

			// NOTE: Does not move the content sub-folder because it already potentially contains content.
			IO.MoveDirectoryContents(
				Paths.LocalPushDeploymentPath,
				Paths.LocalDeploymentManagerPath(channelId),
				false, null);
		}

		/// <summary>
		/// Only acts when the deployment-manager folder exists: the content subfolder is emptied,
		/// or created if missing, and the top-level files are deleted. Errors are logged and not
		/// thrown, so a caller such as MovePushDeploymentFiles continues after a failed clean.
		/// </summary>
		private static void CleanDeploymentManagerDirectory(string channelId)
		{
			// First clean the old stuff out.
			try
			{
				if (Directory.Exists(Paths.LocalDeploymentManagerPath(channelId)))
				{
					// Clean out all content.
					string contentPath = Paths.LocalDeploymentManagerContentPath(channelId);
					if (Directory.Exists(contentPath))
					{
						IO.DeleteFilesAndSubdirectories(contentPath);
					}
					else
					{
						Directory.CreateDirectory(contentPath);
					}

					// Other files can simply be purged.
					IO.DeleteFiles(Paths.LocalDeploymentManagerPath(channelId));
				}
			}
			catch (Exception e)
			{
				Logging.Logger.Error("Error cleaning deployment-manager directory for " + ForWhat(channelId) + ".", e);
			}
		}

		#endregion

		#region Player Commands

		public event EventHandler<FieldEventArgs<IEnumerable<PlayerCommand>>> PlayerCommandsReceived;

		protected virtual void OnPlayerCommandsReceived(
			FieldEventArgs<IEnumerable<PlayerCommand>> e)
		{
			var handler = PlayerCommandsReceived;
			
			if (handler != null)
			{
				handler(
					this,
					e);
			}
		}

		#endregion
		
		#region Status Uploader
		
		public event EventHandler<FieldEventArgs<StatusUploadInfo>> StatusUploaded;
		
		protected virtual void OnStatusUploaded(FieldEventArgs<StatusUploadInfo> e)
		{
			var handler = StatusUploaded;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		
		/// <summary>
		/// A failed status upload blocks new ones for one minute after _whenStatusLastFailed;
		/// MinValue means no recent failure.
		/// </summary>
		private bool IsStatusUploadInTimeout(DateTime dtUtc)
		{
			lock (_lock)
			{
				return IsInTimeout(_whenStatusLastFailed, dtUtc);
			}
		}

		private void SetWhenStatusLastFailed(DateTime value)
		{
			lock (_lock)
			{
				_whenStatusLastFailed = value;
			}
		}

		private void ClearWhenStatusLastFailed()
		{
			lock (_lock)
			{
				_whenStatusLastFailed = DateTime.MinValue;
			}
		}
		
		/// <summary>
		/// Only one status uploader runs at a time; a request made while one is active is queued as
		/// an UploadStatusCommand. Status.xml is written to the temp folder and added only if
		/// writing succeeds. The screenshot path is added whenever its flag is set;
		/// CheckStatusOrScreenshotUpdated checked that the file exists. Handlers are attached and
		/// the upload started after the lock is released.
		/// </summary>
		internal void StartStatusUploadCheck(DateTime dtUtc, DateTime lastStatusUploadTimeUtc, StatusDataItems itemsToUpload, StatusContainer statusContainer, DeploymentConfiguration deploymentConf)
		{
			StatusUploader uploader;
			List<string> files;

			lock (_lock)
			{
				if (_statusUploader != null)
				{
					EnqueueCommand(new UploadStatusCommand(lastStatusUploadTimeUtc, itemsToUpload, statusContainer, deploymentConf));
					return;
				}
				if (deploymentConf.Settings.ConnectionProperties == null)
				{
					Logging.Logger.Error("StartStatusUploadCheck: can't start status upload, because connection properties are null.");
					return;
				}

				var client = new RemoteDeployClient(_layerFactory)
				{
					ConnectionProperties = (SftpConnectionProperties)deploymentConf.Settings.ConnectionProperties.Clone(),
				};
				InitializeRemoteDeployClient(client);

				uploader = _statusUploader = new StatusUploader(client);
			}

			files = new List<string>(2);
			if ((itemsToUpload & StatusDataItems.Status) != 0)
			{
				var statusFilePath = Path.Combine(Path.GetTempPath(), "Status.xml");
				
				if (statusContainer.WriteCombinedStatusToFile(statusFilePath, null))
				{
					files.Add(statusFilePath);
				}
			}
			if ((itemsToUpload & StatusDataItems.Screenshot) != 0)
			{
				var screenshotFile = Path.Combine(Paths.LocalContentPlayerServiceLogPath, "screenshot.png");
				files.Add(screenshotFile);
			}

			uploader.Completed += StatusUploader_Completed;
			uploader.Error += StatusUploader_Error;
			uploader.Progress += StatusUploader_Progress;

			uploader.Upload(files, dtUtc, lastStatusUploadTimeUtc, deploymentConf.Settings.IdExpanded);
		}
		
		/// <summary>
		/// Completion from an uploader that is no longer current is ignored. A current completion
		/// clears the failure time, disposes the uploader, and raises StatusUploaded with its
		/// upload info.
		/// </summary>
		private void StatusUploader_Completed(object sender, EventArgs e)
		{
			Logging.Logger.Info("Completing status upload check.");

			StatusUploadInfo uploadInfo;
			lock (_lock)
			{
				if (_statusUploader == null)
				{
					Logging.Logger.Error("StatusUploader_Completed: _statusUploader is null");
					return;
				}
				if (sender != _statusUploader)
				{
					Logging.Logger.Error("StatusUploader_Completed: sender != _statusUploader");
					return;
				}

				ClearWhenStatusLastFailed();
				uploadInfo = _statusUploader.UploadInfo;
			}
			DisposeStatusUploader();
			OnStatusUploaded(new FieldEventArgs<StatusUploadInfo>(uploadInfo));
		}

		/// <summary>
		/// Recording the failure time starts the one-minute block in IsStatusUploadInTimeout, and
		/// TimeoutUntil tells listeners when it ends.
		/// </summary>
		private void StatusUploader_Error(object sender, DeploymentErrorEventArgs e)
		{
			DateTime utcStart = DateTime.UtcNow;
			SetWhenStatusLastFailed(utcStart);
			e.TimeoutUntil = utcStart + DeploymentFailureTimeout;
			DisposeStatusUploader();
			_statusManager.RaiseError(e);
			CheckPendingCommands(); 
		}
		
		private void StatusUploader_Progress(object sender, DeploymentProgressEventArgs e)
		{
			_statusManager.RaiseProgress(e);
		}
		
		private void DisposeStatusUploader()
		{
			StatusUploader uploader;

			lock (_lock)
			{
				uploader = _statusUploader;
				_statusUploader = null;
			}
			
			if (uploader != null)
			{
				uploader.Completed -= StatusUploader_Completed;
				uploader.Error -= StatusUploader_Error;
				uploader.Progress -= StatusUploader_Progress;
				uploader.Dispose();
			}
		}
		
		# endregion

		#region Play Log Uploader

		public event EventHandler<FieldEventArgs<PlayLogUploadInfo>> PlayLogUploaded;

		protected virtual void OnPlayLogUploaded(FieldEventArgs<PlayLogUploadInfo> e)
		{
			var handler = PlayLogUploaded;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		private void ClearWhenPlayLogsLastFailed()
		{
			lock (_lock)
			{
				_whenPlayLogsLastFailed = DateTime.MinValue;
			}
		}

		private bool IsPlayLogUploadInTimeout(DateTime dtUtc)
		{
			lock (_lock)
			{
				return IsInTimeout(_whenPlayLogsLastFailed, dtUtc);
			}
		}

		private void SetWhenPlayLogsLastFailed(DateTime value)
		{
			lock (_lock)
			{
				_whenPlayLogsLastFailed = value;
			}
		}

		/// <summary>
		/// A missing log directory stops the request before any queueing. Otherwise it behaves like
		/// the status upload: one uploader at a time, with extra requests queued as
		/// UploadPlayLogsCommand.
		/// </summary>
		internal void StartPlayLogUploadCheck(DateTime dtUtc, DateTime lastUploadTimeUtc, DeploymentConfiguration deploymentConf)
		{
			string logDirectory = Paths.LocalContentPlayerProfileLogPath();
			if (!Directory.Exists(logDirectory))
			{
				Logging.Logger.Error("StartPlayLogUploadCheck: Log directory \"" + logDirectory + "\" does not exist.");
				return;
			}

			PlayLogUploader uploader;
			lock (_lock)
			{
				if (_playLogUploader != null)
				{
					EnqueueCommand(new UploadPlayLogsCommand(lastUploadTimeUtc, deploymentConf));
					return;
				}
				if (deploymentConf.Settings.ConnectionProperties == null)
				{
					Logging.Logger.Error("StartPlayLogUploadCheck: can't start play log upload, because connection properties are null.");
					return;
				}
				
				var client = new RemoteDeployClient(_layerFactory)
				{
					ConnectionProperties = (SftpConnectionProperties)deploymentConf.Settings.ConnectionProperties.Clone(),
				};
				InitializeRemoteDeployClient(client);

				uploader = _playLogUploader = new PlayLogUploader(client);
			}

			uploader.Completed += PlayLogUploader_Completed;
			uploader.Error += PlayLogUploader_Error;
			uploader.Progress += PlayLogUploader_Progress;

			uploader.Upload(logDirectory, dtUtc, lastUploadTimeUtc, deploymentConf.Settings.IdExpanded);
		}

		private void PlayLogUploader_Progress(object sender, DeploymentProgressEventArgs e)
		{
			_statusManager.RaiseProgress(e);
		}

		/// <summary>
		/// Starts the one-minute play-log timeout, disposes the uploader, reports the error, and
		/// lets the next queued command run.
		/// </summary>
		private void PlayLogUploader_Error(object sender, DeploymentErrorEventArgs e)
		{
			DateTime utcStart = DateTime.UtcNow;
			SetWhenPlayLogsLastFailed(utcStart);
			e.TimeoutUntil = utcStart + DeploymentFailureTimeout;
			DisposePlayLogUploader();
			_statusManager.RaiseError(e);
			CheckPendingCommands(); 
		}

		/// <summary>
		/// Completion from an uploader that is no longer current is ignored; otherwise the failure
		/// time is cleared and PlayLogUploaded is raised after disposal.
		/// </summary>
		private void PlayLogUploader_Completed(object sender, EventArgs e)
		{
			Logging.Logger.Info("Completing play log upload check.");

			PlayLogUploadInfo uploadInfo;

			lock (_lock)
			{
				if (_playLogUploader == null)
				{
					Logging.Logger.Error("PlayLogUploader_Completed: _playLogUploader is null");
					return;
				}
				if (sender != _playLogUploader)
				{
					Logging.Logger.Error("PlayLogUploader_Completed: sender != _playLogUploader");
					return;
				}

				uploadInfo = _playLogUploader.UploadInfo;
				ClearWhenPlayLogsLastFailed();
			}

			DisposePlayLogUploader();
			OnPlayLogUploaded(new FieldEventArgs<PlayLogUploadInfo>(uploadInfo));
		}

		private void DisposePlayLogUploader()
		{
			PlayLogUploader uploader;

			lock (_lock)
			{
				uploader = _playLogUploader;
				_playLogUploader = null;
			}

			if (uploader != null)
			{
				uploader.Completed -= PlayLogUploader_Completed;
				uploader.Error -= PlayLogUploader_Error;
				uploader.Progress -= PlayLogUploader_Progress;
				uploader.Dispose();
			}
		}
		#endregion

		#region IDisposable Members

		public bool IsDisposed { get; private set; }

		/// <summary>
		/// The finalizer passes false, so only IsDisposed is set and no managed objects are
		/// touched.
		/// </summary>
		~ServiceDeploymentManager()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Managed resources are released only on the first Dispose(true). Event handlers check
		/// IsDisposed and treat operations still in flight as canceled.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!this.IsDisposed)
			{
				if (disposing)
				{
					DisposePushDeploymentListener();
					DisposeDeployToDiskClient();
					DisposeDownloadClient();
					DisposePlayLogUploader();
					DisposeStatusUploader();
					DisposeDriveDetector();
				}
			}
			IsDisposed = true;
		}

		#endregion

		#region Data

		private readonly DeploymentConfigurationManager _configurationManager;
		private readonly DeploymentStatusManager _statusManager;
		private readonly IDownloadService _downloadService;
		private readonly DateTime _serviceStartUtcTime;
		private readonly object _lock = new object();
		private readonly ImmediateDownloadManager _immediateDownloadManager;
		private readonly ILayerFactory _layerFactory;
		/// <summary>
		/// Queue of deferred requests, appended by EnqueueCommand and taken from the front by
		/// CheckPendingCommands; access is guarded by _lock.
		/// </summary>
		private readonly List<DeploymentCommand> _pendingCommands = new List<DeploymentCommand>();
		/// <summary>
		/// Deployments received but not yet committed, keyed by channel id; cleared when
		/// RefreshDeploymentConfigurations reloads from disk.
		/// </summary>
		private readonly List<DeploymentConfiguration> _newConfigurations = new List<DeploymentConfiguration>();
		/// <summary>
		/// One-minute window shared by the deployment, command, status and play-log failure
		/// timeouts.
		/// </summary>
		private readonly TimeSpan DeploymentFailureTimeout = TimeSpan.FromMinutes(1);
		/// <summary>
		/// Drives with a deploy-to-disk check started, so repeated arrival events for the same
		/// drive are ignored.
		/// </summary>
		private readonly List<string> _drivesBeingChecked = new List<string>();
		private TimeSpan _timeout = TimeSpan.FromSeconds(60);
		private TimeSpan _preferredChunkTransferDuration = TimeSpan.FromSeconds(1.5);
		private int _initialChunkSize = (128 * 1024);
		private int _chunkSizeSampleInterval = 15;
		
		private RemoteDeployClient _downloadClient;
		private RemoteCommandClient _remoteCommandClient;
		private StatusUploader _statusUploader;
		private PlayLogUploader _playLogUploader;
		private bool _isRefreshingDeploymentConfigs;
		private DateTime _whenStatusLastFailed = DateTime.MinValue;
		private DateTime _whenPlayLogsLastFailed = DateTime.MinValue;
		private DriveDetector _driveDetector;
		private DeployToDiskClient _deployToDiskClient;
		private PushDeploymentListener _pushDeploymentListener;

		#endregion
	}
}
