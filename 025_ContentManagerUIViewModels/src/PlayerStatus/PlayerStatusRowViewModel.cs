namespace ContentManager.UI.ViewModels.PlayerStatus
{
    using System;
    using System.Drawing;
    using ContentManager.DataModel;
    using ZALVATRO.ContentManagerShared.NetworkMonitor;

    /// <summary>
    /// Player Status row view model class
    /// </summary>
    public class PlayerStatusRowViewModel
    {
        #region Constants

        private const string TimeFormatString = "h:mm tt";

        private const string QuestionMark = "?";
        private const string StatusTrue = "status-True";
        private const string StatusFalse = "status-False";
        private const string StatusNotAvailable = "status-PlayerNotAvailable";
        private const string StatusRunning = "status-PlayerRunning";
        private const string StatusStopped = "status-PlayerStopped";
        private const string StatusOnline = "status-Online";
        private const string StatusOffline = "status-Offline";
        private const string StatusOff = "status-Off";
        private const string StatusOn = "status-On";
        private const string StatusNever = "status-Never";
        private const string StatusNotConnected = "status-NotConnected";
        private const string StatusConnected = "status-Connected";
        private const string StatusDirectShow = "status-DirectShow";
        private const string StatusNone = "status-None";

        #endregion Constants

        #region Fields

        private readonly PlayerStatusData _statusData;
        private readonly MachineStatusDataRequest _statusRequestData;
        private Image? _screenshot;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PlayerStatusRowViewModel" /> class.
        /// </summary>
        /// <param name="status">The status.</param>
        /// <param name="sequenceNumber">The sequence number.</param>
        public PlayerStatusRowViewModel(MachineStatusData status, int sequenceNumber)
        {
            // Status values are read through a PlayerStatusData wrapper; the raw MachineStatusData
            // is kept only for its screenshot stream and request data.
            _statusData = new PlayerStatusData(status);
            // The screenshot is decoded once here, so each row owns a System.Drawing image until
            // CleanUp disposes it. A stream that is not a valid image throws here and the row is
            // never built.
            _screenshot = status.Screenshot == null ? null : Image.FromStream(status.Screenshot);
            // Kept so DeviceRequestData can hand the deployment's unique id to the screenshot
            // command.
            _statusRequestData = status.StatusRequest;
            // Rows are ordered by this number, not by any status field.
            SequenceNumber = sequenceNumber;
        }

        #endregion Constructors

        #region Screenshot Data Properties

        /// <summary>
        /// Gets the player image.
        /// </summary>
        /// <value>The player image.</value>
        public string PlayerImage
        {
            get
            {
                // The pack URI names a resource built into the ContentManager.UI assembly; every
                // row gets the same unknown machine type icon whatever the player reports.
                var imagePath = "pack://application:,,,/ContentManager.UI;component/Resources/";
                imagePath += "cm-ico-16x16-machine-type-unk.png";

                return imagePath;
            }
        }

        /// <summary>
        /// Gets screenshot related device request data.
        /// </summary>
        /// <value>The device request data.</value>
        public PlayerStatusDeviceRequestData DeviceRequestData
        {
            get
            {
                // Built fresh on every read, so the command parameter reflects the current host
                // name and screenshot availability. The deployment's unique id is what the
                // screenshot view model later passes to FindMachine.
                var deployId = _statusRequestData.DeploymentIdentifier.UniqueId;
                var isAvailable = _statusData.IsScreenshotAvailable;
                return new PlayerStatusDeviceRequestData(deployId, HostName, isAvailable);
            }
        }

        /// <summary>
        /// Gets the sequence number indicating row order.
        /// </summary>
        /// <value>The sequence number.</value>
        public int SequenceNumber { get; private set; }

        #endregion Screenshot Data Properties

        #region Signage Status Data Properties

        /// <summary>
        /// Gets the name of the machine.
        /// </summary>
        /// <value>The name of the machine.</value>
        public string MachineName
        {
            get { return _statusData.MachineName; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is running.
        /// </summary>
        /// <value><c>true</c> if this instance is running; otherwise, <c>false</c>.</value>
        public bool? IsRunning
        {
            get
            {
                return _statusData.IsRunning;
            }
        }

        /// <summary>
        /// Gets the application status.
        /// </summary>
        /// <value>The application status.</value>
        public string ApplicationStatus
        {
            get
            {
                // An unknown running state shows as stopped, not as a question mark, so the grid
                // never shows a running player it has not confirmed.
                var result = StatusStopped; // non-null default - just call it not running if we don't know for sure
                if (IsRunning.HasValue)
                {
                    result = IsRunning.Value ? StatusRunning : StatusStopped;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is device running.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is device running; otherwise, <c>false</c>.
        /// </value>
        public bool? IsDeviceRunning
        {
            get
            {
                return _statusData.DeviceStatus;
            }
        }

        /// <summary>
        /// Gets the device status.
        /// </summary>
        /// <value>The device status.</value>
        public string DeviceStatus
        {
            get
            {
                // Unlike ApplicationStatus, an unknown device state gets its own "not available"
                // resource key, not a guess.
                var result = StatusNotAvailable; // non-null default
                if (_statusData.DeviceStatus.HasValue)
                {
                    result = _statusData.DeviceStatus.Value ? StatusOnline : StatusOffline;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            // A player that reported no version shows "?" rather than an empty cell.
            get { return _statusData.Version ?? QuestionMark; }
        }

        /// <summary>
        /// Gets the display power.
        /// </summary>
        /// <value>The display power.</value>
        public string IsDisplayPoweredOn
        {
            get
            {
                // Display power only means something when RS-232 control is on and the display
                // answers; BooleanValueRs232 covers both cases.
                return BooleanValueRs232(() => _statusData.IsDisplayPoweredOn, StatusOn, StatusOff);
            }
        }

        /// <summary>
        /// Gets the volume.
        /// </summary>
        /// <value>The volume.</value>
        public string Volume
        {
            get
            {
                var result = QuestionMark;
                // Volume follows the same RS-232 rule as the other display values: "?" when RS-232
                // is off, not connected when the display is not attached.
                if (_statusData != null && _statusData.IsRs232Enabled)
                {
                    // A disconnected display is forced to -1 so that it falls into the not
                    // connected branch below. A negative volume reported by a connected display
                    // also shows as not connected.
                    var vol = _statusData.IsDisplayConnected ? _statusData.Volume : -1;
                    result = vol >= 0 ? vol.ToString() : StatusNotConnected;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the display off time interval.
        /// </summary>
        /// <value>The display off time interval.</value>
        public string DisplayOffTimeInterval
        {
            get
            {
                // Three levels of fallback: "?" without RS-232, not connected without a display,
                // and off when the display is connected but not power managed.
                var result = QuestionMark;
                if (_statusData != null && _statusData.IsRs232Enabled)
                {
                    result = StatusNotConnected;
                    if (_statusData.IsDisplayConnected)
                    {
                        result = StatusOff;
                        if (_statusData.IsDisplayPowerManaged)
                        {
                            // Off time comes first, then on time, both in 12-hour form; for
                            // example 22:00 and 07:30 show as "10:00 PM - 7:30 AM".
                            result =
                                _statusData.DisplayPowerOffTime.ToString(TimeFormatString)
                                + " - " + _statusData.DisplayPowerOnTime.ToString(TimeFormatString);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the reboot time.
        /// </summary>
        /// <value>The reboot time.</value>
        public string RebootTime
        {
            get
            {
                // When no reboot is wanted the cell shows "never" instead of the default "off".
                return TimeValueWithTrigger(() => _statusData.WantReboot, () => _statusData.RebootTime, StatusNever);
            }
        }

        /// <summary>
        /// Gets the ip address.
        /// </summary>
        /// <value>The ip address.</value>
        public string IpAddress
        {
            get { return _statusData.IpAddress; }
        }

        /// <summary>
        /// Gets the mac address.
        /// </summary>
        /// <value>The mac address.</value>
        public string MacAddress
        {
            get { return _statusData.MacAddress; }
        }

        /// <summary>
        /// Gets the status updated date.
        /// </summary>
        /// <value>The status updated date.</value>
        public string StatusUpdatedDate
        {
            get { return FormattedLocalDateTime(_statusData.StatusUpdatedDate); }
        }

        /// <summary>
        /// Gets the host name of this computer.
        /// </summary>
        /// <value>The host name.</value>
        public string HostName
        {
            get { return _statusData.HostName; }
        }

        /// <summary>
        /// Gets the type of the display.
        /// </summary>
        /// <value>The type of the display.</value>
        public string DisplayType
        {
            get
            {
                // Enum names are shown as they are, not looked up as resources.
                return _statusData.DisplayType.ToString();
            }
        }

        /// <summary>
        /// Gets the display port.
        /// </summary>
        /// <value>The display port.</value>
        public string DisplayPort
        {
            get { return _statusData.DisplayPort; }
        }

        /// <summary>
        /// Gets the identifiers of the connected displays.
        /// </summary>
        /// <value>
        /// The identifiers of the connected displays.
        /// </value>
        public string DisplayIds
        {
            get { return _statusData.DisplayIds; }
        }

        /// <summary>
        /// Gets the display port is connected.
        /// </summary>
        /// <value>The display port is connected.</value>
        public string IsDisplayConnected
        {
            // This is a string status key, not a bool; a connected display reads as connected, and
            // without RS-232 it reads as "?".
            get { return BooleanValueRs232(() => _statusData.IsDisplayConnected, StatusConnected, StatusNotConnected); }
        }

        /// <summary>
        /// Gets whether the display is adjusted on power on.
        /// </summary>
        /// <value>Whether the display is adjusted on power on.</value>
        public string IsDisplayAdjustedOnPowerOn
        {
            get { return BooleanValueRs232(() => _statusData.IsDisplayAdjustedOnPowerOn, StatusOn, StatusOff); }
        }

        /// <summary>
        /// Gets the monitor video input.
        /// </summary>
        /// <value>The monitor video input.</value>
        public string MonitorVideoInput
        {
            get { return StringValueRs232(() => _statusData.MonitorVideoInput); }
        }

        /// <summary>
        /// Gets the monitor serial number.
        /// </summary>
        /// <value>The monitor serial number.</value>
        public string MonitorSerialNumber
        {
            get { return StringValueRs232(() => _statusData.MonitorSerialNumber); }
        }

        /// <summary>
        /// Gets the last content played.
        /// </summary>
        /// <value>The last content played.</value>
        public string LastContentPlayed
        {
            get { return _statusData.LastContentPlayed; }
        }

        /// <summary>
        /// Gets the last content played date.
        /// </summary>
        /// <value>The last content played date.</value>
        public string LastContentPlayedDate
        {
            get
            {
                if (!_statusData.LastContentPlayedDate.HasValue)
                {
                    // "?" here is a literal with the same text as QuestionMark, shown when the
                    // player has not yet reported any content.
                    return "?";
                }

                return FormattedLocalDateTime(_statusData.LastContentPlayedDate.Value);
            }
        }

        /// <summary>
        /// Gets the check for software update time.
        /// </summary>
        /// <value>The check for software update time.</value>
        public string CheckForSoftwareUpdateTime
        {
            get
            {
                return TimeValueWithTrigger(
                    () => _statusData.WantCheckForSoftwareUpdate,
                    () => _statusData.CheckForSoftwareUpdateTime,
                    StatusOff);
            }
        }

        /// <summary>
        /// Gets the when logs last sent.
        /// </summary>
        /// <value>The when logs last sent.</value>
        public string WhenLogsLastSent
        {
            get { return FormattedLocalDateTime(_statusData.WhenLogsLastSent); }
        }

        /// <summary>
        /// Gets a value indicating whether [want send logs].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [want send logs]; otherwise, <c>false</c>.
        /// </value>
        public bool WantSendLogs
        {
            get { return _statusData.WantSendLogs; }
        }

        /// <summary>
        /// Gets the screen height.
        /// </summary>
        /// <value>The screen height.</value>
        public int ScreenHeight
        {
            get { return _statusData.ScreenHeight; }
        }

        /// <summary>
        /// Gets the screen width.
        /// </summary>
        /// <value>The screen width.</value>
        public int ScreenWidth
        {
            get { return _statusData.ScreenWidth; }
        }

        /// <summary>
        /// Gets the ticker speed.
        /// </summary>
        /// <value>The ticker speed.</value>
        public int TickerSpeed
        {
            get { return _statusData.TickerSpeed; }
        }

        /// <summary>
        /// Gets a value indicating whether [show chrome].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show chrome]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowChrome
        {
            get { return _statusData.ShowChrome; }
        }

        /// <summary>
        /// Gets a value indicating whether [show chrome close button].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show chrome close button]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowChromeCloseButton
        {
            get { return _statusData.ShowChromeCloseButton; }
        }

        /// <summary>
        /// Gets the state of the player window.
        /// </summary>
        /// <value>The state of the player window.</value>
        public string PlayerWindowState
        {
            get { return _statusData.PlayerWindowState; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is player share managed.
        /// </summary>
        /// <value><c>true</c> if this instance is player share managed.; otherwise, <c>false</c>.</value>
        public bool IsShareManaged
        {
            get { return _statusData.IsShareManaged; }
        }

        /// <summary>
        /// Gets the license status.
        /// </summary>
        /// <value>The license status.</value>
        public string LicenseStatus
        {
            get { return _statusData.LicenseStatusText; }
        }

        /// <summary>
        /// Gets the type of the TV player.
        /// </summary>
        /// <value>The type of the TV player.</value>
        public string TvPlayerType
        {
            // A missing TV player type shows the "none" resource key rather than an empty string.
            get { return this.NullableEnumToString(_statusData.TvPlayerType); }
        }

        /// <summary>
        /// Gets the TV tuner input.
        /// </summary>
        /// <value>The TV tuner input.</value>
        public int TvTunerInput
        {
            get { return _statusData.TvTunerInput; }
        }

        /// <summary>
        /// Gets the TV tuner country code.
        /// </summary>
        /// <value>The TV tuner country code.</value>
        public int TvTunerCountryCode
        {
            get { return _statusData.TvTunerCountryCode; }
        }

        /// <summary>
        /// Gets the TV tuner tuning space.
        /// </summary>
        /// <value>The TV tuner tuning space.</value>
        public int TvTunerTuningSpace
        {
            get { return _statusData.TvTunerTuningSpace; }
        }

        /// <summary>
        /// Gets the screenshot interval.
        /// </summary>
        /// <value>The screenshot interval.</value>
        public string ScreenshotInterval
        {
            // Shows off unless the player logs screenshots, whatever interval it reports.
            get { return TimespanValueWithTrigger(() => _statusData.IsScreenshotLogged, () => _statusData.ScreenshotInterval); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance keyboard wedge PRESENT.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is keyboard wedge present; otherwise, <c>false</c>.
        /// </value>
        public bool IsKeyboardWedgePresent
        {
            get
            {
                return _statusData.IsKeyboardWedgePresent;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is keyboard wedge LOGGED.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is keyboard wedge logged; otherwise, <c>false</c>.
        /// </value>
        public bool IsKeyboardWedgeLogged
        {
            get
            {
                return _statusData.IsKeyboardWedgeLogged;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is unsupported content refreshed.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is unsupported content refreshed; otherwise, <c>false</c>.
        /// </value>
        public bool IsUnsupportedContentRefreshed
        {
            get
            {
                return _statusData.IsUnsupportedContentRefreshed;
            }
        }

        /// <summary>
        /// Gets when the player last checked for new software versions.
        /// </summary>
        /// <value>When the player last checked for new software versions.</value>
        public string WhenSoftwareUpdateLastChecked
        {
            get
            {
                return FormattedLocalDateTime(_statusData.WhenSoftwareUpdateLastChecked);
            }
        }

        /// <summary>
        /// Gets the send status interval.
        /// </summary>
        /// <value>The send status interval.</value>
        public string SendStatusInterval
        {
            get { return TimespanValueWithTrigger(() => _statusData.WantSendStatus, () => _statusData.SendStatusInterval); }
        }

        /// <summary>
        /// Gets a value indicating whether [want send screenshot].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [want send screenshot]; otherwise, <c>false</c>.
        /// </value>
        public bool WantSendScreenshot
        {
            get { return _statusData.WantSendScreenshot; }
        }

        /// <summary>
        /// Gets the gesture horizontal threshold.
        /// </summary>
        /// <value>The gesture horizontal threshold.</value>
        public double GestureHorizontalThreshold
        {
            get { return _statusData.GestureHorizontalThreshold; }
        }

        /// <summary>
        /// Gets the gesture vertical threshold.
        /// </summary>
        /// <value>The gesture vertical threshold.</value>
        public double GestureVerticalThreshold
        {
            get { return _statusData.GestureVerticalThreshold; }
        }

        /// <summary>
        /// Gets the gesture swipe velocity threshold.
        /// </summary>
        /// <value>The gesture swipe velocity threshold.</value>
        public double GestureSwipeVelocityThreshold
        {
            get { return _statusData.GestureSwipeVelocityThreshold; }
        }

        /// <summary>
        /// Gets the windows touch drag threshold X.
        /// </summary>
        /// <value>The windows touch drag threshold X.</value>
        public double WindowsTouchDragThresholdX
        {
            get { return _statusData.WindowsTouchDragThresholdX; }
        }

        /// <summary>
        /// Gets the windows touch drag threshold Y.
        /// </summary>
        /// <value>The windows touch drag threshold Y.</value>
        public double WindowsTouchDragThresholdY
        {
            get { return _statusData.WindowsTouchDragThresholdY; }
        }

        /// <summary>
        /// Gets the windows touch swipe speed threshold.
        /// </summary>
        /// <value>
        /// The windows touch swipe speed threshold.
        /// </value>
        public double WindowsTouchSwipeSpeedThreshold
        {
            get { return _statusData.WindowsTouchSwipeSpeedThreshold; }
        }

        /// <summary>
        /// Gets a value indicating whether [use windows touch].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [use windows touch]; otherwise, <c>false</c>.
        /// </value>
        public bool UseWindowsTouch
        {
            get { return _statusData.UseWindowsTouch; }
        }

        /// <summary>
        /// Gets when active channel changed.
        /// </summary>
        public string WhenActiveChannelChanged
        {
            get
            {
                return FormattedLocalDateTime(_statusData.WhenActiveChannelChanged);
            }
        }

        /// <summary>
        /// Gets the active channel id.
        /// </summary>
        public string ActiveChannelId
        {
            get { return _statusData.ActiveChannelId; }
        }

        /// <summary>
        /// Gets the attributes time.
        /// </summary>
        /// <value>The attributes time.</value>
        public string AttributesTime
        {
            get { return FormattedLocalDateTime(_statusData.AttributesTime); }
        }

        /// <summary>
        /// Gets channel override channel id.
        /// </summary>
        public string ChannelOverrideChannelId
        {
            get { return _statusData.ChannelOverrideChannelId; }
        }

        /// <summary>
        /// Gets channel override end date time.
        /// </summary>
        public string ChannelOverrideEndDateTime
        {
            get
            {
                if (!_statusData.ChannelOverrideEndDateTime.HasValue)
                {
                    return "?";
                }

                return FormattedLocalDateTime(_statusData.ChannelOverrideEndDateTime.Value);
            }
        }

        /// <summary>
        /// Gets the connection hostname.
        /// </summary>
        /// <value>The connection hostname.</value>
        public string ConnectionPropertiesHostname
        {
            get { return _statusData.ConnectionPropertiesHostname; }
        }

        /// <summary>
        /// Gets the connection path.
        /// </summary>
        /// <value>The connection path.</value>
        public string ConnectionPropertiesPath
        {
            get { return _statusData.ConnectionPropertiesPath; }
        }

        /// <summary>
        /// Gets the connection port.
        /// </summary>
        /// <value>The connection port.</value>
        public int ConnectionPropertiesPort
        {
            get { return _statusData.ConnectionPropertiesPort; }
        }

        /// <summary>
        /// Gets the type of the connection.
        /// </summary>
        /// <value>The type of the connection.</value>
        public string ConnectionPropertiesProtocol
        {
            get { return this.NullableEnumToString(_statusData.ConnectionPropertiesProtocol); }
        }

        /// <summary>
        /// Gets the connection username.
        /// </summary>
        /// <value>The connection username.</value>
        public string ConnectionPropertiesUsername
        {
            get { return _statusData.ConnectionPropertiesUsername; }
        }

        /// <summary>
        /// Gets the deployment time.
        /// </summary>
        public string DeploymentTime
        {
            get { return FormattedLocalDateTime(_statusData.DeploymentTime); }
        }

        /// <summary>
        /// Gets the hostname.
        /// </summary>
        public string ZalvatroServicesConnectionPropertiesHostname
        {
            get { return _statusData.ZalvatroServicesConnectionPropertiesHostname; }
        }

        /// <summary>
        /// Gets the username.
        /// </summary>
        public string ZalvatroServicesConnectionPropertiesUsername
        {
            get { return _statusData.ZalvatroServicesConnectionPropertiesUsername; }
        }

        /// <summary>
        /// Gets the deployment id.
        /// </summary>
        public string DeploymentId
        {
            get { return _statusData.DeploymentId; }
        }

        /// <summary>
        /// Gets the expanded deployment id.
        /// </summary>
        public string DeploymentIdExpanded
        {
            get { return _statusData.DeploymentIdExpanded; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is high priority.
        /// </summary>
        public bool IsHighPriority
        {
            get { return _statusData.IsHighPriority; }
        }

        /// <summary>
        /// Gets a value indicating whether the principal application is on the default desktop.
        /// </summary>
        public bool IsPrincipalApplicationOnDefaultDesktop
        {
            get { return _statusData.IsPrincipalApplicationOnDefaultDesktop; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is remote.
        /// </summary>
        public bool IsRemote
        {
            get { return _statusData.IsRemote; }
        }

        /// <summary>
        /// Gets the last error message.
        /// </summary>
        public string LastErrorMessage
        {
            get { return _statusData.LastErrorMessage; }
        }

        /// <summary>
        /// Gets the last error time.
        /// </summary>
        public string LastErrorTime
        {
            get { return FormattedLocalDateTime(_statusData.LastErrorTime); }
        }

        /// <summary>
        /// Gets the player heartbeat interval.
        /// </summary>
        public TimeSpan PlayerHeartbeatInterval
        {
            get { return _statusData.PlayerHeartbeatInterval; }
        }

        /// <summary>
        /// Gets the height of the player.
        /// </summary>
        public int PlayerHeight
        {
            get { return _statusData.PlayerHeight; }
        }

        /// <summary>
        /// Gets the width of the player.
        /// </summary>
        public int PlayerWidth
        {
            get { return _statusData.PlayerWidth; }
        }

        /// <summary>
        /// Gets the player location x.
        /// </summary>
        public int PlayerLocationX
        {
            get { return _statusData.PlayerLocationX; }
        }

        /// <summary>
        /// Gets the player location y.
        /// </summary>
        public int PlayerLocationY
        {
            get { return _statusData.PlayerLocationY; }
        }

        /// <summary>
        /// Gets the polling interval.
        /// </summary>
        public TimeSpan PollingInterval
        {
            get { return _statusData.PollingInterval; }
        }

        /// <summary>
        /// Gets the name of the profile.
        /// </summary>
        /// <value>
        /// The name of the profile.
        /// </value>
        public string ProfileName
        {
            get { return _statusData.ProfileName; }
        }

        /// <summary>
        /// Gets the remote deployment check result.
        /// </summary>
        public string RemoteDeploymentCheckResult
        {
            get { return this.NullableEnumToString(_statusData.RemoteDeploymentCheckResult); }
        }

        /// <summary>
        /// Gets the remote deployment last check time.
        /// </summary>
        public string RemoteDeploymentLastCheckTime
        {
            get { return FormattedLocalDateTime(_statusData.RemoteDeploymentLastCheckTime); }
        }

        /// <summary>
        /// Gets the remote deployment last deployment time.
        /// </summary>
        public string RemoteDeploymentLastDeploymentTime
        {
            get { return FormattedLocalDateTime(_statusData.RemoteDeploymentLastDeploymentTime); }
        }

        /// <summary>
        /// Gets a value indicating whether remote deployment logs are uploaded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if remote deployment logs are uploaded; otherwise, <c>false</c>.
        /// </value>
        public bool RemoteDeploymentIsLogUploadEnabled
        {
            get
            {
                return _statusData.RemoteDeploymentIsLogUploadEnabled;
            }
        }

        /// <summary>
        /// Gets a value indicating whether remote deployment screenshots are uploaded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if remote deployment screenshots are uploaded; otherwise, <c>false</c>.
        /// </value>
        public bool RemoteDeploymentIsScreenshotUploadEnabled
        {
            get
            {
                return _statusData.RemoteDeploymentIsScreenshotUploadEnabled;
            }
        }

        /// <summary>
        /// Gets the remote deployment last error message.
        /// </summary>
        public string RemoteDeploymentLastErrorMessage
        {
            get { return _statusData.RemoteDeploymentLastErrorMessage; }
        }

        /// <summary>
        /// Gets the remote deployment last error time.
        /// </summary>
        public string RemoteDeploymentLastErrorTime
        {
            get { return FormattedLocalDateTime(_statusData.RemoteDeploymentLastErrorTime); }
        }

        /// <summary>
        /// Gets the screenshot
        /// </summary>
        /// <value>The screenshot.</value>
        public Image? Screenshot
        {
            get
            {
                return _screenshot;
            }
        }

        /// <summary>
        /// Gets the height of the screenshot.
        /// </summary>
        public int ScreenshotHeight
        {
            get { return _statusData.ScreenshotHeight; }
        }

        /// <summary>
        /// Gets the width of the screenshot.
        /// </summary>
        public int ScreenshotWidth
        {
            get { return _statusData.ScreenshotWidth; }
        }

        /// <summary>
        /// Gets the server deployment time.
        /// </summary>
        public string ServerDeploymentTime
        {
            get { return FormattedLocalDateTime(_statusData.ServerDeploymentTime); }
        }

        /// <summary>
        /// Gets the software update location hostname.
        /// </summary>
        public string SoftwareUpdateLocationPropertiesHostname
        {
            get { return _statusData.SoftwareUpdateConnectionPropertiesHostname; }
        }

        /// <summary>
        /// Gets the software update location path.
        /// </summary>
        public string SoftwareUpdateLocationPropertiesPath
        {
            get { return _statusData.SoftwareUpdateConnectionPropertiesPath; }
        }

        /// <summary>
        /// Gets the software update location port.
        /// </summary>
        public int SoftwareUpdateLocationPropertiesPort
        {
            get { return _statusData.SoftwareUpdateConnectionPropertiesPort; }
        }

        /// <summary>
        /// Gets the software update location protocol.
        /// </summary>
        public string SoftwareUpdateLocationPropertiesProtocol
        {
            get { return this.NullableEnumToString(_statusData.SoftwareUpdateConnectionPropertiesProtocol); }
        }

        /// <summary>
        /// Gets the software update location username.
        /// </summary>
        public string SoftwareUpdateLocationPropertiesUsername
        {
            get { return _statusData.SoftwareUpdateConnectionPropertiesUsername; }
        }

        /// <summary>
        /// Gets a value indicating whether [use debug listener].
        /// </summary>
        public bool UseDebugListener
        {
            get { return _statusData.UseDebugListener; }
        }

        /// <summary>
        /// Gets a value indicating whether [use player monitor].
        /// </summary>
        public bool UsePlayerMonitor
        {
            get { return _statusData.UsePlayerMonitor; }
        }

        /// <summary>
        /// Gets a value indicating whether [use socket].
        /// </summary>
        public bool UseSocket
        {
            get { return _statusData.UseSocket; }
        }

        /// <summary>
        /// Gets when received.
        /// </summary>
        public string WhenReceived
        {
            get { return FormattedLocalDateTime(_statusData.WhenReceived); }
        }

        /// <summary>
        /// Gets the hot spots.
        /// </summary>
        public string HotSpots
        {
            // Hot spots are joined with ';' and unsupported content types with ','. An empty
            // collection gives an empty string; a null collection throws.
            get { return string.Join<object>(";", _statusData.HotSpots); }
        }

        /// <summary>
        /// Gets the unsupported content.
        /// </summary>
        public string UnsupportedContent
        {
            get
            {
                return string.Join(",", System.Linq.Enumerable.Select(_statusData.UnsupportedContent, x => x.ContentType));
            }
        }

        /// <summary>
        /// Gets the command polling interval.
        /// </summary>
        public TimeSpan CommandPollingInterval
        {
            get
            {
                return _statusData.CommandPollingInterval;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the status reporting player has a good 5.3 migration.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the player has a good 5.3 migration; otherwise, <c>false</c>.
        /// </value>
        public bool HasMigrated53
        {
            get
            {
                return _statusData.HasMigrated53;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the player is command polling.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the player is command polling; otherwise, <c>false</c>.
        /// </value>
        public bool IsCommandPollingEnabled
        {
            get
            {
                return _statusData.IsCommandPollingEnabled;
            }
        }

        /// <summary>
        /// Gets the player platform.
        /// </summary>
        /// <value>
        /// The player platform.
        /// </value>
        public string PlayerPlatform
        {
            get
            {
                return _statusData.PlayerPlatform;
            }
        }

        /// <summary>
        /// Gets the remote commands check result.
        /// </summary>
        public string RemoteCommandsCheckResult
        {
            get
            {
                return this.NullableEnumToString(_statusData.RemoteCommandsCheckResult);
            }
        }

        /// <summary>
        /// Gets when player last checked for remote commands
        /// </summary>
        public string RemoteCommandsLastCheckTime
        {
            get
            {
                return FormattedLocalDateTime(_statusData.RemoteCommandsLastCheckTime);
            }
        }

        /// <summary>
        /// Gets when player last deployed remote commands
        /// </summary>
        public string RemoteCommandsLastDeploymentTime
        {
            get
            {
                return FormattedLocalDateTime(_statusData.RemoteCommandsLastDeploymentTime);
            }
        }

        /// <summary>
        /// Gets the remote commands last error message.
        /// </summary>
        public string RemoteCommandsLastErrorMessage
        {
            get
            {
                return _statusData.RemoteCommandsLastErrorMessage;
            }
        }

        /// <summary>
        /// Gets the remote commands last error time.
        /// </summary>
        public string RemoteCommandsLastErrorTime
        {
            get
            {
                return FormattedLocalDateTime(_statusData.RemoteCommandsLastErrorTime);
            }
        }

        /// <summary>
        /// Gets a value indicating whether polling schedule is used for remote commands
        /// </summary>
        /// <value>
        ///   <c>true</c> if polling schedule is used for remote commands; otherwise, <c>false</c>.
        /// </value>
        public bool WantUsePollingScheduleForCommands
        {
            get
            {
                return _statusData.WantUsePollingScheduleForCommands;
            }
        }

        /// <summary>
        /// Gets the memory usage threshold at which the player restarts itself, or off when memory usage isn't watched
        /// </summary>
        public string MemoryUsageThresholdBytes
        {
            get
            {
                var result = QuestionMark;
                if (_statusData != null)
                {
                    // The threshold shows as a raw byte count, for example 1073741824, and only
                    // while memory watching is on; otherwise it shows off.
                    result = _statusData.WatchMemoryUsage ? _statusData.MemoryUsageThresholdBytes.ToString() : StatusOff;
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the multicast IP address expr.
        /// </summary>
        public string MulticastIpAddressExpr
        {
            get { return _statusData.MulticastIpAddressExpr; }
        }

        /// <summary>
        /// Gets the multicast port expr.
        /// </summary>
        public string MulticastPortExpr
        {
            get { return _statusData.MulticastPortExpr; }
        }

        /// <summary>
        /// Gets the TTL (hops on router) for a multicast packet
        /// </summary>
        public int MulticastTtl
        {
            get
            {
                return _statusData.MulticastTtl;
            }
        }

        /// <summary>
        /// Gets the remote deployment status update polling interval.
        /// </summary>
        public string RemoteDeploymentStatusPollingInterval
        {
            get
            {
                // The polling interval counts only while status upload is enabled; otherwise it
                // shows off.
                return TimespanValueWithTrigger(
                    () => _statusData.RemoteDeploymentIsStatusUploadEnabled,
                    () => _statusData.RemoteDeploymentStatusPollingInterval);
            }
        }

        /// <summary>
        /// Gets multicast sync type expr.
        /// </summary>
        public string MulticastSyncTypeExpr
        {
            get
            {
                return _statusData.MulticastSyncTypeExpr;
            }
        }

        #endregion Signage Status Data Properties

        #region Other

        /// <summary>
        /// Cleans up any WPF resources belonging to this object for the benefit
        /// of garbage collecting a WPF window.
        /// </summary>
        public void CleanUp()
        {
            // Only the screenshot decoded in the constructor is disposed. Calling this twice does
            // nothing further, because the field is cleared.
            if (_screenshot != null)
            {
                _screenshot.Dispose();
                // Cleared so the Screenshot property returns null instead of a disposed image.
                _screenshot = null;
            }
        }

        #endregion Other

        #region Helper

        /// <summary>
        /// Returns "?" when RS-232 is off and not connected when the display is absent. The
        /// callback is only called once both checks pass, so it is never read for a disconnected
        /// display.
        /// </summary>
        private string BooleanValueRs232(Func<bool> boolFunc, string trueValue = StatusTrue, string falseValue = StatusFalse)
        {
            var result = QuestionMark;
            if (_statusData.IsRs232Enabled)
            {
                result = _statusData.IsDisplayConnected ? (boolFunc() ? trueValue : falseValue) : StatusNotConnected;
            }

            return result;
        }

        private static string FormattedLocalDateTime(DateTime gmtDateTime)
        {
            string formattedLocalDateTime;
            // The time of day is dropped so that any value on the first day of DateTime (the
            // default for a missing date) counts as never, not only the exact minimum.
            if (new DateTime(gmtDateTime.Year, gmtDateTime.Month, gmtDateTime.Day) == DateTime.MinValue)
            {
                formattedLocalDateTime = StatusNever;
            }
            else
            {
                // Stored values are taken as UTC and shown in local short date and time ("g"). An
                // Unspecified kind is also treated as UTC by ToLocalTime.
                formattedLocalDateTime = gmtDateTime.ToLocalTime().ToString("g");
            }

            return formattedLocalDateTime;
        }

        private string StringValueRs232(Func<string> stringFunc)
        {
            var result = QuestionMark;
            if (_statusData != null && _statusData.IsRs232Enabled)
            {
                // The callback may return null, and a null string goes to the grid as is.
                result = _statusData.IsDisplayConnected ? stringFunc() : StatusNotConnected;
            }

            return result;
        }

        private string TimespanValueWithTrigger(Func<bool> triggerFunc, Func<TimeSpan> timespanFunc)
        {
            var result = QuestionMark;
            // With no status data the result is "?"; with status data but the trigger off, it is
            // StatusOff.
            if (_statusData != null)
            {
                result = StatusOff;
                if (triggerFunc())
                {
                    // The "g" TimeSpan format drops leading zeros, for example 00:05:00 shows as
                    // "0:05:00".
                    result = timespanFunc().ToString("g");
                }
            }

            return result;
        }

        private string TimeValueWithTrigger(Func<bool> triggerFunc, Func<DateTime> dateTimeFunc, string offValue = StatusOff)
        {
            var result = QuestionMark;
            if (_statusData != null)
            {
                result = offValue;
                if (triggerFunc())
                {
                    // Only the time of day is shown, with "t"; the date part of the value is
                    // ignored.
                    result = dateTimeFunc().ToString("t");
                }
            }

            return result;
        }

        private string NullableEnumToString<T>(T? value) where T : struct
        {
            if (!value.HasValue)
            {
                return StatusNone;
            }

            // A present value is never null, so the null-forgiving operator only quiets the
            // compiler.
            return value.ToString()!;
        }

        #endregion Helper
    }
}
