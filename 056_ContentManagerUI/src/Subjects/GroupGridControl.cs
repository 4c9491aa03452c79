/*
 * Lists the data provider's user groups and lets the user create, edit, delete and inspect them.
 * Local data goes to a WinForms grid bound to GroupGridViewModel rows, and cloud databases go to a
 * hosted WPF list driven by a GroupListViewModel. In local mode, edits go straight to
 * DataProviderService and the binding list is patched or rebuilt. In cloud mode, the view model
 * raises events that this control answers with dialogs, confirmation prompts and data-provider
 * updates. The grid's right-click menu reads its Group from the context menu's Tag. A remembered
 * row is reselected after the grid rebinds, and membership changes raise NeedUserGridReloaded.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Infragistics.Win.UltraWinDock;
using ZalvaTro.Base;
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
using ContentManager.UI.Wpf;
using ContentManager.UI.Wpf.Cloud.Admin;
using ContentManager.UI.ViewModels.Cloud.Admin;
using ContentManager.UI.Wpf.Subjects;
using ContentManager.UI.ViewModels.Subjects;
using static Logging;

namespace ContentManager.UI.Subjects
{
    /// <summary>
    /// Lists user groups in one of two views sharing row 1 of groupPanel: a sortable DataGridView
    /// for local data, or a hosted WPF GroupListControl for ZALVATRO Cloud databases. Call
    /// Initialize, then SetMode, before LoadData or any edit, since nearly every member goes
    /// through DataProviderService.
    /// </summary>
    public class GroupGridControl : UserControl, IAccessTokenContainer, IGroupControl
    {
        /// <summary>
        /// Rows behind the local grid, rebuilt by LoadDataGroupGrid and patched in place by
        /// UpdateGroup and DeleteGroup. It is only assigned by LoadDataGroupGrid, so those two
        /// edits expect a local load to have run first.
        /// </summary>
        private SortableBindingList<GroupGridViewModel> _bindingList;
        private BindingSource? _bindingSource;
        /// <summary>
        /// Row remembered from a header press or a right-click, so GroupGrid_DataBindingComplete
        /// can reselect it after a sort rebinds the grid. ClearGridSelection resets it to null.
        /// </summary>
        private GroupGridViewModel? _selectedGroup;
        /// <summary>
        /// Passed to DataGridViewUtil.RestoreColumnOrderForGrid on both restore and reset. This
        /// class does nothing else with it.
        /// </summary>
        private readonly IDictionary<string, int> _groupGridColumnMap = new Dictionary<string, int>();
        private GroupListViewModel? _viewModel;
        private GroupListControl? _groupListControl;
        /// <summary>
        /// Created with the control, but only given a child and added to groupPanel by
        /// InitializeGroupListControl, on the first switch into cloud mode.
        /// </summary>
        private readonly ElementHost _adminCenterGroupGridHost = new ElementHost();
        /// <summary>
        /// Set only by SetMode. Read by LoadData, UpdateGroup and NewGroup to choose between the
        /// grid path and the view-model path.
        /// </summary>
        private bool _isZalvatroCloudDbMode;
        /// <summary>
        /// Column layout captured by RestoreColumnOrder before the saved layout is applied. It
        /// stays null until that method has run, and ResetColumnOrder writes it back into the
        /// settings.
        /// </summary>
        private List<ColumnSettings>? _columnsDefault;

        public GroupGridControl()
        {
            InitializeComponent();

            // Avoid spelling out each column name twice in the designer; copy the data property names at runtime
            foreach (DataGridViewColumn c in _groupGrid.Columns)
            {
                // The designer gives each column a field-style name. After this loop the columns
                // are named Name, Description, Members and UniqueId. GroupGrid_DataBindingComplete
                // looks up Cells["UniqueId"] by that name, and the column-order helpers are passed
                // "Name".
                c.Name = c.DataPropertyName;
            }
        }

        /// <summary>
        /// Raised when a name link is clicked in a permissions dialog opened from here, carrying
        /// the level that was clicked.
        /// </summary>
        public event EventHandler<LevelEventArgs>? NameLinkClicked;
        /// <summary>
        /// Raised after a local edit of a group shown in the grid, or after deleting a group that
        /// had members.
        /// </summary>
        public event EventHandler? NeedUserGridReloaded;

        /// <summary>
        /// Comes from the shared OidcContext instance, and is null when no instance exists.
        /// </summary>
        public string? AccessToken => OidcContext.Instance?.AccessToken;

        /// <summary>
        /// Initializes the group grid control.
        /// </summary>
        /// <param name="treeImages">The images to use in the tree.</param>
        /// <param name="dataProviderContainer">The data provider container.</param>
        /// <param name="serializeDataAsyncFunc">The function to invoke to serialize data.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public void Initialize(ImageList treeImages, IDataProviderServiceContainer dataProviderContainer, Func<System.Threading.Tasks.Task> serializeDataAsyncFunc)
        {
            // Covers both a null container and a container whose service is still null. The images
            // and the save function are stored unchecked, and a null save function just makes
            // SaveAsync do nothing.
            if (dataProviderContainer?.DataProviderService == null)
            {
                throw new ArgumentNullException(nameof(dataProviderContainer));
            }
            TreeImages = treeImages;
            DataProviderContainer = dataProviderContainer;
            SerializeDataAsyncFunc = serializeDataAsyncFunc;

        }

        public void SetMode(bool isZalvatroCloudDatabase)
        {
            // The current user's administrator flag wins when a user is set. Otherwise the
            // service-wide flag decides, for example when User is null.
            bool isAdmin = DataProviderService.User?.IsAdministrator ?? DataProviderService.IsAdministrator;
            //new button visibility - only for Administrators
            groupNewButton.Visible = isAdmin;
            //grid visibility
            _adminCenterGroupGridHost.Visible = isZalvatroCloudDatabase;
            // The two views share row 1 of groupPanel, so exactly one of them is shown.
            _groupGrid.Visible = !isZalvatroCloudDatabase;

            // The WPF list control is created for every user in cloud mode. LoadData in
            // cloud mode relies on it existing, so this must have run first.
            if (isZalvatroCloudDatabase)
            {
                EnsureGroupListControlInitialized();
            }
            // The flag is written last. Until then, LoadData and the edit paths still follow the
            // previous mode.
            _isZalvatroCloudDbMode = isZalvatroCloudDatabase;
        }

        public void SaveUserSettings()
        {
            // Only assigns the settings property; it does not call Save on the settings object.
            Properties.Settings.Default.GroupColumns = DataGridViewUtil.GetColumnSettings(_groupGrid);
        }

        public void RestoreColumnOrder()
        {
            // Captures the designer layout before the saved order is applied. That snapshot is
            // what ResetColumnOrder later returns to.
            _columnsDefault = DataGridViewUtil.GetColumnSettings(_groupGrid);
            Properties.Settings settings = Properties.Settings.Default;
            DataGridViewUtil.RestoreColumnOrderForGrid(_groupGrid, _groupGridColumnMap, settings.GroupColumns, "Name");
        }

        public void ResetColumnOrder()
        {
            Properties.Settings settings = Properties.Settings.Default;
            // Overwrites the stored user layout with the captured defaults, then reapplies it to
            // the grid.
            settings.GroupColumns = _columnsDefault;
            DataGridViewUtil.RestoreColumnOrderForGrid(_groupGrid, _groupGridColumnMap, settings.GroupColumns, "Name");
        }

        public void LoadData(SubjectContainer? sc)
        {
            // The local grid ignores the container and reads groups straight from
            // DataProviderService.
            if (!_isZalvatroCloudDbMode)
            {
                LoadDataGroupGrid();
                return;
            }

            if (sc == null)
            {
                // Cloud mode needs the container. AddGroup's LoadData(null) reaches this branch
                // only if the mode is cloud.
                Logger.Warn("Unable to load groups for ZALVATRO Cloud database - no data was retrieved.");
                return;
            }

            // Replaces any existing view model, so each cloud load starts from the groups in this
            // container.
            EnsureViewModelInitialized(sc);
        }

        public void UpdateGroup(Group group)
        {
            // In cloud mode this is a no-op; those edits arrive through
            // ViewModel_OperationCompleted instead.
            if (!_isZalvatroCloudDbMode)
            {
                DataProviderService.UpdateGroup(group);
                // Rows are matched by UniqueId. If no row matches, the service is still updated,
                // but no row is refreshed and no reload is requested.
                GroupGridViewModel? g = _bindingList.FirstOrDefault(x => x.UniqueId == group.UniqueId);
                if (g != null)
                {
                    g.UpdateFromGroup(group, DataProviderService);
                    OnNeedUserGridReloaded();
                }
            }
        }

        private void NewGroup()
        {
            if (_isZalvatroCloudDbMode)
            {
                // Does nothing if no view model exists yet, for example before the first cloud
                // LoadData.
                _viewModel?.CreateCommand.Execute(null);
            }
            else
            {
                NewGroupForGroupGrid();
            }
        }

        /// <summary>
        /// Sets the tab label based on the group count.
        /// </summary>
        /// <param name="count">The group count.</param>
        private void SetGridTabLabel(int count)
        {
            // The label only changes when this control sits directly inside a dockable pane.
            // Otherwise the count is dropped.
            if (Parent is DockableWindow dockableWindow)
            {
                dockableWindow.Pane.Text = Shared.LevelManager.PaneLabel(count);
            }
        }

        /// <summary>
        /// Clears the selection in the group grid.
        /// </summary>
        private void ClearGridSelection()
        {
            _groupGrid.ClearSelection();
            _selectedGroup = null;
        }

        /// <summary>
        /// Recalculates column widths within the group grid so that columns respect the minimum width.
        /// </summary>
        private void RecalculateColumnWidths()
        {
            foreach (DataGridViewColumn c in _groupGrid.Columns)
            {
                // Measures each column against its displayed cells, then freezes the result.
                // Widths stay fixed afterwards, and the user can still resize them. For example, a
                // Name column whose content measures 20 pixels is widened to its minimum of 35.
                _groupGrid.Columns[c.Index].AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
                int newWidth = (_groupGrid.Columns[c.Index].Width < _groupGrid.Columns[c.Index].MinimumWidth) ? _groupGrid.Columns[c.Index].MinimumWidth : _groupGrid.Columns[c.Index].Width;
                _groupGrid.Columns[c.Index].AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                _groupGrid.Columns[c.Index].Width = newWidth;
            }
        }

        private void LoadDataGroupGrid()
        {
            if (_groupGrid != null)
            {
                try
                {
                    // Empties the grid before a new binding source replaces the old one.
                    _groupGrid.Rows.Clear();

                    IEnumerable<Group>? groups = DataProviderService.Groups;
                    // With no groups, the previous binding and the tab label are left as they
                    // were.
                    if (groups != null)
                    {
                        // Every group is wrapped in its own row model. The list is rebuilt rather
                        // than merged, so any earlier row references become stale.
                        _bindingList = new SortableBindingList<GroupGridViewModel>(groups.AsQueryable().Select(group => new GroupGridViewModel(group, DataProviderService)).ToList());
                        _bindingSource = new BindingSource(_bindingList, null);
                        _groupGrid.DataSource = _bindingSource;
                        //set tab label
                        SetGridTabLabel(_bindingList.Count);
                    }

                }
                finally
                {
                    // Runs even if loading throws, so column widths are re-measured and no stale
                    // selection or remembered row survives.
                    RecalculateColumnWidths();
                    ClearGridSelection();
                }

            }
        }

        /// <summary>
        /// Handles the KeyUp event of the GroupListControl.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.Input.KeyEventArgs"/> instance containing the event data.</param>
        private void GroupListControl_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Converts the WPF key event and raises it as this control's own KeyUp. Listeners see
            // keys from either view the same way.
            OnKeyUp(e.ToWinForms());
        }

        /// <summary>
        /// Described the keys to handle while a datagridview with a group has focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupGrid_KeyUp(object sender, KeyEventArgs e)
        {
            // Delete without Alt is handled here and not passed on. Every other key is forwarded
            // to this control's KeyUp listeners.
            if (e.KeyValue == (int)Keys.Delete && !e.Alt)
            {
                // MultiSelect is off, so the first selected row is the only one. Rows whose group
                // no longer exists in the service are skipped.
                if (sender is DataGridView gridView && gridView.SelectedRows.Count > 0 && gridView.SelectedRows[0].DataBoundItem is GroupGridViewModel selectedGroup)
                {
                    Group? group = DataProviderService.FindGroup(selectedGroup.UniqueId);
                    if (group != null)
                    {
                        DeleteGroup(group);
                    }
                }

            }
            else
            {
                OnKeyUp(e);
            }
        }

        private void GroupGrid_DataBindingComplete(object? sender, DataGridViewBindingCompleteEventArgs e)
        {
            // Only a full reset rebinds all rows. Other list changes leave the current selection
            // in place.
            if (_selectedGroup != null && e.ListChangedType == ListChangedType.Reset)
            {
                var rows = _groupGrid.Rows.Cast<DataGridViewRow>();
                if (rows.Any())
                {
                    // Reads the hidden UniqueId column, which holds a Guid, to find the row that
                    // was selected before the rebind.
                    var matchingRow = rows.FirstOrDefault(x => (Guid)x.Cells["UniqueId"].Value == _selectedGroup.UniqueId);
                    if (matchingRow != null)
                    {
                        matchingRow.Selected = true;
                    }
                }
            }
        }

        private void GroupGrid_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {

            // A row index of -1 means a column header was pressed. The row selected before the
            // header click is remembered so it can be reselected once a sort rebinds the grid.
            if (e.RowIndex == -1 && _groupGrid.SelectedRows.Count > 0 && _groupGrid.SelectedRows[0].DataBoundItem is GroupGridViewModel groupItem)
            {
                _selectedGroup = groupItem;
            }
        }
        /// <summary>
        /// Handles the MouseClick event for the header of the group grid.
        /// </summary>
        private void GroupGrid_ColumnHeaderMouseClick(object? sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // A right-click on a header offers only the New Group menu, shown at the screen
                // cursor.
                groupGridHeaderContextMenu.Show(Cursor.Position);
            }

            // If no row was remembered on mouse-down, the grid's own selection after the header
            // click is cleared.
            if (_selectedGroup == null)
            {
                ClearGridSelection();
            }

        }

        private void GroupGrid_MouseClick(object sender, MouseEventArgs e)
        {
            // Hit-testing is used because MouseClick also fires outside cells, where no row index
            // is given.
            DataGridView.HitTestInfo hitTestInfo;
            hitTestInfo = _groupGrid.HitTest(e.X, e.Y);

            // A right-click on a row moves the selection to that row before the menu opens, so the
            // menu acts on the row under the cursor.
            if (e.Button == MouseButtons.Right && hitTestInfo.RowIndex != -1)
            {
                ClearGridSelection();
                var hitRow = _groupGrid.Rows[hitTestInfo.RowIndex];
                if (hitRow != null)
                {
                    hitRow.Selected = true;
                    if (hitRow.DataBoundItem is GroupGridViewModel item)
                    {
                        Group? group = DataProviderService.FindGroup(item.UniqueId);
                        if (group != null)
                        {
                            _selectedGroup = item;
                            // The context-menu handlers read the target group back from this Tag
                            // through SelectedGroup. The menu opens only when the service still
                            // knows the group.
                            groupGridContextMenuItem.Tag = group;
                            groupGridContextMenuItem.Show(_groupGrid, e.Location);
                        }
                    }
                }
                else
                {
                    //a mouse click occurred on an place that did not have a row defined.
                    groupGridHeaderContextMenu.Show(_groupGrid, e.Location);
                }
            }
            else if (e.Button == MouseButtons.Left && hitTestInfo.RowIndex == -1 && hitTestInfo.ColumnIndex == -1)
            {
                // A left-click on empty space, outside any row or column, drops the selection.
                ClearGridSelection();
            }
        }

        /// <summary>
        /// Handles the DoubleClick event for the groups grid.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void GroupGrid_MouseDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // Double-clicks on a header do nothing here.
            if (e.RowIndex != -1)
            {
                Group? g;
                if (sender is DataGridView grid)
                {
                    // Acts on the selected row rather than the clicked cell. Under full-row
                    // selection these are normally the same row.
                    DataGridViewRow? selectedNode = DataGridViewUtil.SelectedGridNode(grid);
                    if (selectedNode != null && selectedNode.DataBoundItem is GroupGridViewModel item)
                    {
                        g = DataProviderService.FindGroup(item.UniqueId);
                        if (g != null)
                        {
                            EditGroup(g);
                        }
                    }
                    else
                    {
                        // The selected row holds no group row model, so the selection is cleared.
                        ClearGridSelection();
                    }
                }
            }


        }

        /// <summary>
        /// Handles the Click event for the context menu item 'Edit ...' in the group grid.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void GroupGridContextMenuItemEdit_Click(object sender, EventArgs e)
        {
            // SelectedGroup is the Group stored in the menu's Tag by the last right-click on a
            // row.
            EditGroup(SelectedGroup!);
        }

        /// <summary>
        /// Handles the Click event for the context menu item 'Delete' in the group grid.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void GroupGridContextMenuItemDelete_Click(object sender, EventArgs e)
        {
            // Goes through the same confirmation and row lookup as the Delete key.
            DeleteGroup(SelectedGroup!);
        }

        /// <summary>
        /// Handles the Click event for the context menu item 'History ...'.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void GroupGridContextMenuItemHistory_Click(object sender, EventArgs e)
        {
            // Uses the images passed to Initialize and the group taken from the menu's Tag.
            HistoryDialog.ShowHistory(TreeImages!, DataProviderService, SelectedGroup!);
        }

        /// <summary>
        /// Handles the Click event for the context menu item 'Permissions ...'
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GroupGridContextMenuItemShowPermissions_Click(object sender, EventArgs e)
        {
            ShowPermissions(SelectedGroup!);
        }

        private void ShowPermissions(Subject group)
        {
            // Also reached from the cloud view through ViewModel_ShowDialog, which is why it takes
            // a Subject rather than a row.
            var viewModel = new SubjectPermissionsViewModel(DataProviderService, group);
            var sp = new SubjectPermissionsDialog(viewModel);
            viewModel.NameLinkClicked += Dialog_NameLinkClicked;
            // Both subscriptions are removed when the dialog's view model closes, so a closed
            // dialog does not keep calling into this control.
            viewModel.Closing += SubjectPermissionsViewModel_Closing;
            sp.ShowFromWinForms(this);
        }

        private void SubjectPermissionsViewModel_Closing(object? sender, EventArgs e)
        {
            if (sender is SubjectPermissionsViewModel viewModel)
            {
                viewModel.NameLinkClicked -= Dialog_NameLinkClicked;
                viewModel.Closing -= SubjectPermissionsViewModel_Closing;
            }
        }

        private void Dialog_NameLinkClicked(object? sender, LevelEventArgs e)
        {
            // Links without a level are ignored rather than forwarded.
            if (e != null && e.Level != null)
            {
                OnNameLinkClicked(e.Level);
            }
        }

        /// <summary>
        /// Handles the Click event for the context menu item 'New Group...'.
        /// </summary>
        private void AddGroupContextItem_Click(object sender, EventArgs e)
        {
            NewGroup();
        }

        /// <summary>
        /// Gets the data provider container.
        /// </summary>
        private IDataProviderServiceContainer? DataProviderContainer { get; set; }

        /// <summary>
        /// Gets the service used to look up data.
        /// </summary>
        private IDataProviderService DataProviderService
        {
            get
            {
                // Throws until Initialize has stored a container whose service is set, and also if
                // that service is later cleared.
                if (DataProviderContainer?.DataProviderService == null)
                {
                    throw new InvalidOperationException("DataProviderService should not be null.");
                }
                return DataProviderContainer.DataProviderService;
            }
        }

        private ImageList? TreeImages { get; set; }

        /// <summary>
        /// Gets the function that saves data asynchronously.
        /// </summary>
        private Func<System.Threading.Tasks.Task>? SerializeDataAsyncFunc { get; set; }

        /// <summary>
        /// Gets the currently selected group in the group grid as kept in the context menu's Tag property.
        /// </summary>
        private Group? SelectedGroup => (Group?)groupGridContextMenuItem.Tag;

        /// <summary>
        /// Deletes the provided group.
        /// </summary>
        /// <param name="group">The group to delete.</param>
        private void DeleteGroup(Group group)
        {
            // Confirmation comes first. If the group has no row in the grid after that, nothing is
            // deleted from the service either.
            if (IsDeletionConfirmed(group.Name))
            {
                GroupGridViewModel? g = _bindingList.FirstOrDefault(x => x.UniqueId == group.UniqueId);
                if (g != null)
                {
                    DataProviderService.Delete(group);
                    // Removing the row from the bound list removes it from the grid without a full
                    // reload.
                    _bindingList.Remove(g);
                    //Reset tab label to display current group count
                    SetGridTabLabel(_bindingList.Count);

                    // Reads the group's member ids after the service call. The user-grid reload is
                    // requested only when the deleted group had members.
                    if (group.UserIds.Any())
                    {
                        // The group had members; the user grid is reloaded to reflect the deletion
                        OnNeedUserGridReloaded();
                    }
                }
            }
        }

        private void AddGroup(Group group)
        {
            // Unlike UpdateGroup, adding rebuilds the whole local grid. The new row therefore gets
            // its data from the service.
            DataProviderService.AddGroup(group);
            LoadData(null);
        }

        /// <summary>
        /// Shows a dialog to edit the given group.
        /// </summary>
        /// <param name="g">The group to edit.</param>
        private void EditGroup(Group g)
        {
            using GroupPropertiesDialog dialog = new(DataProviderService);
            // The dialog edits a copy of the fields. The group changes only when OK is pressed,
            // through Write.
            dialog.Read(g);
            dialog.ShowDialog();
            if (dialog.DialogResult == DialogResult.OK)
            {
                dialog.Write(g);
                // Saves the change to the service and refreshes the matching grid row.
                UpdateGroup(g);
            }
        }

        /// <summary>
        /// Shows a dialog to create a new group and adds it to the group grid.
        /// </summary>
        private void NewGroupForGroupGrid()
        {
            // A fresh Group is filled by the dialog and added only if the user presses OK.
            Group g = new();
            using GroupPropertiesDialog dialog = new(DataProviderService);
            // Marked as new before Read so the dialog treats the blank group as a creation.
            dialog.SetIsNewGroup();
            dialog.Read(g);
            dialog.ShowDialog();
            if (dialog.DialogResult == DialogResult.OK)
            {
                dialog.Write(g);
                AddGroup(g);
            }
        }

        private void EnsureGroupListControlInitialized()
        {
            // The WPF control and its host are built once and reused across mode switches.
            if (_groupListControl == null)
            {
                InitializeGroupListControl();
            }
        }

        private void EnsureViewModelInitialized(SubjectContainer sc)
        {
            if (_viewModel != null)
            {
                // Detaches the old view model's handlers first, so a reload does not leave
                // duplicate subscriptions.
                ClearViewModel();
            }
            CreateViewModel(sc);
            // The pane label uses the container's group count, not a count from the data provider.
            SetGridTabLabel(sc.Groups.Count);
        }

        /// <summary>
        /// Creates and configures a view model to be used by the group list control.
        /// </summary>
        /// <param name="sc">The view model dependencies.</param>
        private void CreateViewModel(SubjectContainer sc)
        {
            // Passes this control to the view model, which implements IAccessTokenContainer and
            // IGroupControl.
            _viewModel = new GroupListViewModel(sc, this);

            // Handle domain-specific events
            _viewModel.ShowGroupDialog += ViewModel_ShowGroupDialog;

            // Handle generic events inherited from the base list view model
            _viewModel.ShowDialog += ViewModel_ShowDialog;
            _viewModel.OperationCompleted += ViewModel_OperationCompleted;
            _viewModel.Deleting += ViewModel_Deleting;

            _viewModel.Error += ViewModel_Error;

            // This requires EnsureGroupListControlInitialized to have run, which SetMode does in
            // cloud mode.
            _groupListControl!.DataContext = _viewModel;
            _groupListControl.KeyUp += GroupListControl_KeyUp;
        }

        /// <summary>
        /// Resets the view model.
        /// </summary>
        private void ClearViewModel()
        {
            if (_viewModel != null)
            {
                // Unhooks the WPF control before the view-model events. The list then stops
                // showing the old view model before its handlers go away.
                _groupListControl!.DataContext = null;
                _groupListControl.KeyUp -= GroupListControl_KeyUp;
                _viewModel.ShowGroupDialog -= ViewModel_ShowGroupDialog;
                _viewModel.ShowDialog -= ViewModel_ShowDialog;
                _viewModel.OperationCompleted -= ViewModel_OperationCompleted;
                _viewModel.Error -= ViewModel_Error;
                _viewModel.Deleting -= ViewModel_Deleting;
                _viewModel = null;
            }
        }

        /// <summary>
        /// Begins the process to create a WPF control that is to be used to provide an alternate display of groups.
        /// </summary>
        private void InitializeGroupListControl()
        {
            _groupListControl = new GroupListControl();
            // The host fills row 1 of groupPanel, the same cell as the local grid, and SetMode
            // shows one of the two.
            _adminCenterGroupGridHost.Child = _groupListControl;
            _adminCenterGroupGridHost.Dock = DockStyle.Fill;
            _adminCenterGroupGridHost.Location = new System.Drawing.Point(0, 0);
            _adminCenterGroupGridHost.Margin = System.Windows.Forms.Padding.Empty;
            _adminCenterGroupGridHost.Name = "adminCenterGroupGridHost";
            _adminCenterGroupGridHost.Size = new System.Drawing.Size(692, 392);
            _adminCenterGroupGridHost.TabIndex = 0;
            _adminCenterGroupGridHost.Text = "elementHost1";
            groupPanel.Controls.Add(_adminCenterGroupGridHost, 0, 1);
        }

        private void ViewModel_ShowGroupDialog(object? sender, ShowGroupDialogEventArgs e)
        {
            var dialog = new GroupDialog(e.ViewModel);
            bool? isOk = ZalvaTro.UtilWpf.Presentation.ShowDialogFromWinForms(dialog, this, true);
            // A null result from the WPF dialog counts as not accepted.
            e.IsDialogAccepted = isOk ?? false;
        }

        private void ViewModel_ShowDialog(object? sender, ShowDialogEventArgs e)
        {
            switch (e.DialogType)
            {
                case ShowDialogType.History:
                    // Looks up the local Group by the subject's id. If none is found, the dialog
                    // is silently skipped.
                    if (UserGroupUtils.GetGroupForSsoId(e.SubjectId, DataProviderService) is Group historyGroup)
                    {
                        HistoryDialog.ShowHistory(TreeImages!, DataProviderService, historyGroup);
                    }
                    break;
                case ShowDialogType.Permissions:

                    if (UserGroupUtils.GetGroupForSsoId(e.SubjectId, DataProviderService) is Group permissionsGroup)
                    {
                        ShowPermissions(permissionsGroup);
                    }
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// As an async void event handler it has no caller to receive exceptions, so everything is
        /// caught and logged here.
        /// </summary>
        private async void ViewModel_OperationCompleted(object? sender, OperationCompletedEventArgs e)
        {
            try
            {
                await HandleOperationCompleted(e);
                // Only adding and deleting change the count. Edits leave the tab label as it is.
                if (sender is GroupListViewModel viewModel && (e.Type == OperationType.Add || e.Type == OperationType.Delete))
                {
                    SetGridTabLabel(viewModel.Groups.Count);
                }
            }
            catch (Exception exception)
            {
                Logger.Error("Unexpected exception handling OperationCompleted in Group Grid.", exception);
            }

        }

        private async System.Threading.Tasks.Task HandleOperationCompleted(OperationCompletedEventArgs e)
        {
            // Any other kind of view model is logged and ignored, with no change to the data
            // provider.
            if (e.ViewModel is not GroupViewModel viewModel)
            {
                Logger.Error("OperationCompleted for group does not contain a GroupViewModel instance.");
                return;
            }
            switch (e.Type)
            {
                case OperationType.Add:
                    // The new group is created from the view model's data by UserGroupUtils.
                    UserGroupUtils.AddNewGroupViewModel(viewModel, DataProviderService);
                    break;
                case OperationType.Edit:
                    {
                        Group? group = UserGroupUtils.GetGroupForSsoId(viewModel.Id, DataProviderService);
                        if (group != null)
                        {
                            // Copies the edited name and the membership from the view model onto
                            // the local Group.
                            group.Name = viewModel.Name; //OperationType.Edit allows name change in view model, as ViewModel serves as edit viewmodel)
                            UserGroupUtils.ApplyUsersFromViewModel(group, viewModel, DataProviderService);
                        }
                    }
                    break;
                case OperationType.Delete:
                    {
                        Group? group = UserGroupUtils.GetGroupForSsoId(viewModel.Id, DataProviderService);
                        if (group != null)
                        {
                            // Checked before DeleteItem, so the result describes the group as it
                            // was before it was removed.
                            bool hasPermissions = UserGroupUtils.HasPermissions(DataProviderService, group);
                            DataProviderService.DeleteItem(group);
                            if (hasPermissions)
                            {
                                //force save of data because permissions were checked in confirm deletion prompt.
                                await SaveAsync();
                            }
                        }
                    }
                    break;
                default:
                    // no action required
                    break;
            }

        }

        private void ViewModel_Deleting(object? sender, DeletingEventArgs e)
        {
            // Unexpected view models cancel the deletion instead of letting it go ahead.
            if (e.ViewModel is not GroupViewModel group)
            {
                Logger.Error("DeletingEventArgs for user does not contain a GroupViewModel instance.");
                e.Canceled = true;
                return;
            }
            var g = UserGroupUtils.GetGroupForSsoId(group.Id, DataProviderService);
            if (g == null)
            {
                // Returns without setting Canceled, so the argument's existing value decides
                // whether the deletion proceeds.
                Logger.WarnFormat("Could not find group for id={0} and name={1}.", group.Id, group.GetName());
                return;
            }
            // Unsaved changes on the group block deletion, and the user is told why.
            if (!UserGroupUtils.CheckPendingChanges(DataProviderService, g))
            {
                UserGroupUtils.ShowPendingChangesMessage(this, "deleting", "group");
                e.Canceled = true;
                return;
            }

            // Cancels unless the user answers Yes.
            e.Canceled = !IsDeletionConfirmed(group.GetName());

        }

        private void ViewModel_Error(object? sender, OperationErrorEventArgs e)
        {
            UserGroupUtils.ShowErrorMessageForException(this, e, "group", "users");
        }

        private static bool IsDeletionConfirmed(string groupName)
        {
            // Builds the prompt text around the group name passed in. Any answer other than Yes
            // counts as no.
            DialogResult result = MessageBox.Show(
                    "Are you sure you want to delete the group '" + groupName + "'?",
                    "Confirm Group Deletion",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning);
            return result == DialogResult.Yes;
        }

        /// <summary>
        /// Invokes the save function and waits for it to complete, if one is available.
        /// </summary>
        private async System.Threading.Tasks.Task SaveAsync()
        {
            if (SerializeDataAsyncFunc != null)
            {
                // Awaits the save function supplied to Initialize, and does nothing when none was
                // given.
                await SerializeDataAsyncFunc.Invoke();
            }
        }

        /// <summary>
        /// Handles the Click event for the new group button.
        /// </summary>
        private void GroupNewButton_Click(object sender, EventArgs e)
        {
            NewGroup();
        }

        private void OnNameLinkClicked(ILevel level)
        {
            // No one is notified when there are no subscribers.
            NameLinkClicked?.Invoke(this, new LevelEventArgs(level));
        }

        private void OnNeedUserGridReloaded()
        {
            NeedUserGridReloaded?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            // components owns both context menus, since they were created with it. The grid, panel
            // and WPF host are disposed by the base control as its children.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Designer fields. The grid's four columns are renamed at runtime by the constructor, and
        /// the UniqueId column is hidden.
        /// </summary>
        private IContainer? components;
        private DataGridView _groupGrid;
        private DataGridViewTextBoxColumn _groupsNameColumn;
        private DataGridViewTextBoxColumn _groupsDescriptionColumn;
        private DataGridViewTextBoxColumn _groupsMembersColumn;
        private DataGridViewTextBoxColumn _groupsUniqueIdColumn;
        private ContextMenuStrip groupGridHeaderContextMenu;
        private ToolStripMenuItem addGroupContextItem;
        /// <summary>
        /// Row context menu, whose Tag carries the Group that its Edit, Delete, Permissions and
        /// History items act on.
        /// </summary>
        private ContextMenuStrip groupGridContextMenuItem;
        private ToolStripMenuItem groupGridContextMenuItemEdit;
        private ToolStripMenuItem groupGridContextMenuItemDelete;
        private ToolStripSeparator groupMenuSeparator;
        private ToolStripMenuItem groupGridContextMenuItemShowPermissions;
        private ToolStripMenuItem groupGridContextMenuItemHistory;
        private TableLayoutPanel groupPanel;
        private BlueMenuButton groupNewButton;

        /// <summary>
        /// Builds the layout. The grid allows neither adding nor deleting rows by the user, and
        /// cells are not edited in place. Single, full-row selection means SelectedRows[0] is the
        /// one chosen group. groupPanel puts the New Group button in an auto-sized row 0 and the
        /// grid in a row 1 that fills the rest. Both context menus are created with components, so
        /// Dispose releases them.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            DataGridViewCellStyle columnHeadersCellStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle defaultCellStyle = new DataGridViewCellStyle();
            _groupGrid = new DataGridView();
            _groupsNameColumn = new DataGridViewTextBoxColumn();
            _groupsDescriptionColumn = new DataGridViewTextBoxColumn();
            _groupsMembersColumn = new DataGridViewTextBoxColumn();
            _groupsUniqueIdColumn = new DataGridViewTextBoxColumn();
            groupGridHeaderContextMenu = new ContextMenuStrip(components);
            addGroupContextItem = new ToolStripMenuItem();
            groupGridContextMenuItem = new ContextMenuStrip(components);
            groupGridContextMenuItemEdit = new ToolStripMenuItem();
            groupGridContextMenuItemDelete = new ToolStripMenuItem();
            groupMenuSeparator = new ToolStripSeparator();
            groupGridContextMenuItemShowPermissions = new ToolStripMenuItem();
            groupGridContextMenuItemHistory = new ToolStripMenuItem();
            groupPanel = new TableLayoutPanel();
            groupNewButton = new BlueMenuButton();
            ((ISupportInitialize)_groupGrid).BeginInit();
            groupGridHeaderContextMenu.SuspendLayout();
            groupGridContextMenuItem.SuspendLayout();
            groupPanel.SuspendLayout();
            SuspendLayout();
            // 
            // _groupGrid
            // 
            _groupGrid.AllowUserToAddRows = false;
            _groupGrid.AllowUserToDeleteRows = false;
            _groupGrid.AllowUserToOrderColumns = true;
            _groupGrid.AllowUserToResizeRows = false;
            _groupGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCellsExceptHeader;
            _groupGrid.BackgroundColor = System.Drawing.Color.White;
            _groupGrid.BorderStyle = BorderStyle.None;
            _groupGrid.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
            columnHeadersCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            columnHeadersCellStyle.BackColor = System.Drawing.Color.FromArgb(234, 236, 237);
            columnHeadersCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            columnHeadersCellStyle.Padding = new System.Windows.Forms.Padding(4, 0, 4, 0);
            columnHeadersCellStyle.SelectionBackColor = System.Drawing.Color.Gainsboro;
            columnHeadersCellStyle.SelectionForeColor = System.Drawing.SystemColors.WindowText;
            columnHeadersCellStyle.WrapMode = DataGridViewTriState.True;
            _groupGrid.ColumnHeadersDefaultCellStyle = columnHeadersCellStyle;
            _groupGrid.ColumnHeadersHeight = 30;
            _groupGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            _groupGrid.Columns.AddRange(new DataGridViewColumn[] { _groupsNameColumn, _groupsDescriptionColumn, _groupsMembersColumn, _groupsUniqueIdColumn });
            defaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            defaultCellStyle.BackColor = System.Drawing.SystemColors.Window;
            defaultCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            defaultCellStyle.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            defaultCellStyle.SelectionBackColor = System.Drawing.Color.Gainsboro;
            defaultCellStyle.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            defaultCellStyle.WrapMode = DataGridViewTriState.False;
            _groupGrid.DefaultCellStyle = defaultCellStyle;
            _groupGrid.Dock = DockStyle.Fill;
            _groupGrid.EditMode = DataGridViewEditMode.EditProgrammatically;
            _groupGrid.EnableHeadersVisualStyles = false;
            _groupGrid.GridColor = System.Drawing.Color.FromArgb(234, 236, 237);
            _groupGrid.Location = new System.Drawing.Point(0, 36);
            _groupGrid.Margin = new System.Windows.Forms.Padding(0);
            _groupGrid.MultiSelect = false;
            _groupGrid.Name = "_groupGrid";
            _groupGrid.RowHeadersVisible = false;
            _groupGrid.RowTemplate.Height = 30;
            _groupGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            _groupGrid.Size = new System.Drawing.Size(807, 416);
            _groupGrid.TabIndex = 5;
            _groupGrid.TabStop = false;
            _groupGrid.CellDoubleClick += GroupGrid_MouseDoubleClick;
            _groupGrid.CellMouseDown += GroupGrid_CellMouseDown;
            _groupGrid.ColumnHeaderMouseClick += GroupGrid_ColumnHeaderMouseClick;
            _groupGrid.DataBindingComplete += GroupGrid_DataBindingComplete;
            _groupGrid.KeyUp += GroupGrid_KeyUp;
            _groupGrid.MouseClick += GroupGrid_MouseClick;
            // 
            // _groupsNameColumn
            // 
            _groupsNameColumn.DataPropertyName = "Name";
            _groupsNameColumn.HeaderText = "Name";
            _groupsNameColumn.MinimumWidth = 35;
            _groupsNameColumn.Name = "_groupsNameColumn";
            _groupsNameColumn.Width = 35;
            // 
            // _groupsDescriptionColumn
            // 
            _groupsDescriptionColumn.DataPropertyName = "Description";
            _groupsDescriptionColumn.HeaderText = "Description";
            _groupsDescriptionColumn.MinimumWidth = 62;
            _groupsDescriptionColumn.Name = "_groupsDescriptionColumn";
            _groupsDescriptionColumn.Width = 62;
            // 
            // _groupsMembersColumn
            // 
            _groupsMembersColumn.DataPropertyName = "Members";
            _groupsMembersColumn.HeaderText = "Members";
            _groupsMembersColumn.MinimumWidth = 52;
            _groupsMembersColumn.Name = "_groupsMembersColumn";
            _groupsMembersColumn.Width = 52;
            // 
            // _groupsUniqueIdColumn
            // 
            _groupsUniqueIdColumn.DataPropertyName = "UniqueId";
            _groupsUniqueIdColumn.HeaderText = "UniqueId";
            _groupsUniqueIdColumn.Name = "_groupsUniqueIdColumn";
            _groupsUniqueIdColumn.Visible = false;
            // 
            // groupGridHeaderContextMenu
            // 
            groupGridHeaderContextMenu.Items.AddRange(new ToolStripItem[] { addGroupContextItem });
            groupGridHeaderContextMenu.Name = "groupGridHeaderContextMenu";
            groupGridHeaderContextMenu.ShowImageMargin = false;
            groupGridHeaderContextMenu.Size = new System.Drawing.Size(119, 26);
            // 
            // addGroupContextItem
            // 
            addGroupContextItem.Name = "addGroupContextItem";
            addGroupContextItem.Size = new System.Drawing.Size(118, 22);
            addGroupContextItem.Text = "&New Group...";
            addGroupContextItem.Click += AddGroupContextItem_Click;
            // 
            // groupGridContextMenuItem
            // 
            groupGridContextMenuItem.Items.AddRange(new ToolStripItem[] { groupGridContextMenuItemEdit, groupGridContextMenuItemDelete, groupMenuSeparator, groupGridContextMenuItemShowPermissions, groupGridContextMenuItemHistory });
            groupGridContextMenuItem.Name = "groupGridContextMenuItem";
            groupGridContextMenuItem.ShowImageMargin = false;
            groupGridContextMenuItem.Size = new System.Drawing.Size(113, 98);
            // 
            // groupGridContextMenuItemEdit
            // 
            groupGridContextMenuItemEdit.Name = "groupGridContextMenuItemEdit";
            groupGridContextMenuItemEdit.Size = new System.Drawing.Size(112, 22);
            groupGridContextMenuItemEdit.Text = "&Edit...";
            groupGridContextMenuItemEdit.Click += GroupGridContextMenuItemEdit_Click;
            // 
            // groupGridContextMenuItemDelete
            // 
            groupGridContextMenuItemDelete.Name = "groupGridContextMenuItemDelete";
            groupGridContextMenuItemDelete.Size = new System.Drawing.Size(112, 22);
            groupGridContextMenuItemDelete.Text = "&Delete";
            groupGridContextMenuItemDelete.Click += GroupGridContextMenuItemDelete_Click;
            // 
            // groupMenuSeparator
            // 
            groupMenuSeparator.Name = "groupMenuSeparator";
            groupMenuSeparator.Size = new System.Drawing.Size(109, 6);
            // 
            // groupGridContextMenuItemShowPermissions
            // 
            groupGridContextMenuItemShowPermissions.Name = "groupGridContextMenuItemShowPermissions";
            groupGridContextMenuItemShowPermissions.Size = new System.Drawing.Size(112, 22);
            groupGridContextMenuItemShowPermissions.Text = "&Permissions";
            groupGridContextMenuItemShowPermissions.Click += GroupGridContextMenuItemShowPermissions_Click;
            // 
            // groupGridContextMenuItemHistory
            // 
            groupGridContextMenuItemHistory.Name = "groupGridContextMenuItemHistory";
            groupGridContextMenuItemHistory.Size = new System.Drawing.Size(112, 22);
            groupGridContextMenuItemHistory.Text = "&History";
            groupGridContextMenuItemHistory.Click += GroupGridContextMenuItemHistory_Click;
            // 
            // groupPanel
            // 
            groupPanel.BackColor = System.Drawing.Color.White;
            groupPanel.ColumnCount = 1;
            groupPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            groupPanel.Controls.Add(_groupGrid, 0, 1);
            groupPanel.Controls.Add(groupNewButton, 0, 0);
            groupPanel.Dock = DockStyle.Fill;
            groupPanel.Location = new System.Drawing.Point(0, 0);
            groupPanel.Margin = new System.Windows.Forms.Padding(0);
            groupPanel.Name = "groupPanel";
            groupPanel.RowCount = 2;
            groupPanel.RowStyles.Add(new RowStyle());
            groupPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            groupPanel.Size = new System.Drawing.Size(807, 452);
            groupPanel.TabIndex = 6;
            // 
            // groupNewButton
            // 
            groupNewButton.Location = new System.Drawing.Point(10, 0);
            groupNewButton.Margin = new System.Windows.Forms.Padding(10, 5, 0, 5);
            groupNewButton.Name = "groupNewButton";
            groupNewButton.Size = new System.Drawing.Size(89, 31);
            groupNewButton.TabIndex = 6;
            groupNewButton.Text = "New Group";
            groupNewButton.Click += GroupNewButton_Click;
            // 
            // GroupGridControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupPanel);
            Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            Name = "GroupGridControl";
            Size = new System.Drawing.Size(807, 452);
            ((ISupportInitialize)_groupGrid).EndInit();
            groupGridHeaderContextMenu.ResumeLayout(false);
            groupGridContextMenuItem.ResumeLayout(false);
            groupPanel.ResumeLayout(false);
            groupPanel.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
