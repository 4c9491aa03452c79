/*
 * Lets the user edit two remote connections stored in the player context's database settings: one
 * for uploading files and one for reports, each shown in a hosted connection-test control. Setting
 * Context captures the settings object. Read then pushes the connection properties and the upload
 * protocol list into the two view models, and Write copies the edited properties back. The upload
 * protocol list depends on whether the database is a cloud one and on an application setting.
 * Context must be set to a non-null value before Read or Write, because both use the captured
 * settings without a null check.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.DataModel.Security;

using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels.ConnectionProperties;

using ZalvaTro.Base;
using ZalvaTro.Deploy;
using ZalvaTro.Download.Context;

namespace ContentManager.UI.Settings
{
    public partial class DatabaseSettingsConnectionControl : System.Windows.Forms.UserControl, IAccessTokenContainer
    {
        private DatabaseSettings _databaseSettings;
        private IPlayerContext _context;

        /// <summary>
        /// The cloud access settings built in Read pass this control as their token container, so
        /// they read the token from here. It is null when no OidcContext instance exists.
        /// </summary>
        public string AccessToken => OidcContext.Instance?.AccessToken;

        public DatabaseSettingsConnectionControl()
        {
            InitializeComponent();

            var reportingViewModel = _reportingConnectionPropertiesControl.ViewModel;
            reportingViewModel.Title = "Reports";
            // The reports connection is limited to FTP here. The upload list is set later in Read
            // because it depends on the loaded settings.
            reportingViewModel.SetAvailableProtocols(new[] { Protocol.FTP });
            reportingViewModel.IsCloseButtonVisible = true;

            var uploadViewModel = _uploadConnectionPropertiesControl.ViewModel;
            uploadViewModel.Title = "Upload";
            uploadViewModel.IsForUploadingFiles = true;
            uploadViewModel.IsCloseButtonVisible = true;
        }

        public IPlayerContext Context
        {
            get { return _context; }
            set
            {
                _context = value;

                // A null value keeps the previously captured settings, so Read and Write would
                // still act on those.
                if (_context != null)
                {
                    _databaseSettings = _context.DataHelper.Settings;
                }
            }
        }

        public void Read()
        {
            var showAllStorageOptions = UI.Properties.Settings.Default.ShowAllContentStorageOptions;
            var dbSettings = _databaseSettings;

            // Example: a cloud database with the option off and a saved upload protocol other than
            // SFTP or Local gets only Cloudinary. If the saved protocol is SFTP, the list becomes
            // Cloudinary, SFTP, Local, so the current choice stays selectable. A non-cloud
            // database always gets SFTP and Local.
            Protocol[] availableUploadProtocols = dbSettings.IsZalvatroCloudDatabase
                ? DetermineProtocolsForCloudDb(dbSettings, showAllStorageOptions)
                : DetermineProtocolsForNonCloudDb(dbSettings);

            _uploadConnectionPropertiesControl.ViewModel.SetAvailableProtocols(availableUploadProtocols);

            var uploadConnectionProperties = dbSettings.UploadConnectionProperties;

            _uploadConnectionPropertiesControl.ViewModel.ConnectionProperties = uploadConnectionProperties;
            _reportingConnectionPropertiesControl.ViewModel.ConnectionProperties = dbSettings.ReportingConnectionProperties;

            if (dbSettings.IsZalvatroCloudDatabase)
            {
                // Only cloud databases receive cloud access settings. A missing company id becomes
                // Guid.Empty.
                _uploadConnectionPropertiesControl.CloudSettings = new CloudAccessSettings
                {
                    BaseUrl = UiUtil.GetZalvatroCloudUrl(),
                    TokenContainer = this,
                    CompanyId = dbSettings?.ZalvatroCloudCompanyId ?? Guid.Empty
                };
            }
        }

        /// <summary>
        /// Assigns the objects the view models currently hold straight back to the settings. No
        /// checks are made here.
        /// </summary>
        public void Write()
        {
            // get the settings of the connection control and set them to the connection object
            _databaseSettings.UploadConnectionProperties = _uploadConnectionPropertiesControl.ViewModel.ConnectionProperties;

            // get the settings of the connection control and set them to the connection object
            _databaseSettings.ReportingConnectionProperties = _reportingConnectionPropertiesControl.ViewModel.ConnectionProperties;
        }

        private static Protocol[] DetermineProtocolsForCloudDb(DatabaseSettings settings, bool showAllStorageOptions)
        {
            // Cloudinary is always the first entry for a cloud database.
            var result = new List<Protocol>(capacity: 1) { Protocol.Cloudinary };

            if (showAllStorageOptions || IsNonCloudProtocol(settings.UploadConnectionProperties))
            {
                AddNonCloudProtocols(settings, result);
            }

            return result.ToArray();
        }

        private static void AddNonCloudProtocols(DatabaseSettings settings, List<Protocol> result)
        {
            // Appends SFTP and then Local, in this fixed order, to the given list.
            result.Add(Protocol.SFTP);
            result.Add(Protocol.Local);
        }

        private static Protocol[] DetermineProtocolsForNonCloudDb(DatabaseSettings settings)
        {
            var result = new List<Protocol>();

            AddNonCloudProtocols(settings, result);

            return result.ToArray();
        }

        /// <summary>
        /// Returns true only for a non-null properties object whose protocol is SFTP or Local. Null
        /// or any other protocol gives false.
        /// </summary>
        private static bool IsNonCloudProtocol(SftpConnectionProperties connectionProperties)
        {
            var result = false;

            if (connectionProperties != null)
            {
                switch (connectionProperties.Protocol)
                {
                    case Protocol.SFTP:
                    case Protocol.Local:
                        result = true;
                        break;
                }
            }

            return result;
        }

    }
}
