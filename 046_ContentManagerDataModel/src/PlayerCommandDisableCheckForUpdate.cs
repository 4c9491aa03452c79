namespace ContentManager.DataModel
{
    /// <summary>
    /// This PlayerCommand is used to disable the checking for player updates.
    /// </summary>
    public class PlayerCommandDisableCheckForUpdate : PlayerCommand
    {
    }
}
