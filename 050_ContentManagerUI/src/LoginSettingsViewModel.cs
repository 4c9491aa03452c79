/*
 * Holds login settings in memory while the settings dialog edits them. It takes its starting
 * values from a real setting factory. Because it implements the same factory and writer interfaces
 * itself, the dialog's controls can read and write against it without touching stored settings.
 * WriteToSettings is the one place that forwards the held region, username, auth settings and,
 * when present, feature visibility to the real writer. Choosing a region through UpdateLoginRegion
 * also drops auth settings that are the defaults of a different region.
 */
using System.Collections.Generic;
using ContentManager.UI.Shared;

namespace ContentManager.UI
{
    public class LoginSettingsViewModel : ICmSettingFactory, ISettingsWriter
    {
        /// <summary>
        /// Fixed list of the three selectable regions, in the order USA, Europe, Asia Pacific.
        /// </summary>
        public IEnumerable<Region> Regions;
        private readonly ISettingsWriter _writer;
        private SsoUserSettings _authSettings;
        private Region _loginRegion;
        private string _loginUsername;
        private FeatureVisibilitySettings _visibilitySettings;
        /// <summary>
        /// True unless the factory returned no feature visibility settings. It gates the options
        /// control in the dialog and the visibility write in WriteToSettings.
        /// </summary>
        public bool ShowFeatureOptions { get; } = true;

        public LoginSettingsViewModel(ICmSettingFactory settingFactory,
            ISettingsWriter settingsWriter,
            string loginUsername)
        {
            var zalvatroCloudAuthSettings = settingFactory.CreateCloudAuthSettings();
            _writer = settingsWriter;
            _authSettings = new SsoUserSettings(zalvatroCloudAuthSettings.Audience, zalvatroCloudAuthSettings.ClientId, zalvatroCloudAuthSettings.ZalvatroCloudUrl, zalvatroCloudAuthSettings.Url, zalvatroCloudAuthSettings.ZalvatroCloudHosts);
            // The region must be set before the next line, because MatchingSettingsForLoginRegion
            // reads _loginRegion.RegionId.
            _loginRegion = GetRegionForLoginRegion(settingFactory.GetZalvatroCloudRegion());
            _authSettings = MatchingSettingsForLoginRegion();
            _loginUsername = loginUsername;

            _visibilitySettings = settingFactory.CreateFeatureVisibilitySettings();
            if (_visibilitySettings == null)
            {
                ShowFeatureOptions = false;
            }

            Regions = new List<Region>
            {
                GetRegionForLoginRegion(LoginRegion.Usa),
                GetRegionForLoginRegion(LoginRegion.Europe),
                GetRegionForLoginRegion(LoginRegion.Apac)
            };
        }

        public ISsoSettings CreateCloudAuthSettings()
        {
            // Combines the held auth settings with the currently selected region.
            return new SsoSettings(_authSettings, _loginRegion.RegionId);
        }

        public ISsoSettings CreateCloudAuthSettingsWithDefaultValues(LoginRegion region)
        {
            // Ignores all held state and builds default settings for the given region.
            return new SsoSettings(region);
        }

        public FeatureVisibilitySettings CreateFeatureVisibilitySettings()
        {
            return _visibilitySettings;
        }

        public LoginRegion GetZalvatroCloudRegion()
        {
            // Falls back to Usa when no region is set.
            return _loginRegion?.RegionId ?? LoginRegion.Usa;
        }

        public string GetZalvatroCloudUsername()
        {
            return _loginUsername;
        }

        public void WriteFeatureVisibilityOptions(FeatureVisibilitySettings settings)
        {
            _visibilitySettings = settings;
        }

        public void WriteZalvatroCloudRegion(LoginRegion loginRegion)
        {
            _loginRegion = GetRegionForLoginRegion(loginRegion);
        }

        public void WriteZalvatroCloudSettings(SsoUserSettings ssoUserSettings)
        {
            _authSettings = ssoUserSettings;
        }

        /// <summary>
        /// Writes through the writer given to the constructor. The username passed here is what
        /// gets written, not the held _loginUsername.
        /// </summary>
        public void WriteToSettings(string username)
        {
            var loginRegion = GetZalvatroCloudRegion();
            _writer.WriteZalvatroCloudRegion(loginRegion);
            _writer.WriteZalvatroCloudUsername(username);
            _writer.WriteZalvatroCloudSettings(_authSettings);
            if (ShowFeatureOptions)
            {
                _writer.WriteFeatureVisibilityOptions(_visibilitySettings);
            }
        }

        public void WriteZalvatroCloudUsername(string username)
        {
            _loginUsername = username;
        }

        private const string UsRegion = "United States";
        private const string EurRegion = "Europe";
        private const string ApacRegion = "Asia Pacific";

        private static Region GetRegionForLoginRegion(LoginRegion loginRegion)
        {
            var us = new Region(LoginRegion.Usa, UsRegion);

            // Any value other than Usa, Europe or Apac maps to United States, so this never
            // returns null.
            return loginRegion switch
            {
                LoginRegion.Usa => us,
                LoginRegion.Europe => new Region(LoginRegion.Europe, EurRegion),
                LoginRegion.Apac => new Region(LoginRegion.Apac, ApacRegion),
                _ => us,
            };
        }

        public void UpdateLoginRegion(Region region)
        {
            // A null selection is ignored, so both the region and the auth settings stay as they
            // were.
            if (region != null)
            {
                _loginRegion = region;
                _authSettings = MatchingSettingsForLoginRegion();
            }
        }

        private SsoUserSettings MatchingSettingsForLoginRegion()
        {
            var authSettings = _authSettings;
            // Example: if the auth settings equal the Europe defaults and the login region becomes
            // Usa, they are replaced by a default-constructed SsoUserSettings. Custom settings, or
            // the defaults of the same region, are kept.
            if (SsoDefaultSettings.SettingsMatchDefault(_authSettings, out var matchingRegion) && matchingRegion != _loginRegion.RegionId)
            {
                authSettings = new();
            }
            return authSettings;
        }

        public class Region
        {
            public string Name { get; }
            public LoginRegion RegionId { get; }

            public Region(LoginRegion regionId, string name)
            {
                RegionId = regionId;
                Name = name;
            }

            /// <summary>
            /// Two regions are equal when their RegionId matches, whatever their Name. This lets a
            /// freshly built Region match its entry in Regions. GetHashCode uses the same key so
            /// the two stay consistent.
            /// </summary>
            public override bool Equals(object obj)
            {
                var isMatch = false;
                if (obj is Region region)
                {
                    isMatch = RegionId == region.RegionId;
                }
                return isMatch;
            }

            public override int GetHashCode()
            {
                return RegionId.GetHashCode();
            }
        }
    }
}
