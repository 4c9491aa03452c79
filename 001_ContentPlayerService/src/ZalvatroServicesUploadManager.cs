/*
 * Coordinates reporting to the ZalvaTro Services server. It holds the device settings, status,
 * profiles and deployment configurations that the uploaders read. It owns one log uploader and
 * builds a status or screenshot uploader for each request. Uploaders call back into it to register
 * the player, broadcast messages, request a device clean and record upload times, and those
 * requests surface as MessageBroadcastRequested and CleanDeviceRequested. It caches the player
 * profile the server last returned, together with the connection used, so EnsurePlayerRegistered
 * posts only when something changed.
 */
using ContentManager.DataModel;
using System;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using ContentManager.Util;
using ZalvaTro.WebServicesClient;
using static Logging;
using ZalvaTro.WebServicesShared;


namespace ContentPlayerService
{
    /// <summary>
    /// Manages uploading of status, logs, and potentially other data to ZalvaTro Services applications.
    /// </summary>
    /// <remarks>
    /// The object created here takes care of the status, logs, screenshots, etc, after the Open and Close methods are called.  Public methods of this class are available to the
    /// DownloadManager and can be passed onto the service.  The messaging architecture is very loosely structured and should have been implemented with a mediator pattern, etc, but it is what it is.
    /// </remarks>
    internal class ZalvatroServicesUploadManager : IDisposable
    {
        /// <summary>
        /// Injected dependencies, held but not disposed here; only _logUploader is created and
        /// disposed by this class.
        /// </summary>
        private readonly DeviceSettings _deviceSettings;
        private readonly DeviceStatus _deviceStatus;
        private readonly PlayerProfileManager _profileManager;
        private readonly DeploymentConfigurationManager _deploymentConfigurationManager;
        private readonly LogFileProcessor _logFileProcessor;
        private readonly LogUploader _logUploader;

        /// <summary>
        /// Guards the two cached registration fields only; the network call in
        /// EnsurePlayerRegistered runs outside it.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Last profile the server returned; null until the first successful registration and again
        /// after ClearPlayerRegistrationInfo.
        /// </summary>
        private ZalvaTro.WebServicesShared.PlayerProfile _playerProfile;
        /// <summary>
        /// Connection used for that registration; a different one forces a new post.
        /// </summary>
        private SftpConnectionProperties _playerProfileConnectionProps;

        public ZalvatroServicesUploadManager(DeviceSettings deviceSettings, DeviceStatus deviceStatus, PlayerProfileManager profileManager, DeploymentConfigurationManager deploymentConfigurationManager, LogFileProcessor logFileProcessor)
        {
            _deviceSettings = deviceSettings;
            _deviceStatus = deviceStatus;
            _profileManager = profileManager;
            _deploymentConfigurationManager = deploymentConfigurationManager;
            _logFileProcessor = logFileProcessor;
            // The log uploader gets this manager so it can call back for messages and upload
            // times.
            _logUploader = new LogUploader(this, logFileProcessor);
        }

        public TimeSpan LogUploadTime(TimeWindow window, double sendLogsWindowFraction)
        {
            // Computation is left entirely to the log uploader.
            return _logUploader.LogUploadTime(window, sendLogsWindowFraction);
        }

        public void UploadLogsAsync(bool fromCommand, bool sendAllLogs)
        {
            _logUploader.ExecuteAsync(fromCommand, sendAllLogs);
        }

        public void UploadStatusAsync(bool includeFileInfo)
        {
            // Built afresh for each call; this method keeps no reference to it after starting
            // ExecuteAsync.
            ZalvatroServicesStatusUploader statusUploader = new ZalvatroServicesStatusUploader(this);
            statusUploader.ExecuteAsync(includeFileInfo);
        }

        public async Task UploadScreenshotAsync()
        {
            // Checked before any uploader is built; the failure is logged and broadcast as an
            // error under the "LogUpload" type, and the method returns normally.
            if (null == _deviceSettings.ZalvatroServicesConnectionProperties)
            {
                string message = "Can't upload screenshot: ZalvaTro Services connection properties not set.";
                Logger.Error(message);
                OnMessageBroadcastRequested(new ServiceMessageEventArgs("LogUpload", message, null, true));
                return;
            }

            await new ScreenshotUploader(this).ExecuteAsync();
        }

