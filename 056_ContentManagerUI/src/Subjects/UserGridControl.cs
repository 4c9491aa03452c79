/*
 * Shows the users of the current database in one of two views and routes create, edit, delete,
 * permission, history and activity actions to dialogs and the data provider service. Hosts first
 * call Initialize, then SetMode to choose between the local grid and the hosted WPF user list,
 * then LoadData, which fills the chosen view. In grid mode the DataGridView binds to a sortable
 * list of row view models; a background task resolves Active Directory group memberships, and a
 * continuation on the UI thread writes them back into those rows. In cloud mode a
 * UserListViewModel raises events that this control answers with WinForms dialogs, checks and
 * saves. The cloud mode flag, the binding list and the data provider container are shared by both
 * paths and decide which branch each action takes.
 */
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Integration;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Saving;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.Cloud;
using ContentManager.UI.ViewModels.Cloud.Admin;
using ContentManager.UI.ViewModels.Subjects;
using ContentManager.UI.Wpf.Cloud.Admin;
using ContentManager.UI.Wpf.Subjects;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf;
using Infragistics.Win.UltraWinDock;

namespace ContentManager.UI.Subjects
{
    public partial class UserGridControl : UserControl, IAccessTokenContainer
    {
        /// <summary>
        /// Filled and read by DataGridViewUtil.RestoreColumnOrderForGrid when saved column settings
        /// are applied to the grid.
        /// </summary>
        private readonly IDictionary<String, int> _userGridColumnMap = new Dictionary<String, int>();
        private SortableBindingList<UserGridViewModel> _bindingList;
        private BindingSource _bindingSource;
        private UserGridViewModel _selectedUser;
        /// <summary>
        /// Ids of users whose Active Directory groups were written back by the last resolution
        /// pass; these are skipped on the next pass. SetMode empties it.
        /// </summary>
        private ISet<Guid> _resolvedActiveDirectoryUserIds = new HashSet<Guid>();
        /// <summary>
        /// Scheduler for the UI thread, captured in the constructor, so the group-resolution
        /// continuation can touch the binding list and grid rows.
        /// </summary>
        private readonly TaskScheduler _scheduler;
        private bool _isZalvatroCloudDbMode;
        private UserListViewModel _viewModel;
        private UserListControl _userListControl;
        /// <summary>
        /// Created with the control but added to userPanel only when the user list control is first
        /// built.
        /// </summary>
        private readonly ElementHost _adminCenterUserGridHost = new ElementHost();
        /// <summary>
        /// Column layout captured just before saved settings are applied, so ResetColumnOrder can
        /// return to it.
        /// </summary>
        private List<ColumnSettings> _columnsDefault;

        public UserGridControl()
        {
            // Creates the grid, columns, menus and panel, which every later step relies on.
            InitializeComponent();
            // Initialize column names to data property names for header context menu
            foreach (DataGridViewColumn c in _userGrid.Columns)
            {
                // Cell lookups such as Cells["UniqueId"] and the "UserName" key passed when
                // restoring column order use these names, so renaming a column's DataPropertyName
                // also changes how it is found.
                c.Name = c.DataPropertyName;
            }
            // Must run on the UI thread so the captured scheduler posts back to it.
            _scheduler = TaskScheduler.FromCurrentSynchronizationContext();
        }

        /// <summary>
        /// Must be called before any member that reads DataProviderService, since that property
        /// throws while no service is available.
        /// </summary>
        public void Initialize(ImageList treeImages, IDataProviderServiceContainer dataProviderContainer, IGroupControl groupControl, Func<Task> serializeDataAsyncFunc)
        {
            // Rejects both a null container and a container that has no service yet.
            if (dataProviderContainer?.DataProviderService == null)
            {
                throw new ArgumentNullException(nameof(dataProviderContainer));
            }

            TreeImages = treeImages;
            DataProviderContainer = dataProviderContainer;
            SerializeDataAsyncFunc = serializeDataAsyncFunc;
            GroupControl = groupControl;
        }

        /// <summary>
        /// Must run before LoadData, because LoadData branches on the flag stored at the end of
        /// this method.
        /// </summary>
        public void SetMode(Boolean isZalvatroCloudDatabase)
        {
            // Show the New User button if the current user is an administrator
            var isAdministrator = DataProviderService.User?.IsAdministrator ?? DataProviderService.IsAdministrator;
            // When no user is logged in, the service-wide administrator flag decides instead.
            userNewButton.Visible = isAdministrator;

            // Show the host and hide the grid if the database is an ZALVATRO Cloud database; show the grid and hide the host otherwise
            _adminCenterUserGridHost.Visible = isZalvatroCloudDatabase;
            // The host and the grid share row 1 of userPanel, so exactly one of them is visible.
            _userGrid.Visible = !isZalvatroCloudDatabase;

            // Lazily create and initialize the user list control when the user is an admin and the database is an ZALVATRO Cloud database
            if (isZalvatroCloudDatabase && isAdministrator)
            {
                // Non-administrators in cloud mode never get the user list control created here.
                EnsureUserListControlInitialized();
            }

            // Reset the resolved user ids if the database type changed because some of the users might have changed
            _resolvedActiveDirectoryUserIds.Clear();

            // Set last so the preceding steps see the old mode only through the parameter.
            _isZalvatroCloudDbMode = isZalvatroCloudDatabase;
        }

