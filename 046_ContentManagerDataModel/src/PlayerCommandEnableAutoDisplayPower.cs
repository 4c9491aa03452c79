namespace ContentManager.DataModel
{
    /// <summary>
    /// This class implements a Player Command which enables automatic display power off/on on a scheduled basis.
    /// </summary>
    public class PlayerCommandEnableAutoDisplayPower : PlayerCommandRs232
    {
    }
}
