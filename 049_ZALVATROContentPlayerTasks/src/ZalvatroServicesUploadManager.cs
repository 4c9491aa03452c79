/*
 * Acts as the hub for the player's uploads to ZalvaTro Services. It holds device settings and
 * status, the profile and deployment configuration managers, and an HTTP client factory, and the
 * log, status and screenshot uploaders call back into it for connection properties, profiles,
 * status data and file listings. Messages and clean-device requests leave it as events for
 * subscribers to handle. It also caches the player's server registration under a lock and posts
 * the player again only when the profile or connection properties change or the cache was cleared.
 * Disposing it disposes the log uploader it owns.
 */
using System.Net;
using System.Text.Json;

using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using ZalvaTro.WebServicesClient;
using ZalvaTro.WebServicesShared;

namespace ZALVATRO.ContentPlayerTasks;

using ZALVATRO.UtilWebApiClient;
using ContentFileInfo = ZalvaTro.WebServicesShared.ContentFileInfo;
using PlayerProfile = ZalvaTro.WebServicesShared.PlayerProfile;
using SystemFileInfo = System.IO.FileInfo;
internal class ZalvatroServicesUploadManager : IDisposable
{
	private readonly DeviceSettings _deviceSettings;
	private readonly DeviceStatus _deviceStatus;
	private readonly PlayerProfileManager _profileManager;
	private readonly DeploymentConfigurationManager _deploymentConfigurationManager;
	private readonly LogUploader _logUploader;
	private readonly object _lock = new object();
	/// <summary>
	/// Holds the last registration result together with the connection properties used for it. Null
	/// means the next EnsurePlayerRegisteredAsync call must post the player.
	/// </summary>
	private PlayerRegistrationInfo? _registrationInfo = null;

	public ZalvatroServicesUploadManager(DeviceSettings deviceSettings, DeviceStatus deviceStatus, PlayerProfileManager profileManager, DeploymentConfigurationManager deploymentConfigurationManager, LogFileProcessor logFileProcessor, IHttpClientFactory clientFactory)
	{
		_deviceSettings = deviceSettings;
		_deviceStatus = deviceStatus;
		_profileManager = profileManager;
		_deploymentConfigurationManager = deploymentConfigurationManager;
		ClientFactory = clientFactory;

		_logUploader = new LogUploader(this, logFileProcessor);
	}

	public IHttpClientFactory ClientFactory { get; }
	public SftpConnectionProperties? ZalvatroServicesConnectionProperties => _deviceSettings.ZalvatroServicesConnectionProperties;
	public IEnumerable<KeyValuePair<string, ContentManager.DataModel.PlayerProfile>> AllProfiles => _profileManager.AllProfiles;

	public StatusContainer StatusItemsContainer
	{
		get
		{
			// Each read of this property builds a new StatusContainer from the same four objects.
			return new StatusContainer(_deviceSettings, _deviceStatus, _profileManager, _deploymentConfigurationManager);
		}
	}

	public TimeSpan LogUploadTime(TimeWindow window, double sendLogsWindowFraction)
	{
		return _logUploader.LogUploadTime(window, sendLogsWindowFraction);
	}

	public async Task UploadLogsAsync(bool fromCommand, bool sendAllLogs)
	{
		await _logUploader.ExecuteAsync(fromCommand, sendAllLogs);
	}

	public async Task UploadStatusAsync(bool includeFileInfo)
	{
		ZalvatroServicesStatusUploader uploader = new ZalvatroServicesStatusUploader(this);
		await uploader.ExecuteAsync(includeFileInfo);
	}

	public async Task UploadScreenshotAsync()
	{
		if (_deviceSettings.ZalvatroServicesConnectionProperties == null)
		{
			string message = "Can't upload screenshot: ZalvaTro Services connection properties not set.";
			Logging.Logger.Error(message);
			OnMessageBroadcastRequested(new ServiceMessageEventArgs("LogUpload", message, null, true));
			return;
		}

		ScreenshotUploader screenshotUploader = new ScreenshotUploader(this);
		await screenshotUploader.ExecuteAsync();
	}

