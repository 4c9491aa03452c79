/*
 * Resolves the sign-in settings in use. Each of the five values comes from the user's settings
 * when given, and otherwise from the regional defaults in SsoDefaultSettings; the region falls
 * back to Usa when none is named. The region-only constructor takes every value from the defaults.
 */
using System.Collections.Generic;
using System.Linq;
using ContentManager.UI.Shared;

namespace ContentManager.UI
{
    public class SsoSettings : ISsoSettings
    {
        public SsoSettings(SsoUserSettings userSettings, LoginRegion loginRegion)
        {
            var regionalDefaultSettings = SsoDefaultSettings.GetSettings(loginRegion);

            // Each field falls back on its own and only when null or empty: a user AuthServer of
            // "" with ClientId "x" gives the regional server and client id "x", while a
            // whitespace-only value is kept as it is.
            Url = string.IsNullOrEmpty(userSettings.AuthServer)
                ? regionalDefaultSettings.AuthServer
                : userSettings.AuthServer;
            ClientId = string.IsNullOrEmpty(userSettings.AuthClientId)
                ? regionalDefaultSettings.AuthClientId
                : userSettings.AuthClientId;
            Audience = string.IsNullOrEmpty(userSettings.AuthAudience)
                ? regionalDefaultSettings.AuthAudience
                : userSettings.AuthAudience;

            ZalvatroCloudUrl = string.IsNullOrEmpty(userSettings.ZalvatroCloudUrl)
                ? regionalDefaultSettings.ZalvatroCloudUrl
                : userSettings.ZalvatroCloudUrl;
            // An empty user host list takes the regional hosts; either way the values are copied
            // into a new list, so later changes to the source list do not reach this object.
            ZalvatroCloudHosts = !userSettings.ZalvatroCloudHosts.Any()
                ? new List<string>(regionalDefaultSettings.ZalvatroCloudHosts)
                : new List<string>(userSettings.ZalvatroCloudHosts);
        }

        /// <summary>
        /// The user's values over the defaults of the first region (Usa).
        /// </summary>
        public SsoSettings(SsoUserSettings userSettings)
            : this(userSettings, LoginRegion.Usa)
        {
        }

        /// <summary>
        /// With useDefaultValues the defaults of the first region (Usa) alone, the user's values left aside; else as
        /// SsoSettings(userSettings).
        /// </summary>
        public SsoSettings(bool useDefaultValues, SsoUserSettings userSettings)
            : this(useDefaultValues ? new SsoUserSettings() : userSettings, LoginRegion.Usa)
        {
        }

        public SsoSettings(LoginRegion loginRegion)
        {
            var regionalDefaultSettings = SsoDefaultSettings.GetSettings(loginRegion);

            Url = regionalDefaultSettings.AuthServer;
            ClientId = regionalDefaultSettings.AuthClientId;
            Audience = regionalDefaultSettings.AuthAudience;

            ZalvatroCloudUrl = regionalDefaultSettings.ZalvatroCloudUrl;
            ZalvatroCloudHosts = new List<string>(regionalDefaultSettings.ZalvatroCloudHosts);
        }

        public string Url { get; }
        public string Audience { get; }
        public string ClientId { get; }

        public string ZalvatroCloudUrl { get; }

        /// <summary>
        /// Audience and the cloud URL are not checked, so settings with just a server and a client
        /// id count as valid.
        /// </summary>
        public bool IsValid => !string.IsNullOrWhiteSpace(Url) && !string.IsNullOrWhiteSpace(ClientId);

        /// <summary>
        /// The fixed out-of-band OAuth redirect URN, the same for every instance whatever the
        /// region.
        /// </summary>
        public string RedirectUrl => "urn:ietf:wg:oauth:2.0:oob";

        public IEnumerable<string> ZalvatroCloudHosts { get; }
    }
}
