/*
 * Handles the main form's menu commands, covering opening, closing, refreshing and exporting the
 * database, the find and workflow dialogs, user impersonation, settings, and the autosave status
 * line. Commands that would replace loaded data go through HandlePendingChanges, which creates a
 * pending-change manager for one query, awaits the user's decision, then runs the given action and
 * unhooks the manager. After the data source changes, RefreshViews reloads every view in a fixed
 * order and finishes by selecting the tree grid root. Non-modal find dialogs and view models are
 * wired to the shared Dialog_NameLinkClicked handler, which calls GoToItem to show the matching
 * pane and select the item's node. Their close handlers remove that wiring again.
 */
using InputBox = ContentManager.UI.Forms.InputBox;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using ContentManager.DataModel.Apps;
using ContentManager.Inspector;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Opening;
using ContentManager.UI.Preview;
using ContentManager.UI.Saving;
using ContentManager.UI.Search;
using ContentManager.UI.Settings;
using ContentManager.UI.Subjects;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels.Search;
using ContentManager.UI.ViewModels.Workflow;
using ContentManager.UI.Wpf.Opening;
using ContentManager.UI.Wpf.Reporting;
using ContentManager.UI.Wpf.Search;
using ContentManager.UI.Wpf.Workflow;
using ContentManager.UI.Wpf;

using ZalvaTro.UtilWpf;

using ZALVATRO.CmCpWebShared;
using ZALVATRO.ContentManagerShared.Conditions;
using ZalvaTro.Download.Context;
using ZalvaTro.Download;

using Infragistics.Win.UltraWinDock;

using static Logging;

using Microsoft.Web.WebView2.Wpf;

using NineRays.Windows.Forms;

using ContentManager.UI.ViewModels.Preview;

using ContentManager.DataModel;
using ContentManager.UI.Shared;
using ContentManager.UI.ViewModels;
using ContentManager.UI.Timelines;

using Size = System.Drawing.Size;
using ContentManager.UI.ViewModels.Conditions;
using Signage.Playlists;
using System.Diagnostics.CodeAnalysis;
using UiUtil = ContentManager.UI.Utilities.UiUtil;

namespace ContentManager.UI
{
    public partial class MainForm : IDialogParent
    {
        #region menu section

        /// <summary>
        /// The clicked menu item's Tag must hold the plugin instance; any other Tag makes the cast
        /// throw before the plugin's configuration UI can open.
        /// </summary>
        private static void PluginsToolStripMenuItemConfigure_Click(object sender, EventArgs e)
        {
            ((ZalvaTro.ManagerContracts.Plugins.INetworkTreePlugin)((ToolStripMenuItem)sender).Tag).ShowConfigurationUI();
        }

        private void HelpUsersGuideMenuItem_Click(object sender, EventArgs e)
        {
            // The address is a fixed help page; it is opened through the shell rather than run as
            // a program.
            string sUrl = "https://help.vendor.example/articles/User_Guide/CXB-Overview";
            // UseShellExecute must be true so the shell passes a non-executable target such as a
            // web address to its default handler; on .NET Core and later it defaults to false.
            ProcessStartInfo procInf = new ProcessStartInfo
            {
                FileName = sUrl,
                UseShellExecute = true
            };
            Process.Start(procInf);
        }

        private void HelpReleaseNotesMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the same way as the user guide: a fixed address handed to the shell's default
            // handler.
            string sUrl = "https://help.vendor.example/articles/User_Guide/Product-Release-Notes";
            ProcessStartInfo procInf = new ProcessStartInfo
            {
                FileName = sUrl,
                UseShellExecute = true
            };
            Process.Start(procInf);
        }

        private void HelpProductDetailsMenuItem_Click(object sender, EventArgs e)
        {
            // Shows the product details window as a dialog owned by this form.
            Presentation.ShowDialogFromWinForms(
                new ProductDetailsWindow(),
                this);
        }

        #endregion

        #region general section

        /// <summary>
        /// Shorthand for the structure tree's image list, passed to the open dialog for its icons.
        /// </summary>
        private ImageList TreeImages => _structureTreeImageList;

