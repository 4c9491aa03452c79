using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI;
using ContentManager.UI.Common;
using ContentManager.UI.Shared;
using ContentManager.Util;
using ZALVATRO.CloudClient;
using ZALVATRO.CloudClient.Admin;
using ZALVATRO.CmCpWebShared;
using ZALVATRO.CoreLogging;
using ZALVATRO.UtilWebApiClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ZALVATRO.CloudDatabaseMigrationUtility
{
    /// <summary>
    /// Class to support view of the Cloud Database Migration form.
    /// </summary>
    public class MainFormViewModel : INotifyPropertyChanged, ZalvaTro.Base.IAccessTokenContainer
    {
        /// <summary>
        /// Create view model.
        /// Set default HttpClientFactory for subsequent http requests..
        /// </summary>
        /// <param name="owner">Owning window. Required by open id to cancel modal login dialog.</param>
        public MainFormViewModel(Form owner, EventHandler<ShowMessageBoxEventArgs> showMessageBox, Action<string> setStatusMessage, Action incrementProgressBar, Action exitApplication)
        {
            _ssoSettingsFactory = new CmSettingsFactory();
            Owner = owner;
            ClientFactory = new HttpClientFactory();
            // The factory is registered globally before any cloud client is created, so every
            // admin center client shares it.
            CloudClientFactory.RegisterHttpClientFactory(ClientFactory);
            _dataProvider = new DataProvider(null, null, ClientFactory);
            UserInfo = Authentication.InitializeLoggedInUser();
            OidcUserSession = new OidcSession(Owner, _ssoSettingsFactory, new SettingsWriter());
            ShowMessageBoxRequested = showMessageBox;
            SetStatusMessage = setStatusMessage;
            IncrementProgress = incrementProgressBar;
            ExitApplication = exitApplication;
            // Logging is set up last, so failures in the earlier constructor steps are not logged.
            LoggingInitializer.InitializeFromConfigAssembly(System.Reflection.Assembly.GetExecutingAssembly(),
                Paths.ContentManagerLogPath, true);
            Logging.LogAdmin(
                $"Starting application ZALVATRO.CloudDatabaseMigrationUtility, " +
                $"version {Forms.ApplicationVersion} " +
                $"at {DateTime.Now} " +
                $"using {CultureInfo.CurrentCulture.EnglishName}.");
        }

        #region public member attributes

        /// <summary>
        /// Event notifies view of request for message box.
        /// </summary>
        public event EventHandler<ShowMessageBoxEventArgs> ShowMessageBoxRequested;

        /// <summary>
        /// Event arguments notifies view of property value change.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private AdminCenterQuotas _cloudQuotas = null;

        /// <summary>
        /// Binding list to display user information with binary states for migration.
        /// </summary>
        public BindingList<MigrateUserRow> Users = new BindingList<MigrateUserRow>();

        /// <summary>
        /// Binding list to display group information with binary states for migration.
        /// </summary>
        public BindingList<MigrateGroupRow> Groups = new BindingList<MigrateGroupRow>();

        private CmSettingsFactory _ssoSettingsFactory;
        private string _zalvatroCloudCompanyId;
        private string _zalvatroCloudUserName;
        private readonly IDataProviderService _dataProvider;

        /// <summary>
        /// Connection information.
        /// Observable property indicates connection information changed.
        /// </summary>
        public ConnectionInfo Connection { get; private set; }

        /// <summary>
        /// Names of users that exist in the cloud.
        /// </summary>
        private List<AdminCenterUser> ExistingCloudUsers = new List<AdminCenterUser>();

        /// <summary>
        /// Names of groups that exist in the cloud.
        /// </summary>
        private List<AdminCenterGroup> ExistingCloudGroups = new List<AdminCenterGroup>();

        /// <summary>
        /// Workflow users for migration lookup.
        /// </summary>
        private List<WorkflowUser> WorkflowUsers = new List<WorkflowUser>();

        /// <summary>
        /// Mapping of workflow users for migration.
        /// </summary>
        private Dictionary<User, AdminCenterUser> UserMap = new Dictionary<User, AdminCenterUser>();

        /// <summary>
        /// Mapping of workflow groups for migration.
        /// </summary>
        private Dictionary<Group, AdminCenterGroup> GroupMap = new Dictionary<Group, AdminCenterGroup>();

        /// <summary>
        /// Mapping of workflow keys for migration.
        /// </summary>
        private Dictionary<Guid, Guid> KeyMap = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Flag indicating there is valid workflow.
        /// </summary>
        private bool _hasValidWorkflow = true;

        #endregion

        #region private member attributes

        private void OnShowMessageRequested(ShowMessageBoxEventArgs args)
        {
            ShowMessageBoxRequested?.Invoke(this, args);
        }

        /// <summary>
        /// Action to set status message.
        /// </summary>
        private Action<string> SetStatusMessage { get; }

        /// <summary>
        /// Action to increment progress bar.
        /// </summary>
        private Action IncrementProgress { get; }

        /// <summary>
        /// Action to exit application.
        /// </summary>
        private Action ExitApplication { get; }

        #endregion

        #region ZalvaTro.Base.IAccessTokenContainer
        /// <summary>
        /// Get the access token from the signed in user.
        /// </summary>
        public string AccessToken => UserInfo?.OidcUserInfo?.AccessToken;

        /// <summary>
        /// Number of migration rows selected for user.
        /// </summary>
        public int MigrationCount => Users.Count(u => u.Migrate) + Groups.Count(g => g.Migrate);
        #endregion

        #region public observable methods
        /// <summary>
        /// Set the connection information for open db.
        /// </summary>
        /// <param name="path"></param>
        public void SetConnection(string path)
        {
            // convert to connection info
            var ci = new ConnectionInfo(path);

            // check if same
            // invalidate data if changed
            if (!ci.Equals(Connection))
            {
                // The data is reset only when the connection actually changes. The other overloads
                // always reset it.
                Connection = ci;
                ResetData();
            }
        }

        /// <summary>
        /// Set the connection information for open db.
        /// </summary>
        /// <param name="ci"></param>
        public void SetConnection(ConnectionInfo ci)
        {
            // save connection info
            Connection = ci;
            ResetData();
        }

        /// <summary>
        /// Set the connection information from ConnectionProperties object.
        /// </summary>
        /// <param name="properties"></param>
        public void SetConnection(DataConnectionProperties properties)
        {
            // convert to connection info
            Connection = new ConnectionInfo(properties.ConnectionString);
            // save the db connection properties.
            DbConnectionProperties = properties;
            ResetData();
        }

        private void ResetData()
        {
            // invalidate account data
            Users.Clear();
            Groups.Clear();
            WorkflowUsers.Clear();
            ExistingCloudUsers.Clear();
            ExistingCloudGroups.Clear();
            UserMap.Clear();
            GroupMap.Clear();
            KeyMap.Clear();
            UserData = null;
            _hasValidWorkflow = true;

            // de-select
            _dataProvider.Close();

            // update ui elements
            RaisePropertyChanged("ConnectionName");
            RaisePropertyChanged("CanAnalyze");
            RaisePropertyChanged("CanSave");

            // An empty or null cloud user name means no one has logged in yet.
            SetStatusMessage(string.IsNullOrEmpty(ZalvatroCloudUserName) ? "Login to cloud database." : "Ready to analyze.");
        }

        public DataConnectionProperties? DbConnectionProperties { get; private set; } = null;
        /// <summary>
        /// Connection name that can be displayed as a caption.
        /// </summary>
        public string ConnectionName => Connection?.ToString();

        /// <summary>
        /// ZALVATRO Cloud company id. Observable property that updates view state.
        /// </summary>
        public string ZalvatroCloudCompanyId
        {
            get => _zalvatroCloudCompanyId;
            set
            {
                // verify changed
                if (value != _zalvatroCloudCompanyId)
                {
                    // update cloud company id
                    _zalvatroCloudCompanyId = value;
                    RaisePropertyChanged("ZalvatroCloudCompanyId");
                    RaisePropertyChanged("CanLoginZalvatroCloud");
                }
            }
        }
        private Guid ZalvatroCloudCompanyGuid
        {
            get
            {
                Guid g = Guid.Empty;
                // An empty or malformed company id gives Guid.Empty, which disables login.
                Guid.TryParse(ZalvatroCloudCompanyId, out g);
                return g;
            }
        }

        /// <summary>
        /// ZALVATRO Cloud User Name, Observable property that updates view state.
        /// </summary>
        public string ZalvatroCloudUserName
        {
            get => _zalvatroCloudUserName;
            set
            {
                // verify changed
                if (value != _zalvatroCloudUserName)
                {
                    // update cloud user name
                    _zalvatroCloudUserName = value;
                    RaisePropertyChanged("ZalvatroCloudUserName");
                    RaisePropertyChanged("CanLoginZalvatroCloud");
                    RaisePropertyChanged("CanAnalyze");
                }
            }
        }

        /// <summary>
        /// Can login indicator.
        /// If company id specified but user not logged in.
        /// </summary>
        public bool CanLoginZalvatroCloud =>
           ZalvatroCloudCompanyGuid != Guid.Empty && string.IsNullOrEmpty(ZalvatroCloudUserName);

        /// <summary>
        /// Load Button indicator.
        /// If connection exists and user has not analyzed.
        /// </summary>
        public bool CanAnalyze =>
            ConnectionName != null &&
            _zalvatroCloudUserName != null &&
            !_isFinalized &&
            !IsAnalyzing &&
            !IsMigrating &&
            !IsFinalizing;

        /// <summary>
        /// Save Button indicator.
        /// </summary>
        public bool CanFinalize =>
            CanMigrate &&
            !_isFinalized &&
            !IsAnalyzing &&
            !IsMigrating &&
            !IsFinalizing;

        /// <summary>
        /// Save Button indicator.
        /// </summary>
        public bool CanSave => _dataProvider?.User != null && _dataProvider?.Company != null;

        /// <summary>
        /// Migrate Button indicator.
        /// </summary>
        public bool CanMigrate => _dataProvider?.Company != null && _hasValidWorkflow &&
            !_isFinalized &&
            !IsAnalyzing &&
            !IsMigrating &&
            !IsFinalizing;

        /// <summary>
        /// Analyze database.
        /// </summary>
        public async Task AnalyzeAsync()
        {
            try
            {
                IsAnalyzing = true;

                // reset any analysis
                ResetData();

                SetStatusMessage("Analyzing database...");

                // open the selected database
                await OpenDatabase();

                // A null Company means OpenDatabase failed or the login was refused, and it has
                // already shown its own message.
                if (_dataProvider.Company == null)
                {
                    SetStatusMessage("Unable to open database.");
                    return;
                }
                // A non-empty cloud company id means the database has already been finalized, so a
                // second migration is refused.
                if (_dataProvider.Settings.ZalvatroCloudCompanyId != Guid.Empty)
                {
                    SetStatusMessage("Database is already a cloud database.");
                    return;
                }

                if (AccessToken == null)
                {
                    SetStatusMessage("Cloud user not logged in.");
                    return;
                }

                var ssoSettings = _ssoSettingsFactory.CreateCloudAuthSettings();
                var acc = CloudClientFactory.CreateAdminCenterClient(ssoSettings.ZalvatroCloudUrl, this, ZalvatroCloudCompanyGuid);
                // Quotas come first, and their failure stops the analysis. Failures fetching the
                // user or group lists are only logged, which leaves those lists empty.
                _cloudQuotas = await GetCloudQuotas(acc);
                if (_cloudQuotas == null)
                {
                    OnShowMessageRequested(new ShowMessageBoxEventArgs("Unable to get cloud user license count.", "Error"));
                    SetStatusMessage("Error retrieving user license count.");
                    return;
                }
                await GetExistingUsers(acc);
                await GetExistingGroups(acc);
                GetUsersToMigrate();
                // Users are validated after the existing cloud users are loaded, because the
                // AlreadyExists flag depends on that list.
                ValidateUsers();
                GetGroupsToMigrate();
                ValidateGroups();
                AnalyzeWorkflow();
                if (!_hasValidWorkflow)
                {
                    SetStatusMessage("Unable to migrate. Database has workflow items in progress.");
                    return;
                }
                RaisePropertyChanged("CanAnalyze"); // changes based on results of analysis
                RaisePropertyChanged("CanSave"); // changes based on results of analysis
                RaisePropertyChanged("CanMigrate"); // changes based on results of analysis
                SetStatusMessage("Analysis complete. Select users and groups to migrate.");
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Unexpected error opening database.", e);
                var message = $"Unexpected error opening database: {e.Message}";
                OnShowMessageRequested(new ShowMessageBoxEventArgs(message, "Unexpected Error"));
                SetStatusMessage?.Invoke("Error analyzing database.");
            }
            finally
            {
                IsAnalyzing = false;
            }
        }

        private void AnalyzeWorkflow()
        {
            if (_dataProvider.Settings.WorkflowEnabled)
            {
                // Any pending workflow item blocks migration for the whole database until analysis
                // runs again.
                if (_dataProvider.FindWorkflowItemsForCriteria(WorkflowTaskSearchCriteria.Admin).Any())
                {
                    _hasValidWorkflow = false;
                    RaisePropertyChanged("CanMigrate"); // changes based on results of analysis
                    SetStatusMessage("Database has workflow in progress. Unable to migrate.");
                    return;
                }

                foreach (WorkflowConfiguration configuration in _dataProvider.Settings.WorkflowSettingsConfig.Configurations)
                {
                    foreach (WorkflowUser user in configuration.WorkflowApprovers)
                    {
                        WorkflowUsers.Add(user);
                    }
                }
            }
        }

        private bool CheckWorkflowMigration()
        {
            bool hasValidWorkflow = true;
            foreach (WorkflowUser user in WorkflowUsers)
            {
                // A single approver with no cloud key makes the whole check fail. An empty
                // approver list always passes.
                if (!KeyMap.Keys.Contains(user.UniqueId))
                {
                    hasValidWorkflow = false;
                    break;
                }
            }
            return hasValidWorkflow;
        }

        private async Task<AdminCenterQuotas> GetCloudQuotas(IAdminCenterClient acc)
        {
            try
            {
                using (var cts = new CancellationTokenSource())
                {
                    // The token source is never cancelled, so these cloud calls can only be ended
                    // by the client itself.
                    return await acc.GetQuotas(cts.Token);
                }
            }
            catch (Exception e)
            {
                // Returning null tells the caller to stop, whether during analysis or in the
                // license check.
                Logging.Logger.Error("Error retrieving existing cloud users: " + e.Message);
                return null;
            }
        }
        private async Task GetExistingUsers(IAdminCenterClient acc)
        {
            try
            {
                using (var cts = new CancellationTokenSource())
                {
                    AdminCenterList<AdminCenterUser> users = await acc.GetUsers(cts.Token);
                    foreach (AdminCenterListElement<AdminCenterUser> cloudUser in users.Items)
                    {
                        ExistingCloudUsers.Add(cloudUser.Item);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error retrieving existing cloud users: " + e.Message);
            }
        }

        /// <summary>
        /// Get all existing cloud groups using acc
        /// </summary>
        /// <param name="acc"></param>
        /// <returns></returns>
        private async Task GetExistingGroups(IAdminCenterClient acc)
        {
            try
            {
                using (var cts = new CancellationTokenSource())
                {
                    AdminCenterList<AdminCenterGroup> groups = await acc.GetGroups(cts.Token);
                    foreach (AdminCenterListElement<AdminCenterGroup> group in groups.Items)
                    {
                        ExistingCloudGroups.Add(group.Item);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Error retrieving existing cloud group: " + e.Message);
            }
        }

        /// <summary>
        /// Login user onto ZALVATRO Cloud Company Id.
        /// </summary>
        /// <returns></returns>
        public async Task LoginZalvatroCloudAsync()
        {
            try
            {
                var userData = await Authentication.SignOnUserZalvatroCloudAsync(this.UserInfo, ZalvatroCloudCompanyGuid, this.Owner, "ZALVATRO Cloud", OidcUserSession, false);
                if (userData != null)
                {
                    if (userData.IsAdministrator)
                    {
                        // A non-null user name enables Analyze, and login is disabled from then
                        // on.
                        ZalvatroCloudUserName = userData?.ToString() ?? string.Empty;
                        SetStatusMessage(Connection == null ? "Select a database to analyze." : "Ready to analyze.");
                    }
                    else if (UserInfo.OidcUserInfo != null && UserInfo.OidcUserInfo.HasIdp)
                    {
                        OnShowMessageRequested(new ShowMessageBoxEventArgs("User is not an administrator. Please relaunch the application and log in as an administrator.", "Error"));
                        // On an identity-provider login, a non-administrator cannot sign in again
                        // here, so the application exits.
                        ExitApplication.Invoke();
                    }
                    else
                    {
                        // The signed-in user info is reset so the next login attempt starts over.
                        UserInfo = Authentication.InitializeLoggedInUser();

                        OnShowMessageRequested(new ShowMessageBoxEventArgs("User is not an administrator. Please login as an administrator.", "Error"));
                    }
                }
                else
                {
                    UserInfo = Authentication.InitializeLoggedInUser();
                    // A null result, such as a cancelled login, replaces the OpenID session so a
                    // later login starts fresh.
                    OidcUserSession = new OidcSession(Owner, _ssoSettingsFactory, new SettingsWriter());
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Unexpected error logging into ZALVATRO Cloud.", e);
                var message = $"Unexpected error logging into ZALVATRO Cloud: {e.Message}";
                OnShowMessageRequested(new ShowMessageBoxEventArgs(message, "Unexpected Error"));
            }
        }

        /// <summary>
        /// Data containing roles and users from file load.
        /// </summary>
        private ResolveUserResult UserData { get; set; }

        /// <summary>
        /// Open the database.
        /// </summary>
        /// <returns></returns>
        private async Task OpenDatabase()
        {
            CompanyInfo compInfo = null;
            DatabaseInfo info = null;

            // check if not already loaded data
            if ((Connection != null) && (UserData == null))
            {
                try
                {
                    // check if connection is valid by getting schema version info 
                    info = _dataProvider.CheckDatabaseSchema(Connection);
                    if (info == null)
                    {
                        OnShowMessageRequested(new ShowMessageBoxEventArgs("Database connection was not valid.",
                            "Invalid Connection"));
                    }
                    else if (info.EmptyRepository)
                    {
                        OnShowMessageRequested(new ShowMessageBoxEventArgs("Cannot migrate empty database.",
                            "Empty Database"));
                    }
                    else if (info.UnsupportedSchema)
                    {
                        OnShowMessageRequested(new ShowMessageBoxEventArgs("Database schema is not valid.",
                            "Invalid Schema"));
                    }
                    else if (info.UnsupportedService)
                    {
                        OnShowMessageRequested(new ShowMessageBoxEventArgs("Hosted database service version is not valid.",
                            "Invalid Service Version"));
                    }
                    else
                    {
                        // read user settings
                        var settings = Properties.Settings.Default;
                        UserData = await Authentication.ResolveAdministratorUserAsync(
                            Owner,
                            _dataProvider,
                            Connection,
                            UserInfo,
                            OidcUserSession,
                            settings.DisableADAutoLogon);
                    }
                }
                catch
                {
                    // unable to access database.
                    OnShowMessageRequested(new ShowMessageBoxEventArgs("Unable to open database. Please check the connection properties.",
                        "Error opening database"));
                }
            }


            // check if UserData was retrieved
            // and database not already opened
            if ((UserData != null) && (info != null) &&
                (_dataProvider.Company == null))
            {
                if (UserData.ResolvedUser != null)
                {
                    // check if multiple companies
                    if (info.MultipleCompaniesStored)
                    {
                        // pick the first company to open
                        compInfo = _dataProvider.ConnectionCompanies(Connection).First();
                    }

                    // open using the first company found
                    _dataProvider.Open(UserData.ResolvedUser, Connection, compInfo);

                }
                else
                {
                    OnShowMessageRequested(new ShowMessageBoxEventArgs("Please login as an administrator.",
                        "Error"));
                    // ResetData closes the provider, so Company stays null and AnalyzeAsync stops
                    // at its "Unable to open database" check.
                    ResetData();
                }
            }
        }

        /// <summary>
        /// Get the list of users from the database for migration.
        /// </summary>
        private void GetUsersToMigrate()
        {
            if (_dataProvider?.Users != null)
            {
                foreach (var user in _dataProvider.Users)
                {
                    var row = new MigrateUserRow(user);
                    Users.Add(row);
                }
            }
        }

        /// <summary>
        /// Get the list of groups from the database for migration.
        /// </summary>
        private void GetGroupsToMigrate()
        {
            // Unlike GetUsersToMigrate, this loop throws if _dataProvider.Groups is null.
            foreach (var group in _dataProvider?.Groups)
            {
                var row = new MigrateGroupRow(group);
                Groups.Add(row);
            }
        }



        #endregion

        #region private properties

        private Form Owner { get; }
        #endregion

        #region: private members

        /// <summary>
        /// Open id session manager for login and logout of OpenId.
        /// </summary>
        public OidcSession OidcUserSession { get; private set; }

        /// <summary>
        /// Encapsulated information about current logged in user.
        /// </summary>
        public CurrentUserInfo UserInfo { get; private set; }

        /// <summary>
        /// Global http client factory object.
        /// </summary>
        public IHttpClientFactory ClientFactory { get; }

        /// <summary>
        /// Creates an Admin Center User POST body.
        /// </summary>
        /// <returns></returns>
        private AdminCenterEditUser CreateAdminCenterEditUser(MigrateUserRow userRow)
        {
            var editUser = new AdminCenterEditUser();
            User user = userRow.User;
            try
            {
                editUser.FirstName = userRow.FirstName;
                editUser.LastName = userRow.LastName;
                editUser.Email = user.EmailAddress;
                editUser.IsAdministrator = user.IsAdministrator;
                // Only administrators are made terms-and-conditions approvers.
                editUser.IsTermsAndConditionsApprover = user.IsAdministrator;
                // Any license text other than "Contributor" or "Viewer" is sent as AUTHOR.
                if (userRow.License == "Contributor")
                {
                    editUser.LicenseType = "CONTRIBUTOR";
                }
                else if (userRow.License == "Viewer")
                {
                    editUser.LicenseType = "VIEWER";
                }
                else
                {
                    // AUTHOR
                    editUser.LicenseType = "AUTHOR";
                }
            }
            catch
            {
                // A failure returns null, and PostUser is then called with that null. The
                // resulting error is caught per user in MigrateUsers.
                editUser = null; // failure
            }
            return editUser;
        }

        /// <summary>
        /// Migrate the selected users and groups.
        /// Save the changes to the database.
        /// </summary>
        public async Task<int> MigrateAsync(CancellationToken cancelToken)
        {
            int migratedCount = 0;
            if (MigrationCount == 0)
            {
                SetStatusMessage("No users or groups were selected to migrate.");
                return migratedCount;
            }
            if (AccessToken == null)
            {
                SetStatusMessage("Cloud user not logged in.");
                return migratedCount;
            }

            // replace update AdminCenterQuotas from prior analysis.
            var ssoSettings = _ssoSettingsFactory.CreateCloudAuthSettings();
            var acc = CloudClientFactory.CreateAdminCenterClient(ssoSettings.ZalvatroCloudUrl, this, ZalvatroCloudCompanyGuid);
            // The quotas are fetched again so that licenses used since analysis are counted. If
            // the fetch fails, _cloudQuotas becomes null and CheckLicensing refuses to continue.
            _cloudQuotas = await GetCloudQuotas(acc);


            var usersToMigrate = Users.Where(u => u.Migrate);

            // check licensing
            if (!CheckLicensing(usersToMigrate))
            {
                return migratedCount;
            }

            try
            {
                IsMigrating = true;
                SetStatusMessage("Migrating..");

                // save any modifications from view
                SaveChanges();

                // migrate group first to get PK values
                migratedCount += await MigrateGroups(acc, cancelToken);
                // then users
                migratedCount += await MigrateUsers(acc, cancelToken);
                RaisePropertyChanged("CanMigrate"); // changes based on results of analysis
                SetStatusMessage("Migration complete.");

                ValidateUsers(); // update UI based on migrated users.
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so the caller can tell it apart from a failure. The
                // finally block still revalidates the rows and clears IsMigrating.
                throw; // pass along the cancellation exception.
            }
            catch (Exception e)
            {
                Logging.Logger.Error("Unexpected error migrating database.", e);
                var message = $"Unexpected error migrating database: {e.Message}";
                OnShowMessageRequested(new ShowMessageBoxEventArgs(message, "Unexpected Error"));
            }
            finally
            {
                ValidateUsers(); // update UI based on migrated users.
                IsMigrating = false;
            }
            return migratedCount;
        }

        /// <summary>
        /// Check if there are enough licenses to migrate.
        /// </summary>
        /// <param name="usersToMigrate"></param>
        /// <returns></returns>
        private bool CheckLicensing(IEnumerable<MigrateUserRow> usersToMigrate)
        {
            bool migrationOk = false;
            // Rows whose License is none of "Author", "Viewer" or "Contributor" are counted
            // against no quota. CreateAdminCenterEditUser still posts them as AUTHOR.
            int authors = usersToMigrate.Count(u => u.License == "Author");
            int viewers = usersToMigrate.Count(u => u.License == "Viewer");
            int contributors = usersToMigrate.Count(u => u.License == "Contributor");

            if (_cloudQuotas == null)
            {
                // bad analysis. quotas should have been retrieved
                OnShowMessageRequested(new ShowMessageBoxEventArgs("Unable to retrieve cloud license count.", "Error"));
                SetStatusMessage("Unable to retrieve cloud license count.");
            }
            else if (_cloudQuotas.Author.Capacity >= 0 && authors > _cloudQuotas.Author.Remaining)
            {
                // too many authors
                OnShowMessageRequested(new ShowMessageBoxEventArgs("There are not enough author licenses available to migrate the selected users.",
                    "Error"));
                SetStatusMessage("Not enough cloud user licenses.");
            }
            else if (_cloudQuotas.Viewer.Capacity >= 0 && viewers > _cloudQuotas.Viewer.Remaining)
            {
                // too many viewers
                OnShowMessageRequested(new ShowMessageBoxEventArgs("There are not enough viewer licenses available to migrate the selected users.",
                    "Error"));
                SetStatusMessage("Not enough cloud user licenses.");
            }
            else if (_cloudQuotas.Contributor.Capacity >= 0 && contributors > _cloudQuotas.Contributor.Remaining)
            {
                // too many contributors
                OnShowMessageRequested(new ShowMessageBoxEventArgs("There are not enough contributor licenses available to migrate the selected users.",
                    "Error"));
                SetStatusMessage("Not enough cloud user licenses.");
            }
            else
            {
                migrationOk = true; // not exceeding license counts.
            }

            return migrationOk;
        }

        /// <summary>
        /// Validate the users in the Users list and mark them as duplicates or existing.
        /// </summary>
        public void ValidateUsers()
        {
            foreach (MigrateUserRow userRow in Users.ToList())
            {
                // check for duplicate emails in import.
                if (!string.IsNullOrWhiteSpace(userRow.EmailAddress) &&
                    Users.Count(u => u.EmailAddress == userRow.EmailAddress) > 1)
                {
                    userRow.IsEmailUnique = false; // duplicate
                    userRow.AlreadyExists = false;
                }
                else
                {
                    // A row flagged as a duplicate earlier is cleared once its email becomes
                    // unique. A blank email keeps whatever uniqueness flag it already had.
                    if (!string.IsNullOrWhiteSpace(userRow.EmailAddress) && !userRow.IsEmailUnique)
                    {
                        userRow.IsEmailUnique = true;
                    }
                    if (userRow.IsEmailUnique)
                    {
                        userRow.AlreadyExists = ExistingCloudUsers.Any(u => u.Email == userRow.EmailAddress);
                    }
                }

            }
        }

        private void ValidateGroups()
        {
            foreach (var groupRow in Groups.ToList())
            {
                // A name found exactly once in the cloud is marked as already existing. More than
                // one match makes the row not Mappable, and no match leaves the row as it is.
                int count = this.ExistingCloudGroups.Count(g => g.Name == groupRow.Name);
                if (count == 1)
                {
                    groupRow.AlreadyExists = true;
                }
                else if (count > 1)
                {
                    // name is non-unique in cloud
                    groupRow.Mappable = false;
                }
            }
        }

        /// <summary>
        /// Update the users in a group for only existing cloud users.
        /// </summary>
        /// <returns></returns>
        private async Task UpdateCloudGroups()
        {
            if (AccessToken == null)
            {
                SetStatusMessage("Cloud user not logged in.");
                return;
            }
            var ssoSettings = _ssoSettingsFactory.CreateCloudAuthSettings();
            var acc = CloudClientFactory.CreateAdminCenterClient(ssoSettings.ZalvatroCloudUrl, this, ZalvatroCloudCompanyGuid);

            foreach (Group group in GroupMap.Keys)
            {
                var cloudGroup = GroupMap[group];
                // The cloud group's existing members are kept and the local members are added to
                // them, so cloud membership is never reduced here.
                var userIds = cloudGroup.UserIds
                    .ToList();

                var group2 = new AdminCenterEditGroup
                {
                    Name = cloudGroup.Name,
                    Description = cloudGroup.Description,
                };

                // add any group members
                foreach (var userId in group.UserIds)
                {
                    // Only members who map to a cloud user are added. Members who already belong
                    // to the cloud group are not added twice.
                    var groupMemberCloud = UserMap.Keys.FirstOrDefault(u => u.UniqueId == userId);
                    if (groupMemberCloud != null)
                    {
                        var cloudUser = UserMap[groupMemberCloud];
                        if (!userIds.Contains(cloudUser.Id))
                        {
                            userIds.Add(cloudUser.Id);
                        }
                    }
                }
                group2.Users = userIds.ToArray();
                using (var cts = new CancellationTokenSource())
                {
                    try
                    {
                        // A failed PUT is reported and the loop moves on to the next group. The
                        // change already made in the cloud is not undone.
                        await acc.PutGroup(cloudGroup.Links.Self.Href, group2, cts.Token);
                    }
                    catch (Exception ex)
                    {
                        var message = $"Error updating group '{cloudGroup?.Name}': {ex.Message}";
                        OnShowMessageRequested(new ShowMessageBoxEventArgs(message, "Unexpected error"));
                        Logging.Logger.Error($"Error updating users for cloud group '{cloudGroup?.Name}'.", ex);
                    }
                }
            }
        }

        private void MapUsersAndGroupsToCloud()
        {
            // empty the maps if they were refreshed.
            KeyMap.Clear();
            UserMap.Clear();
            GroupMap.Clear();

            // create the user map
            var users = _dataProvider.Users.ToList();
            foreach (User user in users)
            {

                // Users are matched to cloud users by email only. A local user with no email
                // matches only a cloud user whose Email equals that value.
                AdminCenterUser cloudUser = this.ExistingCloudUsers.FirstOrDefault(u => u.Email == user.EmailAddress);
                if (cloudUser != null)
                {
                    // also check uniqueness of email in the database
                    int count = _dataProvider.Users.Count(u => u.EmailAddress == cloudUser.Email);
                    if (count == 1)
                    {
                        // KeyMap.Add throws if the same UniqueId appears twice. Each local user
                        // and group is visited once, so that depends on the ids being unique
                        // across users and groups.
                        KeyMap.Add(user.UniqueId, new Guid(cloudUser.Id));
                        UserMap.Add(user, cloudUser);
                    }
                }
            }

            // create the group map
            var groups = _dataProvider.Groups.ToList();
            foreach (Group group in groups)
            {
                AdminCenterGroup cloudGroup = this.ExistingCloudGroups.FirstOrDefault(g => g.Name == group.Name);
                if (cloudGroup != null)
                {
                    // also check uniqueness of name in the cloud - name must be unique
                    int count = this.ExistingCloudGroups.Count(g => g.Name == group.Name);
                    if (count == 1)
                    {
                        // new Guid(string) throws FormatException if the cloud id is not a GUID
                        // string. FinalizeDatabase has no catch, so that exception reaches the
                        // caller.
                        KeyMap.Add(group.UniqueId, new Guid(cloudGroup.Id));
                        GroupMap.Add(group, cloudGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Finalize the database and change any references that were included in the migration.
        /// Save these changes to the database.
        /// </summary>
        /// <returns></returns>
        public async Task FinalizeDatabase()
        {
            IsFinalizing = true;
            SetStatusMessage("Finalizing database..");

            // map the server data to the local data
            MapUsersAndGroupsToCloud();
            // Each approver recorded during analysis must have a cloud key in KeyMap. Otherwise
            // the user is asked, and answering no leaves the database unchanged and ends
            // finalizing.
            if (!CheckWorkflowMigration())
            {
                ShowMessageBoxEventArgs args = new ShowMessageBoxEventArgs("The database workflow " +
                    "contains users that were not migrated. Continuing will cause workflow to break. Would you like to continue?", "Workflow Error", true);
                OnShowMessageRequested(args);
                if (!args.MessageBoxResult)
                {
                    IsFinalizing = false;
                    return;
                }
            }

            // change references to the selected users and groups from migration.
            UpdateDatabasePermissions();
            // Cloud group membership is built from group.UserIds, which must still hold the local
            // user ids. It also runs before the local users and groups are deleted.
            await UpdateCloudGroups();

            // delete the migrated users and groups.
            UpdateDatabaseUsers();
            // The workflow approvers are rewritten after the users are deleted, but they only read
            // KeyMap, which still holds the local-to-cloud pairs.
            UpdateDatabaseWorkflow();
            UpdateDatabaseGroups();
            
            // update settings with ZALVATRO Cloud
            _dataProvider.Settings.ZalvatroCloudCompanyId = ZalvatroCloudCompanyGuid;
            // save the changes
            _dataProvider.Save();
            _dataProvider.Close();
            SetStatusMessage("Changes have been finalized.");
            OnShowMessageRequested(new ShowMessageBoxEventArgs("Changes have been finalized.", "Migration complete"));
            IsFinalizing = false;
            // Setting IsFinalized disables Analyze, Migrate and Finalize for the rest of the
            // session, even after a new connection is set, because ResetData never clears it.
            IsFinalized = true;
        }

        /// <summary>
        /// Migrate the groups to the ZALVATRO Cloud.
        /// Add each group to the ExistingCloudGroups list.
        /// _dataProvider must be loaded before this call.
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="cancelToken"></param>
        /// <returns></returns>
        private async Task<int> MigrateGroups(IAdminCenterClient acc, CancellationToken cancelToken)
        {
            int migratedCount = 0;

            foreach (MigrateGroupRow groupRow in Groups.Where(g => g.Migrate))
            {
                try
                {
                    var group = groupRow.Group;
                    AdminCenterEditGroup editGroup = new AdminCenterEditGroup()
                    {
                        Description = group.Description,
                        Name = group.Name
                    };

                    AdminCenterGroup cloudGroup = await acc.PostGroup(editGroup, cancelToken);
                    if (cloudGroup != null)
                    {
                        ExistingCloudGroups.Add(cloudGroup);
                    }
                    // The count goes up even when PostGroup returns null, so it counts the posts
                    // that did not throw rather than the groups that were created.
                    ++migratedCount;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    OnShowMessageRequested(new ShowMessageBoxEventArgs($"Failed to migrate {groupRow.Group.Name}: {e.Message}", "Unexpected Error"));
                }
            }

            // The rows are rebuilt from the database so that the Migrate selections are cleared.
            // ValidateGroups then marks the newly posted groups as already existing.
            Groups.Clear();
            GetGroupsToMigrate();
            ValidateGroups();
            return migratedCount;
        }
        /// <summary>
        /// Migrate users to cloud.
        /// </summary>
        /// <param name="acc"></param>
        /// <param name="cancelToken">Cancellation token to cancel operations.</param>
        /// <returns></returns>
        private async Task<int> MigrateUsers(IAdminCenterClient acc, CancellationToken cancelToken)
        {
            int migratedCount = 0;
            foreach (MigrateUserRow userRow in Users.Where(u => u.Migrate))
            {
                try
                {
                    AdminCenterEditUser editUser = CreateAdminCenterEditUser(userRow);

                    AdminCenterUser cloudUser = await acc.PostUser(editUser, cancelToken);
                    if (cloudUser != null)
                    {
                        ExistingCloudUsers.Add(cloudUser);
                    }
                    ++migratedCount;
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    OnShowMessageRequested(new ShowMessageBoxEventArgs($"Failed to migrate {userRow.User.EmailAddress}: {e.Message}", "Unexpected Error"));
                }

                // The progress bar advances once per selected user, whether or not the user was
                // migrated successfully. Groups do not advance it.
                IncrementProgress();
            }

            // The user rows are rebuilt from the database, which clears every Migrate selection.
            // ValidateUsers then flags the users that now exist in the cloud.
            Users.Clear();
            GetUsersToMigrate();
            ValidateUsers();
            return migratedCount;
        }

        /// <summary>
        /// Delete users from the database.
        /// </summary>
        private void UpdateDatabaseUsers()
        {
            List<User> users = this._dataProvider.Users.ToList();
            foreach (var user in users)
            {
                _dataProvider.Delete(user);
            }
        }

        /// <summary>
        /// Delete groups from the database.
        /// </summary>
        private void UpdateDatabaseGroups()
        {
            List<Group> groups = this._dataProvider.Groups.ToList();
            foreach (var group in groups)
            {
                _dataProvider.Delete(group);
            }
        }

        /// <summary>
        /// Update references to users and groups from the database.
        /// </summary>
        private void UpdateDatabasePermissions()
        {
            // create a copy of the collection to allow deleting items
            var accList = _dataProvider.AccessControlLists.ToList();

            // iterate through the lists
            foreach (AccessControlList acl in accList)
            {
                List<AccessControlEntry> newEntries = new List<AccessControlEntry>();
                // iterate through the entries
                foreach (AccessControlEntry entry in acl.Entries)
                {
                    if (KeyMap.ContainsKey(entry.SubjectId))
                    {
                        // The entry is cloned before its SubjectId is changed, so the entry still
                        // held by acl.Entries is not altered during the enumeration.
                        AccessControlEntry ace = (AccessControlEntry)entry.Clone();
                        Guid accessId = KeyMap[entry.SubjectId];
                        ace.SubjectId = accessId;
                        newEntries.Add(ace);
                    }
                }
                // The list is rebuilt from only the entries whose subject maps to a cloud key. An
                // ACL with no mapped subjects ends up with an empty entry list.
                acl.Entries = newEntries;
            }
        }

        private void UpdateDatabaseWorkflow()
        {
            if (_dataProvider.Settings.WorkflowEnabled)
            {
                // The workflow settings are edited on a clone and then assigned back as a whole,
                // so the Settings setter sees the change.
                WorkflowSettings settings = (WorkflowSettings)_dataProvider.Settings.WorkflowSettingsConfig.Clone();

                foreach (WorkflowConfiguration configuration in settings.Configurations)
                {
                    foreach (WorkflowUser user in configuration.WorkflowApprovers)
                    {
                        if (KeyMap.ContainsKey(user.UniqueId))
                        {
                            // Approvers without a cloud match keep their local id.
                            // CheckWorkflowMigration already warned about these before finalizing.
                            user.UniqueId = KeyMap[user.UniqueId];
                        }
                    }
                }

                _dataProvider.Settings.WorkflowSettingsConfig = settings;
            }
        }

        public void SaveChanges()
        {
            // update the data provider with the user changes.
            foreach (var userRow in Users)
            {
                // Description is always overwritten with "First Last". With both names empty, it
                // becomes a single space.
                userRow.User.Description = userRow.FirstName + " " + userRow.LastName;
            }

            _dataProvider.Save();
            SetStatusMessage("Users and Groups have been saved.");
        }

        private bool _isAnalyzing;
        public bool IsAnalyzing
        {
            get => _isAnalyzing;
            private set
            {
                if (_isAnalyzing != value)
                {
                    _isAnalyzing = value;
                    RaisePropertyChanged("CanAnalyze"); // changes based on results of migrating
                    RaisePropertyChanged("CanMigrate"); // changes based on results of migrating
                    RaisePropertyChanged("CanFinalize"); // changes based on results of migrating
                }
            }
        }

        private bool _isMigrating;
        public bool IsMigrating
        {
            get => _isMigrating;
            private set
            {
                if (_isMigrating != value)
                {
                    _isMigrating = value;
                    RaisePropertyChanged("CanAnalyze"); // changes based on results of migrating
                    RaisePropertyChanged("CanMigrate"); // changes based on results of migrating
                    RaisePropertyChanged("CanFinalize"); // changes based on results of migrating
                }
            }
        }

        private bool _isFinalizing;
        public bool IsFinalizing
        {
            get => _isFinalizing;
            private set
            {
                if (_isFinalizing != value)
                {
                    _isFinalizing = value;
                    RaisePropertyChanged("CanAnalyze"); // changes based on results of migrating
                    RaisePropertyChanged("CanMigrate"); // changes based on results of migrating
                    RaisePropertyChanged("CanFinalize"); // changes based on results of migrating
                }
            }
        }

        private bool _isFinalized;
        /// <summary>
        /// The setter has no equality check, so every assignment raises the change events.
        /// </summary>
        private bool IsFinalized
        {
            get => _isFinalized;
            set 
            {
                _isFinalized = value;
                RaisePropertyChanged("CanAnalyze");
                RaisePropertyChanged("CanMigrate");
                RaisePropertyChanged("CanFinalize");
            }
        }

        /// <summary>
        /// Notifies PropertyChanged event handler that the property has changed.
        /// </summary>
        /// <param name="propertyName"></param>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
