namespace ContentManager.UI
{
    /// <summary>
    /// The Connection Properties page of a player: a Machine is a channel, so it takes the channel's page.
    /// </summary>
    public class MachineConnectionPropertiesControl : ChannelConnectionPropertiesControl
    {
    }
}
