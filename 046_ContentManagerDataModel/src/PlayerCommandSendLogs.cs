namespace ContentManager.DataModel
{
    /// <summary>
    /// This PlayerCommand is used to send player logs to the Content Manager.
    /// </summary>
    public class PlayerCommandSendLogs : PlayerCommand
    {
    }
}