        /// <summary>
        /// Rebuilds every view from the current data provider; openingNewDatabase is true only when
        /// the connection itself changed, for example after the open dialog or a close. When it is
        /// true, the user and group grids are switched for cloud or non-cloud mode and workflow
        /// tasks are checked.
        /// </summary>
        private void RefreshViews(bool openingNewDatabase = false)
        {
            CheckUserPermissions();

            // Preview and network monitoring are stopped first so neither keeps working against
            // data that is about to be reloaded.
            StopPreview(false);
            StopNetworkMonitor();
            var controller = Controller;
            if (openingNewDatabase)
            {
                var connection = Controller?.DataProviderService?.Settings;
                // The property pattern is false when the settings are null, so a missing
                // connection puts both grids in non-cloud mode.
                bool isCloudDb = connection is { IsZalvatroCloudDatabase: true };
                _userGridControl.SetMode(isCloudDb);
                _groupGridControl.SetMode(isCloudDb);

                controller.CheckWorkflowTasks();
            }

            // Levels held for a later paste refer to the data loaded before this refresh, so they
            // are dropped before the tree is reloaded.
            _treeGridCutCopyPasteController.ClearLevelsToPaste();

            controller.LoadTreeGrid();

            _repositoryMediator.RefreshGrids();

            RefreshUserAndGroupGrids();
            LoadTimeline(_timeline);

            CheckCurrentUserRelatedText();

            RefreshFindDialog();

            // The selected nodes are checked only when selecting the root succeeds.
            if (Controller.SelectRootTreeGridNode())
            {
                CheckSelectedTreeGridNodes();
            }
        }

        /// <summary>
        /// Re-runs the open find dialog's query so its results match the reloaded data; nothing
        /// happens when no find dialog is open.
        /// </summary>
        private void RefreshFindDialog()
        {
            _findDialog?.PerformQuery();
        }

        #endregion

        #region database operation section

        /// <summary>
        /// Shorthand for the controller's data provider service, which every database command below
        /// works through.
        /// </summary>
        private IDataProviderService DataProvider => Controller.DataProviderService;

        /// <summary>
        /// After any pending changes are handled, the install wizard runs, including when the user
        /// discards the changes.
        /// </summary>
        private async void NewToolStripMenuItem_Click(object sender, EventArgs e)
            => await HandlePendingChanges(StartNewInstallWizard);

        /// <summary>
        /// User state is saved only for a live connection that is not impersonating, so a tested
        /// user's layout never overwrites the real user's saved state.
        /// </summary>
        private async void FileCloseMenuItem_Click(object sender, EventArgs e)
        {
            if (Controller.HasConnection && !DataProvider.IsImpersonating)
            {
                SaveUserState();
            }

            // The close runs even when changes are discarded, but no extra refresh is requested on
            // discard because CloseAndRefreshViews refreshes anyway.
            await HandlePendingChanges(CloseAndRefreshViews, true, false);
        }