        /// <summary>
        /// Errors for one channel are logged and skipped, so the array holds files only for
        /// channels that could be read and may be empty.
        /// </summary>
        public ContentFileInfo[] ChannelFileInfos(IEnumerable<string> channelIds)
        {
            List<ContentFileInfo> fileInfos = new List<ContentFileInfo>();
            foreach (string channelId in channelIds)
            {
                try
                {
                    GetChannelFileInfo(channelId, fileInfos);
                }
                catch (Exception e)
                {
                    Logger.Error("Error getting file info for " + DeploymentUtil.ForWhat(channelId) + ".", e);
                }
            }
            return fileInfos.ToArray();
        }

        /// <summary>
        /// Errors propagate here. The first collected entry is the deployment file when it exists;
        /// the result is null when nothing was found.
        /// </summary>
        public ContentFileInfo ChannelFileInfo(string channelId)
        {
            List<ContentFileInfo> fileInfos = new List<ContentFileInfo>();
            GetChannelFileInfo(channelId, fileInfos);
            return fileInfos.FirstOrDefault();
        }

        private void GetChannelFileInfo(string channelId, List<ContentFileInfo> fis)
        {
            // Only the channel folder is checked; a missing content folder inside it makes
            // EnumerateFiles throw instead.
            if (!Directory.Exists(Paths.LocalChannelPath(channelId)))
            {
                throw new DirectoryNotFoundException();
            }

            // Every entry's path is made relative to the player root.
            string relativeTo = Paths.LocalContentPlayerRoot;

            // Include the deployment, lite deployment and attributes files as individual files.  These are useful for debugging/sanity checking deployments.
            foreach (string path in new string[] { Paths.DeploymentPath(channelId), Paths.DeploymentLitePath(channelId), Paths.AttributesPath(channelId) })
            {
                FileInfo filesystemFileInfo = new FileInfo(path);
                if (filesystemFileInfo.Exists)
                {
                    fis.Add(ContentFileInfo.FromSystemFileInfo(filesystemFileInfo, relativeTo));
                }
            }

            // Enumerate any files in the player's channel content folder.
            DirectoryInfo channelDirInfo = new DirectoryInfo(Paths.LocalContentPath(channelId));
            // Recurses through all subfolders; these entries follow the descriptive files already
            // added to the list.
            fis.AddRange(channelDirInfo.EnumerateFiles("*", SearchOption.AllDirectories).Select(x => ContentFileInfo.FromSystemFileInfo(x, relativeTo)));
        }

        /// <summary>
        /// Posts the player to the server only when nothing is cached, the connection properties
        /// changed, or the proposed profile differs from the cached one. Otherwise it returns the
        /// cached profile without a network call. The throwing of a null
        /// zalvatroServicesConnectionProps is not handled here.
        /// </summary>
        public ZalvaTro.WebServicesShared.PlayerProfile EnsurePlayerRegistered(PlayerWebApiClient playerClient, SftpConnectionProperties zalvatroServicesConnectionProps)
        {
            ZalvaTro.WebServicesShared.PlayerProfile profile;
            SftpConnectionProperties oldConnProps;
            lock (_lock)
            {
                profile = _playerProfile;
                oldConnProps = _playerProfileConnectionProps;
            }

            // Compared against the snapshot, so a first call with nothing cached counts as a
            // change.
            bool connectionsChanged = !zalvatroServicesConnectionProps.Equals(oldConnProps);

            string hostname = Dns.GetHostName();
            // The license installation serial is what gets sent as InstallGuid.
            string serial = _deviceSettings.LicenseInstallationSerial;

            // Present data as good as we know it.
            ZalvaTro.WebServicesShared.PlayerProfile proposedPlayerProfile = new ZalvaTro.WebServicesShared.PlayerProfile()
            {
                Name = hostname,
                InstallGuid = serial,
                TimeZoneId = TimeZoneInfo.Local.Id,
                PublicId = null != _playerProfile ? _playerProfile.PublicId : Guid.Empty,
                PlayerPlatformId = (int)PlayerPlatform.WindowsPC,
            };

            // One entry per player profile. The default profile is sent with an empty name, and
            // each entry carries the expanded deployment ID of its channel override, or an empty
            // string.
            var profileData = new List<ZalvaTro.WebServicesShared.ProfileData>();
            foreach (KeyValuePair<string, ContentManager.DataModel.PlayerProfile> kvp in AllProfiles)
            {
                var currProfileData = new ZalvaTro.WebServicesShared.ProfileData()
                {
                    ProfileName = Paths.IsDefaultProfile(kvp.Key) ? string.Empty : kvp.Key, // if it's the default profile, then it has an empty ProfileName
                };

                // Null when the profile has no channel override.
                string currChannelId = kvp.Value.Settings.ChannelOverride?.ChannelId;
                currProfileData.DeploymentId = ExpandedIdForChannelId(currChannelId);

                profileData.Add(currProfileData);
            }
            proposedPlayerProfile.DeviceProfiles = profileData;

            // Relies on PlayerProfile.Equals to compare the proposal with the cache. Example: the
            // same hostname, serial, time zone and profiles over an unchanged connection return
            // the cached profile without a post.
            if (null == profile || connectionsChanged || !proposedPlayerProfile.Equals(profile))
            {
                // Either we don't have the data the server knows - or ZalvaTro services server has changed (connection settings changed)
                profile = playerClient.PostPlayer(hostname, proposedPlayerProfile);

                // The cache is updated only after PostPlayer returns, so a failed post leaves the
                // old values in place and the next call tries again.
                lock (_lock)
                {
                    _playerProfile = profile;
                    _playerProfileConnectionProps = zalvatroServicesConnectionProps;
                }
            }

            return profile;
        }

