/*
 * Builds single sign-on settings for the cloud connection, either from the application's saved
 * settings or from defaults for a given login region. It also reads the saved region and user
 * name. The saved region name is parsed into a LoginRegion, with Usa as the fallback, and paired
 * with the saved audience, client id, cloud URL and server.
 */
using System.Collections.Generic;
using ContentManager.UI;
using ContentManager.UI.Shared;
using ZALVATRO.CloudDatabaseMigrationUtility.Properties;

namespace ZALVATRO.CloudDatabaseMigrationUtility
{
    public class CmSettingsFactory : ICmSettingFactory
    {
        public ISsoSettings CreateCloudAuthSettings()
        {
            var settings = Settings.Default;
            var ssoUserSettings = new SsoUserSettings(
                                        settings.AuthAudience,
                                        settings.AuthClientId,
                                        settings.ZalvatroCloudUrl,
                                        settings.AuthServer,
                                        new List<string>());

            // The form also calls GetZalvatroCloudRegion, so a bad saved region yields Usa in both
            // places.
            ContentManager.UI.LoginRegion zalvatroCloudRegion = GetZalvatroCloudRegion();

            return new SsoSettings(ssoUserSettings, zalvatroCloudRegion);
        }

        public ISsoSettings CreateCloudAuthSettingsWithDefaultValues(ContentManager.UI.LoginRegion loginRegion)
        {
            
            // Only the region is passed and no saved setting is read, so stored values cannot
            // affect these defaults.
            return new SsoSettings(loginRegion);
        }

        public FeatureVisibilitySettings CreateFeatureVisibilitySettings()
        {
            // Callers always receive null here.
            return null;
        }

        public ContentManager.UI.LoginRegion GetZalvatroCloudRegion()
        {
            // Enum.TryParse<>() requires fully qualified ContentManager.UI LoginRegion
            ContentManager.UI.LoginRegion zalvatroCloudRegion;

            // A missing, empty or unrecognised saved region falls back to Usa, so this never fails.
            if (!ContentManager.UI.LoginRegion.TryParse(Settings.Default.ZalvatroCloudRegion, out zalvatroCloudRegion))
            {
                zalvatroCloudRegion = ContentManager.UI.LoginRegion.Usa;
            }

            return zalvatroCloudRegion;
        }

        public string GetZalvatroCloudUsername()
        {
            return Settings.Default.ZalvatroCloudUsername;
        }
    }
}