        /// <summary>
        /// Closes the provider, rebuilds the views in new-database mode so the grids are reset for
        /// the closed connection, then clears the admin-center data; it finishes synchronously and
        /// returns a completed task.
        /// </summary>
        private Task CloseAndRefreshViews()
        {
            DataProvider.Close();
            RefreshViews(true);
            Controller.ClearAdminCenterDataContainer();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Default form: the action also runs when changes are discarded, and views are refreshed
        /// on discard.
        /// </summary>
        public async Task<DialogResult> HandlePendingChanges(Func<Task> postDialogAction)
            => await HandlePendingChanges(postDialogAction, true);

        /// <summary>
        /// Same as the three-argument form with refreshOnDiscardChanges set to true.
        /// </summary>
        public async Task<DialogResult> HandlePendingChanges(Func<Task> postDialogAction, bool doActionOnDiscardChanges)
            => await HandlePendingChanges(postDialogAction, doActionOnDiscardChanges, true);

        /// <summary>
        /// A pending change manager is hooked to the form for this one query and unhooked after it.
        /// </summary>
        public async Task<DialogResult> HandlePendingChanges(Func<Task> postDialogAction, bool doActionOnDiscardChanges, bool refreshOnDiscardChanges)
        {
            var pcm = CreatePendingChangeManager();
            try
            {
                // The manager's result is cast to DialogResult, so callers such as the refresh
                // command can branch on Yes, No, None or Cancel.
                return (DialogResult)await pcm.HandlePendingChangesAsync(postDialogAction, doActionOnDiscardChanges, refreshOnDiscardChanges);
            }
            finally
            {
                // Unhooking in finally detaches the manager from the form even if the action or
                // the query throws.
                UnhookPendingChangeManager(pcm);
            }
        }
        
        /// <summary>
        /// Shows the message and caption carried by the event args as a modal error box owned by
        /// the main form.
        /// </summary>
        private void PendingChangeManager_ShowErrorMessage(object sender, ShowMessageBoxEventArgs e)
        {
            MessageBox.Show(this, e.Message, e.Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// The open dialog appears only after any pending changes have been saved or discarded.
        /// </summary>
        private async void OpenToolStripMenuItem_Click(object sender, EventArgs e)
            => await HandlePendingChanges(() => ShowOpenDialog(DataProvider));

        /// <summary>
        /// Shows the open dialog, or the save-as dialog when saveMode is true, and runs
        /// synchronously. The returned task is always already complete, so it can be passed where a
        /// Func&lt;Task&gt; is expected.
        /// </summary>
        private Task ShowOpenDialog(IDataProviderService dataProvider, bool saveMode = false, bool loadSettings = false)
        {
            // Preview is suspended while the modal dialog is up; a following RefreshViews stops it
            // on both the OK and the cancel path.
            SuspendPreview();

            // The connection is captured before the dialog because choosing another database
            // changes the provider's ConnectionInfo, and the old search path must still be removed
            // afterwards.
            ConnectionInfo currentConnectionInfo = dataProvider.ConnectionInfo;
            using (var dlg = new OpenDialog(TreeImages, dataProvider, saveMode, _loggedInUser, _oidcSession, Controller.CloudSubjectContainer, Controller.ClientFactory))
            {
                var dr = dlg.ShowDialog(this);
                if (dr != DialogResult.OK)
                {
                    // On cancel the views are still refreshed, without new-database mode, since
                    // the connection stays the same.
                    RefreshViews();
                    return Task.CompletedTask;
                }
                if (loadSettings)
                {
                    LoadDockingState();
                }
                // Swaps file-system search paths from the old connection to the new one, for
                // example dropping the previous folder and adding the newly opened folder.
                RemoveSearchPathForConnection(currentConnectionInfo);
                AddSearchPathForConnection(dataProvider.ConnectionInfo);
                RefreshViews(true);

                // A saved network grid layout, if any, is applied after the reload so it is not
                // overwritten by LoadTreeGrid.
                if (Properties.Settings.Default.NetworkGridState != null)
                {
                    Properties.Settings.Default.NetworkGridState.Restore(_treeGrid);
                }

                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Only file-system connections register a search path, so null connections and other
        /// storage types are ignored here as well.
        /// </summary>
        private static void RemoveSearchPathForConnection(ConnectionInfo connectionInfo)
        {
            if (connectionInfo != null && StorageType.Filesystem.Equals(connectionInfo.StorageType))
            {
                DynamicUrlSearch.RemoveSearchPath(connectionInfo.Path);
            }
        }

        /// <summary>
        /// Public so code outside this form can register the folder of a file-system connection;
        /// null or non-file-system connections change nothing.
        /// </summary>
        public static void AddSearchPathForConnection(ConnectionInfo connectionInfo)
        {
            if (connectionInfo != null && StorageType.Filesystem.Equals(connectionInfo.StorageType))
            {
                DynamicUrlSearch.AddSearchPath(connectionInfo.Path);
            }
        }

        private void SaveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reuses the open dialog in save mode; the returned task is already complete, so
            // nothing needs awaiting.
            ShowOpenDialog(DataProvider, true);
        }

        private void FileExportDatabaseMenuItem_Click(object sender, EventArgs e)
        {
            Controller.ExportDatabaseToFile();
        }

        /// <summary>
        /// Available only while a signed-in OIDC user exists. The confirmation names the user by
        /// user name, falling back to the numeric user id as text.
        /// </summary>
        private async void FileLogoffZalvatroCloudMenuItem_Click(object sender, EventArgs e)
        {
            if (_loggedInUser.OidcUserInfo != null)
            {
                var name = _loggedInUser.OidcUserName ?? _loggedInUser.OidcUserInfo.UserId.ToString();
                var message = $"Are you sure you want to log off '{name}'?";
                if (DialogResult.Yes.Equals(MessageBox.Show(
                    message,
                    "Confirm Log Off",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question)))
                {
                    try
                    {
                        // Logout failures are logged and not shown; the user is not told of them.
                        await _oidcSession.LogoutOidcAsync(_loggedInUser);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error($"Unexpected exception when logging out from OIDC.", ex);
                    }
                    
                    // The menu item is disabled after a confirmed logoff whether or not the logout
                    // call succeeded.
                    fileLogoffZalvatroCloudMenuItem.Enabled = false;}
            }
        }
        #endregion

        #region reports section

        private void ReportsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The report viewer gets the current provider and the controller's client factory and
            // is shown with this form as owner.
            new ReportViewerDialog(DataProvider, Controller.ClientFactory).ShowFromWinForms(this);
        }

        #endregion

        #region tools section

        private void EffectiveLocalTimeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Delegates to the preview control, which owns the effective local time used for
            // previews.
            _previewControl.EditEffectiveLocalTime();
        }

        #region find operation section

        /// <summary>
        /// Keeps at most one find dialog. A second request only focuses the existing one, and the
        /// field is cleared on close so the next request builds a new dialog.
        /// </summary>
        private void ShowFindDialog()
        {
            if (_findDialog != null)
            {
                _findDialog.Focus();
                return;
            }

            var dialog = new FindDialog(Controller);
            dialog.NameLinkClicked += Dialog_NameLinkClicked;
            dialog.FormClosed += FindDialog_FormClosed;
            // The dialog is non-modal, so it is centred on the main form by hand before Show.
            UiUtil.CenterNonModalForm(dialog, this);
            dialog.Show(this);
            _findDialog = dialog;
        }

        private void ToolsFindToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ShowFindDialog();
        }

        /// <summary>
        /// Shared by every find dialog and view model; null args or a null level are ignored rather
        /// than passed to GoToItem.
        /// </summary>
        private void Dialog_NameLinkClicked(object sender, LevelEventArgs e)
        {
            if (e != null && e.Level != null)
            {
                GoToItem(e.Level);
            }
        }

        /// <summary>
        /// Unhooks both handlers and disposes the closed dialog, then clears the field so
        /// ShowFindDialog creates a fresh dialog next time.
        /// </summary>
        private void FindDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            FindDialog dialog = (FindDialog)sender;
            dialog.NameLinkClicked -= Dialog_NameLinkClicked;
            dialog.FormClosed -= FindDialog_FormClosed;
            dialog.Dispose();
            _findDialog = null;
        }