        /// <summary>
        /// Forces the next EnsurePlayerRegistered call to post, and because the cached profile is
        /// gone its PublicId is sent as Guid.Empty.
        /// </summary>
        public void ClearPlayerRegistrationInfo()
        {
            lock (_lock)
            {
                _playerProfile = null;
                _playerProfileConnectionProps = null;
            }
        }

        #region Status uploader API

        public SftpConnectionProperties ZalvatroServicesConnectionProperties
        {
            get { return _deviceSettings.ZalvatroServicesConnectionProperties; }
        }

        public IEnumerable<KeyValuePair<string, ContentManager.DataModel.PlayerProfile>> AllProfiles
        {
            get { return _profileManager.AllProfiles; }
        }

        public StatusContainer StatusItemsContainer
        {
            // A new container on every read, built from the current settings, status, profiles and
            // configurations.
            get { return new StatusContainer(_deviceSettings, _deviceStatus, _profileManager, _deploymentConfigurationManager); }
        }
        #endregion


        #region Service messaging

        /// <summary>
        /// Lets uploaders raise MessageBroadcastRequested with this manager as sender.
        /// </summary>
        public void BroadcastMessage(string messageType, string message, Exception error, bool isError)
        {
            ServiceMessageEventArgs e = new ServiceMessageEventArgs(messageType, message, error, isError);
            OnMessageBroadcastRequested(e);
        }

        public void UpdateWhenLogsLastSent(DateTime when)
        {
            // Writes straight through to the shared device status object.
            _deviceStatus.WhenLogsLastSent = when;
        }

        public void UpdateStatusUploadTime(DateTime when)
        {
            _deviceStatus.StatusUploadTime = when;
        }

        public event EventHandler<ServiceMessageEventArgs> MessageBroadcastRequested;
        private void OnMessageBroadcastRequested(ServiceMessageEventArgs e)
        {
            MessageBroadcastRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Only raises CleanDeviceRequested; subscribers do the cleaning, and with none subscribed
        /// the request has no effect.
        /// </summary>
        public void CleanDevice(bool notify)
        {
            OnCleanDeviceRequested(new CleanDeviceEventArgs(notify));
        }

        public event EventHandler<CleanDeviceEventArgs> CleanDeviceRequested;
        private void OnCleanDeviceRequested(CleanDeviceEventArgs e)
        {
            CleanDeviceRequested?.Invoke(this, e);
        }
        #endregion

        private string ExpandedIdForChannelId(string channelId)
        {
            string expandedId = string.Empty;
            DeploymentConfiguration deploy = _deploymentConfigurationManager.FindConfiguration(channelId);
            // The result is an empty string when no configuration is found or its expanded ID is
            // blank or whitespace.
            if (null != deploy && !string.IsNullOrWhiteSpace(deploy.Settings.IdExpanded))
            {
                expandedId = deploy.Settings.IdExpanded;
            }

            return expandedId;
        }

        #region IDisposable implementation

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~ZalvatroServicesUploadManager()
        {
            // The finalizer passes false, which releases nothing.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the log uploader is disposed; the injected objects stay with whoever
                // supplied them.
                _logUploader?.Dispose();
            }
        }
        #endregion
    }
}
