namespace ContentManager.UI
{
    /// <summary>
    /// A player's general properties: a Machine is the channel it plays (name, description, deployment ID,
    /// display and polling), so it takes the channel's page; the properties form adds its connection and
    /// advanced pages.
    /// </summary>
    public class MachinePropertiesControl : ChannelPropertiesControl
    {
    }
}
