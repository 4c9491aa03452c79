using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.Services;
using ContentManager.UI.Settings;

namespace ContentManager.UI.Opening
{
    /// <summary>
    /// The start-up licence check: the ZALVATRO Cloud settings must be complete and the user must
    /// come back signed on to the cloud. Without a reachable cloud sign-on the check fails.
    /// </summary>
    public static class CloudLicenseChecker
    {
        public static async Task<bool> CheckLicense(CurrentUserInfo userInfo, Form owner, string connectionInfoString, OidcSession oidcSession)
        {
            var settings = new CmSettingsFactory().CreateCloudAuthSettings();
            if (!settings.IsValid)
            {
                MessageBox.Show(owner, "The ZALVATRO Cloud settings are incomplete. Please check your settings and try again.",
                    "License Check Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }

            await Authentication.SignOnUserZalvatroCloudAsync(userInfo, owner, connectionInfoString, oidcSession);
            return userInfo.OidcUserInfo != null;
        }
    }
}
