/*
 * Drives a two-page setup wizard: a database connection page, then a project page for a newly
 * created company. Execute builds the connection page and shows the wizard modally. Next on the
 * connection page, or the connection control's OpenConnection event, runs one shared async path.
 * That path checks the repository, authenticates an administrator, confirms replacing existing
 * data, creates the company and moves to the project page. Provider is set by Execute and is used
 * by the later steps, so they rely on Execute having run first. On OK, the page still showing is
 * written back and autosave starts.
 */
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Saving;
using ContentManager.UI.Subjects;
using ContentManager.Util;

using ZalvaTro.Download.Context;
using ZalvaTro.Base;
using ZALVATRO.UtilWebApiClient;

using System.Net;
using ContentManager.UI.Properties;
using CmCpWebShared = ZALVATRO.CmCpWebShared;

namespace ContentManager.UI.Opening
{
    public class NewInstallWizard
    {
        /// <summary>
        /// Built once per wizard instance and reused; NextClicked compares against this reference
        /// to recognise the connection page.
        /// </summary>
        private WizardPage _connectionPage;
        /// <summary>
        /// Replaced when a different company object is shown, so its Data refers to the company the
        /// page currently edits.
        /// </summary>
        private WizardPage _companyPage;

        private IDataProviderService Provider { get; set; }

        public ImageList TreeImages { get; init; }
        public CurrentUserInfo UserInfo { get; init; }
        public OidcSession OpenIdConnectSession { get; init; }
        
        public IHttpClientFactory ClientFactory { get; init; }

        /// <summary>
        /// Returns the wizard's dialog result. Only OK writes the last page and starts autosave;
        /// any other result skips both.
        /// </summary>
        public DialogResult Execute(IDataProviderService dps)
        {
            this.Provider = dps;

            DialogResult result;
            using (var wizard = new WizardForm())
            {
                wizard.ShowInTaskbar = true;
                wizard.Text = "Content Experience Builder Setup Wizard";
                wizard.NextClicked += NewInstallWizardForm_NextClicked;

                // A missing connection is replaced with the default before the page is built,
                // because the page is built from dps.ConnectionInfo.
                if (dps.ConnectionInfo == null)
                {
                    dps.ResetToDefaultConnection();
                }

                ShowConnectionPage(dps.ConnectionInfo, wizard);

                result = wizard.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // Finish is forced off on the connection page, so OK normally ends on the
                    // project page, whose edits are written into the company before autosave
                    // begins.
                    CommitPage(wizard.CurrentPage);
                    Autosave.Start(dps, Properties.Settings.Default.AutosaveInterval);
                }
            }
            return result;
        }

        /// <summary>
        /// async void as an event handler, so the wizard does not wait for it; the page change
        /// happens when the awaited connection path finishes.
        /// </summary>
        private async void NewInstallWizardForm_NextClicked(object sender, EventArgs e)
        {
            WizardForm wizard = (WizardForm)sender;

            // The visible page's edits are written into its Data before the page is left or
            // processed.
            CommitPage(wizard.CurrentPage);

            if (wizard.CurrentPage == _connectionPage)
            {
                await ConnectionPageNextAsync(wizard);
            }
            else if (wizard.HaveNextStored)
            {
                // Otherwise, when the wizard reports a stored next page, it advances and refreshes
                // that page's control from its Data through the provider.
                wizard.Forth();
                if (wizard.CurrentPage.ContentControl != null && wizard.CurrentPage.Data != null)
                {
                    wizard.CurrentPage.ContentControl.Read(wizard.CurrentPage.Data, Provider);
                }
            }
        }

