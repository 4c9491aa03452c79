/*
 * Downloads a deployment package for the device's cloud channel, or from an explicit URL, unpacks
 * it and hands the result to MainTask. ProcessDeploymentInternalAsync uses a busy flag to block
 * overlapping runs, fetches the zip through LicenseManager and parses its first entry by channel
 * type. It then downloads the content, writes NewDeployment.xml and optionally Manifest.xml,
 * notifies listeners and passes the data to MainTask.HandleNewDeploymentReceived. Channel id,
 * version, type and name live in MainTask's DeviceSettings; they are updated on success and reset
 * from a CloudDeploymentSettings snapshot on failure. License events start an automatic check when
 * a connection delivers a token.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;
using ZALVATRO.DeviceManagement;
using ZALVATRO.PlayerCache;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Location = ContentManager.DataModel.Location;

namespace ZALVATRO.ContentPlayerTasks
{
	class CloudDeploymentManager : IDisposable
	{
		/// <summary>
		/// Guards _isBusy and _newConfigurations; the busy flag is tested and set in one locked
		/// step, so two refreshes cannot both start.
		/// </summary>
		private readonly object _lock = new object();

		private readonly MainTask _mainTask;
		private readonly DownloadService _downloadService;
		private readonly DeploymentConfigurationManager _configurationManager;
		private readonly LicenseManager _licenseManager;
		/// <summary>
		/// Deployments kept by this manager, one entry per channel id as compared by
		/// Paths.AreChannelIdsEqual; a later deployment for the same channel replaces the data in
		/// place.
		/// </summary>
		private readonly List<DeploymentConfiguration> _newConfigurations = new List<DeploymentConfiguration>();
		private bool _isBusy;
		/// <summary>
		/// UTC time of the last automatic check after a token. DateTime.MinValue, the default,
		/// means no recent check, so the next token triggers one.
		/// </summary>
		private DateTime _checkTime;
		/// <summary>
		/// Fallback snapshot for the error path when the caller passes no settings; it is cleared
		/// at the end of every run, so it serves one run only.
		/// </summary>
		private CloudDeploymentSettings? _actualDeploymentSettings;

		public CloudDeploymentManager(MainTask mainTask, LicenseManager licenseManager, DownloadService downloadService) {
			_mainTask = mainTask;
			_configurationManager = mainTask.DeploymentConfigurationManager;
			_licenseManager = licenseManager;
			// These two handlers stay attached until Dispose, while TokenReceived is attached once
			// per connection in LicenseMgr_CloudConnected.
			_licenseManager.CloudConnected += LicenseMgr_CloudConnected;
			_licenseManager.LicenseStateChanged += LicenseMgr_LicenseStateChanged;
			_downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
		}

		public void SetActualDeploymentSettings(CloudDeploymentSettings? settings) {
			_actualDeploymentSettings = settings;
		}

		public async Task ProcessDeploymentAsync(bool force, CloudDeploymentSettings? cloudSettings) {
			await ProcessDeploymentInternalAsync(force, url: null, cloudVersion: null, cloudSettings);
		}

		public async Task ProcessDeploymentAsync(string url, string version) {
			await ProcessDeploymentInternalAsync(false, url, version, null);
		}

		/// <summary>
		/// A manual run (non-blank url) downloads from the URL and takes cloudVersion from the
		/// caller. A channel run asks LicenseManager for the configured channel and takes the
		/// version and name from the reply.
		/// </summary>
		private async Task ProcessDeploymentInternalAsync(bool force, string? url, string? cloudVersion, CloudDeploymentSettings? cloudSettings) {
			// True means a run is already in progress, and then this request is dropped with a
			// warning, not queued.
			if (SetBusyIfNotBusy()) {
				Logging.Logger.Warn("A cloud deployment refresh was requested, but the cloud deployment manager is busy.");
				return;
			}
			bool isManual = !string.IsNullOrWhiteSpace(url);
			string? channelName = null;
			string? downloadPath = null;
			try {
				if (isManual) {
					downloadPath = await _licenseManager.DownloadDeploymentAsync(url!); ;
				} else {
					// force sends null instead of the stored version; a blank DownloadPath in the
					// reply is treated below as no new data.
					string? currentVersion = force ? null : DeviceSettings.ZalvatroCloudChannelVersion;
					CloudDeploymentInfo info = await _licenseManager.DownloadDeploymentAsync(DeviceSettings.ZalvatroCloudChannelId!, currentVersion);
					downloadPath = info.DownloadPath;
					cloudVersion = info.Version;
					channelName = info.ChannelName;
				}
				// A blank path means nothing was downloaded, but listeners still get a "No new
				// data" progress message for the default channel.
				if (!string.IsNullOrWhiteSpace(downloadPath)) {
					string? eventName = await ProcessDownloadedDeploymentInternalAsync(downloadPath!);
					// For a manual run channelName is still null here, so the machine name found
					// in a cloud-channel package is used.
					channelName ??= eventName;
					// Version and name are stored only after processing has succeeded; an
					// exception above leaves them unchanged, and the catch block may reset them.
					if (!string.IsNullOrWhiteSpace(cloudVersion)) DeviceSettings.ZalvatroCloudChannelVersion = cloudVersion; // Store the cloud update-pending version in the DeviceSettings.
					if (!string.IsNullOrWhiteSpace(channelName)) DeviceSettings.ZalvatroCloudChannelName = channelName;
				} else {
					NotifyCheckCompleted("(default)", null);
				}
				WriteIfDirty();
			} catch (Exception ex) {
				Logging.Logger.Error("Error checking deployment.", ex);
				// The caller's snapshot takes priority over the one set through
				// SetActualDeploymentSettings; with neither, the settings stay as they were.
				var settings = cloudSettings ?? _actualDeploymentSettings;
				if (settings != null) {
					Logging.Logger.Debug($"Resetting channel settings to id={settings.ChannelId}, version={settings.ChannelVersion}, type={settings.ChannelType}.");
					DeviceSettings.ZalvatroCloudChannelId = settings.ChannelId;
					DeviceSettings.ZalvatroCloudChannelVersion = settings.ChannelVersion;
					DeviceSettings.ZalvatroCloudChannelType = settings.ChannelType;
					DeviceSettings.ZalvatroCloudChannelName = settings.ChannelName;
				}
				// The exception is rethrown after the reset so callers still see the failure; the
				// finally block runs on both paths.
				throw;
			} finally {
				try {
					// The zip is deleted on success and failure alike, and a delete error is only
					// logged, so it cannot replace the original exception.
					if (!string.IsNullOrWhiteSpace(downloadPath)) File.Delete(downloadPath!);
				} catch (Exception ex) {
					Logging.Logger.Warn("Unexpected error when deleting downloaded deployment zip file.", ex);
				}
				// Writes the settings if the success path or the reset in the catch block left
				// them dirty.
				try {
					// Make sure new channel ID/version get stored in ddeviceSettings.xml.
					if (DeviceSettings.IsDirty()) _mainTask.CleanSettings(true, false, string.Empty, true, false);
				} catch (Exception ex) {
					Logging.Logger.Warn("Unexpected error when cleaning Device Settings.", ex);
				}
				// The snapshot is cleared and the busy flag released last, so the next run starts
				// with no stale fallback settings.
				_actualDeploymentSettings = null;
				SetNotBusy();
			}
		}

		/// <summary>
		/// True once a non-empty channel id is stored; it gates the automatic check after a token.
		/// </summary>
		public bool IsConfiguredForCloudDeployments {
			get {
				return !string.IsNullOrEmpty(DeviceSettings.ZalvatroCloudChannelId);
			}
		}

		private void LicenseMgr_CloudConnected(object? sender, CloudConnectedEventArgs e) {
			// Each cloud connection arms a one-shot check for the next token.
			_licenseManager.TokenReceived += LicenseMgr_TokenReceived;
		}

		private void LicenseMgr_TokenReceived(object? sender, FieldEventArgs<TokenMessage> e) {
			// The handler detaches itself first, so only the first token after a connection can
			// start a check.
			_licenseManager.TokenReceived -= LicenseMgr_TokenReceived;
			TimeSpan recentCheck = TimeSpan.FromMinutes(5);
			// Example: licensed, with a channel set, and last checked at 10:00 UTC; a token at
			// 10:03 is ignored and one at 10:06 starts a check. The check runs unawaited, so the
			// busy flag is what keeps it from overlapping a running one.
			if (_licenseManager.LicenseState == LicenseManagerLicenseState.Licensed && IsConfiguredForCloudDeployments && (DateTime.UtcNow - _checkTime > recentCheck)) {
				Logging.Logger.Debug("Checking deployment after connection.");
				ProcessDeploymentAsync(false, null);
				_checkTime = DateTime.UtcNow;
			}
		}

		private void LicenseMgr_LicenseStateChanged(object? sender, LicenseManagerLicenseStateChangedEventArgs e) {
			// Leaving the licensed state resets the timer, so the first token after relicensing
			// checks right away, even within five minutes.
			if (e.OldValue == LicenseManagerLicenseState.Licensed && e.NewValue != LicenseManagerLicenseState.Licensed) _checkTime = DateTime.MinValue;
		}

		/// <summary>
		/// Returns the machine name from a cloud-channel package, or null for a standard channel;
		/// errors are logged and rethrown.
		/// </summary>
		private async Task<string?> ProcessDownloadedDeploymentInternalAsync(string zipFilePath) {
			string? downloadEventName = null;
			try {
				DeploymentData? newData = null;
				using (Stream deploymentStream = File.OpenRead(zipFilePath))
				using (var zipArchive = new ZipArchive(deploymentStream)) {
					// Only the first zip entry is read, and an empty archive fails the run.
					if (!zipArchive.Entries.Any()) throw new Exception($"Invalid deployment download file: {zipFilePath}");
					using (Stream deploymentDataStream = zipArchive.Entries.First().Open()) {
						// Channel type comes from DeviceSettings and is compared ignoring case;
						// any value other than cloud or standard throws.
						if (IsCloudChannel) {
							newData = DeploymentDataFromCloudChannel(deploymentDataStream);
							// The matched machine's name becomes the channel name when the server
							// supplied none.
							var machineData = newData?.FindMachine();
							downloadEventName = machineData?.Name;
						} else if (IsStandardChannel) {
							newData = new XmlSerializer<DeploymentData>().FromStream(deploymentDataStream);
						} else throw new InvalidDataException("Invalid channel type: " + DeviceSettings.ZalvatroCloudChannelType + ".");
					}
				}
				// No machine corresponds to this device, so no deployment data.
				if (newData != null) {
					newData.UpdateReferences();
					// The downloader's returned items become the Manifest.xml entries when unused
					// content is to be deleted.
					var contentItems = await new CopySourceDownloader(_downloadService).ExecuteAsync(newData);
					// Deployments from this path are always stored under the "(default)" channel
					// id, not the cloud channel id.
					await CompleteDeploymentDownload("(default)", newData, contentItems);
				}
			} catch (Exception ex) {
				Logging.Logger.Error("Error downloading deployment", ex);
				throw;
			}
			return downloadEventName;
		}

		private bool IsCloudChannel {
			get { return "cloud".Equals(DeviceSettings.ZalvatroCloudChannelType, StringComparison.OrdinalIgnoreCase); }
		}

		private bool IsStandardChannel {
			get { return "standard".Equals(DeviceSettings.ZalvatroCloudChannelType, StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// A cloud-channel package is read as text and converted to DeploymentData sized to the
		/// player's screen.
		/// </summary>
		private DeploymentData? DeploymentDataFromCloudChannel(Stream deploymentStream) {
			using (var reader = new StreamReader(deploymentStream)) {
				var converter = new CloudDeploymentConverter();
				if (Logging.IsDebugEnabled) Logging.Logger.Debug(
					$"Profile status bounds = {ProfileStatus.ScreenBounds.Size}, " +
					$"Virtual screen bounds = {SystemInformation.VirtualScreen.Size}");
				// Uses the default profile's screen bounds when they are set, or else the whole
				// virtual screen; for example, two 1920x1080 monitors side by side give 3840x1080.
				var deploymentSize = ProfileStatus.ScreenBounds != Rectangle.Empty
					? ProfileStatus.ScreenBounds.Size
					: SystemInformation.VirtualScreen.Size;
				return converter.Convert(reader.ReadToEnd(), new ZalvaTro.Base.SizeI {
					Height = deploymentSize.Height,
					Width = deploymentSize.Width
				});
			}
		}

		/// <summary>
		/// Order matters: NewDeployment.xml and the manifest are written first, then listeners are
		/// told, and only then is the deployment kept and handed to MainTask.
		/// </summary>
		private async Task CompleteDeploymentDownload(string channelId, DeploymentData? newData, IEnumerable<CloudContentItem> manifestItems) {
			// Do not store unique license numbers. If we become disconnected, 
			// we cannot share replacement numbers.
			((Location)newData.Company).SerializationFlags = SerializationFlags.DontSaveUniqueLicenseNumbers;
			new XmlSerializer<DeploymentData>().ToFile(newData, NewDeploymentDataPath(channelId));
			// Manifest.xml lists the downloaded content file paths for this channel; it is written
			// only when the deployment asks for unused content to be deleted.
			if (newData.WantUnusedContentDeleted) WriteNewManifest(channelId, manifestItems);
			// Make all notifications after the files are written and before the config is updated.
			NotifyCheckCompleted(channelId, newData);
			if (newData is not null) {
				await RetainNewDeployment(channelId, newData);
			}
		}

		private void NotifyCheckCompleted(string channelId, DeploymentData? newData) {
			// With null data the message is "No new data" and nothing is logged, but listeners get
			// a progress request either way, sent without awaiting.
			string message = (newData == null) ? "No new data" : "Received new deployment";
			if (newData is not null) {
				string details = message + " for " + DeploymentUtil.ForWhat(channelId) + ".";
				Logging.Logger.Info(details);
			}
			_mainTask.SendRequestToListenersAsync<PlayerResponseSuccess>(
				new PlayerRequestDeploymentProgress {
					Message = message,
					ChannelId = channelId,
				});
		}

		private async Task RetainNewDeployment(string channelId, DeploymentData? newData) {
			// The downloader returns a destination channel and data, and those, not the inputs,
			// are kept.
			var helper = new ImmediateUrlsDownloader(channelId, newData, null, null);
			var deploymentReceivedEventArgs = await helper.Execute(_downloadService);
			RetainNewDeploymentInternal(deploymentReceivedEventArgs.DestChannelId, deploymentReceivedEventArgs.NewData);
		}

		/// <summary>
		/// Updates or adds the channel's entry in _newConfigurations under the lock, then reports
		/// the deployment to MainTask outside it.
		/// </summary>
		private void RetainNewDeploymentInternal(string channelId, DeploymentData? newData) {
			string destinationChannelId;
			lock (_lock) {
				var newConfiguration = FindNewConfiguration(channelId);
				if (newConfiguration == null) _newConfigurations.Add(new DeploymentConfiguration(channelId, newData, null, null));
				else newConfiguration.Data = newData;
				var currentConfiguration = FindCurrentConfiguration(channelId);
				// When there is no new data, the channel's current configuration data, if any, is
				// reported instead.
				if (currentConfiguration != null && newData == null) newData = currentConfiguration.Data;
			}
			// DeploymentCommitter derives the channel id that MainTask receives from the id and
			// the data.
			destinationChannelId = DeploymentCommitter.DestinationChannelId(channelId, newData);
			_mainTask.HandleNewDeploymentReceived(new DeploymentReceivedEventArgs(destinationChannelId, newData, null, null));
		}

		/// <summary>
		/// Same per-channel folder as Manifest.xml.
		/// </summary>
		static private string NewDeploymentDataPath(string channelId) {
			return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "NewDeployment.xml");
		}

		/// <summary>
		/// Called from inside the lock in RetainNewDeploymentInternal; a C# lock can be re-entered
		/// on the same thread, so this does not block.
		/// </summary>
		private DeploymentConfiguration? FindNewConfiguration(string channelId) {
			lock (_lock) {
				return _newConfigurations.FirstOrDefault(x => Paths.AreChannelIdsEqual(x.ChannelId, channelId));
			}
		}

		private DeploymentConfiguration? FindCurrentConfiguration(string channelId) {
			return _configurationManager.FindCurrentConfiguration(channelId);
		}

		private void WriteNewManifest(string channelId, IEnumerable<CloudContentItem> manifestItems) {
			var manifest = new ContentManifest();
			foreach (CloudContentItem item in manifestItems) {
				manifest.Entries.Add(new ContentManifestEntry { Path = item.FileName });
			}
			string path = Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "Manifest.xml");
			new XmlSerializer<ContentManifest>().ToFile(manifest, path);
		}

		private void WriteIfDirty() {
			_mainTask.CleanSettings(true, true, null, true, true);
		}

		/// <summary>
		/// Read through MainTask on each use, so settings replaced there are seen here.
		/// </summary>
		private ContentManager.DataModel.DeviceSettings DeviceSettings {
			get { return _mainTask.DeviceSettings; }
		}

		private ProfileStatus ProfileStatus {
			get { return _mainTask.DefaultProfileStatus; }
		}

		/// <summary>
		/// Returns the previous state: false means this caller set the flag, now owns the run and
		/// must call SetNotBusy.
		/// </summary>
		private bool SetBusyIfNotBusy() {
			bool wasBusy;
			lock (_lock) {
				wasBusy = _isBusy;
				if (!wasBusy) _isBusy = true;
			}
			return wasBusy;
		}

		private void SetNotBusy() {
			lock (_lock) {
				_isBusy = false;
			}
		}

		public bool IsDisposed { get; private set; }

		~CloudDeploymentManager() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Detaches only the connection and license-state handlers; a TokenReceived handler armed
		/// by a connection stays attached until a token arrives.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			System.Diagnostics.Debug.Assert(disposing, "CloudDeploymentManager: disposing is false.");
			if (IsDisposed) return;
			if (disposing) {
				_licenseManager.CloudConnected -= LicenseMgr_CloudConnected;
				_licenseManager.LicenseStateChanged -= LicenseMgr_LicenseStateChanged;
			}
			IsDisposed = true;
		}
	}
}
