using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// This class implements a Player Command which disables automatic display power off/on on a scheduled basis.
    /// </summary>
    public class PlayerCommandDisableAutoDisplayPower : PlayerCommand
    {
    }
}
