using System.Collections.Generic;
using ContentManager.UI.Shared;
using ZALVATRO.CloudDatabaseMigrationUtility.Properties;

namespace ContentManager.UI
{
    /// <summary>
    /// This is SSO Setting factory. This factory create ssoSettings instance from user setting or the defaultSettings object.
    /// </summary>
    public class SsoSettingsFactory : ISsoSettingFactory
    {
        /// <summary>
        /// Builds settings from the values saved in Settings.Default, so a change to the saved
        /// audience, client id, cloud address or auth server alters every instance created
        /// afterwards.
        /// </summary>
        public ISsoSettings Create()
        {
            var ssoSettings = ZALVATRO.CloudDatabaseMigrationUtility.Properties.Settings.Default;
            // The last argument is always a new empty list.
            SsoUserSettings userSettings = new SsoUserSettings(ssoSettings.AuthAudience, ssoSettings.AuthClientId, ssoSettings.ZalvatroCloudUrl, ssoSettings.AuthServer, new List<string>());
            return new SsoSettings(userSettings);
        }

        /// <summary>
        /// Uses the built-in defaults and ignores the saved application settings.
        /// </summary>
        public ISsoSettings CreateWithDefaultValues() => new SsoSettings(true, new SsoUserSettings());

    }
}