        public void SaveUserSettings()
        {
            // Saves the grid's current column layout to the application settings.
            Properties.Settings.Default.UserColumns = DataGridViewUtil.GetColumnSettings(_userGrid);
        }

        public void RestoreColumnOrder()
        {
            // Takes the snapshot before the saved order is applied, so the snapshot holds the
            // designer layout rather than the saved one.
            _columnsDefault = DataGridViewUtil.GetColumnSettings(_userGrid);
            var settings = Properties.Settings.Default;
            DataGridViewUtil.RestoreColumnOrderForGrid(_userGrid, _userGridColumnMap, settings.UserColumns, "UserName");
        }

        public void ResetColumnOrder()
        {
            var settings = Properties.Settings.Default;
            // Expects RestoreColumnOrder to have run first; otherwise _columnsDefault has not been
            // captured yet.
            settings.UserColumns = _columnsDefault;
            DataGridViewUtil.RestoreColumnOrderForGrid(_userGrid, _userGridColumnMap, settings.UserColumns, "UserName");
        }

        /// <summary>
        /// In grid mode sc is ignored and users come from the data provider service; in cloud mode
        /// sc supplies the user list.
        /// </summary>
        public void LoadData(SubjectContainer sc)
        {
            if (false == _isZalvatroCloudDbMode)
            {
                // Reloads everything from the service, which is why AddUser can pass null.
                LoadDataUserGrid();
                return;
            }

            if (sc is null)
            {
                Logging.Logger.Warn("Unable to load users for ZALVATRO Cloud database - no data was retrieved.");
                return;
            }

            // Initialize the view model if it hasn't been already
            EnsureViewModelInitialized(sc);
        }

        /// <summary>
        /// Shared by the New User button and the header context menu, so both behave the same in
        /// either mode.
        /// </summary>
        private void NewUser()
        {
            if (_isZalvatroCloudDbMode)
            {
                // The view model runs the create flow and later reports back through
                // OperationCompleted.
                _viewModel?.CreateCommand.Execute(null);
                return;
            }
            NewUserForUserGrid();
        }

        /// <summary>
        /// Edits the logged-in user rather than the row selected in the grid.
        /// </summary>
        public void EditCurrentUser()
        {
            var user = DataProviderService.User;
            if (user == null)
            {
                return;
            }
            if (_isZalvatroCloudDbMode)
            {
                // Cloud rows are matched on the SSO id, not the local unique id.
                var viewModel = _viewModel?.Users.FirstOrDefault(x => x.Id == user.SsoId);
                if (viewModel != null)
                {
                    // Does nothing when the logged-in user has no row in the cloud list.
                    _viewModel.EditCommand.Execute(viewModel);
                }
                return;
            }
            EditUser(user);
        }

        /// <summary>
        /// Implements IAccessTokenContainer; the control passes itself to UserListViewModel, which
        /// can read the token through this property. Null when there is no OIDC context instance.
        /// </summary>
        public String AccessToken => DataModel.Security.OidcContext.Instance?.AccessToken;

        /// <summary>
        /// Only updates the label when the control sits directly inside an UltraWinDock
        /// DockableWindow; otherwise it does nothing.
        /// </summary>
        private void SetGridTabLabel(Int32 count)
        {
            var dockableWindow = Parent as DockableWindow;
            if (dockableWindow != null)
            {
                dockableWindow.Pane.Text = $@"{Shared.LevelManager.PaneLabel(count)}";
            }
        }

        private void ClearGridSelection()
        {
            _userGrid.ClearSelection();
            // Also forgets the row remembered for re-selection after sorting.
            _selectedUser = null;
        }

        /// <summary>
        /// Lets each column size itself once to its displayed cells, then fixes that width so it
        /// stays put and the user can still resize it.
        /// </summary>
        private void RecalculateColumnWidths()
        {
            foreach (DataGridViewColumn column in _userGrid.Columns)
            {
                _userGrid.Columns[column.Index].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                // Example: an auto width of 80 with a MinimumWidth of 100 gives 100; an auto width
                // of 140 stays 140.
                var width = _userGrid.Columns[column.Index].Width < _userGrid.Columns[column.Index].MinimumWidth ?
                             _userGrid.Columns[column.Index].MinimumWidth : _userGrid.Columns[column.Index].Width;
                // Turning auto sizing off again keeps the width from changing when the displayed
                // rows change.
                _userGrid.Columns[column.Index].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                _userGrid.Columns[column.Index].Width = width;
            }
        }

