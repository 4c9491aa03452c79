namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// Why the player closed or restarted; carried in restart requests and logged.
    /// </summary>
    public enum PlayerCloseReason
    {
        Undefined,
        PlayerClosing,
        ApplicationRequeststAltF4,
        CloseAlreadyRunningApp,
        ClosedFromConfigurationDialog,
        MachineRebootRequestedByPlayer,
        PlayerClosedForInstaller,
        PlayerCommandAutoReboot,
        RestartDueToUnhandledException,
        RestartNetworkUnavailable,
        RestartProcessMemoryThreshold,
        RestartRecurring,
        SoftwareUpdate,
        UserRequestedRestartFromClearCacheCommand,
        UserRequestedStopFromCommand,
        UserRequestedStopFromContentPlayerMonitor,
        UserRequestedStopFromKeyboard
    }
}
