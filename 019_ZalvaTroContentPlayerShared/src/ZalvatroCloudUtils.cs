using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ZalvaTro.Download;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// The service's and the player's cloud helpers: the hosts downloads may send the cloud token to, and the
    /// device's access token for the downloads.
    /// </summary>
    public static class ZalvatroCloudUtils
    {
        /// <summary>
        /// The cloud API's own domain and the extra cloud hosts the device settings name.
        /// </summary>
        public static void RegisterWhitelist(DeviceSettings deviceSettings)
        {
            var whitelist = new HashSet<string>();
            if (Uri.TryCreate(deviceSettings.ZalvatroCloudApiBaseUrl, UriKind.Absolute, out var cloudUri))
            {
                whitelist.Add(Regex.Escape(cloudUri.Host) + "$");
            }
            foreach (var host in deviceSettings.ZalvatroCloudHosts ?? new string[0])
            {
                whitelist.Add(host);
            }
            CloudServerWhitelist.RegisterWhitelist(whitelist);
        }

        /// <summary>
        /// Downloads read the token from OidcContext; the device id goes with it as a header.
        /// </summary>
        public static void CreateOrUpdateAccessToken(string token, string deviceId)
        {
            if (OidcContext.Instance == null)
            {
                OidcContext.Create(new OidcUser(token, new[] { ("X-Device-Id", deviceId) }));
            }
            else
            {
                OidcContext.Instance.UpdateAccessToken(token);
            }
        }
    }
}
