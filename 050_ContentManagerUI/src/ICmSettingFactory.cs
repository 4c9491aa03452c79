/*
 * Declares how settings for cloud sign-in, login region, username and feature visibility are
 * created or read, including sign-in defaults for a given region.
 */
using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Shared;

namespace ContentManager.UI;

public interface ICmSettingFactory
{
    ISsoSettings CreateCloudAuthSettings();
    ISsoSettings CreateCloudAuthSettingsWithDefaultValues(LoginRegion region);
    LoginRegion GetZalvatroCloudRegion();
    FeatureVisibilitySettings CreateFeatureVisibilitySettings();
    string GetZalvatroCloudUsername();
}
