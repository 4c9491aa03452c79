/*
 * Read-only single sign-on settings: every member is a getter, so consumers cannot change values
 * through this interface.
 */
using System.Collections.Generic;
using System.Runtime.Serialization.Json;

namespace ContentManager.UI
{
    public interface ISsoSettings
    {
        string Audience { get; }
        string ClientId { get; }
        string ZalvatroCloudUrl { get; }
        bool IsValid { get; }
        string Url { get; }
        string RedirectUrl { get; }

        /// <summary>
        /// Typed as IEnumerable, so callers can only iterate the hosts.
        /// </summary>
        IEnumerable<string> ZalvatroCloudHosts { get; } 
    }
}
