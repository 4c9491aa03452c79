namespace ZalvaTro.ContentPlayerShared
{
    /// <summary>
    /// Names of the general commands (PlayerCommandGeneral.CommandName) the service handles or
    /// hands on to the player.
    /// </summary>
    public enum ServiceCommands
    {
        StopPlayer,
        RunScript,
        SetVariable,
        ActivateCloudLicense,
    }
}