	public void BroadcastMessage(string messageType, string message, Exception? error, bool isError)
	{
		ServiceMessageEventArgs e = new ServiceMessageEventArgs(messageType, message, error, isError);
		OnMessageBroadcastRequested(e);
	}

	public void UpdateWhenLogsLastSent(DateTime when)
	{
		_deviceStatus.WhenLogsLastSent = when;
	}

	public void UpdateStatusUploadTime(DateTime when)
	{
		_deviceStatus.StatusUploadTime = when;
	}

	public event EventHandler<ServiceMessageEventArgs>? MessageBroadcastRequested;
	private void OnMessageBroadcastRequested(ServiceMessageEventArgs e)
	{
		MessageBroadcastRequested?.Invoke(this, e);
	}

	/// <summary>
	/// This only raises CleanDeviceRequested; the cleaning is done by whatever handler subscribes,
	/// and nothing happens if none does.
	/// </summary>
	public void CleanDevice(bool notify)
	{
		OnCleanDeviceRequested(new CleanDeviceEventArgs(notify));
	}

	public event EventHandler<CleanDeviceEventArgs>? CleanDeviceRequested;
	private void OnCleanDeviceRequested(CleanDeviceEventArgs e)
	{
		CleanDeviceRequested?.Invoke(this, e);
	}

	/// <summary>
	/// Returns the configuration's IdExpanded for the channel, or an empty string when no
	/// configuration is found or the value is blank. channelId is passed on as given, including
	/// null when a profile has no channel override.
	/// </summary>
	private string ExpandedIdForChannelId(string? channelId)
	{
		string expandedId = string.Empty;

		DeploymentConfiguration? deploymentConfiguration = _deploymentConfigurationManager.FindConfiguration(channelId);
		if ((deploymentConfiguration != null) && !string.IsNullOrWhiteSpace(deploymentConfiguration.Settings.IdExpanded))
		{
			expandedId = deploymentConfiguration.Settings.IdExpanded;
		}

		return expandedId;
	}

	/// <summary>
	/// An error for one channel, including a missing channel directory, is logged and skipped so
	/// the remaining channels are still listed.
	/// </summary>
	public ContentFileInfo[] ChannelFileInfos(IEnumerable<string> channelIds)
	{
		var finalList = new List<ContentFileInfo>();

		foreach (string channelId in channelIds)
		{
			try
			{
				GetChannelFileInfo(channelId, finalList);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("Error getting file info for " + DeploymentUtil.ForWhat(channelId) + ".", ex);
			}
		}

		return finalList.ToArray();
	}

	/// <summary>
	/// Unlike ChannelFileInfos, this lets a missing-directory exception propagate. The first entry
	/// is the first existing special file, else the first content file, else the default value.
	/// </summary>
	public ContentFileInfo ChannelFileInfo(string channelId)
	{
		var finalList = new List<ContentFileInfo>();

		GetChannelFileInfo(channelId, finalList);

		return finalList.FirstOrDefault();
	}

	/// <summary>
	/// Appends, in this order, whichever of the deployment, deployment-lite and attributes files
	/// exist, then every file under the channel's content folder recursively. All paths are
	/// relative to the content player root.
	/// </summary>
	private static void GetChannelFileInfo(string channelId, List<ContentFileInfo> fis)
	{
		if (!System.IO.Directory.Exists(Paths.LocalChannelPath(channelId)))
		{
			throw new System.IO.DirectoryNotFoundException();
		}

		string relativeTo = Paths.LocalContentPlayerRoot;

		// add special files at root
		string[] specialFiles = new string[] { Paths.DeploymentPath(channelId), Paths.DeploymentLitePath(channelId), Paths.AttributesPath(channelId) };
		foreach (string fPath in specialFiles)
		{
			var fileInfo = new SystemFileInfo(fPath);
			if (fileInfo.Exists)
			{
				fis.Add(ContentFileInfo.FromSystemFileInfo(fileInfo, relativeTo));
			}
		}

		// add synced content files
		var di = new DirectoryInfo(Paths.LocalContentPath(channelId));
		fis.AddRange(di.EnumerateFiles("*", SearchOption.AllDirectories).Select(x => ContentFileInfo.FromSystemFileInfo(x, relativeTo)));
	}

