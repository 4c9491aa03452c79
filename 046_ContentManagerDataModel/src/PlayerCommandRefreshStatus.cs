/*
 * Adds no members to PlayerCommand and uses only inherited behavior.
 */
using ContentManager.Util;

namespace ContentManager.DataModel
{
    public class PlayerCommandRefreshStatus : PlayerCommand
    {
    }
}
