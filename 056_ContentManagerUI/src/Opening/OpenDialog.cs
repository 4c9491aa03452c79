/*
 * Shows a connection picker that either opens a chosen connection and company into the shared data
 * provider or, in save mode, saves the provider's current data to another connection. The
 * long-running provider calls run on worker threads. Provider events (progress, conflicts,
 * database locks) are marshalled back to the UI thread, where progress is shown through one
 * IProgress instance. Event handlers on the provider are attached only for the span of an
 * operation and detached in finally blocks or on closing. The busy flag stops the form from
 * closing mid-operation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

using static Logging;

using ZALVATRO.UtilWebApiClient;

using ContentManager.UI.Controls;
using ContentManager.UI.Saving;
using ContentManager.DataModel;
using ContentManager.Services;

using ZALVATRO.CmCpWebShared;
using ContentManager.UI.Subjects;

namespace ContentManager.UI.Opening
{
    public class OpenDialog : Form
    {
        /// <summary>
        /// Created on the UI thread in the constructor, so Report calls from any thread run
        /// ReportProgress on the UI thread.
        /// </summary>
        private readonly IProgress<DataProviderProgressEventArgs> _progress;
        private readonly CurrentUserInfo _userInfo;
        private readonly OidcSession _oidcSession;
        /// <summary>
        /// True between DisableControls and EnableControls; OpenDialog_FormClosing refuses to close
        /// while it is set.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Count of companies queued for deletion after a save, added to the progress bar's step
        /// count so the deletions fit after the save phases; reset to zero when deletion starts and
        /// when the save finishes.
        /// </summary>
        private int _companiesToDelete;

        private IContainer components;
        private ConnectionPickerControl connectionPickerControl;
        private Button btnExecute;
        private ProgressBar progressBar;
        private Label progressLabel;

        private bool SaveMode { get; }

        private IDataProviderService Provider { get; }
        private ZalvatroCloudSubjectContainer CloudSubjectContainer { get; }

        /// <summary>
        /// Taken from the first progress event and kept, so later events with a different total
        /// cannot rescale the bar.
        /// </summary>
        private int? TotalPhases { get; set; }

        private OpenDialog()
        {
            InitializeComponent();
            progressLabel.Text = string.Empty;
            // Runs before the public constructor sets SaveMode, so the open rule applies here; the
            // button state is recomputed on the next SelectionChanged.
            CheckCanExecute();
            _progress = new Progress<DataProviderProgressEventArgs>(ReportProgress);
        }

        public OpenDialog(
            ImageList treeImages,
            IDataProviderService dps,
            bool saveMode,
            CurrentUserInfo userInfo,
            OidcSession oidcSession,
            ZalvatroCloudSubjectContainer cloudSubjectContainer,
            IHttpClientFactory httpClientFactory)
            : this()
        {
            _userInfo = userInfo;
            _oidcSession = oidcSession;

            Provider = dps;
            CloudSubjectContainer = cloudSubjectContainer;

            // Gives the provider the OIDC session as its token source only when none has been set,
            // so an existing container is kept.
            if (Provider.AccessTokenContainer is null)
                Provider.AccessTokenContainer = oidcSession;

            dps.ProgressMade += DataProvider_ProgressMade;
            KeyDown += Form_KeyDown;
            connectionPickerControl.ImageList = treeImages;
            connectionPickerControl.Provider = dps;
            connectionPickerControl.UserInfo = userInfo;
            connectionPickerControl.OpenIdConnectSession = oidcSession;
            // A null factory throws here, after the earlier fields and picker properties have
            // already been assigned.
            connectionPickerControl.ClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
            connectionPickerControl.SelectionChanged += ConnectionPickerControl_SelectionChanged;

            SaveMode = saveMode;

            // Save mode relabels the dialog and routes the picker's open gesture (such as a
            // double-click) to saving instead of opening.
            if (saveMode)
            {
                btnExecute.Text = "Save";
                Text = "Save As";
                connectionPickerControl.OpenConnection += ConnectionPicker_SaveConnection;
            }
            else
            {
                connectionPickerControl.OpenConnection += ConnectionPicker_OpenConnection;
            }

            connectionPickerControl.Focus();
        }

        private void DataProvider_ProgressMade(object sender, DataProviderProgressEventArgs e)
        {
            // Progress may be raised on the worker thread running Open or SaveTo; Invoke moves
            // handling to the UI thread before the controls are touched.
            if (InvokeRequired)
            {
                Invoke(new Action<DataProviderProgressEventArgs>(HandleProgressMade), e);
                return;
            }

            HandleProgressMade(e);
        }

        private void HandleProgressMade(DataProviderProgressEventArgs e)
        {
            if (!TotalPhases.HasValue)
            {
                TotalPhases = e.TotalPhases;
            }

            // Rebuilds the event with the stored total; for example, if the first event said 6
            // phases and a later one says 8, the later one is reported as phase N of 6.
            var progressArgs = new DataProviderProgressEventArgs(e.PhaseName, e.PhaseNumber, TotalPhases.Value);
            _progress.Report(progressArgs);
        }

        private async void ConnectionPicker_SaveConnection(object sender, ConnectionPickerEventArgs e)
        {
            await SaveToAsync(e.ConnectionInfo, e.AvailableCompany);
        }

        /// <summary>
        /// Returns without doing anything when the target equals the provider's current connection,
        /// or when IsEmptyRepository reports an empty repository that was not set up.
        /// </summary>
        private async Task SaveToAsync(ConnectionInfo connectionInfo, CompanyInfo companyInfo)
        {
            IDataProviderService dataProvider = Provider;

            if (connectionInfo.Equals(dataProvider.ConnectionInfo))
                return;

            bool accessSecured = false;

            try
            {
                var databaseInfo = connectionPickerControl.DatabaseInfoForConnection(connectionInfo);

                if (!IsEmptyRepository(databaseInfo, connectionInfo, dataProvider))
                {
                    var user = dataProvider.User;
                    // Resolves an administrator rather than the current user, because saving
                    // writes to the target database.
                    ResolveUserResult result = await Authentication.ResolveAdministratorUserAsync(this, dataProvider, connectionInfo, _userInfo, _oidcSession, Properties.Settings.Default.DisableADAutoLogon);
                    accessSecured = result.IsSecured;
                    user = result.ResolvedUser;

                    // Proceeds when the target is unsecured, or when it is secured and a user was
                    // resolved; a secured target with no user shows the access-denied message.
                    if (!accessSecured || user != null)
                    {
                        bool multipleCompanies = databaseInfo.MultipleCompaniesStored;
                        // EmptyRepository may have just been cleared by IsEmptyRepository, in
                        // which case the companies are fetched here.
                        var companies = databaseInfo.EmptyRepository ? null : dataProvider.ConnectionCompanies(connectionInfo);
                        var companiesToDelete = new List<Guid>();

                        // For a cloud target the user must accept deleting every existing company;
                        // their ids are deleted only after a successful save.
                        if (result.IsZalvatroCloudDatabase)
                        {
                            if (!CheckZalvatroCloudTarget(companies))
                                return;

                            companiesToDelete.AddRange(companies.Select(x => x.Id));
                        }

                        // A conflict exists when a single-company database already holds any
                        // company, or when any database already holds the company being saved.
                        // Example: a multi-company target with companies A and B and a source
                        // company C gives no conflict; a source company A gives a conflict.
                        bool conflict =
                            (companies != null)
                            && (
                                (!multipleCompanies && companies.Count > 0)
                                || companies.Contains(new CompanyInfo(dataProvider.Company))
                            );

                        bool checkComplete = !conflict;
                        var independent = false;

                        if (conflict)
                        {
                            var messageBox = new MessageBoxEx();

                            if (multipleCompanies)
                            {
                                messageBox.Text = "The selected folder contains the project being saved.\n\nTo replace the project, select Cancel Save, the\nproject in the selected folder and attempt the save again.";
                                messageBox.Caption = "Project Exists in Target Database";
                                messageBox.Icon = MessageBoxExIcon.Warning;
                                messageBox.AddButton("Save As Independent Copy", DialogResult.OK);
                                messageBox.AddCancelButton("Cancel Save");
                            }
                            else
                            {
                                messageBox.Text = "The selected folder contains data.\n\nIf you continue, it will be replaced.";
                                messageBox.Caption = "Replace Existing Data";
                                messageBox.Icon = MessageBoxExIcon.Warning;
                                messageBox.AddButton("Replace Data", DialogResult.OK);
                                messageBox.AddCancelButton("Cancel Save");
                            }

                            // companyInfo is replaced by the current company whichever button is
                            // pressed; only "Save As Independent Copy" in a multi-company target
                            // clears it and sets independent.
                            var result1 = messageBox.Show(this);
                            var company = dataProvider.Company;
                            companyInfo = new CompanyInfo(company);

                            if (multipleCompanies)
                            {
                                if (DialogResult.OK.Equals(result1))
                                {
                                    independent = true;
                                    companyInfo = null;
                                }
                            }

                            // Any answer except Cancel continues, so "Replace Data" saves over the
                            // existing data with the current company.
                            checkComplete = !DialogResult.Cancel.Equals(result1);
                        }

                        if (checkComplete)
                        {
                            await SaveToAsync(user, connectionInfo, companyInfo, independent, companiesToDelete);
                        }
                    }
                    else
                    {
                        MessageBox.Show(
                            "Insufficient permission to import configuration to " + connectionInfo,
                            "Access Denied",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("An exception occurred while saving.", ex);
                MessageBox.Show(
                    "A problem occurred while trying to save to" + Environment.NewLine +
                    "\"" + connectionInfo + "\"." + Environment.NewLine +
                    "Perhaps the connection is unavailable at the moment.",
                    "Save Failed",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Returns true without asking when the target has no companies; otherwise true only if the
        /// user confirms with OK.
        /// </summary>
        private bool CheckZalvatroCloudTarget(IEnumerable<CompanyInfo> existingConfigs)
        {
            var ok = true;

            if (existingConfigs.Any())
            {
                const string companyMessage = "The selected Harmony database has one or more companies.\n\nIf you continue, those companies will be deleted.";

                const string companyCaption = "Companies Exist in Target Database";

                ok = MessageBox.Show(this, companyMessage, companyCaption, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK;
            }

            return ok;
        }

        /// <summary>
        /// Raised during SaveTo; Invoke blocks the raising thread until the user has answered, so
        /// e.Cancel is set before the handler returns to it.
        /// </summary>
        private void Provider_ConflictsDetected(object sender, ConflictsDetectedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new ConflictsDetectedCallback(Provider_ConflictsDetected), sender, e);
                return;
            }

            progressBar.Visible = false;
            progressLabel.Text = string.Empty;
            // Progress handling is detached while the user reads the message or conflict list, and
            // reattached only when the save is allowed to continue.
            Provider.ProgressMade -= DataProvider_ProgressMade;

            // Errors always cancel the save; only plain conflicts give the user a choice.
            if (e.Errors != null && e.Errors.Count() > 0)
            {
                var message = new StringBuilder();
                message.Append("The Save As operation failed because the following items ");
                message.Append("either have different parent categories or ");
                message.Append("are scheduled in the source database ");
                message.Append("and are incompatible with corresponding items in the target database:");
                message.AppendLine();
                message.AppendLine();
                message.Append(DialogHelper.LevelListMessage(e.Errors));
                message.AppendLine();
                message.AppendLine();
                message.Append("To resolve the problem, either make the parent categories match or ");
                message.Append("remove scheduled occurrences of these items in either database.");
                MessageBox.Show(message.ToString(), "Save As Failed", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                e.Cancel = true;
            }
            else
            {
                using (var conflictForm = new ConflictForm(e.Conflicts, "Data Conflicts", "The following conflicts were detected. Continue with save?"))
                {
                    // Any result other than OK, including closing the form, cancels the save.
                    if (DialogResult.OK != conflictForm.ShowDialog(this))
                        e.Cancel = true;
                    else
                        Provider.ProgressMade += DataProvider_ProgressMade;
                }
            }
        }

        private void Form_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in InitializeComponent, so Escape reaches here even when a child
            // control has focus; the close is still refused while busy.
            if (e.KeyCode == Keys.Escape)
                Close();
        }

        private async void ConnectionPicker_OpenConnection(object sender, ConnectionPickerEventArgs e)
        {
            // e.Success is set only after the await, so it is false until the open attempt has
            // finished.
            e.Success = await OpenAsync(e.ConnectionInfo, e.AvailableCompany);
        }

        /// <summary>
        /// Authentication runs only for a different connection; reopening the current one reuses
        /// the provider's user. The result is true once the inner overload returns, and because
        /// that overload catches its own failures, true means the open was attempted, not that
        /// DialogResult became OK.
        /// </summary>
        private async Task<bool> OpenAsync(ConnectionInfo connInfo, CompanyInfo compInfo)
        {
            DisableControls();

            bool result = false;

            var prevCursor = Cursor.Current;

            Cursor.Current = Cursors.WaitCursor;

            var dataProvider = Provider;

            try
            {
                bool sameConnection = connInfo.Equals(dataProvider.ConnectionInfo);
                bool accessSecured = false;
                User user = dataProvider.User;

                if (!sameConnection)
                {
                    ResolveUserResult result2 = await Authentication.ResolveCurrentUserAsync(this, dataProvider, connInfo, _userInfo, _oidcSession, Properties.Settings.Default.DisableADAutoLogon);
                    accessSecured = result2.IsSecured;
                    user = result2.ResolvedUser;
                }

                // Same rule as saving: open when the target is unsecured or a user was resolved;
                // otherwise return false without a message.
                if (sameConnection || !accessSecured || user != null)
                {
                    await OpenAsync(user, connInfo, compInfo);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("Unexpected exception while trying to open connection \"" + connInfo + "\".", ex);

                MessageBox.Show(this,
                    "Unable to open connection. Make sure the connection is accessible" + Environment.NewLine +
                    "and that the database is compatible with this version." + Environment.NewLine +
                    "See the log file for details on the error.",
                    "Error Opening Connection",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                Cursor.Current = prevCursor;
                EnableControls();
            }

            return result;
        }

        /// <summary>
        /// Raised from the worker thread running Open; Invoke makes it wait while the locked form
        /// is shown.
        /// </summary>
        private void DataProvider_DatabaseLocked(object sender, DatabaseLockedEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new Action<DatabaseLockedEventArgs>(ShowLockedForm), e);
                return;
            }

            ShowLockedForm(e);
        }

        private void ShowLockedForm(DatabaseLockedEventArgs e)
        {
            using (var lockedForm = new LockedForm(e.LockInfo))
            {
                // Only Ignore sets Override; any other choice leaves the lock in place, and the
                // resulting DatabaseLockedException in OpenAsync is logged at debug level with no
                // message box.
                if (lockedForm.ShowDialog(this) == DialogResult.Ignore)
                    e.Override = true;
            }
        }

        private void ConnectionPickerControl_SelectionChanged(object sender, EventArgs e)
        {
            CheckCanExecute();
        }

        /// <summary>
        /// In save mode the picker decides whether the connection can be written to; in open mode
        /// both a connection and a company must be selected.
        /// </summary>
        private void CheckCanExecute()
        {
            var connectionInfo = connectionPickerControl.SelectedConnectionInfo;
            bool canExecute;

            if (SaveMode)
            {
                canExecute = connectionPickerControl.CanSaveToConnection(connectionInfo);
            }
            else
            {
                canExecute = (connectionInfo != null)
                    && (connectionPickerControl.SelectedCompanyInfo != null);
            }

            btnExecute.Enabled = canExecute;
        }

        /// <summary>
        /// In save mode the selected company may be null, which SaveToAsync accepts; opening
        /// requires a company.
        /// </summary>
        private async void BtnExecute_Click(object sender, EventArgs e)
        {
            var ci = connectionPickerControl.SelectedConnectionInfo;

            if (ci != null)
            {
                CompanyInfo compinfo = connectionPickerControl.SelectedCompanyInfo;

                if (SaveMode)
                {
                    await SaveToAsync(ci, compinfo);
                }
                else if (compinfo != null)
                {
                    await OpenAsync(ci, compinfo);
                }
            }
        }

        /// <summary>
        /// Subscribes to conflict events only for the duration of this save, and sets
        /// _companiesToDelete before starting so the progress bar's maximum includes the pending
        /// deletions.
        /// </summary>
        private async Task SaveToAsync(User user, ConnectionInfo connectionInfo, CompanyInfo companyInfo, bool independent, IEnumerable<Guid> companiesToDelete)
        {
            DisableControls();

            Provider.ConflictsDetected += Provider_ConflictsDetected;

            try
            {
                _companiesToDelete = companiesToDelete.Count();
                // SaveTo runs on a worker thread so the dialog keeps pumping messages for
                // progress, conflict and Escape handling.
                var result = await Task.Run(() => Provider.SaveTo(user, connectionInfo, independent, false));

                // Only Succeeded closes the dialog with OK, makes this connection the default and
                // deletes the selected companies. A cancelled save leaves the dialog open and the
                // target as it was.
                if (result == Result.Succeeded)
                {
                    if (Provider.Company != null)
                    {
                        // A saved company replaces the chosen one, so the new default connection
                        // points at the company actually written, including an independent copy.
                        companyInfo = new CompanyInfo(Provider.Company);
                    }

                    DialogResult = DialogResult.OK;

                    ConnectionManager.SetDefaultConnection(connectionInfo, companyInfo.Id);

                    DeleteCompanies(connectionInfo, companiesToDelete);
                }
                else if (result == Result.Error)
                {
                    progressBar.Visible = false;
                    progressLabel.Text = string.Empty;
                    DialogHelper.ShowSaveFailed();
                }
            }
            catch (Exception x)
            {
                progressBar.Visible = false;
                progressLabel.Text = string.Empty;
                Logger.Warn("An exception occurred while saving.", x);
                MessageBox.Show(
                    "A problem occurred while trying to save to" + Environment.NewLine +
                    "\"" + connectionInfo + "\".",
                    "Save Failed",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            finally
            {
                _companiesToDelete = 0;
                Provider.ConflictsDetected -= Provider_ConflictsDetected;
                EnableControls();
            }
        }

        /// <summary>
        /// Clears the deletion count first, so the bar runs to 100 while deleting; the closing ("",
        /// 1, 1) report has step equal to the step count, which sets the label to "Completed".
        /// </summary>
        private void DeleteCompanies(ConnectionInfo connectionInfo, IEnumerable<Guid> companiesToDelete)
        {
            _companiesToDelete = 0;

            if (companiesToDelete.Any())
            {
                var args = new DataProviderProgressEventArgs("Deleting companies", 90, 100);
                ReportProgress(args);

                // Deletes run one by one on the calling thread; an exception here ends the loop
                // and is caught by the caller's handler.
                foreach (var guid in companiesToDelete)
                {
                    Provider.DeleteCompany(connectionInfo, guid);
                }

                args = new DataProviderProgressEventArgs("", 1, 1);
                ReportProgress(args);
            }
        }

        /// <summary>
        /// After Open, loads the cloud user and group data as one extra step. With 5 phases
        /// reported, it shows phase 4 of 5 before the load and 5 of 5 after it. With no progress
        /// received, the total defaults to 1, giving 0 of 1 and then 1 of 1.
        /// </summary>
        private async Task OpenAsync(User user, ConnectionInfo ci, CompanyInfo compinfo)
        {
            DisableControls();

            Provider.DatabaseLocked += DataProvider_DatabaseLocked;

            try
            {
                await Task.Run(() => Provider.Open(user, ci, compinfo));

                var totalPhases = TotalPhases.GetValueOrDefault(1);
                _progress.Report(new DataProviderProgressEventArgs("Loading ZALVATRO Cloud Users and Groups", totalPhases - 1, totalPhases));
                await CloudSubjectContainer.RefreshZalvatroCloudUserDataAsync(Provider);
                _progress.Report(new DataProviderProgressEventArgs("", totalPhases, totalPhases));

                // DialogResult, the default connection and credentials are set only after both the
                // open and the cloud refresh complete.
                DialogResult = DialogResult.OK;
                ConnectionManager.SetDefaultConnection(ci, compinfo.Id);
                UI.Utilities.UiUtil.ApplyUserCredentials(Provider);
            }
            catch (DatabaseLockedException ex)
            {
                Logger.Debug("Database not opened due to the fact that it is locked.", ex);
            }
            catch (Exception ex)
            {
                Logger.Warn("Unexpected exception while trying to open connection \"" + ci + "\".", ex);

                MessageBox.Show(this,
                    "Unable to open connection. Make sure the connection is accessible" + Environment.NewLine +
                    "and that the database is compatible with this version.",
                    "Error Opening Connection",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
            finally
            {
                progressBar.Visible = false;
                progressLabel.Text = string.Empty;
                // Autosave is started from the finally block, so it runs whether or not the open
                // succeeded.
                Autosave.Start(Provider, Properties.Settings.Default.AutosaveInterval);
                Provider.DatabaseLocked -= DataProvider_DatabaseLocked;
                EnableControls();
            }
        }

        /// <summary>
        /// Example: 5 phases and 2 companies to delete give a step count of 7; phase 5 shows 5 of
        /// 7, and a phase of 8 raises the maximum to 8, clamps the value to 7 and shows
        /// "Completed".
        /// </summary>
        private void ReportProgress(DataProviderProgressEventArgs e)
        {
            if (!progressBar.Visible)
                progressBar.Visible = true;

            var stepCount = e.TotalPhases + _companiesToDelete;
            var step = e.PhaseNumber;
            // Maximum is set before Value and never below the step, so assigning Value cannot fall
            // outside the bar's range.
            progressBar.Maximum = Math.Max(step, stepCount);
            progressBar.Value = Math.Min(step, stepCount);
            progressLabel.Text = e.PhaseName;

            if (step >= stepCount)
            {
                progressLabel.Text = "Completed";
            }
        }

        private void DisableControls()
        {
            btnExecute.Enabled = false;
            connectionPickerControl.Enabled = false;
            _isBusy = true;
        }

        private void EnableControls()
        {
            btnExecute.Enabled = true;
            connectionPickerControl.Enabled = true;
            _isBusy = false;
        }

        private void OpenDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is refused while an operation is running, since its continuations still
            // update this form's controls.
            e.Cancel = _isBusy;

            if (!e.Cancel)
            {
                // The provider is passed in from outside, so detaching here stops it from calling
                // into the closed form.
                Provider.ProgressMade -= DataProvider_ProgressMade;
            }
        }

        /// <summary>
        /// A null dbInfo counts as empty. An empty repository that HandleMissingRepository sets up
        /// is marked non-empty on dbInfo itself, so the caller's later EmptyRepository check
        /// fetches companies.
        /// </summary>
        private bool IsEmptyRepository(DatabaseInfo dbInfo, ConnectionInfo connInfo, IDataProviderHelper dataHelper)
        {
            var emptyRepository = true;

            if (dbInfo != null)
            {
                emptyRepository = dbInfo.EmptyRepository;

                if (emptyRepository)
                {
                    if (DialogHelper.HandleMissingRepository(connInfo, dataHelper))
                    {
                        dbInfo.EmptyRepository = false;
                        emptyRepository = false;
                    }
                }
            }

            return emptyRepository;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The progress bar starts hidden and the label's placeholder text is cleared by the
        /// constructor; KeyPreview is set here for Escape handling.
        /// </summary>
        private void InitializeComponent()
        {
            btnExecute = new Button();
            progressBar = new ProgressBar();
            progressLabel = new Label();
            connectionPickerControl = new ConnectionPickerControl();
            SuspendLayout();
            //
            // btnExecute
            //
            btnExecute.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnExecute.Location = new Point(697, 284);
            btnExecute.Name = "btnExecute";
            btnExecute.Size = new Size(75, 23);
            btnExecute.TabIndex = 3;
            btnExecute.Text = "&Open";
            btnExecute.UseVisualStyleBackColor = true;
            btnExecute.Click += BtnExecute_Click;
            //
            // progressBar
            //
            progressBar.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Location = new Point(12, 284);
            progressBar.Name = "progressBar";
            progressBar.Size = new Size(679, 23);
            progressBar.TabIndex = 2;
            progressBar.Visible = false;
            //
            // progressLabel
            //
            progressLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            progressLabel.AutoSize = true;
            progressLabel.Location = new Point(12, 268);
            progressLabel.Name = "progressLabel";
            progressLabel.Size = new Size(85, 13);
            progressLabel.TabIndex = 1;
            progressLabel.Text = "<progressLabel>";
            //
            // connectionPickerControl
            //
            connectionPickerControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            connectionPickerControl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            connectionPickerControl.Location = new Point(12, 12);
            connectionPickerControl.Name = "connectionPickerControl";
            connectionPickerControl.ShowAppDataStorage = true;
            connectionPickerControl.Size = new Size(760, 253);
            connectionPickerControl.TabIndex = 0;
            //
            // OpenDialog
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(784, 319);
            Controls.Add(progressLabel);
            Controls.Add(btnExecute);
            Controls.Add(connectionPickerControl);
            Controls.Add(progressBar);
            Icon = Properties.Resources.ContentManagerClient;
            KeyPreview = true;
            Name = "OpenDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Open";
            FormClosing += OpenDialog_FormClosing;
            ResumeLayout(false);
            PerformLayout();
        }

        /// <summary>
        /// Delegate type used to marshal Provider_ConflictsDetected through Invoke with both of its
        /// arguments.
        /// </summary>
        private delegate void ConflictsDetectedCallback(object sender, ConflictsDetectedEventArgs e);
    }
}
