/*
 * Wraps one player status XML element and exposes its child elements as typed, read-only
 * properties. Each property reads a direct child or a grandchild through a small set of private
 * readers, and these return a fallback value when the element or node is missing. The constructor
 * reads the Version child first to decide whether older element names apply, because every later
 * name lookup goes through that choice. It then works out the running flag and the device status
 * from intervals and timestamps in the report. Array-valued children are deserialized with
 * XmlSerializer instances that are shared across all instances in a locked static cache, and the
 * results are kept per instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel;

namespace ZALVATRO.ContentManagerShared.NetworkMonitor
{
	/// <summary>
	/// Read-only view over one status element; nothing is written back to the XML, and a null
	/// element makes every property return its fallback.
	/// </summary>
	public class PlayerStatusData
	{
		#region Constants

		// ReSharper disable MemberHidesStaticFromOuterClass
		public const string PlayerStatusElementName = "PlayerStatus";

		/// <summary>
		/// Current child element names, looked up directly under the status element; some are
		/// swapped for older names by _nameMap when the report is in legacy format.
		/// </summary>
		private const string ElementAccessCode = "AccessCode";
		private const string ElementActiveChannelId = "ActiveChannelId";
		private const string ElementAttributesTime = "AttributesTime";
		private const string ElementChannelOverride = "ChannelOverride";
		private const string ElementCheckForSoftwareUpdateTime = "CheckForSoftwareUpdateTime";
		private const string ElementCommandPollingIntervalTicks = "CommandPollingIntervalTicks";
		private const string ElementConnectionProperties = "ConnectionProperties";
		private const string ElementDeploymentTime = "DeploymentTime";
		private const string ElementDeviceId = "DeviceId";
		private const string ElementDisplayId = "DisplayId";
		private const string ElementDisplayIds = "DisplayIds";
		private const string ElementDisplayPort = "DisplayPort";
		private const string ElementDisplayPowerOffTime = "DisplayPowerOffTime";
		private const string ElementDisplayPowerOnTime = "DisplayPowerOnTime";
		private const string ElementDisplayType = "DisplayType";
		private const string ElementZalvatroServicesConnectionProperties = "ZalvatroServicesConnectionProperties";
		private const string ElementGestureHorizontalThreshold = "GestureHorizontalThreshold";
		private const string ElementGestureSwipeVelocityThreshold = "GestureSwipeVelocityThreshold";
		private const string ElementGestureVerticalThreshold = "GestureVerticalThreshold";
		private const string ElementHostName = "HostName";
		private const string ElementHotSpots = "HotSpots";
		/// <summary>
		/// The DeploymentId property reads the child named IdRaw, so the constant name and the XML
		/// name differ here.
		/// </summary>
		private const string ElementDeploymentId = "IdRaw";
		private const string ElementDeploymentIdExpanded = "IdExpanded";
		private const string ElementHasMigrated53 = "HasMigrated53";
		private const string ElementIsCommandPollingEnabled = "IsCommandPollingEnabled";
		private const string ElementIsDisplayAdjustedOnPowerOn = "IsDisplayAdjustedOnPowerOn";
		private const string ElementIsDisplayConnected = "IsDisplayConnected";
		private const string ElementIsDisplayPoweredOn = "IsDisplayPoweredOn";
		private const string ElementIsDisplayPowerManaged = "IsDisplayPowerManaged";
		private const string ElementIsHighPriority = "IsHighPriority";
		private const string ElementIsKeyboardWedgeLogged = "IsKeyboardWedgeLogged";
		private const string ElementIsKeyboardWedgePresent = "IsKeyboardWedgePresent";
		private const string ElementIsLogUploadEnabled = "IsLogUploadEnabled";
		private const string ElementIsPrincipalApplicationOnDefaultDesktop = "IsPrincipalApplicationOnDefaultDesktop";
		private const string ElementIsRemote = "IsRemote";
		private const string ElementIsRunning = "IsRunning";
		private const string ElementIsScreenshotLogged = "IsScreenshotLogged";
		private const string ElementIsScreenshotUploadEnabled = "IsScreenshotUploadEnabled";
		private const string ElementIsShareManaged = "IsShareManaged";
		private const string ElementIsStatusUploadEnabled = "IsStatusUploadEnabled";
		private const string ElementIsUnsupportedContentRefreshed = "IsUnsupportedContentRefreshed";
		private const string ElementIpAddress = "IpAddress";
		private const string ElementLastContentPlayed = "LastContentPlayed";
		private const string ElementLastErrorMessage = "LastErrorMessage";
		private const string ElementLastErrorTime = "LastErrorTime";
		private const string ElementLicenseState = "LicenseState";
		private const string ElementLicenseStatus = "LicenseStatus";
		private const string ElementMacAddress = "MacAddress";
		private const string ElementMemoryUsageThresholdBytes = "MemoryUsageThresholdBytes";
		private const string ElementMonitorSerialNumber = "MonitorSerialNumber";
		private const string ElementMonitorVideoInput = "MonitorVideoInput";
		private const string ElementMulticastIpAddressExpr = "MulticastIPAddressExpr";
		private const string ElementMulticastPortExpr = "MulticastPortExpr";
		private const string ElementMulticastTtl = "MulticastTtl";
		private const string ElementPlayerBounds = "PlayerBounds";
		private const string ElementPlayerHeartbeatIntervalTicks = "PlayerHeartbeatIntervalTicks";
		private const string ElementPlayLogUploadTime = "PlayLogUploadTime";
		private const string ElementPlayerPlatform = "PlayerPlatform";
		private const string ElementPlayerWindowState = "PlayerWindowState";
		private const string ElementPollingIntervalTicks = "PollingIntervalTicks";
		private const string ElementProfileName = "ProfileName";
		private const string ElementRebootTime = "RebootTime";
		private const string ElementRemoteCommandsCheckResult = "RemoteCommandsCheckResult";
		private const string ElementRemoteCommandsLastCheckTime = "RemoteCommandsLastCheckTime";
		private const string ElementRemoteCommandsLastDeploymentTime = "RemoteCommandsLastDeploymentTime";
		private const string ElementRemoteCommandsLastErrorMessage = "RemoteCommandsLastErrorMessage";
		private const string ElementRemoteCommandsLastErrorTime = "RemoteCommandsLastErrorTime";
		private const string ElementRemoteDeploymentCheckResult = "RemoteDeploymentCheckResult";
		private const string ElementRemoteDeploymentLastCheckTime = "RemoteDeploymentLastCheckTime";
		private const string ElementRemoteDeploymentLastDeploymentTime = "RemoteDeploymentLastDeploymentTime";
		private const string ElementRemoteDeploymentLastErrorMessage = "RemoteDeploymentLastErrorMessage";
		private const string ElementRemoteDeploymentLastErrorTime = "RemoteDeploymentLastErrorTime";
		private const string ElementScreenBounds = "ScreenBounds";
		private const string ElementScreenshotHeight = "ScreenshotHeight";
		private const string ElementScreenshotIntervalTicks = "ScreenshotIntervalTicks";
		private const string ElementScreenshotWidth = "ScreenshotWidth";
		private const string ElementSendStatusIntervalTicks = "SendStatusIntervalTicks";
		private const string ElementServerDeploymentTime = "ServerDeploymentTime";
		private const string ElementShowChrome = "ShowChrome";
		private const string ElementShowChromeCloseButton = "ShowChromeCloseButton";
		private const string ElementSoftwareUpdateConnectionProperties = "SoftwareUpdateConnectionProperties";
		private const string ElementStatusPollingIntervalTicks = "StatusPollingIntervalTicks";
		private const string ElementSyncTypeExpr = "SyncTypeExpr";
		private const string ElementTickerSpeed = "TickerSpeed";
		private const string ElementTvPlayerType = "TvPlayerType";
		private const string ElementTvTunerCountryCode = "TvTunerCountryCode";
		private const string ElementTvTunerInput = "TvTunerInput";
		private const string ElementTvTunerTuningSpace = "TvTunerTuningSpace";
		private const string ElementUnsupportedContent = "UnsupportedContent";
		private const string ElementUseDebugListener = "UseDebugListener";
		private const string ElementUseZalvatroServices = "UseZalvatroServices";
		private const string ElementUsePlayerMonitor = "UsePlayerMonitor";
		private const string ElementUseSocket = "UseSocket";
		private const string ElementUseWindowsTouch = "UseWindowsTouch";
		private const string ElementVersion = "Version";
		private const string ElementVolumeLevel = "VolumeLevel";
		private const string ElementWantCheckForSoftwareUpdate = "WantCheckForSoftwareUpdate";
		private const string ElementWantReboot = "WantReboot";
		private const string ElementWantSendLogs = "WantSendLogs";
		private const string ElementWantSendScreenshot = "WantSendScreenshot";
		private const string ElementWantSendStatus = "WantSendStatus";
		private const string ElementWantUsePollingScheduleForCommands = "WantUsePollingScheduleForCommands";
		private const string ElementWatchMemoryUsage = "WatchMemoryUsage";
		private const string ElementWhenActiveChannelChanged = "WhenActiveChannelChanged";
		private const string ElementWhenLogsLastSent = "WhenLogsLastSent";
		private const string ElementWhenReceived = "WhenReceived";
		private const string ElementWhenSoftwareUpdateLastChecked = "WhenSoftwareUpdateLastChecked";
		private const string ElementWhenUpdated = "WhenUpdated";
		private const string ElementWindowsTouchDragThresholdX = "WindowsTouchDragThresholdX";
		private const string ElementWindowsTouchDragThresholdY = "WindowsTouchDragThresholdY";
		private const string ElementWindowsTouchSwipeSpeedThreshold = "WindowsTouchSwipeSpeedThreshold";

		/// <summary>
		/// Grandchild names under LastContentPlayed; they are looked up with GetDescendantElement
		/// and are never passed through _nameMap.
		/// </summary>
		private const string ElementName = "Name";
		private const string ElementWhen = "When";

		/// <summary>
		/// Grandchild names shared by ScreenBounds and PlayerBounds.
		/// </summary>
		private const string ElementHeight = "Height";
		private const string ElementWidth = "Width";
		private const string ElementX = "X";
		private const string ElementY = "Y";

		/// <summary>
		/// Grandchild names shared by the ConnectionProperties,
		/// ZalvatroServicesConnectionProperties and SoftwareUpdateConnectionProperties children.
		/// </summary>
		private const string ElementConnPropsHostname = "Hostname";
		private const string ElementConnPropsPath = "Path";
		private const string ElementConnPropsPort = "Port";
		private const string ElementConnPropsProtocol = "Protocol";
		private const string ElementConnPropsUsername = "Username";

		/// <summary>
		/// Grandchild names under ChannelOverride.
		/// </summary>
		private const string ElementChannelId = "ChannelId";
		private const string ElementEndDateTime = "EndDateTime";

		#region Legacy 4.6 element names

		/// <summary>
		/// Older element names, used only through _nameMap when _isLegacyFormat is set.
		/// </summary>
		private const string ElementPlayerRunning46 = "PlayerRunning";
		private const string ElementDisplayPowerOn46 = "DisplayPowerOn";
		private const string ElementAutoDisplayPower46 = "AutoDisplayPower";
		private const string ElementAutoDisplayPowerOffTime46 = "AutoDisplayPowerOffTime";
		private const string ElementAutoDisplayPowerOnTime46 = "AutoDisplayPowerOnTime";
		private const string ElementAutoReboot46 = "AutoReboot";
		private const string ElementAutoRebootTime46 = "AutoRebootTime";
		private const string ElementAutoAdjustOnPowerOn46 = "AutoAdjustOnPowerOn";
		private const string ElementWantCheckForUpdate46 = "WantCheckForUpdate";
		private const string ElementCheckForUpdateTime46 = "CheckForUpdateTime";
		private const string ElementScreenSize46 = "ScreenSize";
		private const string ElementManageShareManually46 = "ManageShareManually";
		private const string ElementLogScreenSnapshot46 = "LogScreenSnapshot";
		private const string ElementScreenSnapshotIntervalTicks46 = "ScreenSnapshotIntervalTicks";
		private const string ElementLogKeyboardWedge46 = "LogKeyboardWedge";
		private const string ElementRefreshUnsupportedContentAtStartup46 = "RefreshUnsupportedContentAtStartup";
		private const string ElementActiveConfigurationChanged46 = "ActiveConfigurationChanged";
		private const string ElementActiveConfiguration46 = "ActiveConfiguration";
		private const string ElementDisplayConnected46 = "DisplayConnected";
		private const string ElementDeploymentId46 = "SftpDeploymentId";
		private const string ElementConnectionProperties46 = "SftpConnectionProperties";
		private const string ElementZalvatroServicesConnectionProperties46 = "ZalvatroServicesCustomLocationProperties";
		private const string ElementPollingIntervalTicks46 = "RemoteDeployPollingIntervalTicks";
		private const string ElementSoftwareUpdateLocationProperties46 = "SoftwareUpdateLocationProperties";

		/// <summary>
		/// Maps a current name (key) to its legacy name (value); for example, in legacy format
		/// IsRunning is read from PlayerRunning, and ScreenHeight reads Height under ScreenSize
		/// instead of ScreenBounds. Names that are not keys are read unchanged in both formats.
		/// </summary>
		private static readonly Dictionary<string, string> _nameMap = new Dictionary<string, string>
		{
			{ ElementIsRunning, ElementPlayerRunning46 },
			{ ElementIsDisplayPoweredOn, ElementDisplayPowerOn46 },
			{ ElementIsDisplayPowerManaged, ElementAutoDisplayPower46 },
			{ ElementDisplayPowerOffTime, ElementAutoDisplayPowerOffTime46 },
			{ ElementDisplayPowerOnTime, ElementAutoDisplayPowerOnTime46 },
			{ ElementWantReboot, ElementAutoReboot46 },
			{ ElementRebootTime, ElementAutoRebootTime46 },
			{ ElementIsDisplayAdjustedOnPowerOn, ElementAutoAdjustOnPowerOn46 },
			{ ElementWantCheckForSoftwareUpdate, ElementWantCheckForUpdate46 },
			{ ElementCheckForSoftwareUpdateTime, ElementCheckForUpdateTime46 },
			{ ElementScreenBounds, ElementScreenSize46 },
			{ ElementIsShareManaged, ElementManageShareManually46 },
			{ ElementIsScreenshotLogged, ElementLogScreenSnapshot46 },
			{ ElementScreenshotIntervalTicks, ElementScreenSnapshotIntervalTicks46 },	
			{ ElementIsKeyboardWedgeLogged, ElementLogKeyboardWedge46 },
			{ ElementIsUnsupportedContentRefreshed, ElementRefreshUnsupportedContentAtStartup46 },
			{ ElementWhenActiveChannelChanged, ElementActiveConfigurationChanged46 },
			{ ElementActiveChannelId, ElementActiveConfiguration46 },
			{ ElementIsDisplayConnected, ElementDisplayConnected46 },
			{ ElementDeploymentId, ElementDeploymentId46 },
			{ ElementConnectionProperties, ElementConnectionProperties46 },
			{ ElementZalvatroServicesConnectionProperties, ElementZalvatroServicesConnectionProperties46 },
			{ ElementPollingIntervalTicks, ElementPollingIntervalTicks46 },
			{ ElementSoftwareUpdateConnectionProperties, ElementSoftwareUpdateLocationProperties46 }
		};

		// ReSharper restore MemberHidesStaticFromOuterClass

		#endregion

		#endregion

		private readonly XElement _status;
		/// <summary>
		/// Name taken from the request's deployment identifier; empty when no request was given,
		/// and in that case MachineName falls back to HostName.
		/// </summary>
		private readonly string _machineName;
		/// <summary>
		/// Set once in the constructor before any other element is read; every name lookup depends
		/// on it, so it must be decided first.
		/// </summary>
		private readonly bool _isLegacyFormat;
		/// <summary>
		/// Null when the report has no running flag and no positive send-status interval.
		/// </summary>
		private readonly bool? _isRunning;
		/// <summary>
		/// Three-state result: true, false, or null for unknown or not applicable.
		/// </summary>
		private readonly bool? _deviceStatus;
		/// <summary>
		/// Lazily filled by HotSpots; stays null until the first read.
		/// </summary>
		private PlayerHotSpotSequence[] _hotSpots;
		private SignageStatusUnsupportedContent[] _unsupportedContent;
		/// <summary>
		/// Keyed by target type and root element name, because XmlSerializer is built with a fixed
		/// root name; shared by all instances, so every access is locked.
		/// </summary>
		private static readonly Dictionary<Tuple<Type, string>, XmlSerializer> _serializers = new Dictionary<Tuple<Type, string>, XmlSerializer>();

		#region Public constructors

		/// <summary>
		/// The chained constructor runs first, so _isRunning and _deviceStatus are already computed
		/// before the machine name is set here.
		/// </summary>
		public PlayerStatusData(MachineStatusData status) : this(status.StatusElement, status.StatusRequest, status.WhenUpdated)
		{
			_machineName = status.StatusRequest != null ? status.StatusRequest.DeploymentIdentifier.Name : string.Empty;
		}

		/// <summary>
		/// Only statusElement is required; with no request the CloudApp check is skipped, and with
		/// the default timestamp the UseZalvatroServices branch cannot report true.
		/// </summary>
		public PlayerStatusData(XElement statusElement, MachineStatusDataRequest request = null, DateTime whenMachineStatusUpdated = default(DateTime))
		{
			_status = statusElement;

			// Version itself is not in _nameMap, so it can be read while _isLegacyFormat is still
			// false.
			if (!string.IsNullOrWhiteSpace(Version))
			{
				string[] version = Version.Split('.');
				int major;
				int minor;
				// Only the first two dot-separated parts are parsed; "4.6.2" gives major 4 and
				// minor 6 and is legacy, while "4.7" or "5.0" is not. A missing or unparsable
				// version leaves the current names in use.
				if (version.Length >= 2 && int.TryParse(version[0], out major) && int.TryParse(version[1], out minor))
				{
					_isLegacyFormat = major == 4 && minor <= 6; // All versions of Content Manager 4.6 and earlier.
				}
			}

			// A present flag wins outright; its text must convert to bool, or the XElement
			// conversion throws.
			_isRunning = TypedValue(ElementIsRunning, e => (bool?)e, null);
			// Example with a 60 second interval: a report received 150 seconds ago gives 150000 <
			// 180000, so running; 200 seconds ago gives false. A missing WhenReceived is
			// DateTime.MinValue, so the age is huge and the result is false.
			if (!_isRunning.HasValue && SendStatusInterval > TimeSpan.Zero)
				_isRunning = (DateTime.UtcNow - WhenReceived).TotalMilliseconds < SendStatusInterval.TotalMilliseconds * 3; // If the player hasn't reported in 3 times its update interval it is ASSUMED to be not running.

			// Set device status value.
			if (request != null && request.DeploymentIdentifier?.DeploymentType == MachineDeploymentType.CloudApp)
			{
				// Cloud app deployments get no device status; the early return leaves _isRunning
				// as already computed.
				_deviceStatus = null;
				return;
			}

			// Players using Zalvatro Services are judged by the time the machine status was stored
			// (whenMachineStatusUpdated), not by WhenReceived inside the report. With the default
			// whenMachineStatusUpdated, the age is huge and this branch does not report true.
			if (UseZalvatroServices)
			{
				// Example: a 30 second interval and a status stored 80 seconds ago gives 80000 <
				// 90000, so true; at 100 seconds this test fails and the checks below decide
				// between null and false.
				if (SendStatusInterval > TimeSpan.Zero && (DateTime.UtcNow - whenMachineStatusUpdated).TotalMilliseconds < SendStatusInterval.TotalMilliseconds * 3) // If the player is running check status update data (the timestamp on the file name) versus the send status interval.
				{
					// Player is sending status messages.
					_deviceStatus = true;
					return;
				}

				// Not sending status, or a zero interval, means silence is expected, so the status
				// is unknown rather than false.
				if (!WantSendStatus || SendStatusInterval == TimeSpan.Zero) // If the player is ASSUMED not send status messages determine if player is configured to send status messages.
				{
					_deviceStatus = null;
					return;
				}

				// Player is configured to send status messages, but it has not recently.
				_deviceStatus = false;
				return;
			}
			
			// Here status reaches the server only as an uploaded file, and this report carries no
			// timestamp to judge it by.
			if (RemoteDeploymentIsStatusUploadEnabled) // Player does not send status messages to Zalvatro Services, but status file is uploaded to remote url.
			{
				_deviceStatus = null; // Indicates unknown status.
				return;
			}

			// Older players only upload the status file to the remote url of a device local profile.
			_deviceStatus = StatusUpdatedDate != DateTime.MinValue; // At least we can tell if the player has sent a status message).
		}

		#endregion

		#region Public properties

		/// <summary>
		/// A blank or whitespace-only request name falls back to the reported host name.
		/// </summary>
		public string MachineName => !string.IsNullOrWhiteSpace(_machineName) ? _machineName : HostName;
		/// <summary>
		/// A missing DeviceId falls back to HostName, then to an empty string.
		/// </summary>
		public string DeviceId => StringValue(ElementDeviceId, null) ?? StringValue(ElementHostName, string.Empty);
		public bool? IsRunning => _isRunning;
		public bool? DeviceStatus => _deviceStatus;
		public string Version => StringValue(ElementVersion, null);

		public bool IsDisplayPoweredOn => BoolValue(ElementIsDisplayPoweredOn);
		public int Volume => IntValue(ElementVolumeLevel);

		public bool IsDisplayPowerManaged => BoolValue(ElementIsDisplayPowerManaged);
		public DateTime DisplayPowerOffTime => DateTimeValue(ElementDisplayPowerOffTime);
		public DateTime DisplayPowerOnTime => DateTimeValue(ElementDisplayPowerOnTime);

		public bool WantReboot => BoolValue(ElementWantReboot);
		public DateTime RebootTime => DateTimeValue(ElementRebootTime);

		public string IpAddress => StringValue(ElementIpAddress, "");
		public string MacAddress => StringValue(ElementMacAddress, "");

		public DateTime StatusUpdatedDate => DateTimeValue(ElementWhenUpdated);
		public DateTime WhenReceived => DateTimeValue(ElementWhenReceived);
		public string HostName => StringValue(ElementHostName, "");

		/// <summary>
		/// A missing or unrecognised display type reads as NonRs232, which also makes
		/// IsRs232Enabled false.
		/// </summary>
		public MachineDisplayType DisplayType
		{
			get
			{
				MachineDisplayType result;
				if (!Enum.TryParse(StringValue(ElementDisplayType, ""), out result))
					result = MachineDisplayType.NonRs232;
				return result;
			}
		}

		public string DisplayPort => StringValue(ElementDisplayPort, "");

		public string DisplayIds
		{
			get
			{
				// Returns null when the DisplayIds child is missing; a present but malformed child
				// throws from the serializer.
				uint[] displayIds = DeserializeXElementToType<uint[]>(ElementDisplayIds);

				// The array form wins; for example ids 1 and 2 give "1,2". Without it the single
				// DisplayId text is used.
				return displayIds == null ? StringValue(ElementDisplayId, "") : string.Join(",", displayIds);
			}
		}

		public bool IsDisplayAdjustedOnPowerOn => BoolValue(ElementIsDisplayAdjustedOnPowerOn);

		public string MonitorVideoInput => StringValue(ElementMonitorVideoInput, "");
		public string MonitorSerialNumber => StringValue(ElementMonitorSerialNumber, "");

		/// <summary>
		/// Empty when LastContentPlayed or its Name is missing or empty, or when its content cannot
		/// be parsed.
		/// </summary>
		public string LastContentPlayed => DescendantStringValue(ElementLastContentPlayed, ElementName);

		public DateTime? LastContentPlayedDate
		{
			get
			{
				DateTime? result = null;
				var name = GetDescendantElement(ElementLastContentPlayed, ElementName);
				// A date is returned only alongside a non-empty content name, so a stale When with
				// no Name reads as null.
				if (name != null && !string.IsNullOrEmpty((string)name))
				{
					var when = GetDescendantElement(ElementLastContentPlayed, ElementWhen);
					if (when != null)
						result = (DateTime)when;
				}

				return result;
			}
		}

		public bool WantCheckForSoftwareUpdate => BoolValue(ElementWantCheckForSoftwareUpdate);
		public DateTime CheckForSoftwareUpdateTime => DateTimeValue(ElementCheckForSoftwareUpdateTime);
		public DateTime WhenLogsLastSent => DateTimeValue(ElementWhenLogsLastSent);
		public bool WantSendLogs => BoolValue(ElementWantSendLogs);

		/// <summary>
		/// Both dimensions read 0 when ScreenBounds or the grandchild is missing.
		/// </summary>
		public int ScreenHeight => DescendantIntValue(ElementScreenBounds, ElementHeight);
		public int ScreenWidth => DescendantIntValue(ElementScreenBounds, ElementWidth);

		public int TickerSpeed => IntValue(ElementTickerSpeed);

		public bool ShowChrome => BoolValue(ElementShowChrome);
		public bool ShowChromeCloseButton => BoolValue(ElementShowChromeCloseButton);
		/// <summary>
		/// A missing element gives an empty string through StringValue's default.
		/// </summary>
		public string PlayerWindowState => StringValue(ElementPlayerWindowState);

		public bool IsShareManaged => BoolValue(ElementIsShareManaged);

		public string LicenseState => StringValue(ElementLicenseState, "");
		public string LicenseStatus => StringValue(ElementLicenseStatus, "");

		public string LicenseStatusText
		{
			get
			{
				// Matching is exact and case-sensitive; any other text, including a missing state,
				// gives "Not available".
				switch (LicenseState)
				{
					case "Expired":
						return "License expired or invalid";
					case "CloudValid":
						return "Application licensed";
					case "LegacyValid":
						return "Application licensed (legacy)";
					case "LegacyDemo":
						return "Demo license";
					default:
						return "Not available";
				}
			}
		}

		public TvPlayerType? TvPlayerType
		{
			get
			{
				TvPlayerType? result = null;
				TvPlayerType typeValue;
				// A missing element gives an empty string, which does not parse, so the result is
				// null instead of an enum default. Enum.TryParse also accepts numeric text.
				if (Enum.TryParse(StringValue(ElementTvPlayerType, ""), out typeValue))
					result = typeValue;
				return result;
			}
		}

		public int TvTunerInput => IntValue(ElementTvTunerInput);
		public int TvTunerCountryCode => IntValue(ElementTvTunerCountryCode);
		public int TvTunerTuningSpace => IntValue(ElementTvTunerTuningSpace);

		public bool IsScreenshotLogged => BoolValue(ElementIsScreenshotLogged);
		/// <summary>
		/// Stored as a tick count; for example 600000000 ticks is 60 seconds, and non-numeric text
		/// reads as zero.
		/// </summary>
		public TimeSpan ScreenshotInterval => TimeSpanValue(ElementScreenshotIntervalTicks);

		public bool IsKeyboardWedgePresent => BoolValue(ElementIsKeyboardWedgePresent);
		public bool IsKeyboardWedgeLogged => BoolValue(ElementIsKeyboardWedgeLogged);

		public bool IsUnsupportedContentRefreshed => BoolValue(ElementIsUnsupportedContentRefreshed);

		public DateTime WhenSoftwareUpdateLastChecked => DateTimeValue(ElementWhenSoftwareUpdateLastChecked);

		public bool WantSendStatus => BoolValue(ElementWantSendStatus);
		public bool WantUsePollingScheduleForCommands => BoolValue(ElementWantUsePollingScheduleForCommands);
		public TimeSpan SendStatusInterval => TimeSpanValue(ElementSendStatusIntervalTicks);

		public bool WantSendScreenshot => BoolValue(ElementWantSendScreenshot);

		public double GestureHorizontalThreshold => DoubleValue(ElementGestureHorizontalThreshold);
		public double GestureVerticalThreshold => DoubleValue(ElementGestureVerticalThreshold);
		public double GestureSwipeVelocityThreshold => DoubleValue(ElementGestureSwipeVelocityThreshold);
		public bool UseWindowsTouch => BoolValue(ElementUseWindowsTouch);

		public DateTime WhenActiveChannelChanged => DateTimeValue(ElementWhenActiveChannelChanged);
		public string ActiveChannelId => StringValue(ElementActiveChannelId, "");

		/// <summary>
		/// Needs both a recognised non-default display type and a non-empty port.
		/// </summary>
		public bool IsRs232Enabled => DisplayType != MachineDisplayType.NonRs232 && !string.IsNullOrEmpty(DisplayPort);
		
		public bool IsDisplayConnected => BoolValue(ElementIsDisplayConnected);

		public string DeploymentId => StringValue(ElementDeploymentId, "");
		
		public string DeploymentIdExpanded => StringValue(ElementDeploymentIdExpanded, "");

		public DateTime AttributesTime => DateTimeValue(ElementAttributesTime);

		public string ChannelOverrideChannelId => DescendantStringValue(ElementChannelOverride, ElementChannelId);

		public DateTime? ChannelOverrideEndDateTime
		{
			get
			{
				DateTime? result = null;
				var e = GetDescendantElement(ElementChannelOverride, ElementEndDateTime);
				// An empty EndDateTime reads as null instead of making the conversion throw.
				if (e != null && !string.IsNullOrEmpty((string)e))
					result = (DateTime?)e;
				return result;
			}
		}

		public TimeSpan CommandPollingInterval => TimeSpanValue(ElementCommandPollingIntervalTicks);

		public string ConnectionPropertiesHostname => DescendantStringValue(ElementConnectionProperties, ElementConnPropsHostname);
		public string ConnectionPropertiesPath => DescendantStringValue(ElementConnectionProperties, ElementConnPropsPath);
		public int ConnectionPropertiesPort => DescendantIntValue(ElementConnectionProperties, ElementConnPropsPort);
		/// <summary>
		/// Null when the Protocol grandchild is missing, empty, or not a Protocol name or number.
		/// </summary>
		public Protocol? ConnectionPropertiesProtocol => ProtocolValue(ElementConnectionProperties);
		public string ConnectionPropertiesUsername => DescendantStringValue(ElementConnectionProperties, ElementConnPropsUsername);

		public DateTime DeploymentTime => DateTimeValue(ElementDeploymentTime);
		public DateTime ServerDeploymentTime => DateTimeValue(ElementServerDeploymentTime);

		public string ZalvatroServicesConnectionPropertiesHostname => DescendantStringValue(ElementZalvatroServicesConnectionProperties, ElementConnPropsHostname);
		public string ZalvatroServicesConnectionPropertiesUsername => DescendantStringValue(ElementZalvatroServicesConnectionProperties, ElementConnPropsUsername);
		
		public bool HasMigrated53 => BoolValue(ElementHasMigrated53);

		public bool IsCommandPollingEnabled => BoolValue(ElementIsCommandPollingEnabled);
		public bool IsHighPriority => BoolValue(ElementIsHighPriority);
		public bool IsPrincipalApplicationOnDefaultDesktop => BoolValue(ElementIsPrincipalApplicationOnDefaultDesktop);

		public bool IsRemote => BoolValue(ElementIsRemote);

		/// <summary>
		/// Reads an empty string when missing, through StringValue's default.
		/// </summary>
		public string LastErrorMessage => StringValue(ElementLastErrorMessage);
		public DateTime LastErrorTime => DateTimeValue(ElementLastErrorTime);

		public int PlayerHeight => DescendantIntValue(ElementPlayerBounds, ElementHeight);
		public int PlayerWidth => DescendantIntValue(ElementPlayerBounds, ElementWidth);
		public int PlayerLocationX => DescendantIntValue(ElementPlayerBounds, ElementX);
		public int PlayerLocationY => DescendantIntValue(ElementPlayerBounds, ElementY);
		public TimeSpan PlayerHeartbeatInterval => TimeSpanValue(ElementPlayerHeartbeatIntervalTicks);
		public DateTime PlayLogUploadTime => DateTimeValue(ElementPlayLogUploadTime);
		public TimeSpan PollingInterval => TimeSpanValue(ElementPollingIntervalTicks);

		public DeploymentCheckResult? RemoteCommandsCheckResult => DeploymentCheckResultValue(ElementRemoteCommandsCheckResult);
		public DateTime RemoteCommandsLastCheckTime => DateTimeValue(ElementRemoteCommandsLastCheckTime);
		public DateTime RemoteCommandsLastDeploymentTime => DateTimeValue(ElementRemoteCommandsLastDeploymentTime);
		public string RemoteCommandsLastErrorMessage => StringValue(ElementRemoteCommandsLastErrorMessage);
		public DateTime RemoteCommandsLastErrorTime => DateTimeValue(ElementRemoteCommandsLastErrorTime);

		public DeploymentCheckResult? RemoteDeploymentCheckResult => DeploymentCheckResultValue(ElementRemoteDeploymentCheckResult);
		public DateTime RemoteDeploymentLastCheckTime => DateTimeValue(ElementRemoteDeploymentLastCheckTime);
		public DateTime RemoteDeploymentLastDeploymentTime => DateTimeValue(ElementRemoteDeploymentLastDeploymentTime);
		public string RemoteDeploymentLastErrorMessage => StringValue(ElementRemoteDeploymentLastErrorMessage);
		public DateTime RemoteDeploymentLastErrorTime => DateTimeValue(ElementRemoteDeploymentLastErrorTime);
		
		public int ScreenshotHeight => IntValue(ElementScreenshotHeight);
		public int ScreenshotWidth => IntValue(ElementScreenshotWidth);

		public string SoftwareUpdateConnectionPropertiesHostname => DescendantStringValue(ElementSoftwareUpdateConnectionProperties, ElementConnPropsHostname);
		public string SoftwareUpdateConnectionPropertiesPath => DescendantStringValue(ElementSoftwareUpdateConnectionProperties, ElementConnPropsPath);
		public int SoftwareUpdateConnectionPropertiesPort => DescendantIntValue(ElementSoftwareUpdateConnectionProperties, ElementConnPropsPort);
		public Protocol? SoftwareUpdateConnectionPropertiesProtocol => ProtocolValue(ElementSoftwareUpdateConnectionProperties);
		public string SoftwareUpdateConnectionPropertiesUsername => DescendantStringValue(ElementSoftwareUpdateConnectionProperties, ElementConnPropsUsername);

		public bool UseDebugListener => BoolValue(ElementUseDebugListener);
		public bool UseZalvatroServices => BoolValue(ElementUseZalvatroServices);
		public bool UsePlayerMonitor => BoolValue(ElementUsePlayerMonitor);
		public bool UseSocket => BoolValue(ElementUseSocket);

		public string ProfileName => StringValue(ElementProfileName, "");
		public string PlayerPlatform => StringValue(ElementPlayerPlatform, "");

		public bool RemoteDeploymentIsLogUploadEnabled => BoolValue(ElementIsLogUploadEnabled);
		public bool RemoteDeploymentIsScreenshotUploadEnabled => BoolValue(ElementIsScreenshotUploadEnabled);
		public bool RemoteDeploymentIsStatusUploadEnabled => BoolValue(ElementIsStatusUploadEnabled);

		public long MemoryUsageThresholdBytes => LongValue(ElementMemoryUsageThresholdBytes);

		public string MulticastIpAddressExpr => StringValue(ElementMulticastIpAddressExpr, "");
		public string MulticastPortExpr => StringValue(ElementMulticastPortExpr, "");
		public int MulticastTtl => IntValue(ElementMulticastTtl);
		public TimeSpan RemoteDeploymentStatusPollingInterval => TimeSpanValue(ElementStatusPollingIntervalTicks);
		public string MulticastSyncTypeExpr => StringValue(ElementSyncTypeExpr, "");

		public bool WatchMemoryUsage => BoolValue(ElementWatchMemoryUsage);

		public double WindowsTouchDragThresholdX => DoubleValue(ElementWindowsTouchDragThresholdX);
		public double WindowsTouchDragThresholdY => DoubleValue(ElementWindowsTouchDragThresholdY);
		public double WindowsTouchSwipeSpeedThreshold => DoubleValue(ElementWindowsTouchSwipeSpeedThreshold);

		public PlayerHotSpotSequence[] HotSpots
		{
			get
			{
				if (_hotSpots == null)
				{
					// A missing HotSpots child caches an empty array, so later reads skip
					// deserialization; a serializer exception propagates and nothing is cached.
					var hotSpots = DeserializeXElementToType<PlayerHotSpotSequence[]>(ElementHotSpots);
					_hotSpots = hotSpots ?? new PlayerHotSpotSequence[0];
				}

				return _hotSpots;
			}
		}

		public SignageStatusUnsupportedContent[] UnsupportedContent
		{
			get
			{
				if (_unsupportedContent == null)
				{
					// Same lazy pattern as HotSpots: a missing child becomes a cached empty array.
					var unsupportedContent = DeserializeXElementToType<SignageStatusUnsupportedContent[]>(ElementUnsupportedContent);
					_unsupportedContent = unsupportedContent ?? new SignageStatusUnsupportedContent[0];
				}

				return _unsupportedContent;
			}
		}

		public string AccessCode => StringValue(ElementAccessCode, ""); 
		/// <summary>
		/// True when either flag is set; both read false when absent.
		/// </summary>
		public bool IsScreenshotAvailable => IsRemote || IsScreenshotLogged;

		#endregion

		#region Private methods

		/// <summary>
		/// A missing element gives nullValue, but a present element with empty or non-boolean text
		/// throws from the conversion.
		/// </summary>
		private bool BoolValue(string elementName, bool nullValue = false)
		{
			return TypedValue(elementName, (XElement e) => (bool)e, nullValue);
		}

		/// <summary>
		/// Looks only at direct children of the status element, after any legacy renaming; returns
		/// null when _status is null.
		/// </summary>
		private XElement GetXElement(string elementName)
		{
			XElement result = null;
			string resolvedElementName = GetResolvedElementName(elementName);
			if (_status != null)
			{
				result = _status.Element(resolvedElementName);
			}
			return result;
		}

		/// <summary>
		/// The element is serialized back to text and unescaped so that children stored as escaped
		/// text parse as real XML. The serializer root is the unresolved name, which matches the
		/// element only because the names passed here have no legacy mapping.
		/// </summary>
		private T DeserializeXElementToType<T>(string elementName)
		{
			T result = default(T);

			var element = GetXElement(elementName);
			if (element != null)
			{
				// The XmlSerializer then reads the text from a UTF-8 byte stream built from this
				// string.
				var xml = UnescapeValueData(element.ToString());

				using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
				{
					var serializer = GetSerializer(typeof(T), elementName);
					result = (T)serializer.Deserialize(stream);
				}
			}
			
			return result;
		}

		/// <summary>
		/// XmlSerializer construction with a custom root is expensive and the instances are
		/// reusable, so one is built per type and root name and kept for the life of the process.
		/// </summary>
		private static XmlSerializer GetSerializer(Type type, string elementName)
		{
			var key = Tuple.Create(type, elementName);
			lock (_serializers)
			{
				XmlSerializer serializer;
				if (!_serializers.TryGetValue(key, out serializer))
				{
					// IsNullable lets an element marked as nil deserialize to null instead of
					// failing.
					var xRoot = new XmlRootAttribute { ElementName = elementName, IsNullable = true };
					serializer = new XmlSerializer(type, xRoot);
					_serializers[key] = serializer;
				}
				return serializer;
			}
		}

		/// <summary>
		/// Central reader: nullValue is returned only when the element is absent. A present element
		/// is always passed to elementValueFunc, even when it is empty, so an empty string element
		/// yields "" rather than nullValue.
		/// </summary>
		private T TypedValue<T>(string elementName, Func<XElement, T> elementValueFunc, T nullValue)
		{
			var result = nullValue;
			var element = GetXElement(elementName);
			
			if (element != null)
			{
				result = elementValueFunc(element);
			}

			return result;
		}

		/// <summary>
		/// Renames only when the report is legacy and the name is a key in _nameMap; otherwise the
		/// name passes through unchanged.
		/// </summary>
		private string GetResolvedElementName(string elementName)
		{
			var resolvedElementName = elementName;
			if (_isLegacyFormat && _nameMap.ContainsKey(elementName))
				resolvedElementName = _nameMap[elementName];
			return resolvedElementName;
		}

		private DateTime DateTimeValue(string elementName)
		{
			// Missing elements read as DateTime.MinValue, which the constructor compares against
			// to tell whether a timestamp was reported.
			return TypedValue(elementName, (XElement e) => (DateTime)e, DateTime.MinValue);
		}	

		/// <summary>
		/// Missing, empty or unrecognised text gives null rather than a default enum member.
		/// </summary>
		private DeploymentCheckResult? DeploymentCheckResultValue(string elementName)
		{
			DeploymentCheckResult? result = null;
			DeploymentCheckResult resultValue;
			if (Enum.TryParse(StringValue(elementName, ""), out resultValue))
				result = resultValue;
			return result;
		}

		/// <summary>
		/// Unlike the other numeric readers this never throws: text that is not a long falls back
		/// to 0 ticks, the same as a missing element.
		/// </summary>
		private TimeSpan TimeSpanValue(string elementName)
		{
			return TimeSpan.FromTicks(TypedValue(elementName, (XElement e) =>
			{
				long result;
				return long.TryParse(e.Value, out result) ? result : 0;
			}, 0L));
		}

		/// <summary>
		/// Uses the XElement conversion, which reads XML number format independent of culture and
		/// throws on invalid text.
		/// </summary>
		private double DoubleValue(string elementName, double nullValue = 0)
		{
			return TypedValue(elementName, (XElement e) => (double)(double)e, nullValue);
		}

		private int IntValue(string elementName, int nullValue = 0)
		{
			return TypedValue(elementName, (XElement e) => (int)e, nullValue);
		}


		private long LongValue(string elementName, long nullValue = 0)
		{
			return TypedValue(elementName, (XElement e) => (long)e, nullValue);
		}

		/// <summary>
		/// The default fallback is an empty string, so callers that omit nullValue never see null
		/// for a missing element.
		/// </summary>
		private string StringValue(string elementName, string nullValue = "")
		{
			return TypedValue(elementName, (XElement e) => (string)e, nullValue);
		}

		/// <summary>
		/// Reads the Protocol grandchild under the given child; its name is resolved for legacy
		/// format but the grandchild name is not.
		/// </summary>
		private Protocol? ProtocolValue(string connPropsElementName)
		{
			Protocol? result = null;
			Protocol protocolValue;
			if (Enum.TryParse(DescendantStringValue(connPropsElementName, ElementConnPropsProtocol), out protocolValue))
				result = protocolValue;
			return result;
		}

		/// <summary>
		/// A missing child or grandchild gives 0, but non-integer text throws here, outside the try
		/// in GetDescendantElement.
		/// </summary>
		private int DescendantIntValue(string elementName, string descendantElementName)
		{
			var result = 0;
			var descendantElement = GetDescendantElement(elementName, descendantElementName);
			if (descendantElement != null)
			{
				result = (int)descendantElement;
			}

			return result;
		}

		/// <summary>
		/// Never returns null: missing, unparsable or empty grandchildren all give an empty string.
		/// </summary>
		private string DescendantStringValue(string elementName, string descendantElementName)
		{
			var result = string.Empty;
			var descendantElement = GetDescendantElement(elementName, descendantElementName);
			if (descendantElement != null && !string.IsNullOrEmpty((string)descendantElement))
			{
				result = (string)descendantElement;
			}

			return result;
		}

		/// <summary>
		/// Returns null when _status or the child is missing, when the grandchild is absent, or
		/// when parsing fails.
		/// </summary>
		private XElement GetDescendantElement(string childElementName, string grandChildElementName)
		{
			XElement e = null;

			if (_status != null)
			{
				string resolvedChildElementName = GetResolvedElementName(childElementName);
				XElement childElement = _status.Element(resolvedChildElementName);
				if (childElement != null)
				{
					try
					{
						// The reader rebuilds the child's full markup, including its own tag, so
						// the unescaped text can be parsed as one element.
						var reader = childElement.CreateReader();
						reader.MoveToContent();
						// Example: a child holding "&lt;Width&gt;1920&lt;/Width&gt;" as text is
						// turned into a real Width element, which Element can then find.
						var xml = UnescapeValueData(reader.ReadOuterXml());
						// Only direct children of the reparsed element are searched, by their
						// exact name.
						e = XElement.Parse(xml).Element(grandChildElementName);
					}
					catch
					{
						// Should not happen but catch any other operational exception.
						Logging.Logger.ErrorFormat("Error parsing xml: {0}", (string)childElement);
					}
				}
			}

			// Any parse error is logged with the child's text and swallowed, so callers see null
			// and use their fallback.
			return e;
		}

		/// <summary>
		/// Handles children whose content was stored as escaped text instead of nested elements;
		/// content that already holds real elements starts with "&lt;" after the first tag and is
		/// returned unchanged.
		/// </summary>
		private static string UnescapeValueData(string s)
		{
			// If xml does not contain xml escape sequences just return it.
			if (string.IsNullOrEmpty(s))
				return s;

			// If there is no ">" return.
			var index = s.IndexOf(">", StringComparison.Ordinal);
			// Text with no ">" cannot be a tagged element, so it is left as is.
			if (index < 0)
				return s;

			// If the content after the first ">" does not start with an escape sequence return.
			if (!s.Substring(index + 1).Trim().StartsWith("&"))
				return s;

			// "&amp;" is replaced last, so "&amp;lt;" becomes the literal "&lt;" rather than "<".
			// Moving it earlier would unescape such text twice.
			s = s.Replace("&apos;", "'")
				.Replace("&quot;", "\"")
				.Replace("&gt;", ">")
				.Replace("&lt;", "<")
				.Replace("&amp;", "&");
			// The result is expected to be parseable markup; any invalid text is left for the
			// caller's parser to reject.
			return s;
		}

		#endregion
	}
}