        /// <summary>
        /// Each run opens a separate, untracked results dialog, so several can be open at once; a
        /// null or empty result shows an information box instead.
        /// </summary>
        private void ToolsFindExpiredToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var levels = Controller.FindExpiredScheduledContents();
            if (levels != null && levels.Any())
            {
                var dialog = new FindResultsDialog(Controller, levels)
                {
                    ShowDeleteInText = false
                };
                dialog.NameLinkClicked += Dialog_NameLinkClicked;
                dialog.FormClosed += FindResultsDialog_FormClosed;
                UiUtil.CenterNonModalForm(dialog, this);
                dialog.Show(this);
            }
            else
            {
                MessageBox.Show("No expired scheduled items were found.", "Expired Scheduled Items", MessageBoxButtons.OK,
                                MessageBoxIcon.Information);
            }
        }

        /// <summary>
        /// Results dialogs are not kept in a field, so closing only detaches the handlers and
        /// disposes the dialog.
        /// </summary>
        private void FindResultsDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            FindResultsDialog dialog = (FindResultsDialog)sender;
            dialog.NameLinkClicked -= Dialog_NameLinkClicked;
            dialog.FormClosed -= FindResultsDialog_FormClosed;
            dialog.Dispose();
        }

        private void ToolsFindFromConditionsMenuItem_Click(object sender, EventArgs e)
        {
            // The conditions view model is built from the provider's settings and cloud label
            // settings; both null arguments are left unset for this search.
            var conditions = new ConditionsViewModel(DataProvider, null, DataProvider.Settings, Controller.GetCloudLabelSettings(), null);

            // The search is limited to the content and template ids the repository mediator
            // currently holds.
            var viewModel = new FindFromConditionsViewModel(DataProvider, _repositoryMediator.ContentIds, _repositoryMediator.VisibleTemplateIds, conditions);
            var dialog = new FindFromConditionsDialog(viewModel);

            viewModel.NameLinkClicked += Dialog_NameLinkClicked;
            viewModel.Closing += FindViewModel_Closing;
            dialog.ShowFromWinForms(this);
            // Cleanup runs once ShowFromWinForms returns, after the Closing handler has removed
            // the event wiring.
            viewModel.Cleanup();
        }

        private void ToolsFindFromVariablesMenuItem_Click(object sender, EventArgs e)
        {
            var viewModel = new FindFromResourcesViewModel(DataProvider);
            var dialog = new FindFromResourcesDialog(viewModel);

            viewModel.NameLinkClicked += Dialog_NameLinkClicked;
            viewModel.Closing += FindViewModel_Closing;
            dialog.ShowFromWinForms(this);
            viewModel.Cleanup();
        }

        /// <summary>
        /// Shared by both the conditions and the resources find view models; it removes the
        /// handlers added when each dialog was opened.
        /// </summary>
        private void FindViewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (FindViewModel)sender;
            viewModel.NameLinkClicked -= Dialog_NameLinkClicked;
            viewModel.Closing -= FindViewModel_Closing;
        }
        #endregion

        #region workflow tasks

        /// <summary>
        /// The workflow dialog gets the preview size and the playlist player service; its view
        /// model's item changes update the main UI and trigger a save.
        /// </summary>
        private void ToolsWorkflowTasks_Click(object sender, EventArgs e)
        {
            var viewModel = new WorkflowTasksViewModel(DataProvider, ContentPreviewSize);
            var dialog = new WorkflowTasksDialog(viewModel, _playlistPlayerService);

            viewModel.NameLinkClicked += Dialog_NameLinkClicked;
            viewModel.Closing += WorkflowTasksViewModel_Closing;
            viewModel.WorkflowItemChanged += WorkflowTasksViewModel_WorkflowItemChanged;

            dialog.ShowFromWinForms(this);
        }

        /// <summary>
        /// Updates the UI for the changed item first and then saves the data; as an async void
        /// handler, a failing save is not seen by the view model.
        /// </summary>
        private async void WorkflowTasksViewModel_WorkflowItemChanged(object sender, WorkflowItemEventArgs e)
        {
            UpdateUiForWorkflowEvent(e.WorkflowItem);
            await SerializeDataAsync();
        }
        
        /// <summary>
        /// Removes all three handlers added in ToolsWorkflowTasks_Click so the closed view model no
        /// longer reaches this form.
        /// </summary>
        private void WorkflowTasksViewModel_Closing(object sender, EventArgs e)
        {
            var viewModel = (WorkflowTasksViewModel)sender;
            viewModel.NameLinkClicked -= Dialog_NameLinkClicked;
            viewModel.Closing -= WorkflowTasksViewModel_Closing;
            viewModel.WorkflowItemChanged -= WorkflowTasksViewModel_WorkflowItemChanged;
        }
        #endregion

        /// <summary>
        /// Maps a level to the pane that shows it and to its tree node. The type checks run in
        /// order and the first match wins, so more specific types must stay above general ones; for
        /// example, regions are tested before templates and channel app configurations before plain
        /// app configurations.
        /// </summary>
        private void GoToItem(ILevel goToItem)
        {
            if (goToItem == null) return;

            string paneKey = null;
            ITreeGridNode node = null;
            bool found = false;
            // Apps, regions, templates and content are looked up in the repository mediator by
            // unique id; company items and scheduled configurations are looked up in the
            // controller's tree map by NodeInfo.
            if (goToItem is SignApp)
            {
                paneKey = AppsPaneKey;
                found = _repositoryMediator.TryGetAppValue(goToItem.UniqueId, out node);
            }
            else if (goToItem is FormatTemplateRegion)
            {
                paneKey = TemplatesPaneKey;
                found = _repositoryMediator.TryGetRegionValue(goToItem.UniqueId, out node);
            }
            else if (goToItem is FormatTemplate)
            {
                paneKey = TemplatesPaneKey;
                found = _repositoryMediator.TryGetTemplateValue(goToItem.UniqueId, out node);
            }
            else if (goToItem is Content)
            {
                paneKey = ContentPaneKey;
                found = _repositoryMediator.TryGetContentValue(goToItem.UniqueId, out node);
            }
            else if (goToItem is ICompanyItem)
            {
                paneKey = TimelinePaneKey;
                found = Controller.TreeMap.TryGetValue(new NodeInfo(goToItem), out node);
            }
            else if (goToItem is ChannelSignAppConfiguration channelAppConfiguration)
            {
                //appConfiguration are shared at many level, we always search on the channel of the current level.
                paneKey = TimelinePaneKey;
                // The channel id is tried first as a machine and only then as a channel; if both
                // lookups return null, found stays false and the error below is shown.
                Channel channel = DataProvider.FindMachine(channelAppConfiguration.ChannelId);
                if (channel == null)
                {
                    channel = DataProvider.FindChannel(channelAppConfiguration.ChannelId);
                }
                if (channel != null)
                {
                    found = Controller.TreeMap.TryGetValue(new NodeInfo(channel), out node);
                }
            }
            else if (goToItem is SignAppConfiguration && goToItem.Parent is SignApp)
            {
                paneKey = AppsPaneKey;
                // A configuration owned by an app is shown by selecting its parent app.
                found = _repositoryMediator.TryGetAppValue(goToItem.Parent.UniqueId, out node);
            }
            else if (goToItem is SignAppConfiguration && goToItem.Parent is ScheduledSignApp)
            {
                paneKey = TimelinePaneKey;
                found = Controller.TreeMap.TryGetValue(new NodeInfo(goToItem.Parent), out node);
            }

            // Also reached when no type check matched, because found stays false.
            if (!found)
            {
                Logger.Error($"Item '{goToItem.Name}' not found.");
                MessageBox.Show(
                    $"Item '{goToItem.Name}' not found.",
                    "Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
                return;
            }

            // Shows and activates the pane, then ticks the View menu item for the content,
            // templates or apps pane; the timeline pane has no item ticked here.
            if (!string.IsNullOrEmpty(paneKey))
            {
                ShowControlPane(paneKey, true);
                ultraDockManager1.ControlPanes[paneKey].Activate();

                switch (paneKey)
                {
                    case ContentPaneKey:
                        viewContentMenuItem.Checked = true;
                        break;
                    case TemplatesPaneKey:
                        viewTemplatesMenuItem.Checked = true;
                        break;
                    case AppsPaneKey:
                        viewAppsMenuItem.Checked = true;
                        break;
                }
            }
            // The second argument is true only when the item is a Company.
            Controller.SelectTreeGridNode(node, goToItem is Company);
        }

        #region main tool section

        /// <summary>
        /// Impersonation replaces the visible data, so pending changes are handled before the
        /// toggle.
        /// </summary>
        private async void ToolsTestPermissionsMenuItem_Click(object sender, EventArgs e)
        {
            await HandlePendingChanges(HandleTestPermissions);
        }

        /// <summary>
        /// Toggles impersonation. While impersonating it reverts to the real user and resumes
        /// autosave; otherwise it lets an administrator choose a user, saves state, pauses autosave
        /// and impersonates. Views are refreshed after either branch unless an exception is thrown.
        /// </summary>
        private Task HandleTestPermissions()
        {
            var dataProvider = DataProvider;

            if (dataProvider.IsImpersonating)
            {
                try
                {
                    dataProvider.UndoImpersonation();
                    Autosave.Resume();
                }
                catch (UserDeletedException ex)
                {
                    Logger.Warn("Previous user was deleted.", ex);
                    MessageBox.Show(this, "The previous user has been deleted.",
                        "User Deleted", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                if (!dataProvider.IsAdministrator)
                {
                    // Thrown out through HandlePendingChanges into the async void click handler;
                    // nothing in this form catches it.
                    throw new InvalidOperationException("Only administrators can impersonate users.");
                }

                User user = null;
                using (var dialog = new SelectUserDialog(dataProvider))
                {
                    dialog.Icon = Properties.Resources.ContentManagerClient;
                    dialog.Text = "Test permissions for user";
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        user = dialog.SelectedUser;
                    }
                }

                // Cancelling the dialog, or choosing the user who is already active, leaves state
                // and autosave unchanged.
                if (user != null && !user.Equals(dataProvider.User))
                {
                    SaveUserState();
                    // Autosave is paused for the whole impersonation and resumed only when it is
                    // undone.
                    Autosave.Pause();
                    dataProvider.Impersonate(user);
                }
            }

            RefreshViews();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Does nothing unless a preview is running; the entered text is passed to the preview
        /// control unchanged.
        /// </summary>
        private void ToolsSendBarCodeMenuItem_Click(object sender, EventArgs e)
        {
            if (IsPreviewing)
            {
                var barcodeTypeValue = InputBox.Query("Send Reader ID", "Enter reader ID:", string.Empty);

                _previewControl.SendBarcode(barcodeTypeValue);
            }
        }

        /// <summary>
        /// Builds the window title from the connection and the current user. With users, a non-app
        /// connection X and no impersonation, the title becomes "Logged in as U at X - " plus the
        /// product name. App storage drops the " at X" part. With no users and a null or app
        /// connection, only the product name remains.
        /// </summary>
        private void CheckCurrentUserRelatedText()
        {
            IDataProviderService service = DataProvider;
            ConnectionInfo connection = service.ConnectionInfo;
            // A null connection is treated like app storage, so its ToString is never called.
            var isApp = connection is null || connection.IsAppDataStorage;
            var leftText = isApp ? string.Empty : service.ConnectionInfo.ToString();

            var users = service.Users;
            if (users != null && users.Any())
            {
                var user = service.User;
                var isImp = service.IsImpersonating;
                leftText = $"{(isImp ? "Testing " : "Logged in as ")}{user}{(isApp ? string.Empty : " at ")}{leftText}";

                // The same menu item starts and resets the permissions test, so its caption
                // follows the impersonation state.
                toolsTestPermissionsMenuItem.Text = isImp ? "Reset Per&missions Test" : "Test Per&missions...";
            }

            // The separator is added only when there is text before the product name.
            if (!string.IsNullOrEmpty(leftText))
            {
                leftText += " - ";
            }
            Text = leftText + "Content Experience Builder";
        }

        /// <summary>
        /// Settings are read into the dialog before it is shown and written back only on OK; after
        /// writing, proxy, autosave and browser debugging are applied again and the selection is
        /// rechecked.
        /// </summary>
        private void SettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (SettingsDialog dialog = new SettingsDialog(DataProvider, _previewControl))
            {
                // Once the embedded browser has started, some settings cannot take effect at once,
                // so the dialog is told a restart is needed.
                if (ChromiumServices.HasStarted)
                {
                    dialog.SetBrowserNeedsRestart();
                }
                dialog.Read();
                if (DialogResult.OK == dialog.ShowDialog(this))
                {
                    dialog.Write();
                    // The Zalvatro Cloud whitelist is reinitialised only when its hosts changed,
                    // and preview is suspended while that happens.
                    if (dialog.IsZalvatroCloudHostsDirty)
                    {
                        var level = SuspendPreview();
                        Controller.InitializeZalvatroCloudWhitelist();
                        RestorePreview(level);
                    }
                    ConfigureProxySettings();
                    // Restarting autosave picks up a changed autosave interval from the settings
                    // just written.
                    ContentManager.UI.Saving.Autosave.Start(DataProvider, Properties.Settings.Default.AutosaveInterval);
                    _previewControl.EdgeServices.SetIsDebugEnabled(Properties.Settings.Default.EnableBrowserDebuggingEdge);
                    CheckSelectedTreeGridNodes();
                }
            }
        }

        /// <summary>
        /// Preview is suspended for the whole dialog and restored at the same level afterwards,
        /// whether the user chose OK or cancelled.
        /// </summary>
        private void DatabaseSettingsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var level = SuspendPreview();
            var context = PlayerContext.FromEntity(DataProvider.Settings, DataProvider);
            using (DatabaseSettingsDialog dialog = new DatabaseSettingsDialog(context, Controller.VisibleContentIds, _structureTreeImageList))
            {
                // The workflow flag is captured before the dialog so a change from off to on can
                // be detected afterwards.
                var wasWorkflowEnabled = DataProvider.Settings.WorkflowEnabled;

                dialog.Read();
                if (DialogResult.OK == dialog.ShowDialog(this))
                {
                    dialog.Write();
                    // Content grid columns are filtered again because the written settings can
                    // change which columns apply.
                    Controller.FilterContentGridColumns();
                }

                var isWorkflowEnabled = DataProvider.Settings.WorkflowEnabled;
                // Only a change from off to on marks new scheduled apps and content as approved;
                // turning workflow off, or leaving it unchanged, does nothing.
                if (!wasWorkflowEnabled && isWorkflowEnabled)
                {
                    Controller.SetNewScheduledAppsAndContentToApproved();
                }
            }
            RestorePreview(level);
        }
        #endregion

        #region autosave section

        /// <summary>
        /// Clears the status text, warning icon and tooltip together.
        /// </summary>
        private void ClearStatusText()
        {
            SetStatusText(string.Empty, false, string.Empty);
        }

        private void SetStatusText(string statusText, bool isWarning)
        {
            SetStatusText(statusText, isWarning, string.Empty);
        }

        /// <summary>
        /// A warning shows the warning icon, and the detailed text becomes the label's tooltip; an
        /// empty detail string leaves the tooltip empty.
        /// </summary>
        private void SetStatusText(string statusText, bool isWarning, string detailedText)
        {
            if (isWarning)
            {
                _mainStatusLabel.Image = Properties.Resources.WarningHS;
            }
            else
            {
                _mainStatusLabel.Image = null;
            }
            _mainStatusLabel.Text = statusText;
            _mainStatusLabel.ToolTipText = detailedText;
        }

        private void Autosave_AutosaveBegin(object sender, EventArgs e)
        {
            SetStatusText("Autosave in progress...", false);

            // Refresh repaints the status strip at once, so the message is visible before the
            // autosave work starts.
            _statusStrip.Refresh();
        }

        /// <summary>
        /// The args are cast to AutosaveEventArgs, so the autosave must raise this event with that
        /// type. Any result other than Succeeded is reported as a failure with the warning icon and
        /// the details as a tooltip.
        /// </summary>
        private void Autosave_AutosaveEnd(object sender, EventArgs e)
        {
            AutosaveEventArgs args = (AutosaveEventArgs)e;

            string statusString;

            if (args.Result == ContentManager.Services.Result.Succeeded)
            {
                statusString = $"Autosave succeeded at {DateTime.Now}";
            }
            else
            {
                statusString = $"Autosave failed at {DateTime.Now}";
            }
            SetStatusText(statusString, args.Result != ContentManager.Services.Result.Succeeded, args.Details);
        }


        #endregion

        #region refresh section

        /// <summary>
        /// Refresh reloads only when the pending-change query returns No or None; Yes, Cancel or
        /// any other result skips the reload. A null action means nothing is run by the manager
        /// itself.
        /// </summary>
        private async void FileRefreshMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                var result = await HandlePendingChanges(null, false, false);
                if (result == DialogResult.No || result == DialogResult.None)
                {
                    await RefreshDataAndViews();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including from the pending-change query, is logged and reported in
                // a plain message box rather than escaping the async void handler.
                Logger.Error("Unexpected exception in refresh operation.", ex);
                MessageBox.Show("Unexpected exception in refresh operation. See log file for details.");
            }
        }

        /// <summary>
        /// Autosave is paused and the status cleared before the connection is reopened, so a save
        /// cannot run during the reload.
        /// </summary>
        private async Task RefreshDataAndViews()
        {
            Autosave.Pause();
            ClearStatusText();
            var controller = new ReopenConnectionController(DataProvider, Controller.CloudSubjectContainer, this);
            var result = await controller.ExecuteAsync();

            try
            {
                // An exception from the reopen is reported first. A true result means data changed
                // and all views are rebuilt; false means nothing changed.
                if (result.OperationException != null)
                {
                    MessageBox.Show(
                        $"An unexpected problem occurred while attempting to refresh.{Environment.NewLine}See the log file for details.",
                        "Refresh Failed",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
                else if (result.OperationResult)
                {
                    RefreshViews();
                    SetStatusText("Refresh from database complete", false);
                }
                else
                {
                    var isZalvatroCloud = DataProvider?.Settings?.IsZalvatroCloudDatabase;
                    if (isZalvatroCloud == true)
                    {
                        //update the user and groups grid for the first launch. 
                        //Everything else is up to date but not these two grids.
                        RefreshUserAndGroupGrids();
                    }
                    SetStatusText("No database updates to refresh", false);
                }
            }
            finally
            {
                // Resume is in finally so autosave restarts even if updating the views throws.
                Autosave.Resume();
            }
        }

        #endregion

        #endregion

        #region grid key section

        /// <summary>
        /// KeyData includes modifiers, so only exactly Ctrl+F opens the find dialog; Ctrl+Shift+F
        /// does not match.
        /// </summary>
        public void HandleFloatingPaneKeyUp(KeyEventArgs e)
        {
            if (e.KeyData == (Keys.Control | Keys.F))
            {
                ShowFindDialog();
            }
        }

        /// <summary>
        /// Grid controls forward their key-up events here so Ctrl+F works from any grid.
        /// </summary>
        private void GridControl_KeyUp(object sender, KeyEventArgs e)
        {
            HandleFloatingPaneKeyUp(e);
        }


        #endregion

    }
}
