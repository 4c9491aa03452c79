/*
 * Opens the most recently used connection at startup without asking the user, behind a progress
 * window. ExecuteAsync validates the first recent connection and picks a company, then resolves
 * the current user. It then runs the open on a worker thread while the progress form shows,
 * attaching handlers to DataHelper's progress and locked-database events only for that run.
 * Progress and lock prompts can arrive off the UI thread and are marshalled through Owner.Invoke.
 * An AutoResetEvent, set when the progress form appears, holds lock prompts until the form is on
 * screen. CloseApplication reports that a failed sign-in should close the application, as the
 * settings direct.
 */
using System.Threading;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Subjects;
using ContentManager.UI.Utilities;
using CmCpWebShared = ZALVATRO.CmCpWebShared;

namespace ContentManager.UI.Opening
{
    public class OpenDefaultConnectionController
    {
        /// <summary>
        /// Starts unsignaled; it is set by the progress form's Shown handler and releases one
        /// waiter per signal.
        /// </summary>
        private readonly AutoResetEvent _formShownEvent = new AutoResetEvent(false);

        public OpenDefaultConnectionController(CurrentUserInfo userInfo, OidcSession oidcSession,
            IDataProviderService dataHelper, ZalvatroCloudSubjectContainer cloudSubjectContainer, Form owner)
        {
            DataHelper = dataHelper;
            Owner = owner;
            UserInfo = userInfo;
            OpenIdConnectSession = oidcSession;
            CloudSubjectContainer = cloudSubjectContainer;
            // The session becomes the provider's token source only when none is set, so an
            // existing container is kept.
            if (DataHelper.AccessTokenContainer == null)
            {
                DataHelper.AccessTokenContainer = this.OpenIdConnectSession;
            }
        }

        private IDataProviderService DataHelper { get; }
        private Form Owner { get; }
        private CurrentUserInfo UserInfo { get; }
        private OidcSession OpenIdConnectSession { get; }
        private ZalvatroCloudSubjectContainer CloudSubjectContainer { get; }
        /// <summary>
        /// Created per open attempt in ExecuteCoreAsync before RunOperation starts, because
        /// RunOperation reports progress through it.
        /// </summary>
        private ProgressFormAsync<Result> ProgressForm { get; set; }

        /// <summary>
        /// Never throws; any exception becomes an Error result carrying the exception.
        /// </summary>
        public async Task<ProgressOperationCompletedEventArgs<Result>> ExecuteAsync()
        {
            ProgressOperationCompletedEventArgs<Result> result;

            try
            {
                result = await ExecuteCoreAsync();
            }
            catch (Exception ex)
            {
                result = new ProgressOperationCompletedEventArgs<Result>
                {
                    OperationResult = Result.Error,
                    OperationException = ex
                };
            }
            return result;
        }

        /// <summary>
        /// Failed or canceled validation is passed through as the result, together with its
        /// exception. A secured connection without a resolved user yields Error without any open
        /// attempt.
        /// </summary>
        private async Task<ProgressOperationCompletedEventArgs<Result>> ExecuteCoreAsync()
        {
            var findResult = await FindAndValidateDefaultConnection(ConnectionManager.RecentConnections);
            ProgressOperationCompletedEventArgs<Result> result = null;
            if (findResult.FindResult == Result.Succeeded)
            {
                bool attemptOpen = true;
                // The "<Empty>" text only labels the progress description when no connection is
                // present.
                string connectionName = findResult.DefaultConnection?.ToString() ?? "<Empty>";
                var settings = Properties.Settings.Default;
                ResolveUserResult authentication = await Authentication.ResolveCurrentUserAsync(Owner, DataHelper, findResult.DefaultConnection, UserInfo, OpenIdConnectSession, settings.DisableADAutoLogon);
                if (authentication.IsSecured && authentication.ResolvedUser == null)
                {
                    // cant do anything, did not get login credentials to determine resolved user
                    if (settings.FailedAuthenticationBehavior == Settings.FailedAuthBehavior.Close)
                    {
                        CloseApplication = true;
                    }
                    attemptOpen = false;
                    result = new ProgressOperationCompletedEventArgs<Result> { OperationResult = Result.Error };
                }
                if (attemptOpen)
                {
                    string defaultDesc = $"Opening default connection: {connectionName}.";
                    // Progress<T> captures the synchronization context current at construction and
                    // posts each report to it.
                    var progress = new Progress<DataProviderProgressEventArgs>(ReportProgress);
                    ProgressForm = new ProgressFormAsync<Result>(0, progress)
                    {
                        Text = "Open Connection Progress",
                        OperationDescription = defaultDesc,
                    };
                    try
                    {
                        // The open starts before the handlers below are attached;
                        // RunOperationAsync then awaits it while showing the form.
                        Task<Result> operation = RunOperation(authentication.ResolvedUser, findResult.DefaultConnection, findResult.DefaultCompInfo);
                        ProgressForm.Shown += OpenDefaultConnectionProgressForm_Shown;
                        DataHelper.DatabaseLocked += DataHelper_DatabaseLocked;
                        DataHelper.ProgressMade += DataHelper_ProgressMade;
                        result = await ProgressForm.RunOperationAsync(DataHelper, operation, Owner);
                    }
                    finally
                    {
                        // The handlers are detached whatever the outcome, so DataHelper keeps no
                        // reference to them after the run.
                        ProgressForm.Shown -= OpenDefaultConnectionProgressForm_Shown;
                        DataHelper.DatabaseLocked -= DataHelper_DatabaseLocked;
                        DataHelper.ProgressMade -= DataHelper_ProgressMade;
                    }
                }
            }
            else
            {
                result = new ProgressOperationCompletedEventArgs<Result>()
                {
                    OperationResult = findResult.FindResult,
                    OperationException = findResult.FindConnectionException,
                };
            }
            return result;
        }

