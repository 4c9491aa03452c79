/*
 * Downloads a deployment for the configured cloud channel, or from a given URL, and reads the
 * first entry of the downloaded zip as deployment data. It then downloads the referenced content
 * and hands the data to the service as a newly received deployment. A busy flag under a lock lets
 * only one refresh run at a time, and overlapping requests are logged and dropped. Automatic
 * checks are triggered by the first token after each cloud connection, at most once per five
 * minutes while the license is active. A license leaving the active state clears that throttle. On
 * failure the channel settings are reset to the supplied or previously stored settings and the
 * error is rethrown.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZALVATRO.DeviceManagement;
using ZALVATRO.PlayerCache;
using ZALVATRO.PlayerShared.CloudChannels;
using ZalvaTro.Base;
using ZalvaTro.ContentPlayerShared;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.ContentPlayerShared.IPC;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DFileShare = ContentManager.DataModel.FileShare;

namespace ContentPlayerService
{
    internal class CloudDeploymentManager : IDisposable
    {
        /// <summary>
        /// The two license manager subscriptions made here are removed only by Dispose(true).
        /// </summary>
        public CloudDeploymentManager(ServiceMain service, LicenseManager licenseManager, DownloadService downloadService)
        {
            _service = service;
            _configurationManager = service.DeploymentConfigurationManager;
            _licenseManager = licenseManager;
            _licenseManager.CloudConnected += LicenseMgr_CloudConnected;
            _licenseManager.LicenseStateChanged += LicenseMgr_LicenseStateChanged;
            _downloadService = downloadService ?? throw new ArgumentNullException(nameof(downloadService));
        }

        /// <summary>
        /// Stores the fallback used to reset the channel settings if the next refresh throws. It is
        /// cleared at the end of every refresh, so it applies to one refresh only.
        /// </summary>
        public void SetActualDeploymentSettings(CloudDeploymentSettings settings)
        {
            _actualDeploymentSettings = settings;
        }

        /// <summary>
        /// When force is true, a null version is passed to the download instead of the stored one.
        /// </summary>
        public async Task ProcessDeploymentAsync(bool force, CloudDeploymentSettings cloudSettings)
        {
            await ProcessDeploymentInternalAsync(force, null, null, cloudSettings);
        }

        /// <summary>
        /// The URL download returns only a path, so the given version is saved after processing,
        /// and the channel name comes from the deployment itself.
        /// </summary>
        public async Task ProcessDeploymentAsync(string url, string version)
        {
            await ProcessDeploymentInternalAsync(false, url, version, null);
        }

        private async Task ProcessDeploymentInternalAsync(bool force, string url, string cloudVersion, CloudDeploymentSettings cloudSettings)
        {
            // CheckBusy tests and sets the flag in one locked step, so two concurrent callers
            // cannot both continue. The finally block clears the flag again.
            if (CheckBusy())
            {
                Logging.Logger.Warn("A cloud deployment refresh was requested, but the cloud deployment manager is busy.");
                return;
            }

            bool isSpecificAddress = !string.IsNullOrWhiteSpace(url);
            string channelName = null;
            string downloadPath = null;

            try
            {
                if (isSpecificAddress)
                {
                    downloadPath = await _licenseManager.DownloadDeploymentAsync(url);
                }
                else
                {
                    string cloudChannelVersion = force ? null : DeviceSettings.ZalvatroCloudChannelVersion;
                    var downloadResult = await _licenseManager.DownloadDeploymentAsync(DeviceSettings.ZalvatroCloudChannelId, cloudChannelVersion);
                    downloadPath = downloadResult.DownloadPath;
                    cloudVersion = downloadResult.Version;
                    channelName = downloadResult.ChannelName;
                }

                if (!string.IsNullOrWhiteSpace(downloadPath))
                {
                    var channelNameFromDeployment = await ProcessDownloadedDeploymentInternalAsync(downloadPath);
                    // A name from the license manager takes precedence. The machine name found in
                    // the deployment is used only when that name is null, which is always the case
                    // for URL downloads.
                    if (channelName == null)
                    {
                        channelName = channelNameFromDeployment;
                    }

                    // Version and name are saved only after the deployment was processed without
                    // throwing, so a failed deployment does not advance the stored version.
                    if (!string.IsNullOrWhiteSpace(cloudVersion))
                    {
                        DeviceSettings.ZalvatroCloudChannelVersion = cloudVersion;
                    }

                    if (!string.IsNullOrWhiteSpace(channelName))
                    {
                        DeviceSettings.ZalvatroCloudChannelName = channelName;
                    }
                }
                else
                {
                    // An empty download path is reported to listeners as "No new data" for the
                    // default channel.
                    NotifyCheckCompleted(_defaultLocalChannel, null);
                }

                WriteIfDirty();
            }
            catch (Exception exc)
            {
                Logging.Logger.Error("Error checking deployment.", exc);
                // Example: if the caller passed settings for channel A at version 3 and the
                // download throws, id, version, type and name go back to A's values. If neither
                // source is set, the settings are left as they are.
                var resetSettings = cloudSettings ?? _actualDeploymentSettings;
                if (resetSettings != null)
                {
                    Logging.Logger.Debug($"Resetting channel settings to id={resetSettings.ChannelId}, version={resetSettings.ChannelVersion}, type={resetSettings.ChannelType}.");
                    DeviceSettings.ZalvatroCloudChannelId = resetSettings.ChannelId;
                    DeviceSettings.ZalvatroCloudChannelVersion = resetSettings.ChannelVersion;
                    DeviceSettings.ZalvatroCloudChannelType = resetSettings.ChannelType;
                    DeviceSettings.ZalvatroCloudChannelName = resetSettings.ChannelName;
                }

                throw exc;
            }
            finally
            {
                try
                {
                    // Runs on success and on failure. A deletion error is only logged, so it
                    // cannot hide the original exception.
                    if (!string.IsNullOrWhiteSpace(downloadPath))
                    {
                        File.Delete(downloadPath);
                    }
                }
                catch (Exception exc)
                {
                    Logging.Logger.Warn("Unexpected error when deleting downloaded deployment zip file.", exc);
                }

                // This block catches its own errors so that the busy flag below is still cleared.
                try
                {
                    if (DeviceSettings.IsDirty())
                    {
                        _service.CleanSettings(true, false, string.Empty, true, false);
                    }
                }
                catch (Exception exc)
                {
                    Logging.Logger.Warn("Unexpected error when cleaning Device Settings.", exc);
                }

                _actualDeploymentSettings = null;
                SetNotBusy();
            }
        }

        public bool IsConfiguredForCloudDeployments => string.IsNullOrEmpty(DeviceSettings.ZalvatroCloudChannelId) == false;

        /// <summary>
        /// Each cloud connection arms a one-shot token handler, so only the first token after a
        /// connection can trigger a check.
        /// </summary>
        private void LicenseMgr_CloudConnected(object sender, CloudConnectedEventArgs e)
        {
            _licenseManager.TokenReceived += LicenseMgr_TokenReceived;
        }

        private void LicenseMgr_TokenReceived(object sender, FieldEventArgs<TokenMessage> e)
        {
            // Unsubscribing first makes later tokens on the same connection be ignored.
            _licenseManager.TokenReceived -= LicenseMgr_TokenReceived;

            // check if this is the first time we saw a token, and we don't already have a "now" update in the pipeline.
            // Give at least 5 minutes between updates.
            TimeSpan timeMargin = TimeSpan.FromMinutes(5);
            // _checkTime starts at DateTime.MinValue, so the first token after startup passes the
            // margin test. Example: after a check at minute 0, a token at minute 3 is skipped and
            // a token at minute 6 starts a check.
            if ((_licenseManager.LicenseState == LicenseManagerLicenseState.Active && IsConfiguredForCloudDeployments && 
                (DateTime.UtcNow - _checkTime) > timeMargin))
            {
                Logging.Logger.Debug("Checking deployment after connection.");
                // The task is discarded, so the handler does not wait for the download.
                _ = ProcessDeploymentAsync(false, null);
                _checkTime = DateTime.UtcNow;
            }
        }

        private void LicenseMgr_LicenseStateChanged(object sender, LicenseManagerLicenseStateChangedEventArgs e)
        {
            // If this is a state transition from active to non-active, make sure our next time check is "now".
            if (e.OldValue == LicenseManagerLicenseState.Active && e.NewValue != LicenseManagerLicenseState.Active)
            {
                // Resetting to MinValue lets the first token after the license becomes active
                // again start a check regardless of the five-minute margin.
                _checkTime = DateTime.MinValue;
            }
        }

        /// <summary>
        /// Returns true if a refresh is already running, and the caller must stop. False means the
        /// caller now holds the flag and must call SetNotBusy.
        /// </summary>
        private bool CheckBusy()
        {
            bool result = false;

            lock (_lock)
            {
                result = _isBusy;
                if (!result)
                {
                    _isBusy = true;
                }
            }

            return result;
        }

        private void SetNotBusy()
        {
            lock (_lock)
            {
                _isBusy = false;
            }
        }

        /// <summary>
        /// Only the first zip entry is read. Cloud channels hold JSON that is converted into
        /// deployment data, and the machine name is returned. Standard channels hold XML
        /// deserialized directly, with a null result. Any other channel type throws.
        /// </summary>
        private async Task<string> ProcessDownloadedDeploymentInternalAsync(string zipFilePath)
        {
            string result = null;
            DeploymentData newData = null;

            using (Stream zipStream = File.OpenRead(zipFilePath))
            {
                using (ZipArchive zipFile = new ZipArchive(zipStream))
                {
                    // An empty zip throws, which makes the caller reset the channel settings and
                    // rethrow.
                    if (zipFile.Entries.Any() == false)
                    {
                        throw new Exception($"Invalid deployment download file: {zipFilePath}");
                    }

                    using (Stream dataStream = zipFile.Entries.First().Open())
                    {
                        if (IsCloudChannel)
                        {
                            newData = DeploymentDataFromCloudChannel(dataStream);
                            // The result is null when no machine is found, and the caller then
                            // keeps the stored name.
                            result = newData?.FindMachine()?.Name;
                        }
                        else if (IsStandardChannel)
                        {
                            newData = new XmlSerializer<DeploymentData>().FromStream(dataStream);
                        }
                        else
                        {
                            throw new InvalidDataException($"Invalid channel type: {DeviceSettings.ZalvatroCloudChannelType}.");
                        }
                    }
                }
            }

            if (newData != null)
            {
                newData.UpdateReferences();
                // The copy-source downloader returns the content items it fetched. They are
                // written to the manifest only when unused content is to be deleted.
                var copyDownloader = new CopySourceDownloader(_downloadService);
                var manifestItems = await copyDownloader.ExecuteAsync(newData);
                await CompleteDeploymentDownload(_defaultLocalChannel, newData, manifestItems);
            }

            return result;
        }

        /// <summary>
        /// Converts the JSON to deployment data sized for the screen. The default channel profile's
        /// screen bounds are used when set, otherwise the bounding rectangle of all monitors.
        /// Example: with no profile bounds and two 1920x1080 monitors side by side, the size is
        /// 3840x1080.
        /// </summary>
        private DeploymentData DeploymentDataFromCloudChannel(Stream deploymentStream)
        {
            using (var reader = new StreamReader(deploymentStream))
            {
                using (var jreader = new JsonTextReader(reader))
                {
                    var cloudChannelData = new JsonSerializer().Deserialize<CloudDeploymentData>(jreader);
                    var cloudDeploymentConverter = new CloudDeploymentConverter(cloudChannelData);

                    if (Logging.IsDebugEnabled)
                    {
                        Logging.Logger.Debug($"Profile status bounds = {ProfileStatus.ScreenBounds.Size}, Virtual screen bounds = {SystemInformation.VirtualScreen.Size}");
                    }

                    Size screenSize = default(Size);
                    if (ProfileStatus.ScreenBounds != default(Rectangle))
                    {
                        screenSize = ProfileStatus.ScreenBounds.Size;
                    }
                    else
                    {
                        screenSize = SystemInformation.VirtualScreen.Size;
                    }

                    return cloudDeploymentConverter.Convert(new SizeI() { Width = screenSize.Width, Height = screenSize.Height });
                }
            }
        }

        /// <summary>
        /// Saves NewDeployment.xml under the channel's deployment folder, optionally writes
        /// Manifest.xml, notifies listeners, and then retains the deployment. The file is written
        /// before listeners are notified.
        /// </summary>
        private async Task CompleteDeploymentDownload(string channelId, DeploymentData newData, IEnumerable<CloudContentItem> manifestItems)
        {
            if (newData != null)
            {
                // We are trying to save disk space here: although each file in our content manifest gets a 
                // unique name, there can tend to be more than one instance of each file. FMP has a facility
                // to hardlink these with a given source file. If WantUnusedContentDeleted is true, we are going
                // to nuke all the unused files, so we'll be in better shape if we revert to copies.
                newData.Company.SerializationFlags = SerializationFlags.ContentManifestAsCopies;
                new XmlSerializer<DeploymentData>().ToFile(newData, NewDeploymentDataPath(channelId));

                if (newData.WantUnusedContentDeleted)
                {
                    // Each downloaded item becomes one entry holding its file name.
                    WriteNewManifest(channelId, manifestItems);
                }

                NotifyCheckCompleted(channelId, newData);

                if (newData != null)
                {
                    await RetainNewDeployment(channelId, newData);
                }
            }
        }

        /// <summary>
        /// Listeners receive "Received new deployment" or "No new data". Only the first message is
        /// also logged at info level.
        /// </summary>
        private void NotifyCheckCompleted(string channelId, DeploymentData newData)
        {
            string message;
            if (newData != null)
            {
                message = "Received new deployment";
            }
            else
            {
                message = "No new data";
            }

            if (newData != null)
            {
                string logMessage = message + " for " + DeploymentUtil.ForWhat(channelId) + ".";
                Logging.Logger.Info(logMessage);
            }

            // Don't need to wait for the reply, if any comes.
            _ = _service.SendRequestToListenersAsync<PlayerResponseSuccess>(new PlayerRequestDeploymentProgress()
            {
                Message = message,
                ChannelId = channelId
            });
        }

        /// <summary>
        /// Downloads the deployment's immediate URLs first. It then retains the channel id and data
        /// returned by that step rather than its own arguments.
        /// </summary>
        private async Task RetainNewDeployment(string channelId, DeploymentData newData)
        {
            if (newData == null)
            {
                Logging.Logger.Error("RetainNewDeployment: pre-condition failed. Ignoring.");
                return;
            }

            var imediatesDownloader = new ImmediateUrlsDownloader(channelId, newData, null, null);
            DeploymentReceivedEventArgs e = await imediatesDownloader.Execute(_downloadService);
            RetainNewDeploymentInternal(e.DestChannelId, e.NewData);
        }

        /// <summary>
        /// Under the lock, records the data as the pending configuration for the channel, adding a
        /// new one or replacing the old data. If newData is null, it falls back to the current
        /// configuration's data. The service is notified outside the lock, so its handler never
        /// runs while _lock is held.
        /// </summary>
        private void RetainNewDeploymentInternal(string channelId, DeploymentData newData)
        {
            lock (_lock)
            {
                var oldConfig = FindNewConfiguration(channelId);
                if (oldConfig == null)
                {
                    _newConfigurations.Add(new DeploymentConfiguration(channelId, newData, null, null));
                }
                else
                {
                    oldConfig.Data = newData;
                }

                var deploymentConfiguration = FindCurrentConfiguration(channelId);
                if (deploymentConfiguration != null && newData == null)
                {
                    newData = deploymentConfiguration.Data;
                }
            }

            if (newData == null)
            {
                Logging.Logger.Error("RetainNewDeployment: \"newData\" was null.");
                return;
            }

            string destChannelId = DeploymentCommitter.DestinationChannelId(channelId, newData);
            _service.HandleNewDeploymentReceived(new DeploymentReceivedEventArgs(destChannelId, newData, null, null));
        }

        private static string NewDeploymentDataPath(string channelId)
        {
            return Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "NewDeployment.xml");
        }

        /// <summary>
        /// Channel ids are matched with Paths.AreChannelIdsEqual. The lock can be re-entered by the
        /// same thread, so calls from inside RetainNewDeploymentInternal's lock work.
        /// </summary>
        private DeploymentConfiguration FindNewConfiguration(string channelId)
        {
            lock (_lock)
            {
                return _newConfigurations.FirstOrDefault(x => Paths.AreChannelIdsEqual(x.ChannelId, channelId));
            }
        }

        private DeploymentConfiguration FindCurrentConfiguration(string channelId)
        {
            return _configurationManager.FindCurrentConfiguration(channelId);
        }

        private void WriteNewManifest(string channelId, IEnumerable<CloudContentItem> manifestItems)
        {
            var manifest = new ContentManifest();

            foreach (var item in manifestItems)
            {
                manifest.Entries.Add(new ContentManifestEntry()
                {
                    Path = item.FileName
                });
            }

            string filePath = Path.Combine(Paths.LocalDeploymentManagerPath(channelId), "Manifest.xml");
            new XmlSerializer<ContentManifest>().ToFile(manifest, filePath);
        }

        /// <summary>
        /// Exceptions from here reach the catch block that resets the channel settings.
        /// </summary>
        private void WriteIfDirty()
        {
            _service.CleanSettings(true, true, null, true, true);
        }

        /// <summary>
        /// Errors are logged, not thrown. settings.Clean runs only after the write succeeds, so a
        /// failed write leaves the settings dirty.
        /// </summary>
        public void WriteSettingsToFile(string channelId, DeploymentSettings settings)
        {
            try
            {
                new XmlSerializer<DeploymentSettings>().ToFile(settings, Paths.DeploymentSettingsPath(channelId));
                settings.Clean();
            }
            catch (Exception exc)
            {
                Logging.Logger.Error($"Failed to write settings file for configuration \"{channelId}\".", exc);
            }
        }

        /// <summary>
        /// Channel type matching ignores case, so "Cloud" and "CLOUD" both count.
        /// </summary>
        private bool IsCloudChannel => StringComparer.OrdinalIgnoreCase.Equals(DeviceSettings.ZalvatroCloudChannelType, "cloud");

        private bool IsStandardChannel => StringComparer.OrdinalIgnoreCase.Equals(DeviceSettings.ZalvatroCloudChannelType, "standard");

        private DeviceSettings DeviceSettings => _service.DeviceSettings;

        /// <summary>
        /// Always the profile of the default channel, whose screen bounds size converted cloud
        /// deployments.
        /// </summary>
        private ProfileStatus ProfileStatus => _service.ProfileStatusFor(_defaultLocalChannel);

        #region IDisposable Support

        public bool IsDisposed { get; private set; }

        ~CloudDeploymentManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the explicit Dispose path removes the license manager subscriptions.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
            {
                return;
            }

            if (disposing)
            {
                _licenseManager.CloudConnected -= LicenseMgr_CloudConnected;
                _licenseManager.LicenseStateChanged -= LicenseMgr_LicenseStateChanged;
            }

            IsDisposed = true;
        }
        #endregion

        /// <summary>
        /// Channel id under which every deployment processed here is saved and reported.
        /// </summary>
        private const string _defaultLocalChannel = "(default)";

        private readonly ServiceMain _service;
        private readonly DownloadService _downloadService;
        private readonly DeploymentConfigurationManager _configurationManager;
        private readonly LicenseManager _licenseManager;
        /// <summary>
        /// Read and written only under _lock.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Left at DateTime.MinValue until the first check, so that check is never throttled.
        /// </summary>
        private DateTime _checkTime;
        private CloudDeploymentSettings _actualDeploymentSettings;

        private readonly object _lock = new object();
        /// <summary>
        /// Pending configurations per channel, guarded by _lock.
        /// </summary>
        private readonly List<DeploymentConfiguration> _newConfigurations = new List<DeploymentConfiguration>();
    }
}
