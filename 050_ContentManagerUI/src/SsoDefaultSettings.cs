using System.Collections.Generic;

namespace ContentManager.UI
{
    public static class SsoDefaultSettings
    {
        /// <summary>
        /// Host patterns end in $ but are not anchored at the start, so they match any host ending
        /// with the given name, including subdomains.
        /// </summary>
        private static readonly SsoUserSettings _apacSettings = new SsoUserSettings("<apac-audience>",
            "<apac-client-id>", "https://api.ap1.cloud.example", "https://identity-ap.example/oauth2/<apac-auth-server-id>",
            new List<string> { @"api\.ap1\.cloud\.example$", @"apps-if\.cloud\.example$" });

        private static readonly SsoUserSettings _eurSettings = new SsoUserSettings("<eur-audience>",
            "<eur-client-id>", "https://api.eu1.cloud.example", "https://identity-eu.example/oauth2/<eur-auth-server-id>",
            new List<string> { @"api\.eu1\.cloud\.example$", @"apps-if\.cloud\.example$" });

        private static readonly SsoUserSettings _usaSettings = new SsoUserSettings("<usa-audience>",
            "<usa-client-id>", "https://api.cloud.example", "https://identity.example/oauth2/<usa-auth-server-id>",
            new List<string> { @"api\.cloud\.example$", @"apps-if\.cloud\.example$" });

        /// <summary>
        /// Any region other than Europe or Apac, including values added later, falls back to the
        /// USA defaults.
        /// </summary>
        public static SsoUserSettings GetSettings(LoginRegion loginRegion)
        {
            switch (loginRegion)
            {
                case LoginRegion.Europe:
                    return _eurSettings;
                case LoginRegion.Apac:
                    return _apacSettings;
                default:
                    return _usaSettings;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="SsoUserSettings"/> refer to any of the regional default settings.
        /// </summary>
        /// <param name="settings">The settings to test.</param>
        /// <param name="loginRegion">If it is a match, will return the matching regional login.</param>
        /// <returns>
        /// <c>true</c> if the <see cref="SsoUserSettings"/> equal to any regional defaults, otherwise, <c>false</c>.
        /// </returns>
        public static bool SettingsMatchDefault(SsoUserSettings settings, out LoginRegion loginRegion)
        {
            // The out value is Usa whenever nothing matches, so it is only meaningful when the
            // result is true.
            loginRegion = LoginRegion.Usa;

            // Regions are tried in the order USA, Europe, Apac; if two regional sets ever compared
            // equal, the earlier one wins.
            if (settings.Matches(_usaSettings))
            {
                return true;
            }
            else if (settings.Matches(_eurSettings))
            {
                loginRegion = LoginRegion.Europe;
                return true;
            }
            else if (settings.Matches(_apacSettings))
            {
                loginRegion = LoginRegion.Apac;
                return true;
            }

            return false;
        }
    }
}