        /// <summary>
        /// Shared by Next and the control's OpenConnection event. Failures inside the try become
        /// message boxes rather than exceptions, and the finally block restores the cursor on every
        /// exit from the try.
        /// </summary>
        private async Task ConnectionPageNextAsync(WizardForm wizard)
        {
            Cursor prevCursor = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            ConnectionPropertiesControl cpc = (ConnectionPropertiesControl)_connectionPage.ContentControl;
            CmCpWebShared.ConnectionInfo connInfo = cpc.ConnectionInfo;
            IDataProviderService dataHelper = this.Provider;
            try
            {
                // An empty repository, or no schema info at all, ends the step here without
                // further action, leaving the user on the connection page.
                bool isEmptyRepository = IsEmptyRepository(cpc, connInfo, dataHelper);
                if (!isEmptyRepository)
                {
                    ResolveUserResult authentication = await Authentication.ResolveAdministratorUserAsync(wizard, dataHelper, connInfo, UserInfo, OpenIdConnectSession, Properties.Settings.Default.DisableADAutoLogon);
                    // Proceeds when the connection is unsecured or an administrator was resolved;
                    // a secured connection with no resolved user falls to the permission message.
                    if (!authentication.IsSecured || authentication.ResolvedUser != null)
                    {
                        // The wait cursor is restored before any message box can appear.
                        Cursor.Current = prevCursor;
                        bool replacesData = DataProvider.NewCompanyReplacesData(connInfo, OpenIdConnectSession, ClientFactory);
                        if (replacesData && connInfo.IsAppDataStorage)
                        {
                            // re-add connection incase signon has set session Ids
                            ConnectionManager.AddConnection(connInfo);
                        }
                        // Short-circuit order matters: the warning appears only when data would be
                        // replaced, and Cancel is its default button. NewCompany runs only when
                        // nothing is replaced or the user chose OK, and a false from it leaves the
                        // wizard on this page.
                        if ((!replacesData || MessageBox.Show("The selected database contains data. If you continue, it will be replaced. If you cancel, you can open the database from the Open Dialog.", "Replace Existing Data", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.OK) &&
                            dataHelper.NewCompany(authentication.ResolvedUser, connInfo))
                        {
                            Company company = dataHelper.Company;
                            // The new company gets one Location child level before its page is
                            // built.
                            company.AddChildLevel(new Location());
                            ShowCompanyPage(company, wizard);
                        }
                    }
                    else
                    {
                        // User does not have permission to create this configuration
                        MessageBox.Show($"Insufficient permission to add new configuration to {connInfo}", "Access Denied", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            catch(AggregateException exx)
            {
                // Flatten folds nested AggregateExceptions, so InnerException is the first
                // underlying cause. Only a 403 from a hosted connection is reported as the SSO
                // case.
                AggregateException ex = exx.Flatten();
                BasicHttpResponseException bex = ex.InnerException as BasicHttpResponseException;
                if (bex != null && IsSsoConnection(connInfo, bex))
                {
                    // A hosted data-source configured for sso that has no linked Cloud company
                    MessageBox.Show("The hosted connection is configured for Cloud authentication (SSO) and the database does not specify a Cloud company." + Environment.NewLine +
                        "Please disable Cloud authentication (SSO) for the connection or specify a Cloud company in the database and try again.",
                        "Connection Configured for Cloud Authentication",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    HandleConnectionPageNextException(connInfo, ex.InnerException);
                }
            }
            catch (Exception ex)
            {
                HandleConnectionPageNextException(connInfo, ex);
            }
            finally
            {
                Cursor.Current = prevCursor;
            }
        }

        /// <summary>
        /// True only for Hosted storage answering 403 Forbidden; any other status or storage type
        /// gets the generic connection-failed message.
        /// </summary>
        static private bool IsSsoConnection(CmCpWebShared.ConnectionInfo connInfo, BasicHttpResponseException bex)
        {
            bool result = false;
            if (connInfo.StorageType == CmCpWebShared.StorageType.Hosted &&
                bex.StatusCode == HttpStatusCode.Forbidden)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Logs the full exception at warning level but shows the user only the connection's text,
        /// not the error details.
        /// </summary>
        static private void HandleConnectionPageNextException(CmCpWebShared.ConnectionInfo connInfo, Exception ex)
        {
            Logging.Logger.Warn($"An exception occurred while trying to connect to {connInfo}", ex);
            MessageBox.Show($"A problem occurred while trying to connect to{Environment.NewLine}\"{connInfo}\".", "Connection Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        /// <summary>
        /// Builds the connection page on the first call only; later calls show the cached page with
        /// the same control and its current values.
        /// </summary>
        private void ShowConnectionPage(CmCpWebShared.ConnectionInfo conn, WizardForm form)
        {
            if (_connectionPage == null)
            {
                var context = new BasicContext(null, Provider);
                ConnectionPropertiesControl cpc = (ConnectionPropertiesControl)EntityPropertiesControlFactory.New(conn, context, this.ClientFactory);

                cpc.Read(conn, Provider);
                cpc.TreeImages = TreeImages;
                cpc.ProviderService = Provider;
                cpc.UserInfo = UserInfo;
                cpc.OpenIdConnectSession = OpenIdConnectSession;
                // OpenConnection from the control takes the same path as pressing Next.
                cpc.OpenConnection += Cpc_OpenConnection;

                _connectionPage = new WizardPage
                {
                    BottomDescription = "Properties marked with an asterisk (*) are required.",
                    Caption = "Set up your database.",
                    ContentControl = cpc,
                    Data = conn,
                    Height = cpc.Height,
                    TopDescription = "Database Connection",
                };
                // Finish is reported as disabled whenever the wizard asks this page for its state.
                _connectionPage.CalculateFinishButtonState += (_, e) => e.Value = false;
            }
            form.CurrentPage = _connectionPage;
        }

        /// <summary>
        /// Handler for the control's OpenConnection; the control must sit inside a WizardForm for
        /// the ParentForm cast to succeed. Unlike NextClicked, it does not write the page first;
        /// the shared path reads cpc.ConnectionInfo straight from the control.
        /// </summary>
        private async void Cpc_OpenConnection(object sender, ConnectionPickerEventArgs e)
        {
            // get the wizard
            ConnectionPropertiesControl cpc = (ConnectionPropertiesControl)sender;
            WizardForm wizard = (WizardForm)cpc.ParentForm;

            await ConnectionPageNextAsync(wizard);
        }

        /// <summary>
        /// Reuse is decided by reference comparison on Data: the same company object keeps the
        /// existing page and its edits. Next is reported as disabled on this page.
        /// </summary>
        private void ShowCompanyPage(ILevel company, WizardForm form )
        {
            // A different company (Back, then Next again) gets a new page that reuses the control.
            if (_companyPage == null || _companyPage.Data != company)
            {
                var control = _companyPage?.ContentControl as SimpleCompanyPropertiesControl ?? new SimpleCompanyPropertiesControl();
                // The context is rebuilt from the new company before Read, because a reused
                // control may still hold an earlier company's context.
                control.Context = ZalvaTro.Download.Context.PlayerContext.FromEntity(company, Provider);
                control.Read(company, Provider);

                _companyPage = new WizardPage
                {
                    BottomDescription = "Properties marked with an asterisk (*) are required.",
                    Caption = "Set up your project.",
                    ContentControl = control,
                    Data = company,
                    Height = control.Height,
                    TopDescription = $"Please provide the basic information for your project.{Environment.NewLine}This information is for your records only.",
                };
                _companyPage.CalculateNextButtonState += (_, e) => e.Value = false;
            }
            form.CurrentPage = _companyPage;
        }

        /// <summary>
        /// Copies the page control's values into page.Data; page and its ContentControl must be
        /// non-null.
        /// </summary>
        private static void CommitPage(WizardPage page)
        {
            page.ContentControl.Write(page.Data);
        }

        /// <summary>
        /// Returns true when there is no schema info, or when the repository is empty and
        /// HandleMissingRepository returns false. True tells the caller to stop.
        /// </summary>
        static private bool IsEmptyRepository(ConnectionPropertiesControl cpc,
            CmCpWebShared.ConnectionInfo connInfo, IDataProviderHelper dataHelper)
        {
            bool result = true;
            // Schema info already held by the control is preferred; the database is queried only
            // when the control has none.
            CmCpWebShared.DatabaseInfo dbInfo = cpc.DatabaseInformation ?? dataHelper.CheckDatabaseSchema(connInfo);
            if (dbInfo != null)
            {
                result = dbInfo.EmptyRepository;
                // When HandleMissingRepository returns true, the repository is treated as present
                // and dbInfo's flag is cleared to match.
                if (result && DialogHelper.HandleMissingRepository(connInfo, dataHelper))
                {
                    dbInfo.EmptyRepository = false;
                    result = false;
                }
            }
            return result;
        }
    }
}