	/// <summary>
	/// Reads the cached registration under the lock and rebuilds the current profile from the host
	/// name, local time zone and each device profile's expanded deployment id. It posts that
	/// profile only when there is no cache, the connection properties differ, or the rebuilt
	/// profile is not Equal to the cached one; otherwise it returns the cached profile with no
	/// network call. The lock covers only reads and writes of the cache, not the post.
	/// </summary>
	public async Task<PlayerProfile?> EnsurePlayerRegisteredAsync(PlayerWebApiClient playerClient, SftpConnectionProperties zalvatroServicesConnectionProps)
	{
		PlayerRegistrationInfo? prevRegInfo;
		lock (_lock)
		{
			prevRegInfo = _registrationInfo;
		}

		// check if connection properties have changed
		bool zalvatroServicesConnectionPropsChanged = prevRegInfo == null || !zalvatroServicesConnectionProps.Equals(prevRegInfo.ConnectionProps);

		// build profile
		string hostName = Dns.GetHostName();
		var profile = new PlayerProfile
		{
			Name = hostName,
			TimeZoneId = TimeZoneInfo.Local.Id,
			PublicId = prevRegInfo?.Profile.PublicId ?? Guid.Empty, // if same host but new connection properties, keep public id, since we will re-register
			PlayerPlatformId = 4
		};

		List<ProfileData> deviceProfiles = new List<ProfileData>();
		foreach (KeyValuePair<string, ContentManager.DataModel.PlayerProfile> pair in AllProfiles)
		{
			var profileData = new ProfileData();
			// The default profile gets an empty name here, while the status upload uses null for
			// it.
			profileData.ProfileName = Paths.IsDefaultProfile(pair.Key) ? string.Empty : pair.Key;
			string? channelId = pair.Value.Settings.ChannelOverride?.ChannelId;
			profileData.DeploymentId = ExpandedIdForChannelId(channelId);

			deviceProfiles.Add(profileData);
		}

		profile.DeviceProfiles = deviceProfiles;

		// if profile hasn't been registered onto the server yet, register, otherwise update on server
		if (prevRegInfo == null || zalvatroServicesConnectionPropsChanged || !profile.Equals(prevRegInfo.Profile))
		{
			PlayerProfile retProfile = await playerClient.PostPlayerAsync(hostName, profile);
			lock (_lock)
			{
				// Stores the profile the server returned, so its PublicId is reused in the next
				// build and the next comparison is made against it.
				_registrationInfo = new PlayerRegistrationInfo(retProfile, zalvatroServicesConnectionProps);
			}
			return retProfile;
		}
		else
		{
			return prevRegInfo.Profile;
		}
	}

	/// <summary>
	/// Call this when the device is signed in under a different account than this object is set up for.
	/// </summary>
	public void ClearPlayerRegistrationInfo()
	{
		lock (_lock)
		{
			_registrationInfo = null;
		}
	}

	/// <summary>
	/// Stores info about which server and account the player is registered with when using the Services API,
	/// so we know when we should re-register the player.
	/// </summary>
	private record PlayerRegistrationInfo(PlayerProfile Profile, SftpConnectionProperties ConnectionProps);

	/// <summary>
	/// Does only managed cleanup: the owned log uploader is disposed when this is called from
	/// Dispose, and nothing happens when it is called from the finalizer.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (disposing)
		{
			_logUploader?.Dispose();
		}
	}

	~ZalvatroServicesUploadManager()
	{
		Dispose(false);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
