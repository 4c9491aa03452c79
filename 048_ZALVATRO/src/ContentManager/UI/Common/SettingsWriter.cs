namespace ContentManager.UI.Common
{
    /// <summary>
    /// Keeps what the cloud sign-on learns (the cloud addresses, the region, the user name) in the migration utility's
    /// own settings, which its CmSettingsFactory reads back; the utility shows no feature options. Saved with the
    /// settings when the main window closes.
    /// </summary>
    public class SettingsWriter : ISettingsWriter
    {
        private static ZALVATRO.CloudDatabaseMigrationUtility.Properties.Settings Settings =>
            ZALVATRO.CloudDatabaseMigrationUtility.Properties.Settings.Default;

        public void WriteZalvatroCloudSettings(SsoUserSettings ssoUserSettings)
        {
            var settings = Settings;
            settings.ZalvatroCloudUrl = ssoUserSettings.ZalvatroCloudUrl;
            settings.AuthServer = ssoUserSettings.AuthServer;
            settings.AuthClientId = ssoUserSettings.AuthClientId;
            settings.AuthAudience = ssoUserSettings.AuthAudience;
        }

        public void WriteZalvatroCloudRegion(LoginRegion loginRegion)
        {
            Settings.ZalvatroCloudRegion = loginRegion.ToString();
        }

        public void WriteFeatureVisibilityOptions(FeatureVisibilitySettings settings)
        {
        }

        public void WriteZalvatroCloudUsername(string username)
        {
            Settings.ZalvatroCloudUsername = username;
        }
    }
}
