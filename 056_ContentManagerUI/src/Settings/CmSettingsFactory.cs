/*
 * Builds sign-in and feature-visibility settings objects from the application's saved
 * Properties.Settings.Default values. CreateCloudAuthSettings packs the saved auth values into
 * SsoUserSettings and pairs them with the region parsed by the region method below. The
 * default-values variant takes its region from the caller and reads nothing saved.
 */
using ContentManager.UI.Properties;
using ContentManager.UI.Shared;
using System;

namespace ContentManager.UI.Settings
{
    public class CmSettingsFactory : ICmSettingFactory
    {
        public ISsoSettings CreateCloudAuthSettings()
        {
            Properties.Settings settings = Properties.Settings.Default;
            // Values are passed by position, so their order has to follow the SsoUserSettings
            // constructor's parameters.
            SsoUserSettings ssoUserSettings = new SsoUserSettings(
                settings.AuthAudience,
                settings.AuthClientId,
                settings.ZalvatroCloudUrl,
                settings.AuthServer,
                settings.ZalvatroCloudHosts
                );
            LoginRegion zalvatroCloudRegion = GetZalvatroCloudRegion();
            return new SsoSettings(ssoUserSettings, zalvatroCloudRegion);
        }

        public ISsoSettings CreateCloudAuthSettingsWithDefaultValues(LoginRegion region)
        {
            return new SsoSettings(region);
        }

        public FeatureVisibilitySettings CreateFeatureVisibilitySettings()
        {
            Properties.Settings settings = Properties.Settings.Default;
            return new FeatureVisibilitySettings(
                settings.ShowNetworkMonitor,
                settings.ShowAllConnectionOptions,
                settings.ShowAllContentStorageOptions,
                settings.ShowAllDeploymentOptions
            );
        }

        /// <summary>
        /// An empty, missing or unrecognized region string falls back to Usa instead of
        /// throwing. Enum.TryParse also accepts numeric strings.
        /// </summary>
        public LoginRegion GetZalvatroCloudRegion()
        {
            // This overload matches names case-sensitively. A numeric string outside the defined
            // values, such as "99", still parses successfully and yields an undefined LoginRegion
            // rather than Usa.
            if (!Enum.TryParse(Properties.Settings.Default.ZalvatroCloudRegion, out LoginRegion region))
            {
                region = LoginRegion.Usa;
            }
            return region;
        }

        public string GetZalvatroCloudUsername()
        {
            return Properties.Settings.Default.ZalvatroCloudUsername;
        }
    }    
}
