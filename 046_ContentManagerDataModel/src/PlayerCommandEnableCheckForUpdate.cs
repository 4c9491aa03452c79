namespace ContentManager.DataModel
{
    /// <summary>
    /// This PlayerCommand is used to enable checking for player updates.<br/>
    /// Check for player updated are normally enabled by default.
    /// </summary>
    public class PlayerCommandEnableCheckForUpdate : PlayerCommand
    {
    }
}
