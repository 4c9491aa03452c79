/*
 * Serves as the COM-visible object a store web page calls through the browser's scripting bridge,
 * and as the source of the store address. Script calls fetch installation, version and store
 * credential values, and write log lines. They can also raise StoreDownloadRequested or
 * StoreError, whose event args carry the hosting dialog so handlers can act relative to it.
 * DownloadEventArgs calls back into the mediator for credentials while it is built, so each
 * download request reads the current settings.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Forms;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZALVATRO.BaseLicensing;
using static Logging;

namespace ContentManager.UI.Apps
{
    /// <summary>
    /// ComVisible lets the WebBrowser hand this instance to page script. The lower-case method
    /// names are the names script calls.
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class StoreMediator
    {
        #region Constructors
        public StoreMediator(IDataLookupHelper dataHelper, Form dialog)
        {
            // Only dataHelper is required. The dialog may be null, and it is passed to event args
            // unchanged.
            if (dataHelper == null)
            {
                throw new ArgumentNullException("dataHelper");
            }
            this.DataHelper = dataHelper;
            this.Dialog = dialog;
        }
        #endregion

        #region Private Properties
        private IDataLookupHelper DataHelper { get; set; }
        #endregion

        #region Public Properties
        public Form Dialog { get; private set; }
        #endregion

        #region Scriptable Methods
        public event EventHandler<DownloadEventArgs> StoreDownloadRequested;

        public string getInstallationId()
        {
            LegacyLicense license = new LegacyLicense(LegacyLicense.ResourceContentManager);
            if (license != null)
            {
                return license.InstallationSerial;
            }
            return String.Empty;
        }

        public string getVersion()
        {
            return ApplicationInfo.ContentManagerVersion;
        }
        
        public void importFromUrl(string url, string type)
        {
            // Does nothing when there are no subscribers. The args resolve the store credentials
            // in their constructor, before any handler runs.
            StoreDownloadRequested?.Invoke(this, new DownloadEventArgs(url, type, this.Dialog, this));
        }

        public string getStoreUserName()
        {
            // With no Settings on the data helper, resolution uses a newly created
            // DatabaseSettings instead.
            if (this.DataHelper.Settings == null)
            {
                return new Settings.SettingsResolver(new DatabaseSettings()).ContentStoreUserName;  
            }
            return new Settings.SettingsResolver(this.DataHelper.Settings).ContentStoreUserName;
        }

        public string getStoreUserPassword()
        {
            // Same fallback as getStoreUserName.
            if (this.DataHelper.Settings == null)
            {
                return new Settings.SettingsResolver(new DatabaseSettings()).ContentStorePassword;
            }
            return new Settings.SettingsResolver(this.DataHelper.Settings).ContentStorePassword;
        }

        public void log(string message)
        {
            Logger.Info("Message from the store: " + message);
        }
        #endregion

        #region Scriptable Error Methods
        public event EventHandler<ErrorEventArgs> StoreError;

        public void onError(string message, int errorCode)
        {
            // The error is logged before StoreError is raised, so it is recorded even when no
            // handler is attached.
            Logger.ErrorFormat("Error message from the store: {0}. Code: {1}", message, errorCode);
            StoreError?.Invoke(this, new ErrorEventArgs(message, errorCode, this.Dialog));
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// A missing or blank StoreUrl setting falls back to the built-in address. A trailing slash
        /// is added when absent and the fixed page name is appended, so host/store and host/store/
        /// yield the same URL.
        /// </summary>
        public string GetStoreUrl()
        {
            string url = ApplicationSettings.RetrieveSetting("StoreUrl");
            if (String.IsNullOrWhiteSpace(url))
            {
                //default to the production store
                url = "https://store.example/";
            }

            //make sure the forward slash is present at the end
            if (!url.EndsWith("/"))
            {
                url += "/";
            }
            
            //always get the version 5.0 store
            url += "CMD5.0.html";
            return url;
        }
        #endregion

        #region Child Classes
        public class DownloadEventArgs : EventArgs
        {
            #region Constructors
            public DownloadEventArgs(string url, string type, Form storeDialog, StoreMediator mediator)
            {
                this.Type = type;
                this.StoreDialog = storeDialog;
                // Credentials come from the mediator at construction time. Only the exact,
                // case-sensitive type "app" selects content deployment; every other type,
                // including null, gets Always.
                this.Location = new DynamicUrl(url)
                {
                    Username = mediator.getStoreUserName(),
                    Password = mediator.getStoreUserPassword(),
                    DeploymentBehavior = (type == "app" ? DeploymentBehavior.Content : DeploymentBehavior.Always),
                };
            }
            #endregion

            #region Public Properties
            public DynamicUrl Location { get; private set; }

            public string Type { get; private set; }
            
            public Form StoreDialog { get; private set; }
            #endregion
        }

        public class ErrorEventArgs : EventArgs
        {
            #region Constructors
            public ErrorEventArgs(string message, int errorCode, Form storeDialog)
            {
                this.Message = message;
                this.ErrorCode = errorCode;
                this.StoreDialog = storeDialog;
            }
            #endregion

            #region Public Properties
            public string Message { get; private set; }

            public int ErrorCode { get; private set; }

            public Form StoreDialog { get; private set; }
            #endregion
        }
        #endregion
    }
}
