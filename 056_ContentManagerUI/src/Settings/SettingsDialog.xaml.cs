/*
 * Builds SSO settings objects either from the stored application settings or from SsoUserSettings'
 * defaults.
 */
using ContentManager.UI.Shared;
namespace ContentManager.UI.Settings
{
    /// <summary>
    /// Interface specification for SSO settings factory.
    /// </summary>
    public interface ISsoSettingFactory
    {
        ISsoSettings Create();
        ISsoSettings CreateWithDefaultValues();
    }

    public class SsoSettingsFactory : ISsoSettingFactory
    {
        public ISsoSettings Create()
        {
            var settings = ContentManager.UI.Properties.Settings.Default;
            // Reads each value from the shared Properties.Settings.Default at call time, so recent
            // in-memory edits are included.
            return new SsoSettings(new SsoUserSettings(
                settings.AuthAudience,
                settings.AuthClientId,
                settings.ZalvatroCloudUrl,
                settings.AuthServer,
                settings.ZalvatroCloudHosts));
        }

        public ISsoSettings CreateWithDefaultValues()
        {
            // Ignores stored settings entirely.
            return new SsoSettings(true, new SsoUserSettings());
        }
    }
}
