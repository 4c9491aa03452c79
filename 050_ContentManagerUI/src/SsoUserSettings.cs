#nullable enable

namespace ContentManager.UI
{
    using System.Collections.Generic;

    /// <summary>
    /// Holds the user's SSO settings
    /// </summary>
    public class SsoUserSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SsoUserSettings"/> class.
        /// </summary>
        public SsoUserSettings()
            : this(string.Empty, string.Empty, string.Empty, string.Empty, new List<string>())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SsoUserSettings"/> class.
        /// </summary>
        /// <param name="audience">The authentication server audience</param>
        /// <param name="clientId">The authentication server client ID</param>
        /// <param name="zalvatroCloudUrl">The ZALVATRO cloud URL</param>
        /// <param name="authServerUrl">The authentication server root URL</param>
        /// <param name="zalvatroCloudHosts">The list of ZALVATRO cloud hosts</param>
        public SsoUserSettings(string? audience, string? clientId, string? zalvatroCloudUrl, string? authServerUrl, IEnumerable<string>? zalvatroCloudHosts)
        {
            // Every text value is trimmed so stray spaces do not make two settings differ; null
            // stays null.
            this.AuthServer = authServerUrl?.Trim();
            this.AuthAudience = audience?.Trim();
            this.AuthClientId = clientId?.Trim();
            this.ZalvatroCloudUrl = zalvatroCloudUrl?.Trim();
            // A null host list becomes empty, so ZalvatroCloudHosts is never null.
            var hosts = zalvatroCloudHosts ?? new List<string>();
            // The hosts are copied, so later changes to the caller's collection do not alter these
            // settings.
            this.ZalvatroCloudHosts = new List<string>(hosts);
        }

        /// <summary>
        /// Gets the authentication server
        /// </summary>
        public string? AuthServer { get; }

        /// <summary>
        /// Gets the authentication server audience
        /// </summary>
        public string? AuthAudience { get; }

        /// <summary>
        /// Gets the authentication client ID
        /// </summary>
        public string? AuthClientId { get; }

        /// <summary>
        /// Gets the ZALVATRO Cloud URL
        /// </summary>
        public string? ZalvatroCloudUrl { get; }

        /// <summary>
        /// Gets the ZALVATRO Cloud hosts
        /// </summary>
        public IEnumerable<string> ZalvatroCloudHosts { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="SsoUserSettings"/> equals the other instance
        /// </summary>
        /// <param name="otherSettings"></param>
        public bool Matches(SsoUserSettings otherSettings)
        {
            // Strings are compared ordinally and case-sensitively; null equals only null, and null
            // is not equal to an empty string.
            return this.AuthServer == otherSettings.AuthServer
                && this.AuthAudience == otherSettings.AuthAudience
                && this.AuthClientId == otherSettings.AuthClientId
                && this.ZalvatroCloudUrl == otherSettings.ZalvatroCloudUrl
                && this.CloudHostsMatch(otherSettings);
        }

        /// <summary>
        /// Hosts are compared as sets, ignoring order and duplicates: ["a", "b", "a"] matches ["b",
        /// "a"]. Comparison is case-sensitive.
        /// </summary>
        private bool CloudHostsMatch(SsoUserSettings otherSettings)
        {
            var ourCloudHosts = new HashSet<string>(this.ZalvatroCloudHosts);
            var otherCloudHosts = new HashSet<string>(otherSettings.ZalvatroCloudHosts);
            return ourCloudHosts.SetEquals(otherCloudHosts);
        }
    }
}