        /// <summary>
        /// Rebuilds the grid from the service's user list and starts Active Directory group
        /// resolution for it.
        /// </summary>
        private void LoadDataUserGrid()
        {
            if (_userGrid != null)
            {
                try
                {
                    // Removes rows left over from an earlier load before new data is bound.
                    _userGrid.Rows.Clear();
                    var users = DataProviderService.Users;
                    if (users != null)
                    {
                        // Starts before _bindingList is assigned, but its continuation is queued
                        // to the UI scheduler, so when this runs on the UI thread the new list is
                        // already bound by the time results are written.
                        ResolveActiveDirectoryGroupsAsync(users, DataProviderService.Groups);
                        // The sortable list lets a header click sort the rows and raise a Reset
                        // binding event, which is handled below.
                        _bindingList = new SortableBindingList<UserGridViewModel>(users.AsQueryable()
                                                                                       .Select(user => new UserGridViewModel(user, DataProviderService))
                                                                                       .ToList());
                        _bindingSource = new BindingSource(_bindingList, null);
                        _userGrid.DataSource = _bindingSource;
                        SetGridTabLabel(_bindingList.Count);
                    }
                }
                finally
                {
                    // Runs even when loading throws, so column widths and selection are reset in
                    // every case.
                    RecalculateColumnWidths();
                    ClearGridSelection();
                }
            }
        }

        /// <summary>
        /// Adds the user configured by the user to the Database that is selected in the tree view
        /// </summary>
        private void NewUserForUserGrid()
        {
            var newUser = new User();
            var dataProviderService = DataProviderService;
            // The first user added to an empty database is made an administrator by default.
            newUser.IsAdministrator = !dataProviderService.Users.Any();

            using (var dlg = new UserEditorDialog(dataProviderService))
            {
                // Puts the dialog into new-user mode before the blank user is read into it.
                dlg.SetIsNewUser();
                dlg.Read(newUser);
                // The user is stored in Tag so the static NeedUser handler can give it back to the
                // dialog.
                dlg.Tag = newUser;
                dlg.NeedUser += UserEditorDialog_NeedUser;
                dlg.ShowDialog();
                // Only OK copies the dialog's values into the user and stores it; any other result
                // discards the new object.
                if (dlg.DialogResult == DialogResult.OK)
                {
                    dlg.Write(newUser);
                    AddUser(newUser);
                }
            }
        }
        #region Custom Events

        /// <summary>
        /// Raised when a name link in a permissions dialog is clicked, carrying the level it refers
        /// to.
        /// </summary>
        public event EventHandler<LevelEventArgs> NameLinkClicked;

