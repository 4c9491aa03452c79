namespace ContentManager.UI.PlayerStatus
{
    /// <summary>
    /// Represents a column of specified status data
    /// </summary>
    public enum StatusColumn
    {
        /// <summary>
        /// SequenceNumber column
        /// </summary>
        SequenceNumber = 0,
        /// <summary>
        /// MachineName column
        /// </summary>
        MachineName = 1,
        /// <summary>
        /// ApplicationStatus column
        /// </summary>
        ApplicationStatus = 2,
        /// <summary>
        /// DeviceStatus column
        /// </summary>
        DeviceStatus = 3,
        /// <summary>
        /// Version column
        /// </summary>
        Version = 4,
        /// <summary>
        /// ActiveChannelId column
        /// </summary>
        ActiveChannelId = 5,
        /// <summary>
        /// AttributesTime column
        /// </summary>
        AttributesTime = 6,
        /// <summary>
        /// ChannelOverrideChannelId column
        /// </summary>
        ChannelOverrideChannelId = 7,
        /// <summary>
        /// ChannelOverrideEndDateTime column
        /// </summary>
        ChannelOverrideEndDateTime = 8,
        /// <summary>
        /// CheckForSoftwareUpdateTime column
        /// </summary>
        CheckForSoftwareUpdateTime = 9,
        /// <summary>
        /// HotSpots column
        /// </summary>
        HotSpots = 10,
        /// <summary>
        /// CommandPollingInterval column
        /// </summary>
        CommandPollingInterval = 11,
        /// <summary>
        /// ConnectionPropertiesHostname column
        /// </summary>
        ConnectionPropertiesHostname = 12,
        /// <summary>
        /// ConnectionPropertiesPath column
        /// </summary>
        ConnectionPropertiesPath = 13,
        /// <summary>
        /// ConnectionPropertiesPort column
        /// </summary>
        ConnectionPropertiesPort = 14,
        /// <summary>
        /// ConnectionPropertiesProtocol column
        /// </summary>
        ConnectionPropertiesProtocol = 15,
        /// <summary>
        /// ConnectionPropertiesUsername column
        /// </summary>
        ConnectionPropertiesUsername = 16,
        /// <summary>
        /// DeploymentId column
        /// </summary>
        DeploymentId = 17,
        /// <summary>
        /// DeploymentIdExpanded column
        /// </summary>
        DeploymentIdExpanded = 18,
        /// <summary>
        /// DeploymentTime column
        /// </summary>
        DeploymentTime = 19,
        /// <summary>
        /// DisplayIds column
        /// </summary>
        DisplayIds = 20,
        /// <summary>
        /// DisplayOffTimeInterval column
        /// </summary>
        DisplayOffTimeInterval = 21,
        /// <summary>
        /// DisplayPort column
        /// </summary>
        DisplayPort = 22,
        /// <summary>
        /// DisplayType column
        /// </summary>
        DisplayType = 23,
        /// <summary>
        /// ZalvatroServicesConnectionPropertiesHostname column
        /// </summary>
        ZalvatroServicesConnectionPropertiesHostname = 24,
        /// <summary>
        /// ZalvatroServicesConnectionPropertiesUsername column
        /// </summary>
        ZalvatroServicesConnectionPropertiesUsername = 25,
        /// <summary>
        /// GestureHorizontalThreshold column
        /// </summary>
        GestureHorizontalThreshold = 26,
        /// <summary>
        /// GestureSwipeVelocityThreshold column
        /// </summary>
        GestureSwipeVelocityThreshold = 27,
        /// <summary>
        /// GestureVerticalThreshold column
        /// </summary>
        GestureVerticalThreshold = 28,
        /// <summary>
        /// HasMigrated53 column
        /// </summary>
        HasMigrated53 = 29,
        /// <summary>
        /// HostName column
        /// </summary>
        HostName = 30,
        /// <summary>
        /// IPAddress column
        /// </summary>
        IpAddress = 31,
        /// <summary>
        /// IsCommandPollingEnabled column
        /// </summary>
        IsCommandPollingEnabled = 32,
        /// <summary>
        /// IsDisplayAdjustedOnPowerOn column
        /// </summary>
        IsDisplayAdjustedOnPowerOn = 33,
        /// <summary>
        /// IsDisplayConnected column
        /// </summary>
        IsDisplayConnected = 34,
        /// <summary>
        /// IsDisplayPoweredOn column
        /// </summary>
        IsDisplayPoweredOn = 35,
        /// <summary>
        /// IsHighPriority column
        /// </summary>
        IsHighPriority = 36,
        /// <summary>
        /// IsKeyboardWedgeLogged column
        /// </summary>
        IsKeyboardWedgeLogged = 37,
        /// <summary>
        /// IsKeyboardWedgePresent column
        /// </summary>
        IsKeyboardWedgePresent = 38,
        /// <summary>
        /// IsPrincipalApplicationOnDefaultDesktop column
        /// </summary>
        IsPrincipalApplicationOnDefaultDesktop = 39,
        /// <summary>
        /// IsRemote column
        /// </summary>
        IsRemote = 40,
        /// <summary>
        /// IsShareManaged column
        /// </summary>
        IsShareManaged = 41,
        /// <summary>
        /// IsUnsupportedContentRefreshed column
        /// </summary>
        IsUnsupportedContentRefreshed = 42,
        /// <summary>
        /// LastContentPlayed column
        /// </summary>
        LastContentPlayed = 43,
        /// <summary>
        /// LastContentPlayedDate column
        /// </summary>
        LastContentPlayedDate = 44,
        /// <summary>
        /// LastErrorMessage column
        /// </summary>
        LastErrorMessage = 45,
        /// <summary>
        /// LastErrorTime column
        /// </summary>
        LastErrorTime = 46,
        /// <summary>
        /// LicenseStatus column
        /// </summary>
        LicenseStatus = 47,
        /// <summary>
        /// MacAddress column
        /// </summary>
        MacAddress = 48,
        /// <summary>
        /// MemoryUsageThresholdBytes column
        /// </summary>
        MemoryUsageThresholdBytes = 49,
        /// <summary>
        /// MonitorSerialNumber column
        /// </summary>
        MonitorSerialNumber = 50,
        /// <summary>
        /// MonitorVideoInput column
        /// </summary>
        MonitorVideoInput = 51,
        /// <summary>
        /// MulticastIPAddressExpr column
        /// </summary>
        MulticastIpAddressExpr = 52,
        /// <summary>
        /// MulticastPortExpr column
        /// </summary>
        MulticastPortExpr = 53,
        /// <summary>
        /// MulticastSyncTypeExpr column
        /// </summary>
        MulticastSyncTypeExpr = 54,
        /// <summary>
        /// MulticastTtl column
        /// </summary>
        MulticastTtl = 55,
        /// <summary>
        /// PlayerHeartbeatInterval column
        /// </summary>
        PlayerHeartbeatInterval = 56,
        /// <summary>
        /// PlayerHeight column
        /// </summary>
        PlayerHeight = 57,
        /// <summary>
        /// PlayerWidth column
        /// </summary>
        PlayerWidth = 58,
        /// <summary>
        /// PlayerLocationX column
        /// </summary>
        PlayerLocationX = 59,
        /// <summary>
        /// PlayerLocationY column
        /// </summary>
        PlayerLocationY = 60,
        /// <summary>
        /// PlayerPlatform column
        /// </summary>
        PlayerPlatform = 61,
        /// <summary>
        /// PlayerWindowState column
        /// </summary>
        PlayerWindowState = 62,
        /// <summary>
        /// PollingInterval column
        /// </summary>
        PollingInterval = 63,
        /// <summary>
        /// ProfileName column
        /// </summary>
        ProfileName = 64,
        /// <summary>
        /// RebootTime column
        /// </summary>
        RebootTime = 65,
        /// <summary>
        /// RemoteCommandsCheckResult column
        /// </summary>
        RemoteCommandsCheckResult = 66,
        /// <summary>
        /// RemoteCommandsLastCheckTime column
        /// </summary>
        RemoteCommandsLastCheckTime = 67,
        /// <summary>
        /// RemoteCommandsLastDeploymentTime
        /// </summary>
        RemoteCommandsLastDeploymentTime = 68,
        /// <summary>
        /// RemoteCommandsLastErrorMessage column
        /// </summary>
        RemoteCommandsLastErrorMessage = 69,
        /// <summary>
        /// RemoteCommandsLastErrorTime column
        /// </summary>
        RemoteCommandsLastErrorTime = 70,
        /// <summary>
        /// RemoteDeploymentCheckResult column
        /// </summary>
        RemoteDeploymentCheckResult = 71,
        /// <summary>
        /// RemoteDeploymentIsLogUploadEnabled column
        /// </summary>
        RemoteDeploymentIsLogUploadEnabled = 72,
        /// <summary>
        /// RemoteDeploymentIsScreenshotUploadEnabled column
        /// </summary>
        RemoteDeploymentIsScreenshotUploadEnabled = 73,
        /// <summary>
        /// RemoteDeploymentLastCheckTime column
        /// </summary>
        RemoteDeploymentLastCheckTime = 74,
        /// <summary>
        /// RemoteDeploymentLastDeploymentTime
        /// </summary>
        RemoteDeploymentLastDeploymentTime = 75,
        /// <summary>
        /// RemoteDeploymentLastErrorMessage column
        /// </summary>
        RemoteDeploymentLastErrorMessage = 76,
        /// <summary>
        /// RemoteDeploymentLastErrorTime column
        /// </summary>
        RemoteDeploymentLastErrorTime = 77,
        /// <summary>
        /// RemoteDeploymentStatusPollingInterval column
        /// </summary>
        RemoteDeploymentStatusPollingInterval = 78,
        /// <summary>
        /// ScreenHeight column
        /// </summary>
        ScreenHeight = 79,
        /// <summary>
        /// Screenshot column
        /// </summary>
        Screenshot = 80,
        /// <summary>
        /// ScreenshotButton column
        /// </summary>
        ScreenshotButton = 81,
        /// <summary>
        /// ScreenshotHeight column
        /// </summary>
        ScreenshotHeight = 82,
        /// <summary>
        /// ScreenshotInterval column
        /// </summary>
        ScreenshotInterval = 83,
        /// <summary>
        /// ScreenshotWidth column
        /// </summary>
        ScreenshotWidth = 84,
        /// <summary>
        /// ScreenWidth column
        /// </summary>
        ScreenWidth = 85,
        /// <summary>
        /// SendStatusInterval column
        /// </summary>
        SendStatusInterval = 86,
        /// <summary>
        /// ServerDeploymentTime column
        /// </summary>
        ServerDeploymentTime = 87,
        /// <summary>
        /// ShowChrome column
        /// </summary>
        ShowChrome = 88,
        /// <summary>
        /// ShowChromeCloseButton column
        /// </summary>
        ShowChromeCloseButton = 89,
        /// <summary>
        /// SoftwareUpdateLocationPropertiesHostname column
        /// </summary>
        SoftwareUpdateLocationPropertiesHostname = 90,
        /// <summary>
        /// SoftwareUpdateLocationPropertiesPath column
        /// </summary>
        SoftwareUpdateLocationPropertiesPath = 91,
        /// <summary>
        /// SoftwareUpdateLocationPropertiesPort column
        /// </summary>
        SoftwareUpdateLocationPropertiesPort = 92,
        /// <summary>
        /// SoftwareUpdateLocationPropertiesProtocol column
        /// </summary>
        SoftwareUpdateLocationPropertiesProtocol = 93,
        /// <summary>
        /// SoftwareUpdateLocationPropertiesUsername column
        /// </summary>
        SoftwareUpdateLocationPropertiesUsername = 94,
        /// <summary>
        /// StatusUpdatedDate column
        /// </summary>
        StatusUpdatedDate = 95,
        /// <summary>
        /// TickerSpeed column
        /// </summary>
        TickerSpeed = 96,
        /// <summary>
        /// TvPlayerType column
        /// </summary>
        TvPlayerType = 97,
        /// <summary>
        /// TvTunerInput column
        /// </summary>
        TvTunerInput = 98,
        /// <summary>
        /// TvTunerCountryCode column
        /// </summary>
        TvTunerCountryCode = 99,
        /// <summary>
        /// TvTunerTuningSpace column
        /// </summary>
        TvTunerTuningSpace = 100,
        /// <summary>
        /// UnsupportedContent column
        /// </summary>
        UnsupportedContent = 101,
        /// <summary>
        /// UseCustomSoftwareUpdateLocation column
        /// </summary>
        UseCustomSoftwareUpdateLocation = 102,
        /// <summary>
        /// UseDebugListener column
        /// </summary>
        UseDebugListener = 103,
        /// <summary>
        /// UsePlayerMonitor column
        /// </summary>
        UsePlayerMonitor = 104,
        /// <summary>
        /// UseSeparateDesktop column
        /// </summary>
        UseSeparateDesktop = 105,
        /// <summary>
        /// UseSocket column
        /// </summary>
        UseSocket = 106,
        /// <summary>
        /// UseWindowsTouch column
        /// </summary>
        UseWindowsTouch = 107,
        /// <summary>
        /// Volume column
        /// </summary>
        Volume = 108,
        /// <summary>
        /// WantSendLogs column
        /// </summary>
        WantSendLogs = 109,
        /// <summary>
        /// WantSendScreenshot column
        /// </summary>
        WantSendScreenshot = 110,
        /// <summary>
        /// WantUsePollingScheduleForCommands column
        /// </summary>
        WantUsePollingScheduleForCommands = 111,
        /// <summary>
        /// WhenActiveChannelChanged column
        /// </summary>
        WhenActiveChannelChanged = 112,
        /// <summary>
        /// WhenLogsLastSent column
        /// </summary>
        WhenLogsLastSent = 113,
        /// <summary>
        /// WhenReceived column
        /// </summary>
        WhenReceived = 114,
        /// <summary>
        /// WhenSoftwareUpdateLastChecked column
        /// </summary>
        WhenSoftwareUpdateLastChecked = 115,
        /// <summary>
        /// WindowsTouchDragThresholdX column
        /// </summary>
        WindowsTouchDragThresholdX = 116,
        /// <summary>
        /// WindowsTouchDragThresholdY column
        /// </summary>
        WindowsTouchDragThresholdY = 117,
        /// <summary>
        /// WindowsTouchSwipeSpeedThreshold column
        /// </summary>
        WindowsTouchSwipeSpeedThreshold = 118,
			
    }
}