        /// <summary>
        /// Provider progress may be raised on the worker thread running Open. Invoke runs the
        /// handler on Owner's thread and blocks the raising thread until it finishes.
        /// </summary>
        private void DataHelper_ProgressMade(object sender, DataProviderProgressEventArgs e)
        {
            if (Owner.InvokeRequired)
            {
                Owner.Invoke((Action<DataProviderProgressEventArgs>)HandleProgressMade, e);
            }
            else
            {
                HandleProgressMade(e);
            }
        }

        private void HandleProgressMade(DataProviderProgressEventArgs e)
        {
            // The total is fixed from the first event, with one phase added for the cloud user
            // load in RunOperation. Example: a first event reporting 4 phases makes TotalPhases 5,
            // and every later event is rescaled to 5.
            if (TotalPhases == null)
            {
                TotalPhases = e.TotalPhases + 1;
            }
            var e1 = new DataProviderProgressEventArgs(e.PhaseName, e.PhaseNumber, TotalPhases.Value);
            this.ReportProgress(e1);
        }

        private void ReportProgress(DataProviderProgressEventArgs e)
        {
            ProgressForm.ReportProgress(e);
        }

        /// <summary>
        /// Null until the first provider progress event, and never reset, so a second ExecuteAsync
        /// on the same instance keeps the first total.
        /// </summary>
        private int? TotalPhases { get; set; }

        public bool CloseApplication { get; private set; }

        /// <summary>
        /// Returns Canceled for a DatabaseLockedException and Error for any other error. Succeeded
        /// needs a non-null Company after Open.
        /// </summary>
        private async Task<Result> RunOperation(User user, CmCpWebShared.ConnectionInfo ci, CompanyInfo compInfo)
        {
            Result opResult;
            try
            {
                await Task.Run(() => DataHelper.Open(user, ci, compInfo));
                opResult = DataHelper.Company != null ? Result.Succeeded : Result.Error;

                // With 4 provider phases the total is 5, so this reports phase 4 of 5 and the
                // final report is 5 of 5. With no provider events it falls back to 1, giving 0 of
                // 1 and then 1 of 1.
                int totalPhases = TotalPhases ?? 1;
                this.ReportProgress(new DataProviderProgressEventArgs("Loading ZALVATRO Cloud Users and Groups", totalPhases - 1, totalPhases));

                await this.CloudSubjectContainer.RefreshZalvatroCloudUserDataAsync(DataHelper);

                // Need to make event operation finish
                this.ReportProgress(new DataProviderProgressEventArgs("", totalPhases, totalPhases));

                UiUtil.ApplyUserCredentials(this.DataHelper);
            }
            catch (DatabaseLockedException ex)
            {
                Logging.Logger.Debug("Default connection is locked.", ex);
                // A locked database is treated as Canceled rather than Error and is logged only at
                // debug level.
                opResult = Result.Canceled;
            }
            catch (Exception ex)
            {
                Logging.Logger.Warn("Unexpected exception while trying to open default connection.", ex);
                opResult = Result.Error;
            }
            return opResult;
        }

        /// <summary>
        /// Blocks the raising thread for up to 5 seconds for the Shown signal, then proceeds either
        /// way. The event resets after releasing one wait, so a later lock event in the same run
        /// waits the full timeout unless Shown fires again.
        /// </summary>
        private void DataHelper_DatabaseLocked(object sender, DatabaseLockedEventArgs e)
        {
            // wait for progress form to be shown before attempting to display
            // prompt dialog as message box; opening a locked database causes “Call from invalid context” error
            _formShownEvent.WaitOne(5000);

            if (Owner.InvokeRequired)
            {
                Owner.Invoke((Action<DatabaseLockedEventArgs>)ShowLockedForm, e);
            }
            else
            {
                ShowLockedForm(e);
            }

        }

        /// <summary>
        /// Choosing Ignore sets Override on the event args for the raiser to read; any other choice
        /// leaves it unchanged.
        /// </summary>
        private void ShowLockedForm(DatabaseLockedEventArgs e)
        {
            using (var form = new LockedForm(e.LockInfo))
            {
                if (form.ShowDialog(Owner) == DialogResult.Ignore)
                {
                    e.Override = true;
                }
            }
        }

        private void OpenDefaultConnectionProgressForm_Shown(object sender, EventArgs e)
        {
            // signal shown
            _formShownEvent.Set();
        }

