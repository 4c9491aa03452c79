namespace ContentManager.DataModel
{
    /// <summary>
    /// This PlayerCommand is used to enable auto-reboot on the player.<br/>
    /// Auto-reboot is enabled by default.
    /// </summary>
    public class PlayerCommandEnableAutoReboot : PlayerCommand
    {
    }
}
