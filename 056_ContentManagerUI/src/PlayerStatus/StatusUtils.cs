/*
 * Decides whether a player status describes a Windows player: true if PlayerPlatform parses to
 * Windows, or else if TvPlayerType is set, whatever the platform text.
 */
using ContentManager.DataModel;
using ZALVATRO.ContentManagerShared.NetworkMonitor;

namespace ContentManager.UI.PlayerStatus
{
    public static class StatusUtils
    {
        public static bool IsWindowsPlayer(PlayerStatusData status)
        {
            bool result = false;

            // A blank or unparsable platform string leaves result false, so only TvPlayerType can
            // make the answer true.
            if (!string.IsNullOrWhiteSpace(status.PlayerPlatform) && System.Enum.TryParse<PlayerPlatform>(status.PlayerPlatform, out PlayerPlatform parsed))
            {
                result = parsed == PlayerPlatform.Windows;
            }

            if (!result)
                result = status.TvPlayerType != null;
            return result;
        }
    }
}