        /// <summary>
        /// Holds the validation status, the chosen connection and company (either may be null), and
        /// any caught exception.
        /// </summary>
        private class FindConnectionResult
        {
            public FindConnectionResult(Result result, CmCpWebShared.ConnectionInfo ci, CompanyInfo compInfo, Exception exception)
            {
                this.FindResult = result;
                DefaultConnection = ci;
                DefaultCompInfo = compInfo;
                FindConnectionException = exception;
            }
            public Result FindResult { get; }
            public CmCpWebShared.ConnectionInfo DefaultConnection { get; }
            public CompanyInfo DefaultCompInfo { get; }
            public Exception FindConnectionException { get; }
        }

        /// <summary>
        /// Only the first recent connection is considered. Canceled means nothing to open or unusable;
        /// Error carries the exception or an unresolved company choice.
        /// </summary>
        private async Task<FindConnectionResult> FindAndValidateDefaultConnection(IEnumerable<CmCpWebShared.ConnectionInfo> connections)
        {
            CmCpWebShared.ConnectionInfo mostRecentConnection = null;
            CompanyInfo mostRecentCompany = null;
            Result findResult = Result.Succeeded;
            Exception findConnectionException = null;
            if (connections != null && connections.Any())
            {
                try
                {
                    mostRecentConnection = connections.First();
                    // The company comes from the connection's first recent company id; an empty id
                    // list leaves it null for the multi-company check below.
                    mostRecentCompany = mostRecentConnection.RecentCompanyIds.Count > 0 ? new CompanyInfo(mostRecentConnection.RecentCompanyIds[0]) : null;
                    CmCpWebShared.DatabaseInfo dbInfo = null;
                    try
                    {
                        dbInfo = this.DataHelper.CheckDatabaseSchema(mostRecentConnection);
                    }
                    catch (Exception ex1)
                    {
                        // Only an SSO-required failure with no token yet triggers an interactive
                        // cloud sign-on and a single schema retry; other failures go straight to
                        // the rethrow.
                        if (CmCpWebShared.Security.IsSsoRequired(ex1) && OpenIdConnectSession.AccessToken == null)
                        {
                            await  Authentication.SignOnUserZalvatroCloudAsync(UserInfo, Owner, mostRecentConnection.ToString(),  OpenIdConnectSession);
                            if (OpenIdConnectSession.AccessToken != null)
                            {
                                dbInfo = this.DataHelper.CheckDatabaseSchema(mostRecentConnection);
                            }
                        }
                        if (dbInfo == null)
                        {
                            // Rethrows the original exception if no schema info was gained; the
                            // outer catch turns it into Error.
                            throw;
                        }
                    }

                    // The checks are exclusive: only the first matching problem is logged, and it
                    // sets Canceled.
                    if (dbInfo.UnsupportedSchema)
                    {
                        Logging.Logger.WarnFormat("Default connection has an unsupported schema {0}.", dbInfo.DatabaseVersion);
                        findResult = Result.Canceled;
                    }
                    else if (dbInfo.UnsupportedService)
                    {
                        Logging.Logger.WarnFormat("Default connection has an unsupported service {0}.", dbInfo.ServiceVersion);
                        findResult = Result.Canceled;
                    }
                    else if (dbInfo.EmptyRepository)
                    {
                        Logging.Logger.Warn("Default connection has an empty database.");
                        findResult = Result.Canceled;
                    }
                    // A company choice is checked only for a database flagged as storing multiple
                    // companies; otherwise the recent company, possibly null, is passed on.
                    if (findResult == Result.Succeeded && dbInfo.MultipleCompaniesStored)
                    {
                        var companies = this.DataHelper.ConnectionCompanies(mostRecentConnection);
                        // Example: with recent id 7 and companies {3, 5}, the choice is dropped,
                        // and with two companies left it ends as Error with no exception. With
                        // only {5}, it selects 5 and appends 5 to the connection's recent ids.
                        if (mostRecentCompany != null &&
                            companies.FirstOrDefault(s => s.Id == mostRecentCompany.Id) == null)
                        {
                            // Clear the mostRecentCompany if it is not in the companies list
                            mostRecentCompany = null;
                        }
                        if (mostRecentCompany == null && companies.Count == 1)
                        {
                            // set the most recent company to the only one available
                            mostRecentCompany = companies.First();
                            // add the company to the mru
                            mostRecentConnection.RecentCompanyIds.Add(mostRecentCompany.Id);
                        }
                        // there is no most recent company and multiple companies at the connection.
                        if (mostRecentCompany == null)
                        {
                            findResult = Result.Error;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including the rethrown schema error, becomes Error carrying the
                    // exception; the connection and company found so far are still returned.
                    findResult = Result.Error;
                    findConnectionException = ex;
                }
            }
            else
            {
                // An absent or empty recent list counts as Canceled, with a null connection in the
                // result.
                Logging.Logger.Info("No default connection to open.");
                findResult = Result.Canceled;
            }
            return new FindConnectionResult(findResult, mostRecentConnection, mostRecentCompany, findConnectionException);
        }
    }
}
