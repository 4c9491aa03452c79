/*
 * Declares how cloud sign-in settings, login region, username and feature visibility options are
 * saved, with one write method for each.
 */
using ContentManager.DataModel;
using ContentManager.Services;

namespace ContentManager.UI;

public interface ISettingsWriter
{
    void WriteZalvatroCloudSettings(SsoUserSettings ssoUserSettings);
    void WriteZalvatroCloudRegion(LoginRegion loginRegion);
    void WriteFeatureVisibilityOptions(FeatureVisibilitySettings settings);
    void WriteZalvatroCloudUsername(string username);
}