        private void OnNameLinkClicked(ILevel level)
        {
            NameLinkClicked?.Invoke(this, new LevelEventArgs(level));
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Set by Initialize; DataProviderService reads through it on every access, so a changed
        /// service in the container takes effect without re-initializing.
        /// </summary>
        private IDataProviderServiceContainer DataProviderContainer { get; set; }

        private ImageList TreeImages { get; set; }

        /// <summary>
        /// Optional save callback; SaveAsync skips it when null.
        /// </summary>
        private Func<Task> SerializeDataAsyncFunc { get; set; }

        /// <summary>
        /// Optional; when null, group refreshes after user changes are skipped.
        /// </summary>
        private IGroupControl GroupControl { get; set; }

        #endregion

        #region Event Handlers

        /// <summary>
        /// After sorting grid, selects original user selection
        /// </summary>
        private void UserGrid_DataBindingComplete(Object sender, DataGridViewBindingCompleteEventArgs e)
        {
            // A sort rebinds all rows and raises a Reset, which would otherwise drop the selection
            // captured on the header mouse-down.
            if (_selectedUser != null && e.ListChangedType == ListChangedType.Reset)
            {
                var rows = _userGrid.Rows.Cast<DataGridViewRow>();
                if (rows.Any())
                {
                    // Relies on the hidden UniqueId column being named "UniqueId" by the
                    // constructor.
                    var row = rows.FirstOrDefault(x => ((Guid)x.Cells["UniqueId"].Value) == _selectedUser.UniqueId);
                    if (row != null)
                    {
                        row.Selected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves the currently selected user on left- and right-button header clicks
        /// </summary>
        private void UserGrid_CellMouseDown(Object sender, DataGridViewCellMouseEventArgs e)
        {
            // Row index -1 is the header row, so this records the selection just before a header
            // click starts a sort.
            if (e.RowIndex == -1 && _userGrid.SelectedRows.Count > 0)
            {
                if (_userGrid.SelectedRows[0].DataBoundItem is UserGridViewModel node)
                {
                    _selectedUser = node;
                }
            }
        }

        private void UserGrid_ColumnHeaderMouseClick(Object sender, DataGridViewCellMouseEventArgs e)
        {
            // A right-click on a header shows the menu that offers only New User.
            if (e.Button == MouseButtons.Right)
            {
                // Show the grid's header context menu
                userGridHeaderContextMenu.Show(Cursor.Position);
            }
            // When nothing was selected before the header click, any selection left after sorting
            // is removed.
            if (_selectedUser == null)
            {
                ClearGridSelection();
            }
        }

        /// <summary>
        /// A right-click on a row selects it and opens the per-user menu; a left-click on the
        /// top-left corner cell clears the selection.
        /// </summary>
        private void UserGrid_MouseClick(Object sender, MouseEventArgs e)
        {
            var hit = _userGrid.HitTest(e.X, e.Y);
            if (e.Button == MouseButtons.Right && hit.RowIndex != -1)
            {
                // Earlier selections are cleared first because the grid allows only one selected
                // row.
                ClearGridSelection();
                var row = _userGrid.Rows[hit.RowIndex];
                if (row != null)
                {
                    row.Selected = true;
                    if (row.DataBoundItem is UserGridViewModel userViewModel)
                    {
                        // Rows are resolved to the stored User by unique id, because the menu
                        // handlers work on User objects, not row view models.
                        var user = DataProviderService.FindUser(userViewModel.UniqueId);

                        if (user != null)
                        {
                            _selectedUser = userViewModel;
                            // The menu's Tag carries the user to the Edit, Delete, Permissions,
                            // Activity and History handlers through SelectedUser.
                            userGridContextMenuItem.Tag = user;
                            // Show the context menu for the user on top of the grid
                            userGridContextMenuItem.Show(_userGrid, e.Location);
                        }
                    }
                    // Returns whether or not the user was found, so a missing user gets no menu at
                    // all.
                    return;
                }
                // No row (e.g. empty grid), so show the header context menu for the grid
                userGridHeaderContextMenu.Show(_userGrid, e.Location);
            }
            else if (e.Button == MouseButtons.Left && hit.RowIndex == -1 && hit.ColumnIndex == -1)
            {
                ClearGridSelection();
            }
        }

        /// <summary>
        /// Double-clicking a data row opens the editor for that row's user.
        /// </summary>
        private void UserGrid_MouseDoubleClick(Object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex != -1)
            {
                if (sender is DataGridView)
                {
                    // Uses the grid's selected row rather than e.RowIndex.
                    var row = DataGridViewUtil.SelectedGridNode(_userGrid);
                    if (row != null)
                    {
                        if (row.DataBoundItem is UserGridViewModel userViewModel)
                        {
                            var user = DataProviderService.FindUser(userViewModel.UniqueId);
                            if (user != null)
                            {
                                EditUser(user);
                            }
                            // Returns without clearing the selection even if no stored user
                            // matched.
                            return;
                        }
                    }
                    // Reached when no row is selected or the row holds no user view model.
                    ClearGridSelection();
                }
            }
        }

        private void UserListControl_KeyUp(Object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Converts the WPF key event to WinForms form and raises this control's own KeyUp, so
            // the parent form gets keys from the cloud list as it does from the grid.
            OnKeyUp(e.ToWinForms());
        }

        private void UserGrid_KeyUp(Object sender, KeyEventArgs e)
        {
            // Delete deletes only when Alt is not held; all other keys, Alt+Delete included, go to
            // the parent instead.
            if (e.KeyValue == (int)Keys.Delete && !e.Alt)
            {
                var grid = sender as DataGridView;
                if (grid != null && grid.SelectedRows.Count > 0)
                {
                    if (grid.SelectedRows[0].DataBoundItem is UserGridViewModel userViewModel)
                    {
                        var user = DataProviderService.FindUser(userViewModel.UniqueId);
                        if (user != null)
                        {
                            // DeleteUser runs its own checks and confirmation, so pressing Delete
                            // never removes a user without them.
                            DeleteUser(user);
                        }
                    }
                }
            }
            else
            {
                // Ensure that the control passes this key to the parent form
                OnKeyUp(e);
            }
        }

        /// <summary>
        /// Opens a UserEditorDialog window for editing the User defined by the currently selected user node in the users grid
        /// </summary>
        private void UserGridContextMenuItemEdit_Click(Object sender, EventArgs e)
        {
            // SelectedUser is the user the last right-click stored on the menu; these handlers do
            // not read the grid selection.
            EditUser(SelectedUser);
        }

        /// <summary>
        /// Called by the context menu to delete the currently selected user 
        /// </summary>
        private void UserGridContextMenuItemDelete_Click(Object sender, EventArgs e)
        {
            DeleteUser(SelectedUser);
        }

        private void UserGridContextMenuItemHistory_Click(Object sender, EventArgs e)
        {
            // History and activity both open through HistoryDialog, using the tree images passed
            // to Initialize.
            HistoryDialog.ShowHistory(TreeImages, DataProviderService, SelectedUser);
        }

        private void UserGridContextMenuItemActivity_Click(Object sender, EventArgs e)
        {
            HistoryDialog.ShowActivity(TreeImages, DataProviderService, SelectedUser);
        }

        private void UserGridContextMenuItemShowPermissions_Click(Object sender, EventArgs e)
        {
            ShowPermissions(SelectedUser);
        }

        /// <summary>
        /// Used by the grid's context menu and by the cloud view model's Permissions request.
        /// </summary>
        private void ShowPermissions(Subject user)
        {
            var viewModel = new SubjectPermissionsViewModel(DataProviderService, user);
            var dialog = new SubjectPermissionsDialog(viewModel);
            // Name-link clicks inside the dialog are passed on through this control's
            // NameLinkClicked event.
            viewModel.NameLinkClicked += Dialog_NameLinkClicked;
            viewModel.Closing += SubjectPermissionsViewModel_Closing;
            // Opens the WPF dialog from this WinForms control.
            dialog.ShowFromWinForms(this);
        }

        /// <summary>
        /// Detaches both handlers when the dialog closes, so the view model keeps no link to this
        /// control.
        /// </summary>
        private void SubjectPermissionsViewModel_Closing(object sender, EventArgs e)
        {
            if (sender is SubjectPermissionsViewModel viewModel)
            {
                viewModel.NameLinkClicked -= Dialog_NameLinkClicked;
                viewModel.Closing -= SubjectPermissionsViewModel_Closing;
            }
        }

        private void Dialog_NameLinkClicked(object sender, LevelEventArgs e)
        {
            // Links that carry no level are ignored.
            if (e != null && e.Level != null)
            {
                OnNameLinkClicked(e.Level);
            }
        }

        private void AddUserContextItem_Click(Object sender, EventArgs e)
        {
            NewUser();
        }

        /// <summary>
        /// Retrieves user associated with the context menu
        /// </summary>
        private User SelectedUser => userGridContextMenuItem.Tag as User;

        /// <summary>
        /// Saves the user to the database and updates views in the Content Library
        /// </summary>
        private void AddUser(User user)
        {
            // Stores the user first, so the reload that follows reads it back from the service.
            DataProviderService.AddUser(user);
            LoadData(null); // no sc will result in fresh data being loaded from the selected database
            // Group member lists can change when a user is added, so every group is refreshed.
            UpdateGroups();
        }

        /// <summary>
        /// Opens a UserEditor window for editing the values of the specified user if it exists in the selected database
        /// </summary>
        private void EditUser(User u)
        {
            // Follows the same Read, Tag, NeedUser, ShowDialog, Write order as the new-user
            // dialog, working on the existing object.
            using (var dlg = new UserEditorDialog(DataProviderService))
            {
                dlg.Read(u);
                dlg.Tag = u;
                dlg.NeedUser += UserEditorDialog_NeedUser;
                dlg.ShowDialog();
                if (dlg.DialogResult == DialogResult.OK)
                {
                    dlg.Write(u);
                    // Runs only on OK; after Cancel the user object is left as it was.
                    UpdateUser(u);
                }
            }
        }

        /// <summary>
        /// Static because it needs only the dialog's Tag: it answers the dialog's request with the
        /// user being edited.
        /// </summary>
        private static void UserEditorDialog_NeedUser(Object sender, UserEditorDialog.NeedUserEventArgs e)
        {
            var dlg = sender as UserEditorDialog;
            if (dlg != null)
            {
                var user = dlg.Tag as User;
                if (user != null)
                {
                    e.User = user;
                }
            }
        }

       /// <summary>
       /// Throws instead of returning null, so any call made before Initialize, or after the
       /// container loses its service, fails here.
       /// </summary>
       private IDataProviderService DataProviderService
        {
            get
            {
                if (DataProviderContainer?.DataProviderService == null)
                {
                    throw new InvalidOperationException($"{nameof(DataProviderService)} should not be null.");
                }
                return DataProviderContainer.DataProviderService;
            }
        }

        /// <summary>
        /// Updates the user in the database and in the users grid and refreshes the groups
        /// </summary>
        private void UpdateUser(User user)
        {
            DataProviderService.UpdateUser(user);
            // The row's view model is updated in place, so the grid shows the change without
            // rebuilding the binding list.
            var userViewModel = _bindingList.FirstOrDefault(x => x.UniqueId == user.UniqueId);
            if (userViewModel != null)
            {
                userViewModel.UpdateFromUser(user, DataProviderService);
                // Groups are refreshed only when the user has a row in the grid.
                UpdateGroups();
            }
        }

        /// <summary>
        /// Deletes the specified user and syncs views in the Content Library
        /// </summary>
        private void DeleteUser(User user)
        {
            var dataProviderService = DataProviderService;
            var users = dataProviderService.Users;
            // The only user in the database can be deleted without the other checks; this compares
            // with the first user by equality.
            var userCanBeDeleted = users.Count() == 1 && users.FirstOrDefault() == user;
            if (userCanBeDeleted == false)
            {
                // The true argument is passed through to UserGroupUtils, which decides whether the
                // user may go.
                userCanBeDeleted = UserGroupUtils.CanDeleteUser(user, users, dataProviderService, true);
            }
            if (userCanBeDeleted == false)
            {
                return;
            }

            // Nothing is removed unless the user answers Yes.
            if (IsDeletionConfirmed(user.Name))
            {
                var userViewModel = _bindingList.FirstOrDefault(x => x.UniqueId == user.UniqueId);
                // The service delete happens only when the user has a row in the binding list, so
                // grid and service stay in step.
                if (userViewModel != null)
                {
                    dataProviderService.Delete(user);
                    _bindingList.Remove(userViewModel);
                    // The tab label count follows the shrunken list.
                    SetGridTabLabel(_bindingList.Count);
                    UpdateGroups();
                }
            }
        }

        /// <summary>
        /// Refreshes the data on the Groups Tab
        /// </summary>
        private void UpdateGroups()
        {
            // Pushes every group to the Groups tab, because the service's group list was read
            // again after the user change.
            if (GroupControl != null)
            {
                foreach (var group in DataProviderService.Groups)
                {
                    GroupControl.UpdateGroup(group);
                }
            }
        }

        /// <summary>
        /// Only Active Directory users who are not administrators are resolved, and only against
        /// Active Directory groups; results land in each row's MemberOf text.
        /// </summary>
        private void ResolveActiveDirectoryGroupsAsync(IEnumerable<User> users, IEnumerable<Group> groups)
        {
            // Both filters run on the UI thread and are copied to lists, so the background task
            // gets its own lists.
            var usersToProcess = users.Where(s => s.IsActiveDirectoryObject && false == s.IsAdministrator).ToList();
            var groupsToProcess = groups.Where(s => s.IsActiveDirectoryObject).ToList();
            // A private copy of the resolved ids, so the worker never reads the field that the
            // continuation replaces.
            var resolvedUserIds = new HashSet<Guid>(_resolvedActiveDirectoryUserIds);
            var taskFactory = new TaskFactory(TaskScheduler.Default);
            var task = taskFactory.StartNew(() =>
            {
                IDictionary<Guid, IList<Guid>> dict = new Dictionary<Guid, IList<Guid>>();

                // One set is shared by every ActiveDirectoryGroupsForUser call in this pass.
                ISet<String> markers = new HashSet<String>();

                foreach (var user in usersToProcess)
                {
                    // Users resolved by the previous pass are skipped and left out of the result.
                    if (false == resolvedUserIds.Contains(user.UniqueId))
                    {
                        var adGroups = Authentication.ActiveDirectoryGroupsForUser(user, groupsToProcess, markers);
                        // Maps each user's unique id to the ids of the groups found for them.
                        dict[user.UniqueId] = new List<Guid>(adGroups);
                    }
                }
                return dict;
            });

            // Runs on the scheduler captured in the constructor, that is on the UI thread, whether
            // the task succeeded or failed.
            task.ContinueWith((_) =>
            {
                if (task.Exception == null)
                {
                    var dict = task.Result;
                    if (dict != null)
                    {
                        try
                        {
                            var updatedUsers = new List<Guid>();

                            foreach (var pair in dict)
                            {
                                var user = DataProviderService.FindUser(pair.Key);
                                if (user != null)
                                {
                                    // Writes the resolved group ids onto the stored user before
                                    // the display text is built from them.
                                    user.GroupIds = pair.Value;
                                    // Group names are joined with "; ", so membership in two
                                    // groups named A and B reads "A; B".
                                    var memberOf = String.Join("; ", DataProviderService.FindGroupsForUser(user));
                                    _bindingList.FirstOrDefault(x => x.UniqueId == user.UniqueId).MemberOf = memberOf;
                                    updatedUsers.Add(user.UniqueId);
                                }
                                else
                                {
                                    Logging.Logger.Info("ResolveActiveDirectoryGroupsAsync:  Null user found - most likely database has been closed.");
                                    // Stops at the first id the service no longer knows; users
                                    // before it keep their update.
                                    break;
                                }
                            }
                            // Holds only the ids updated in this pass.
                            _resolvedActiveDirectoryUserIds = new HashSet<Guid>(updatedUsers);
                        }
                        catch (Exception ex)
                        {
                            Logging.Logger.Info("ResolveActiveDirectoryGroupsAsync:  Exception caught in continuation - most likely database has been closed.", ex);
                        }
                    }
                }
                else
                {
                    // Flattens nested aggregate exceptions so each underlying error is logged
                    // separately.
                    var aggEx = task.Exception.Flatten();
                    Logging.Logger.Info("AggregateException was thrown in ResolveActiveDirectoryGroupsAsync - no resolved groups returned.");
                    foreach (var ex in aggEx.InnerExceptions)
                    {
                        Logging.Logger.Info("AggregateException inner exception follows.", ex);
                    }
                }
            }, System.Threading.CancellationToken.None, TaskContinuationOptions.None, _scheduler);
        }

        private void EnsureUserListControlInitialized()
        {
            if (_userListControl is null)
            {
                InitializeUserListControl();
            }
        }

        /// <summary>
        /// Builds a new view model each time cloud data is loaded; the old one is detached first.
        /// </summary>
        private void EnsureViewModelInitialized(SubjectContainer sc)
        {
            // If the view model has already been initialized, clear it first to remove any event handlers and other artifacts
            if (_viewModel != null)
            {
                ClearViewModel();
            }

            CreateViewModel(sc);
            // An empty id is used when no user is logged in.
            var id = DataProviderService.User?.SsoId ?? String.Empty;
            _viewModel.SetLoggedInUserId(id);

            // The tab label shows the count of the container's users.
            SetGridTabLabel(sc.Users.Count);
        }

        private void CreateViewModel(SubjectContainer sc)
        {
            // Makes sure the WPF list exists before the view model is set as its data context.
            EnsureUserListControlInitialized();
            _viewModel = new UserListViewModel(sc, this);
            // These subscriptions are undone in ClearViewModel; an event added here must be
            // removed there too.
            _viewModel.ShowUserDialog += ViewModel_ShowUserDialog;
            _viewModel.ShowDialog += ViewModel_ShowDialog;
            _viewModel.OperationCompleted += ViewModel_OperationCompleted;
            _viewModel.Error += ViewModel_Error;
            _viewModel.Deleting += ViewModel_Deleting;
            _userListControl.DataContext = _viewModel;
            // The key handler is attached again with each new view model and removed in
            // ClearViewModel.
            _userListControl.KeyUp += UserListControl_KeyUp;
        }

        private void ClearViewModel()
        {
            if (_viewModel != null)
            {
                // The data context is cleared first so the list stops showing the old view model.
                _userListControl.DataContext = null;
                _userListControl.KeyUp -= UserListControl_KeyUp;
                _viewModel.ShowUserDialog -= ViewModel_ShowUserDialog;
                _viewModel.ShowDialog -= ViewModel_ShowDialog;
                _viewModel.OperationCompleted -= ViewModel_OperationCompleted;
                _viewModel.Error -= ViewModel_Error;
                _viewModel.Deleting -= ViewModel_Deleting;
                _viewModel = null;
            }
        }

        private void InitializeUserListControl()
        {
            // Built only once per control; later view models reuse it.
            _userListControl = new UserListControl();

            // Add the user list control to the tab, positioned below the New User button
            _adminCenterUserGridHost.Child = _userListControl;
            _adminCenterUserGridHost.Dock = DockStyle.Fill;
            _adminCenterUserGridHost.Location = new Point(0, 0);
            _adminCenterUserGridHost.Margin = Padding.Empty;
            _adminCenterUserGridHost.Name = "adminCenterUserGridHost";
            _adminCenterUserGridHost.Size = new Size(692, 392);
            _adminCenterUserGridHost.TabIndex = 0;
            _adminCenterUserGridHost.Text = "elementHost1";
            // Placed in row 1 of userPanel, below the New User button, the same cell as the grid;
            // SetMode decides which one is visible.
            userPanel.Controls.Add(_adminCenterUserGridHost, column: 0, row: 1);
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison; false when no user is logged in.
        /// </summary>
        private Boolean IsLoggedInUser(String ssoId) => ssoId.Equals(DataProviderService.User?.SsoId, StringComparison.Ordinal);
        #endregion

        #region View Model Event Handlers
       
        /// <summary>
        /// Shows the user dialog for the view model and tells it whether to accept the result
        /// through IsDialogAccepted.
        /// </summary>
        private void ViewModel_ShowUserDialog(Object sender, ShowUserDialogEventArgs e)
        {
            // A blank id means a new user, which has no stored user and cannot lose administrator
            // rights.
            var isExistingUser = !String.IsNullOrWhiteSpace(e.ViewModel.Id);
            var wasAdministrator = isExistingUser && e.ViewModel.IsAdministrator;
            var user = isExistingUser ? UserGroupUtils.GetUserForSsoId(e.ViewModel.Id, DataProviderService) : null;
            var dialog = new UserDialog(e.ViewModel);
            var result = dialog.ShowDialogFromWinForms(this, true);
            if (result.HasValue && result.Value == true)
            {
                var acceptUpdate = true;
                // Removing administrator rights from an existing administrator is allowed only if
                // UserGroupUtils allows it.
                if (wasAdministrator && !e.ViewModel.IsAdministrator && user != null)
                {
                    acceptUpdate = UserGroupUtils.CanRemoveAdministratorRights(user, DataProviderService.Users, DataProviderService, true);
                }
                // Left unset when the dialog is cancelled.
                e.IsDialogAccepted = acceptUpdate;
            }
        }
       
        /// <summary>
        /// Resolves the cloud id to a stored user and opens the same dialogs the grid's menu opens;
        /// an unknown id or another dialog type does nothing.
        /// </summary>
        private void ViewModel_ShowDialog(Object sender, ShowDialogEventArgs e)
        {
            User user;
            switch (e.DialogType)
            {
                case ShowDialogType.History:
                    user = UserGroupUtils.GetUserForSsoId(e.SubjectId, DataProviderService);
                    if (user != null)
                    {
                        HistoryDialog.ShowHistory(TreeImages, DataProviderService, user);
                    }
                    break;
                case ShowDialogType.Activity:
                    user = UserGroupUtils.GetUserForSsoId(e.SubjectId, DataProviderService);
                    if (user != null)
                    {
                        HistoryDialog.ShowActivity(TreeImages, DataProviderService, user);
                    }
                    break;
                case ShowDialogType.Permissions:
                    user = UserGroupUtils.GetUserForSsoId(e.SubjectId, DataProviderService);
                    if (user != null)
                    {
                        ShowPermissions(user);
                    }
                    break;
            }
        }

        /// <summary>
        /// Async void event handler, so every exception is caught and logged here rather than
        /// leaving the handler.
        /// </summary>
        private async void ViewModel_OperationCompleted(Object sender, OperationCompletedEventArgs e)
        {
            try
            {
                await HandleOperationCompleted(e);
                // The tab count changes only when users are added or deleted, so only those
                // operations update it.
                if (sender is UserListViewModel vm && e.Type is OperationType.Add or OperationType.Delete)
                {
                    SetGridTabLabel(vm.Users.Count);
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected exception handling OperationCompleted in User Grid.", ex);
            }
        }

        // Note:  async non-void method - notifications must be handled by handling the exception message
        private async Task HandleOperationCompleted(OperationCompletedEventArgs e)
        {
            if (e.ViewModel is not UserViewModel viewModel)
            {
                Logging.Logger.Error("OperationCompleted for user does not contain a UserViewModel instance.");
                return;
            }
            switch (e.Type)
            {
                case OperationType.ActivationLinkSent:
                    MessageBox.Show(this, "Activation link resent to user successfully.", "Re-send Activation Link Succeeded", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    break;
                case OperationType.Add:
                    UserGroupUtils.AddNewUserViewModel(viewModel, DataProviderService);
                    break;
                case OperationType.Edit:
                    var user = UserGroupUtils.GetUserForSsoId(viewModel.Id, DataProviderService);
                    if (user != null)
                    {
                        // The local name joins first and last names with one space, so "Ann" and
                        // "Lee" give "Ann Lee".
                        user.Name = viewModel.FirstName + " " + viewModel.LastName;
                        user.Description = viewModel.Description;
                        user.IsAdministrator = viewModel.IsAdministrator;
                        // Group membership is copied from the view model after the scalar fields.
                        UserGroupUtils.ApplyGroupsFromViewModel(user, viewModel, DataProviderService);
                    }
                    break;
                case OperationType.Delete:
                    user = UserGroupUtils.GetUserForSsoId(viewModel.Id, DataProviderService);
                    if (user != null)
                    {
                        // Checked before the delete, while the user's permissions are still
                        // attached.
                        var deleteTokens = UserGroupUtils.HasPermissions(DataProviderService, user);
                        DataProviderService.DeleteItem(user);
                        if (deleteTokens)
                        {
                            // Saves only when the deleted user had permissions.
                            await SaveAsync();
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs before the view model deletes a user; setting Canceled stops it. The checks run in
        /// order and stop at the first refusal.
        /// </summary>
        private void ViewModel_Deleting(Object sender, DeletingEventArgs e)
        {
            if (e.ViewModel is not UserViewModel viewModel)
            {
                Logging.Logger.Error("DeletingEventArgs for user does not contain a UserViewModel instance.");
                e.Canceled = true;
                return;
            }
            var user = UserGroupUtils.GetUserForSsoId(viewModel.Id, DataProviderService);
            if (user is null)
            {
                Logging.Logger.WarnFormat("Could not find user for id={0} and name={1}.", viewModel.Id, viewModel.GetName());
                // When no local user matches, only a warning is logged and Canceled is not set.
                return;
            }
            if (false == UserGroupUtils.CanDeleteUser(user, DataProviderService.Users, DataProviderService, true))
            {
                e.Canceled = true;
                return;
            }
            // A user with pending changes is refused and a message says why.
            if (false == UserGroupUtils.CheckPendingChanges(DataProviderService, user))
            {
                UserGroupUtils.ShowPendingChangesMessage(this, "deleting", "user");
                e.Canceled = true;
                return;
            }
            // The logged-in user is refused here, before any confirmation prompt.
            if (IsLoggedInUser(viewModel.Id))
            {
                MessageBox.Show("You are not allowed to delete yourself as a user.", "Users", MessageBoxButtons.OK, MessageBoxIcon.Error);
                e.Canceled = true;
                return;
            }
            // The last step is the Yes/No prompt; No cancels.
            e.Canceled = !IsDeletionConfirmed(viewModel.GetName());
        }

        private void ViewModel_Error(Object sender, OperationErrorEventArgs e)
        {
            // Error display is left to UserGroupUtils, given the "user" and "groups" labels.
            UserGroupUtils.ShowErrorMessageForException(this, e, "user", "groups");
        }

        /// <summary>
        /// Static Yes/No prompt used by both the grid and cloud delete paths; true only for Yes.
        /// </summary>
        private static Boolean IsDeletionConfirmed(String userName)
        {
            return MessageBox.Show("Are you sure you want to delete the user '" + userName + "'?", "Confirm User Deletion", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }
        #endregion

        /// <summary>
        /// Completes at once when no save callback was given to Initialize.
        /// </summary>
        private async Task SaveAsync()
        {
            if (SerializeDataAsyncFunc != null)
            {
                await SerializeDataAsyncFunc();
            }
        }

        private void UserNewButton_Click(object sender, EventArgs e)
        {
            // Same path as the header menu's New User item.
            NewUser();
        }
    }
}
