using System;
using System.IO;
using ContentManager.DataModel;
using ContentManager.UI.Shared.Settings;
using ContentManager.Util;

namespace ContentManager.UI.Settings
{
    /// <summary>
    /// Chooses content store and drive credentials from database settings or user settings, as each
    /// property describes.
    /// </summary>
    public class SettingsResolver : ISettingsResolver
    {
        private readonly DatabaseSettings _dbSettings;

        public SettingsResolver(DatabaseSettings dbSettings)
        {
            _dbSettings = dbSettings;
            var factory = new SsoSettingsFactory();
            var ssoSettings = factory.Create();
            // The cloud URL is read once when the resolver is built; later settings changes are
            // not seen.
            ZalvatroCloudServerUrl = ssoSettings.ZalvatroCloudUrl;
        }

        /// <summary>
        /// Gets the ZalvaTro Cloud Server URL from settings.
        /// </summary>
        public string ZalvatroCloudServerUrl { get; }

        /// <summary>
        /// Gets the ZalvaTro Drive Server URL from database or settings.
        /// </summary>
        public string ZalvatroDriveServerUrl
        {
            get
            {
                string url = ZalvaTro.Base.ApplicationSettings.RetrieveSetting("DriveUrl");
                // Falls back to the fixed drive address when the application setting is missing or
                // blank.
                if (String.IsNullOrWhiteSpace(url))
                {
                    url = "https://drive.sample-vendor.example/";
                }
                return url;
            }
        }

        /// <summary>
        /// Gets the ZalvaTro Drive user name from database settings.
        /// </summary>
        public string ZalvatroDriveUserName => _dbSettings.ZalvaTroStoreUserName;
        /// <summary>
        /// Gets the ZalvaTro Drive password from database settings.
        /// </summary>
        public string ZalvatroDrivePassword => _dbSettings.ZalvaTroStorePassword;

        /// <summary>
        /// Gets the Content Store server from either database settings or application settings.
        /// </summary>        
        public string ContentStoreServer
        {
            get
            {
                // When database integration is off, the user's own content store settings are used
                // instead.
                return !_dbSettings.ContentStoreIntegrationEnabled
                    ? Properties.Settings.Default.ContentStoreServer
                    : _dbSettings.ContentStoreConnectionProperties.Hostname;
            }
        }

        /// <summary>
        /// Gets the Content Store user name from either database settings or application settings.
        /// </summary>
        public string ContentStoreUserName
        {
            get
            {
                return !_dbSettings.ContentStoreIntegrationEnabled
                    ? ContentManager.UI.Properties.Settings.Default.ContentStoreUserName
                    : _dbSettings.ContentStoreConnectionProperties.Username;
            }
        }

        /// <summary>
        /// Gets the Content Store password from either database settings or application settings.
        /// </summary>
        public string ContentStorePassword
        {
            get
            {
                return !_dbSettings.ContentStoreIntegrationEnabled
                    ? ContentManager.UI.Properties.Settings.Default.ContentStorePassword
                    : _dbSettings.ContentStoreConnectionProperties.Password;
            }
        }

        /// <summary>
        /// Determines if Content Store integration is enabled in either database settings or application settings.
        /// </summary>
        public bool ContentStoreIntegrationEnabled
        {
            get
            {
                // True when either source enables integration, while the credential properties use
                // database values only when the database flag is set.
                return _dbSettings.ContentStoreIntegrationEnabled
                       || ContentManager.UI.Properties.Settings.Default.ContentStoreIntegrationEnabled;
            }
        }

        /// <summary>
        /// Gets the ZalvaTro Services host server, username, and password taken from database connection settings.
        /// </summary>
        public SftpConnectionProperties ZalvatroServicesConnectionProperties => _dbSettings.ReportingConnectionProperties;

        /// <summary>
        /// Gets the Upload host server, username, and password taken from database connection settings.
        /// </summary>
        public SftpConnectionProperties UploadConnectionProps => _dbSettings.UploadConnectionProperties;
    }
}
