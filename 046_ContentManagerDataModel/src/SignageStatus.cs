/*
 * Holds the reported status and settings of a signage player as an XML-serializable data object,
 * and copies those values into other settings objects. Each property getter and setter goes
 * through one private per-instance lock; a few setters clamp or ignore out-of-range input, and the
 * TimeSpan values are serialized through tick-count companion properties. Assign pulls every value
 * from another instance into this one under the lock, cloning each hotspot entry. The three
 * AssignTo overloads spread the values across device, profile and deployment settings objects, and
 * ToString renders a short readable summary.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;


using ZalvaTro.Wayfinding;

namespace ContentManager.DataModel
{
    /// <summary>
    /// A collection of information about the status of a Signage player (ZalvaTro Wayfinding or otherwise).
    /// </summary>
    /// <remarks>
    /// The member variable lock protects the entire instance (i.e. lock (_lock) { ... ; ...}
    /// because the instance is essentially a DTO (there is no business of any sort embedded within,
    /// just get/set operations). Yes, it's not ideal, but it'll do.
    /// </remarks>
    [Serializable]
    public class SignageStatus
    {
        #region Constants

        /// <summary>
        /// Bounds used by the TickerSpeed setter, which clamps any incoming value into this
        /// inclusive range.
        /// </summary>
        public static readonly int MinimumTickerSpeed = 50;  // Anything slower isn't smooth
        public static readonly int MaximumTickerSpeed = 1000;  // Anything faster is misleading

        /// <summary>
        /// Volume bounds exposed to callers; the VolumeLevel setter below stores its value as
        /// given.
        /// </summary>
        public static readonly int MinimumVolume = 0;  // Mute
        public static readonly int MaximumVolume = 100;  // Max

        #endregion

        #region Constructors

        /// <summary>
        /// All defaults come from the field initializers further down, so a freshly constructed
        /// instance, and one the XmlSerializer creates before applying elements, starts from those
        /// values.
        /// </summary>
        public SignageStatus()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// The lock covers only the field read or write itself; for reference-type values the
        /// caller gets the stored object, and later use of that object is outside the lock.
        /// </summary>
        public string Version
        {
            get { lock (_lock) { return _version; } }
            set { lock (_lock) { _version = value; } }
        }

        public string HostName
        {
            get { lock (_lock) { return _hostName; } }
            set { lock (_lock) { _hostName = value; } }
        }

        public string IpAddress
        {
            get { lock (_lock) { return _ipAddress; } }
            set { lock (_lock) { _ipAddress = value; } }
        }

        public string MacAddress
        {
            get { lock (_lock) { return _macAddress; } }
            set { lock (_lock) { _macAddress = value; } }
        }

        public MachineDisplayType DisplayType
        {
            get { lock (_lock) { return _displayType; } }
            set { lock (_lock) { _displayType = value; } }
        }

        public string DisplayPort
        {
            get { lock (_lock) { return _displayPort; } }
            set { lock (_lock) { _displayPort = value; } }
        }

        public uint DisplayId
        {
            get { lock (_lock) { return _displayId; } }
            set { lock (_lock) { _displayId = value; } }
        }

        public bool DisplayConnected
        {
            get { lock (_lock) { return _displayConnected; } }
            set { lock (_lock) { _displayConnected = value; } }
        }

        public bool AutoDisplayPower
        {
            get { lock (_lock) { return _autoDisplayPower; } }
            set { lock (_lock) { _autoDisplayPower = value; } }
        }

        /// <summary>
        /// Unlike WhenUpdated and the other timestamp setters, the scheduled power and reboot times
        /// are stored as given, with no conversion to UTC.
        /// </summary>
        public DateTime AutoDisplayPowerOffTime
        {
            get { lock (_lock) { return _autoDisplayPowerOffTime; } }
            set { lock (_lock) { _autoDisplayPowerOffTime = value; } }
        }

        public DateTime AutoDisplayPowerOnTime
        {
            get { lock (_lock) { return _autoDisplayPowerOnTime; } }
            set { lock (_lock) { _autoDisplayPowerOnTime = value; } }
        }

        public bool AutoAdjustOnPowerOn
        {
            get { lock (_lock) { return _autoAdjustOnPowerOn; } }
            set { lock (_lock) { _autoAdjustOnPowerOn = value; } }
        }

        public bool AutoReboot
        {
            get { lock (_lock) { return _autoReboot; } }
            set { lock (_lock) { _autoReboot = value; } }
        }

        public DateTime AutoRebootTime
        {
            get { lock (_lock) { return _autoRebootTime; } }
            set { lock (_lock) { _autoRebootTime = value; } }
        }

        public bool DisplayPowerOn
        {
            get { lock (_lock) { return _displayPowerOn; } }
            set { lock (_lock) { _displayPowerOn = value; } }
        }

        public bool PlayerRunning
        {
            get { lock (_lock) { return _playerRunning; } }
            set { lock (_lock) { _playerRunning = value; } }
        }

        public int VolumeLevel
        {
            get { lock (_lock) { return _volumeLevel; } }
            set { lock (_lock) { _volumeLevel = value; } }
        }

        public string MonitorVideoInput
        {
            get { lock (_lock) { return _monitorVideoInput; } }
            set { lock (_lock) { _monitorVideoInput = value; } }
        }

        public string MonitorSerialNumber
        {
            get { lock (_lock) { return _monitorSerialNumber; } }
            set { lock (_lock) { _monitorSerialNumber = value; } }
        }

        /// <summary>
        /// The setter converts to UTC, so a Local or Unspecified value is shifted by the machine's
        /// offset and a Utc value is kept; ToString converts it back to local time for display.
        /// </summary>
        public DateTime WhenUpdated
        {
            get { lock (_lock) { return _whenUpdated; } }
            set { lock (_lock) { _whenUpdated = value.ToUniversalTime(); } }
        }

        public string LastErrorMessage
        {
            get { lock (_lock) { return _lastErrorMessage; } }
            set { lock (_lock) { _lastErrorMessage = value; } }
        }

        public DateTime LastErrorTime
        {
            get { lock (_lock) { return _lastErrorTime; } }
            set { lock (_lock) { _lastErrorTime = value.ToUniversalTime(); } }
        }

        /// <summary>
        /// Only a reference is kept here; ToString reads its Name and When when it is not null.
        /// </summary>
        public PlayedContent LastContentPlayed
        {
            get { lock (_lock) { return _lastContentPlayed; } }
            set { lock (_lock) { _lastContentPlayed = value; } }
        }

        public bool WantCheckForUpdate
        {
            get { lock (_lock) { return _wantCheckForUpdate; } }
            set { lock (_lock) { _wantCheckForUpdate = value; } }
        }

        public DateTime CheckForUpdateTime
        {
            get { lock (_lock) { return _checkForUpdateTime; } }
            set { lock (_lock) { _checkForUpdateTime = value; } }
        }

        /// <summary>
        /// AssignTo(DeviceSettings) treats a null value here as "do not use the custom services
        /// location" and clones a non-null one.
        /// </summary>
        public SftpConnectionProperties ZalvatroServicesCustomLocationProperties
        {
            get { lock (_lock) { return _zalvatroServicesCustomLocationProperties; } }
            set { lock (_lock) { _zalvatroServicesCustomLocationProperties = value; } }
        }

        public bool WantSendLogs
        {
            get { lock (_lock) { return _wantSendLogs; } }
            set { lock (_lock) { _wantSendLogs = value; } }
        }

        public DateTime WhenLogsLastSent
        {
            get { lock (_lock) { return _whenLogsLastSent; } }
            set { lock (_lock) { _whenLogsLastSent = value.ToUniversalTime(); } }
        }

        public bool WantSendStatus
        {
            get { lock (_lock) { return _wantSendStatus; } }
            set { lock (_lock) { _wantSendStatus = value; } }
        }

        /// <summary>
        /// XmlSerializer does not round-trip TimeSpan, so this property is excluded and
        /// SendStatusIntervalTicks carries the value in XML instead.
        /// </summary>
        [XmlIgnore]
        public TimeSpan SendStatusInterval
        {
            get { lock (_lock) { return _sendStatusInterval; } }
            set
            {
                // Intervals below one second are raised to one second, so a zero or negative
                // interval is never stored through this setter; for example 500 ms becomes 1 s.
                TimeSpan minInterval = TimeSpan.FromSeconds(1);

                if (value < minInterval)
                {
                    value = minInterval;
                }

                lock (_lock)
                {
                    _sendStatusInterval = value;
                }
            }
        }

        public long SendStatusIntervalTicks
        {
            // C# locks are reentrant, so taking the lock here and again inside the
            // SendStatusInterval getter on the same thread does not block.
            get { lock (_lock) { return SendStatusInterval.Ticks; } }
            set
            {
                // A zero or negative tick count, such as an empty or missing XML element, is
                // ignored and the current interval stays, so the 30-minute default survives.
                // Positive values under 10,000,000 ticks are raised to one second by the
                // SendStatusInterval setter.
                if (value > 0)
                {
                    lock (_lock)
                    {
                        SendStatusInterval = TimeSpan.FromTicks(value);
                    }
                }
            }
        }

        public bool WantSendScreenshot
        {
            get { lock (_lock) { return _wantSendScreenshot; } }
            set { lock (_lock) { _wantSendScreenshot = value; } }
        }

        /// <summary>
        /// Designates the size of the physical display; don't confuse this explicitly with the dimensions of a particular window shown on the display.
        /// </summary>
        public Size ScreenSize
        {
            // Size is a value type, so callers receive a copy and changing it does not alter the
            // stored size.
            get { lock (_lock) { return _screenSize; } }
            set { lock (_lock) { _screenSize = value; } }
        }

        /// <summary>
        /// Defaults to 100 and always lies within MinimumTickerSpeed..MaximumTickerSpeed when set
        /// here; for example 20 becomes 50 and 1500 becomes 1000.
        /// </summary>
        public int TickerSpeed
        {
            get { lock (_lock) { return _tickerSpeed; } }
            set
            {
                if (value < MinimumTickerSpeed)
                {
                    value = MinimumTickerSpeed;
                }
                else if (value > MaximumTickerSpeed)
                {
                    value = MaximumTickerSpeed;
                }

                // The clamp is applied before taking the lock, since it only touches the local
                // value.
                lock (_lock) { _tickerSpeed = value; }
            }
        }

        /// <summary>
        /// An array of rectangles where the invisible hotspot is located on the screen. Whenever the rectangle is hit by the user, the player responds (by bringing up the configuration
        /// dialog.
        /// </summary>
        public Rectangle[] ConfigurationHotSpots
        {
            // The getter returns the stored array itself, so changing its elements changes this
            // instance's hotspots.
            get { lock (_lock) { return _configurationHotSpots; } }
            set
            {
                // Null or empty input is ignored, so the array stays non-null with at least one
                // rectangle: the default single 50x50 square at the top-left corner unless
                // replaced.
                if ((value != null) && (value.Length > 0))
                {
                    lock (_lock) { _configurationHotSpots = value; }
                }
            }
        }

        /// <summary>
        /// An array of hot spots on the display that the player reponds to when touched.
        /// </summary>
        /// <remarks>
        /// When a hotspot's script commands the display of the Configuration dialog (Player.ShowConfigurationDialog();), that hotspot
        /// is a "super set" of the ConfigurationHotSpots--that is, any point that would have triggered the configuration hotspots
        /// also brings up the configuration dialog.
        /// </remarks>
        public PlayerHotSpotSequence[] HotSpots
        {
            // May be null; Assign and AssignTo(ProfileSettings) handle null by passing null on and
            // otherwise clone each entry.
            get { lock (_lock) { return _hotSpots; } }
            set { lock (_lock) { _hotSpots = value; } }
        }

        /// <summary>
        /// Returns true if the specified hotspot is the Show Configuration Dialog script
        /// </summary>
        /// <param name="hs"></param>
        /// <returns></returns>
        public static bool IsConfigurationDialogHotSpot(PlayerHotSpotSequence hs) => ((hs.Script != null) && (string.Equals(hs.Script.Trim(), ShowConfigurationDialogScript, StringComparison.CurrentCultureIgnoreCase)));
        /// <summary>
        /// IsConfigurationDialogHotSpot compares a hotspot's trimmed Script against this text,
        /// ignoring case under the current culture; "  player.showconfigurationdialog();  "
        /// matches, while a script with further statements or a different spacing inside does not.
        /// A null Script yields false, but a null hotspot argument throws.
        /// </summary>
        public const string ShowConfigurationDialogScript = "Player.ShowConfigurationDialog();";

        public string AccessCode
        {
            get { lock (_lock) { return _accessCode; } }
            set { lock (_lock) { _accessCode = value; } }
        }

        public bool UseSeparateDesktop
        {
            get { lock (_lock) { return _useSeparateDesktop; } }
            set { lock (_lock) { _useSeparateDesktop = value; } }
        }

        public bool IsPrincipalApplicationOnDefaultDesktop
        {
            get { lock (_lock) { return _isPrincipalApplicationOnDefaultDesktop; } }
            set { lock (_lock) { _isPrincipalApplicationOnDefaultDesktop = value; } }
        }

        public bool ShowChrome
        {
            get { lock (_lock) { return _showChrome; } }
            set { lock (_lock) { _showChrome = value; } }
        }

        public bool ShowChromeCloseButton
        {
            get { lock (_lock) { return _showChromeCloseButton; } }
            set { lock (_lock) { _showChromeCloseButton = value; } }
        }

        public Rectangle PlayerBounds
        {
            get { lock (_lock) { return _playerBounds; } }
            set { lock (_lock) { _playerBounds = value; } }
        }

        public WindowState PlayerWindowState
        {
            get { lock (_lock) { return _playerWindowState; } }
            set { lock (_lock) { _playerWindowState = value; } }
        }

        public bool UseServiceManager
        {
            get { lock (_lock) { return _useServiceManager; } }
            set { lock (_lock) { _useServiceManager = value; } }
        }

        public bool PurgeContent
        {
            get { lock (_lock) { return _purgeContent; } }
            set { lock (_lock) { _purgeContent = value; } }
        }

        /// <summary>
        /// Excluded from XML for the same TimeSpan reason as SendStatusInterval;
        /// ContentAgeThresholdTicks carries it.
        /// </summary>
        [XmlIgnore]
        public TimeSpan ContentAgeThreshold
        {
            get { lock (_lock) { return _contentAgeThreshold; } }
            set { lock (_lock) { _contentAgeThreshold = value; } }
        }

        /// <summary>
        /// Unlike the other tick properties this one has no guard, so 0 stores TimeSpan.Zero and a
        /// negative count stores a negative threshold.
        /// </summary>
        public long ContentAgeThresholdTicks
        {
            get { lock (_lock) { return ContentAgeThreshold.Ticks; } }
            set { lock (_lock) { ContentAgeThreshold = TimeSpan.FromTicks(value); } }
        }

        public PurgeAction PurgeContentAction
        {
            get { lock (_lock) { return _purgeContentAction; } }
            set { lock (_lock) { _purgeContentAction = value; } }
        }

        public string PurgeContentFolder
        {
            get { lock (_lock) { return _purgeContentFolder; } }
            // Null is ignored, so the folder stays non-null: empty by default, or the last
            // non-null value set.
            set { if (value != null) { lock (_lock) { _purgeContentFolder = value; } } }
        }

        public bool ManageShareManually
        {
            get { lock (_lock) { return _manageShareManually; } }
            set { lock (_lock) { _manageShareManually = value; } }
        }

        public string LicenseStatus
        {
            get { lock (_lock) { return _licenseStatus; } }
            set { lock (_lock) { _licenseStatus = value; } }
        }

        public int LicenseDaysLeft
        {
            get { lock (_lock) { return _licenseDaysLeft; } }
            set { lock (_lock) { _licenseDaysLeft = value; } }
        }

        public string LicenseInstallationSerial
        {
            get { lock (_lock) { return _licenseInstallationSerial; } }
            set { lock (_lock) { _licenseInstallationSerial = value; } }
        }

        public TvPlayerType TvPlayerType
        {
            get { lock (_lock) { return _tvPlayerType; } }
            set { lock (_lock) { _tvPlayerType = value; } }
        }

        public string TvVideoDeviceName
        {
            get { lock (_lock) { return _tvVideoDeviceName; } }
            set { lock (_lock) { _tvVideoDeviceName = value; } }
        }

        public string TvVideoInputName
        {
            get { lock (_lock) { return _tvVideoInputName; } }
            set { lock (_lock) { _tvVideoInputName = value; } }
        }

        public string TvAudioDeviceName
        {
            get { lock (_lock) { return _tvAudioDeviceName; } }
            set { lock (_lock) { _tvAudioDeviceName = value; } }
        }

        public int TvTunerInput
        {
            get { lock (_lock) { return _tvTunerInput; } }
            set { lock (_lock) { _tvTunerInput = value; } }
        }

        public int TvTunerCountryCode
        {
            get { lock (_lock) { return _tvTunerCountryCode; } }
            set { lock (_lock) { _tvTunerCountryCode = value; } }
        }

        public int TvTunerTuningSpace
        {
            get { lock (_lock) { return _tvTunerTuningSpace; } }
            set { lock (_lock) { _tvTunerTuningSpace = value; } }
        }

        /// <summary>
        /// Serialized under the element name UnsupportedContent; the list starts as null and Assign
        /// shares the source's list reference rather than copying it.
        /// </summary>
        [XmlArray("UnsupportedContent")]
        public virtual List<SignageStatusUnsupportedContent> UnsupportedContent
        {
            get { lock (_lock) { return _unsupportedContent; } }
            set { lock (_lock) { _unsupportedContent = value; } }
        }

        public bool LogScreenSnapshot
        {
            get { lock (_lock) { return _logScreenSnapshot; } }
            set { lock (_lock) { _logScreenSnapshot = value; } }
        }

        /// <summary>
        /// Excluded from XML; ScreenSnapshotIntervalTicks carries the value.
        /// </summary>
        [XmlIgnore]
        public TimeSpan ScreenSnapshotInterval
        {
            get { lock (_lock) { return _screenSnapshotInterval; } }
            set
            {
                // Same one-second floor as SendStatusInterval: anything shorter, including zero or
                // negative, is stored as one second.
                TimeSpan minInterval = TimeSpan.FromSeconds(1);

                if (value < minInterval)
                {
                    value = minInterval;
                }

                lock (_lock)
                {
                    _screenSnapshotInterval = value;
                }
            }
        }

        /// <summary>
        /// Ticks of 100 ns each; the two-hour default is 72,000,000,000 ticks.
        /// </summary>
        public long ScreenSnapshotIntervalTicks
        {
            get { lock (_lock) { return ScreenSnapshotInterval.Ticks; } }
            set
            {
                // Non-positive counts leave the current interval unchanged, and positive counts
                // under one second are raised to one second by the ScreenSnapshotInterval setter.
                if (value > 0)
                {
                    lock (_lock)
                    {
                        ScreenSnapshotInterval = TimeSpan.FromTicks(value);
                    }
                }
            }
        }

        public bool IsKeyboardWedgePresent
        {
            get { lock (_lock) { return _isKeyboardWedgePresent; } }
            set { lock (_lock) { _isKeyboardWedgePresent = value; } }
        }

        public bool LogKeyboardWedge
        {
            get { lock (_lock) { return _logKeyboardWedge; } }
            set { lock (_lock) { _logKeyboardWedge = value; } }
        }

        public bool RefreshUnsupportedContentAtStartup
        {
            get { lock (_lock) { return _refreshUnsupportedContentAtStartup; } }
            set { lock (_lock) { _refreshUnsupportedContentAtStartup = value; } }
        }

        public bool UseDebugListener
        {
            get { lock (_lock) { return _useDebugListener; } }
            set { lock (_lock) { _useDebugListener = value; } }
        }

        public DateTime WhenSoftwareUpdateLastChecked
        {
            get { lock (_lock) { return _whenSoftwareUpdateLastChecked; } }
            // Stored in UTC, matching WhenUpdated and the other "when" timestamps.
            set { lock (_lock) { _whenSoftwareUpdateLastChecked = value.ToUniversalTime(); } }
        }

        public bool UseCustomSoftwareUpdateLocation
        {
            get { lock (_lock) { return _useCustomSoftwareUpdateLocation; } }
            set { lock (_lock) { _useCustomSoftwareUpdateLocation = value; } }
        }

        /// <summary>
        /// AssignTo(DeviceSettings) passes this on only when SftpConnectionProperties.IsValid
        /// accepts it, and then as a clone.
        /// </summary>
        public SftpConnectionProperties SoftwareUpdateLocationProperties
        {
            get { lock (_lock) { return _softwareUpdateLocationProperties; } }
            set { lock (_lock) { _softwareUpdateLocationProperties = value; } }
        }

        /// <summary>
        /// Floored at 1, so 0.5 or any negative value is stored as 1; the default is 4.
        /// </summary>
        public double GestureHorizontalThreshold
        {
            get { lock (_lock) { return _gestureHorizontalThreshold; } }
            set
            {
                if (value < 1)
                {
                    value = 1;
                }

                lock (_lock) { _gestureHorizontalThreshold = value; }
            }
        }

        public double GestureVerticalThreshold
        {
            get { lock (_lock) { return _gestureVerticalThreshold; } }
            set
            {
                if (value < 1)
                {
                    value = 1;
                }

                lock (_lock) { _gestureVerticalThreshold = value; }
            }
        }

        /// <summary>
        /// Floored at 0, so a negative velocity is stored as 0; the default is 1.
        /// </summary>
        public double GestureSwipeVelocityThreshold
        {
            get { lock (_lock) { return _gestureSwipeVelocityThreshold; } }
            set
            {
                if (value < 0)
                {
                    value = 0;
                }

                lock (_lock) { _gestureSwipeVelocityThreshold = value; }
            }
        }

        public bool UseWindowsTouch
        {
            get { lock (_lock) { return _useWindowsTouch; } }
            set { lock (_lock) { _useWindowsTouch = value; } }
        }

        /// <summary>
        /// Specifies when the active configuration (the item shown off the scheduler in the Configurations tab in Onsite)
        /// last changed.
        /// </summary>
        public DateTime ActiveConfigurationChanged
        {
            get { lock (_lock) { return _activeConfigurationChanged; } }
            // Stored in UTC like the other change timestamps.
            set { lock (_lock) { _activeConfigurationChanged = value.ToUniversalTime(); } }
        }

        /// <summary>
        /// Specifies the name of the active configuration. Note that since the name/file name needs less (*much* less for push jobs)
        /// storage than the fully qualified path to the configuration file (either locally or remote), we manage this value as the name
        /// only.
        /// </summary>
        public string ActiveConfiguration
        {
            get { lock (_lock) { return _activeConfiguration; } }
            set { lock (_lock) { _activeConfiguration = value; } }
        }

        #region Fields

        /// <summary>
        /// Guards every field below; instance members lock on it, so instances never contend with
        /// one another through it.
        /// </summary>
        private readonly object _lock = new object();

        private bool _autoDisplayPower;
        /// <summary>
        /// DateTime.MinValue marks these times as not yet set.
        /// </summary>
        private DateTime _autoDisplayPowerOffTime = DateTime.MinValue;
        private DateTime _autoDisplayPowerOnTime = DateTime.MinValue;
        private bool _autoAdjustOnPowerOn;
        private bool _autoReboot;
        private DateTime _autoRebootTime = DateTime.MinValue;

        private bool _displayConnected;
        /// <summary>
        /// Display power and player-running flags start true, so a new status reports a powered
        /// display and a running player until told otherwise.
        /// </summary>
        private bool _displayPowerOn = true;

        private PlayedContent _lastContentPlayed;
        private string _lastErrorMessage;
        private DateTime _lastErrorTime = DateTime.MinValue;
        private bool _playerRunning = true;
        private string _version = string.Empty;
        private int _volumeLevel;
        private int _tickerSpeed = 100;
        /// <summary>
        /// Default configuration hotspot: a 50x50 square at the top-left of the screen.
        /// </summary>
        private Rectangle[] _configurationHotSpots = { new Rectangle(0, 0, 50, 50) };

        /// <summary>
        /// Set at construction in UTC, so a new instance reports being updated at the moment it was
        /// created.
        /// </summary>
        private DateTime _whenUpdated = DateTime.UtcNow;
        private string _hostName = string.Empty;
        private string _ipAddress = string.Empty;
        private MachineDisplayType _displayType;
        private string _displayPort = string.Empty;
        private uint _displayId;
        private bool _wantCheckForUpdate;
        private bool _wantSendLogs;
        private DateTime _whenLogsLastSent = DateTime.MinValue;
        private bool _wantSendStatus;
        /// <summary>
        /// Initializers assign fields directly and bypass the setters' one-second floor; both
        /// interval defaults are well above it.
        /// </summary>
        private TimeSpan _sendStatusInterval = TimeSpan.FromMinutes(30);
        private bool _wantSendScreenshot;
        /// <summary>
        /// Local midnight of the day the instance is created plus 30 minutes, so 00:30 local time
        /// on that date.
        /// </summary>
        private DateTime _checkForUpdateTime = DateTime.Today + TimeSpan.FromMinutes(30);

        /// <summary>
        /// Size.Empty means the physical display size has not been reported.
        /// </summary>
        private Size _screenSize = Size.Empty;

        private PlayerHotSpotSequence[] _hotSpots;

        private string _accessCode;
        private bool _useSeparateDesktop = true;
        private bool _isPrincipalApplicationOnDefaultDesktop;
        bool _showChrome;
        bool _showChromeCloseButton;
        private bool _useServiceManager = true;
        private Rectangle _playerBounds = new Rectangle(0, 0, 292, 273);
        private WindowState _playerWindowState;
        private bool _purgeContent;
        /// <summary>
        /// Content older than this will be purged when enabled at load/design time.
        /// </summary>
        private TimeSpan _contentAgeThreshold = TimeSpan.FromDays(60);
        /// <summary>
        /// Specifies whether this device manages its own share/folder when it's not in use (when this setting is false,
        /// the ZalvaTro Service Manager manages the folder instead.
        /// </summary>
        private bool _manageShareManually;
        private string _licenseStatus;
        private int _licenseDaysLeft = -1;
        private string _licenseInstallationSerial;
        private TvPlayerType _tvPlayerType;
        private string _tvVideoDeviceName;
        private string _tvVideoInputName;
        private string _tvAudioDeviceName;
        private int _tvTunerInput;
        private int _tvTunerCountryCode = 1;
        private int _tvTunerTuningSpace;
        private List<SignageStatusUnsupportedContent> _unsupportedContent;
        private bool _logScreenSnapshot;
        /// <summary>
        /// Two-hour default snapshot interval.
        /// </summary>
        private TimeSpan _screenSnapshotInterval = TimeSpan.FromHours(2);
        private bool _isKeyboardWedgePresent;
        private bool _logKeyboardWedge;
        private bool _refreshUnsupportedContentAtStartup = true;

        private bool _useDebugListener;

        private DateTime _whenSoftwareUpdateLastChecked = DateTime.MinValue;
        private bool _useCustomSoftwareUpdateLocation;
        private SftpConnectionProperties _softwareUpdateLocationProperties;
        private SftpConnectionProperties _zalvatroServicesCustomLocationProperties;

        private string _monitorVideoInput = "Unknown";
        private string _monitorSerialNumber = string.Empty;

        /// <summary>
        /// Defaults match the setters' floors: both gesture thresholds start above 1 and the
        /// velocity threshold above 0.
        /// </summary>
        private double _gestureHorizontalThreshold = 4;
        private double _gestureVerticalThreshold = 4;
        private double _gestureSwipeVelocityThreshold = 1;
        private bool _useWindowsTouch = true;

        private DateTime _activeConfigurationChanged = DateTime.MinValue;
        private string _activeConfiguration;
        private string _macAddress;
        private PurgeAction _purgeContentAction;
        /// <summary>
        /// Starts empty rather than null; the setter keeps it non-null.
        /// </summary>
        private string _purgeContentFolder = string.Empty;
        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Builds a multi-line summary with one line per item, times converted to local. Each
        /// property read takes the lock separately, so a concurrent writer can make the lines mix
        /// values from different moments.
        /// </summary>
        public override string ToString()
        {
            var status = "Status last updated: " + WhenUpdated.ToLocalTime() + "\nPlayer version: " + Version;

            status += "\nHost name: " + HostName;
            status += "\nIP address: " + IpAddress;

            // License status, last content and last error lines appear only when there is
            // something to show.
            if (!string.IsNullOrEmpty(LicenseStatus))
            {
                status += "\nLicense status: " + LicenseStatus;
            }

            // Read through the property each time, so LastContentPlayed is fetched twice under
            // separate locks.
            if (LastContentPlayed != null)
            {
                status += "\nLast content played: '" + LastContentPlayed.Name + "' on " + LastContentPlayed.When.ToLocalTime();
            }

            if (!string.IsNullOrEmpty(LastErrorMessage))
            {
                status += "\nLast error: '" + LastErrorMessage + "' on " + LastErrorTime.ToLocalTime();
            }
            
            return status;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Assigns the source to 'this' (i.e. performs a deep copy to this.)
        /// </summary>
        /// <param name="source">The source of the assignment.</param>
        public virtual void Assign(SignageStatus source)
        {
            // Assigning an instance to itself returns at once; a null source is not checked and
            // throws on the first property read.
            if (this == source)
            {
                return;
            }

            // Fields are written directly under this instance's lock while each source value is
            // read through the source's own property, which takes the source's lock. Writing
            // fields skips this class's setter clamps, but the source values already passed
            // through the source's setters or initializers.
            lock (_lock)
            {
                _autoDisplayPower = source.AutoDisplayPower;
                _autoDisplayPowerOffTime = source.AutoDisplayPowerOffTime;
                _autoDisplayPowerOnTime = source.AutoDisplayPowerOnTime;
                _autoAdjustOnPowerOn = source.AutoAdjustOnPowerOn;
                _autoReboot = source.AutoReboot;
                _autoRebootTime = source.AutoRebootTime;
                _displayConnected = source.DisplayConnected;
                _displayPowerOn = source.DisplayPowerOn;
                // Reference-typed values such as this one, the configuration hotspot array and the
                // unsupported-content list are copied as references, so both instances point at
                // the same objects afterwards.
                _lastContentPlayed = source.LastContentPlayed;
                _lastErrorMessage = source.LastErrorMessage;
                _lastErrorTime = source.LastErrorTime;
                _playerRunning = source.PlayerRunning;
                _version = source.Version;
                _volumeLevel = source.VolumeLevel;
                // Copied as stored; the source's value is already UTC because its setter converted
                // it.
                _whenUpdated = source.WhenUpdated;

                _hostName = source.HostName;
                _ipAddress = source.IpAddress;
                _displayType = source.DisplayType;
                _displayPort = source.DisplayPort;
                _displayId = source.DisplayId;
                _wantCheckForUpdate = source.WantCheckForUpdate;
                _wantSendLogs = source.WantSendLogs;
                _whenLogsLastSent = source.WhenLogsLastSent;
                _wantSendStatus = source.WantSendStatus;
                _sendStatusInterval = source.SendStatusInterval;
                _wantSendScreenshot = source.WantSendScreenshot;
                _checkForUpdateTime = source.CheckForUpdateTime;

                _screenSize = source.ScreenSize;
                _tickerSpeed = source.TickerSpeed;
                // The array reference is shared with the source, so element changes through either
                // instance affect both.
                _configurationHotSpots = source.ConfigurationHotSpots;

                _accessCode = source.AccessCode;

                // HotSpots is the one array rebuilt here: a new array of the same length, with
                // each element cloned so later edits to either instance's entries stay separate. A
                // null element in the source throws.
                if (source.HotSpots == null)
                {
                    _hotSpots = null;
                }
                else
                {
                    // Each HotSpots read takes the source's lock again, so the length and the
                    // elements are read under separate lock acquisitions.
                    _hotSpots = new PlayerHotSpotSequence[source.HotSpots.Length];

                    for (int i = 0; i < _hotSpots.Length; i++)
                    {
                        _hotSpots[i] = (PlayerHotSpotSequence)source.HotSpots[i].Clone();
                    }
                }

                _useSeparateDesktop = source.UseSeparateDesktop;
                _isPrincipalApplicationOnDefaultDesktop = source.IsPrincipalApplicationOnDefaultDesktop;
                _showChrome = source.ShowChrome;
                _showChromeCloseButton = source.ShowChromeCloseButton;
                _useServiceManager = source.UseServiceManager;
                _playerBounds = source.PlayerBounds;
                _playerWindowState = source.PlayerWindowState;
                _purgeContent = source.PurgeContent;
                _contentAgeThreshold = source.ContentAgeThreshold;
                _manageShareManually = source.ManageShareManually;
                _licenseStatus = source.LicenseStatus;
                _licenseDaysLeft = source.LicenseDaysLeft;
                _licenseInstallationSerial = source.LicenseInstallationSerial;
                _tvPlayerType = source.TvPlayerType;
                _tvVideoDeviceName = source.TvVideoDeviceName;
                _tvVideoInputName = source.TvVideoInputName;
                _tvAudioDeviceName = source.TvAudioDeviceName;
                _tvTunerInput = source.TvTunerInput;
                _tvTunerCountryCode = source.TvTunerCountryCode;
                _tvTunerTuningSpace = source.TvTunerTuningSpace;
                // The list reference is shared, not rebuilt.
                _unsupportedContent = source.UnsupportedContent;
                _logScreenSnapshot = source.LogScreenSnapshot;
                _screenSnapshotInterval = source.ScreenSnapshotInterval;
                _isKeyboardWedgePresent = source.IsKeyboardWedgePresent;
                _logKeyboardWedge = source.LogKeyboardWedge;
                _refreshUnsupportedContentAtStartup = source.RefreshUnsupportedContentAtStartup;
                _useDebugListener = source.UseDebugListener;
                _whenSoftwareUpdateLastChecked = source.WhenSoftwareUpdateLastChecked;
                _useCustomSoftwareUpdateLocation = source.UseCustomSoftwareUpdateLocation;
                // Connection property objects are shared with the source here; the AssignTo
                // overloads clone them instead.
                _softwareUpdateLocationProperties = source.SoftwareUpdateLocationProperties;
                _zalvatroServicesCustomLocationProperties = source.ZalvatroServicesCustomLocationProperties;
                _monitorVideoInput = source.MonitorVideoInput;
                _monitorSerialNumber = source.MonitorSerialNumber;
                _gestureHorizontalThreshold = source.GestureHorizontalThreshold;
                _gestureVerticalThreshold = source.GestureVerticalThreshold;
                _gestureSwipeVelocityThreshold = source.GestureSwipeVelocityThreshold;
                _useWindowsTouch = source.UseWindowsTouch;
                _macAddress = source.MacAddress;
                _purgeContentAction = source.PurgeContentAction;
                _purgeContentFolder = source.PurgeContentFolder;
                _activeConfigurationChanged = source.ActiveConfigurationChanged;
                _activeConfiguration = source.ActiveConfiguration;
            }
        }

        /// <summary>
        /// Formats 'this' into the specified DeviceSettings destination.
        /// </summary>
        /// <param name="dest"></param>
        public virtual void AssignTo(DeviceSettings dest)
        {
            // Copies device-level settings into dest through the getters, one lock acquisition per
            // read; the instance is not locked as a whole. A null dest throws on this first
            // assignment.
            dest.CheckForSoftwareUpdateTime = CheckForUpdateTime;

            // The settings side holds a list of display ids; this status has a single id, so a
            // one-element array is built.
            dest.DisplayIds = new[] { DisplayId };
            dest.DisplayPort = DisplayPort;
            dest.DisplayPowerOffTime = AutoDisplayPowerOffTime;
            dest.DisplayPowerOnTime = AutoDisplayPowerOnTime;
            dest.DisplayType = DisplayType;

            // Whether a custom location exists decides UseZalvatroServices. The connection
            // properties are cloned so the settings object does not alias this instance.
            if (ZalvatroServicesCustomLocationProperties == null)
            {
                dest.UseZalvatroServices = false;
                dest.ZalvatroServicesConnectionProperties = null;
            }
            else
            {
                dest.UseZalvatroServices = true;
                dest.ZalvatroServicesConnectionProperties = (SftpConnectionProperties)ZalvatroServicesCustomLocationProperties.Clone();
            }

            dest.IsDisplayAdjustedOnPowerOn = AutoAdjustOnPowerOn;
            dest.IsDisplayPowerManaged = AutoDisplayPower;
            // Inverted: manual share management here means the share is not managed on the
            // settings side.
            dest.IsShareManaged = !ManageShareManually;
            dest.IsUnsupportedContentRefreshed = RefreshUnsupportedContentAtStartup;
            
            dest.MonitorVideoInput = MonitorVideoInput;  // Monitor's video input            

            dest.WantReboot = AutoReboot;
            dest.RebootTime = AutoRebootTime;
            dest.SendStatusInterval = SendStatusInterval;

            dest.GestureHorizontalThreshold = GestureHorizontalThreshold;
            dest.GestureVerticalThreshold = GestureVerticalThreshold;
            dest.GestureSwipeSpeedThreshold = GestureSwipeVelocityThreshold;
            dest.UseWindowsTouch = UseWindowsTouch;

            // Software-update connection details are cloned only when IsValid accepts them;
            // otherwise null is passed on.
            dest.SoftwareUpdateConnectionProperties = SftpConnectionProperties.IsValid(SoftwareUpdateLocationProperties) ? (SftpConnectionProperties)SoftwareUpdateLocationProperties.Clone() : null;
            // Update checking is enabled only when requested and a valid location exists; for
            // example WantCheckForUpdate true with invalid properties yields false.
            dest.WantCheckForSoftwareUpdate = WantCheckForUpdate && (dest.SoftwareUpdateConnectionProperties != null);

            dest.UseSeparateDesktop = UseSeparateDesktop;
            // The service manager flag maps onto UsePlayerMonitor on the settings side.
            dest.UsePlayerMonitor = UseServiceManager;

            dest.VolumeLevel = VolumeLevel;

            dest.IsKeyboardWedgePresent = IsKeyboardWedgePresent;
            dest.IsKeyboardWedgeLogged = LogKeyboardWedge;
            dest.WantSendLogs = WantSendLogs;
            dest.IsScreenshotLogged = LogScreenSnapshot;
            dest.ScreenshotInterval = ScreenSnapshotInterval;
            dest.WantSendScreenshot = WantSendScreenshot;
            dest.WantSendStatus = WantSendStatus;
        }

        /// <summary>
        /// Formats 'this' into the specified ProfileSettings destination.
        /// </summary>
        /// <param name="dest"></param>
        public virtual void AssignTo(ProfileSettings dest)
        {
            // Copies profile-level settings into dest; hotspots are cloned element by element in
            // the same way as in Assign.
            dest.AccessCode = AccessCode;

            // A null HotSpots passes null on; otherwise dest gets a new array whose entries are
            // clones, so changes on either side stay separate.
            if (HotSpots == null)
            {
                dest.HotSpots = null;
            }
            else
            {
                // HotSpots is read once for the length and again for each element, each read
                // taking the lock.
                var hs = new PlayerHotSpotSequence[HotSpots.Length];

                for (int i = 0; i < hs.Length; i++)
                {
                    hs[i] = (PlayerHotSpotSequence)HotSpots[i].Clone();
                }

                dest.HotSpots = hs;
            }

            dest.IsPrincipalApplicationOnDefaultDesktop = IsPrincipalApplicationOnDefaultDesktop;
            dest.PlayerBounds = PlayerBounds;
            dest.PlayerWindowState = PlayerWindowState;
            dest.ShowChrome = ShowChrome;
            dest.ShowChromeCloseButton = ShowChromeCloseButton;
            // Already clamped to 50..1000 by the TickerSpeed setter.
            dest.TickerSpeed = TickerSpeed;
            dest.TvPlayerType = TvPlayerType;

            dest.UseDebugListener = UseDebugListener;
        }

        /// <summary>
        /// Formats 'this' into the specified DeploymentSettings destination.
        /// </summary>
        /// <param name="dest"></param>
        public virtual void AssignTo(DeploymentSettings dest)
        {
            // Copies the four content-purge settings into dest; ContentAgeThreshold passes on as
            // stored, including zero or negative values set through the ticks property.
            dest.ContentAgeThreshold = ContentAgeThreshold;
            dest.PurgeContentAction = PurgeContentAction;
            dest.PurgeContentFolder = PurgeContentFolder;
            dest.WantPurgeContent = PurgeContent;
        }

        #endregion
    }
}
