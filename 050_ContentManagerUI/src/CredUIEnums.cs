namespace ContentManager.UI
{
    /// <summary>
    /// The flags of the Windows credential prompt (CredUIPromptForCredentials), with the values of the Platform SDK.
    /// </summary>
    [System.Flags]
    public enum CREDUI_FLAGS
    {
        DO_NOT_PERSIST = 0x2,
        SHOW_SAVE_CHECK_BOX = 0x40,
        ALWAYS_SHOW_UI = 0x80,
        EXPECT_CONFIRMATION = 0x20000,
        GENERIC_CREDENTIALS = 0x40000,
    }

    /// <summary>
    /// The results of the Windows credential calls (Win32 error codes).
    /// </summary>
    public enum CredUIReturnCodes
    {
        NO_ERROR = 0,
        ERROR_CANCELLED = 1223,
    }
}
