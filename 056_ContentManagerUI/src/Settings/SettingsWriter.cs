using System.Linq;
using ContentManager.UI.Properties;

namespace ContentManager.UI.Settings;

/// <summary>
///     A helper class for persisting user settings
/// </summary>
public class SettingsWriter : ISettingsWriter
{
    /// <summary>
    ///     Saves the state of the features in the file
    /// </summary>
    public void WriteFeatureVisibilityOptions(FeatureVisibilitySettings settings)
    {
        // Only the in-memory Properties.Settings.Default is changed here; nothing in this class
        // calls Save, so these values reach disk only when the settings are saved.
        Properties.Settings localSettings = Properties.Settings.Default;
        localSettings.ShowNetworkMonitor = settings.ShowNetworkMonitor;
        localSettings.ShowAllConnectionOptions = settings.ShowAllConnectionOptions;
        localSettings.ShowAllContentStorageOptions = settings.ShowAllContentStorageOptions;
        localSettings.ShowAllDeploymentOptions = settings.ShowAllDeploymentOptions;
    }

    public void WriteZalvatroCloudRegion(LoginRegion loginRegion)
    {
        // Stored as the enum member name, so renaming a LoginRegion member orphans values already
        // saved.
        Properties.Settings.Default.ZalvatroCloudRegion = loginRegion.ToString();
    }

    /// <summary>
    ///     Saves ZalvaTro Cloud settings in the file
    /// </summary>
    public void WriteZalvatroCloudSettings(SsoUserSettings ssoUserSettings)
    {
        Properties.Settings localSettings = Properties.Settings.Default;
        localSettings.ZalvatroCloudUrl = ssoUserSettings.ZalvatroCloudUrl;
        localSettings.AuthServer = ssoUserSettings.AuthServer;
        localSettings.AuthClientId = ssoUserSettings.AuthClientId;
        localSettings.AuthAudience = ssoUserSettings.AuthAudience;
        // A null host list stays null rather than becoming empty; otherwise ToList stores a
        // separate list.
        localSettings.ZalvatroCloudHosts = ssoUserSettings.ZalvatroCloudHosts?.ToList();
    }

    /// <summary>
    ///     Writes the ZalvaTro Cloud username to the file
    /// </summary>
    public void WriteZalvatroCloudUsername(string username)
    {
        Properties.Settings.Default.ZalvatroCloudUsername = username;
    }
}
