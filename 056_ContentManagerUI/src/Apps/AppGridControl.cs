/*
 * Hosts a tree grid of sign apps and app categories, a small button bar and three context menus,
 * and turns each user action into calls on an AppGridController or on the MainFormMediator passed
 * to Initialize. Initialize must run before the grid is used, because DataProvider and
 * DragDropHandler read through that mediator and return null until it is set. A right-click stores
 * the clicked app or category in appGridContextMenu.Tag, and SelectedAppOrCategory reads it back.
 * The menu's Opening handler hides the items and rebuilds them for a single or multiple selection,
 * and the click handlers then act on the stored item. Actions that change the category tree are
 * followed by RefreshAppGrid, which reloads the grid through the controller.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZALVATRO.Import.Apps;
using static Logging;
using NineRays.Windows.Forms.Grids;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Saving;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.ViewModels.Settings;
using ContentManager.UI.ViewModels.Workflow;
using ContentManager.UI.Wpf.Apps;
using ContentManager.UI.Wpf.Preview;
using ContentManager.UI.Wpf.Settings;
using ContentManager.UI.Wpf.Workflow;
using ContentManager.UI.TreeGrid;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;

namespace ContentManager.UI.Apps;

public partial class AppGridControl : UserControl
{
    /// <summary>
    /// Created as a field initializer, so it already exists when InitializeComponent hooks up the
    /// handlers that use it.
    /// </summary>
    public AppGridController Controller { get; } = new();

    /// <summary>
    /// InitializeComponent must run first so that _appGrid exists before it is wrapped and handed
    /// to the controller as its view.
    /// </summary>
    public AppGridControl()
    {
        InitializeComponent();

        // Cleanup removes this same subscription, so the two calls must stay paired.
        Controller.GridLabelUpdateRequested += GridControlUtil.GridLabelUpdateRequested;

        Controller.SetViewIntegration(new FlyGridWrapper(_appGrid));
    }
    /// <summary>
    /// Returns null until Initialize sets the mediator; handlers that read it assume that has
    /// already happened.
    /// </summary>
    private IDataProviderService DataProvider
    {
        get { return _mediator?.DataProvider; }
    }

    /// <summary>
    /// Reads NodeDragDropHandler from the mediator and is null before Initialize. AppGrid_MouseDown
    /// calls it without a null check.
    /// </summary>
    private ControlDragDropHandler DragDropHandler
    {
        get { return _mediator?.NodeDragDropHandler; }
    }

    private MainFormMediator _mediator;
    /// <summary>
    /// Registers the grid with the mediator's drag-drop handler, applies the shared stylist and
    /// image list, and then passes the mediator on to the controller.
    /// </summary>
    public void Initialize(MainFormMediator mediator, FlyGridStylist stylist, ImageList treeImages)
    {
        _mediator = mediator;
        _mediator.DragDropHandler.Register(_appGrid);

        _appGrid.Stylist = stylist;
        _appGrid.Images = treeImages;

        Controller.Initialize(mediator);
    }

    /// <summary>
    /// Detaches the grid event handlers that the designer wired, plus the label-update
    /// subscription. The context menu and button handlers stay attached.
    /// </summary>
    public void Cleanup()
    {
        _appGrid.KeyUp -= AppGrid_KeyUp;
        _appGrid.MouseClick -= AppGrid_MouseClick;
        _appGrid.MouseDoubleClick -= AppGrid_MouseDoubleClick;
        _appGrid.MouseDown -= AppGrid_MouseDown;
        _appGrid.DragOver -= AppGrid_DragOver;
        _appGrid.DragDrop -= AppGrid_DragDrop;

        Controller.GridLabelUpdateRequested -= GridControlUtil.GridLabelUpdateRequested;
    }

    public TreeGrid.TreeGrid AppGrid { get { return _appGrid; } }

    /// <summary>
    /// Holds the item that was last right-clicked, not a live read of the grid selection. It is
    /// null after a click on blank space, and in the shown code the Tag only ever holds a SignApp,
    /// a SignAppCategory or null.
    /// </summary>
    public ILevel SelectedAppOrCategory { get { return (ILevel)appGridContextMenu.Tag; } }

    /// <summary>
    /// A null state leaves the grid's current layout as it is.
    /// </summary>
    public void RestoreGridState(FlyGridState appGridState)
    {
        if (appGridState != null)
        {
            appGridState.Restore(_appGrid);
        }
    }

    /// <summary>
    /// With users, the New Category button follows the root-category permission check. Without
    /// users but with a connection, it is enabled outright. With neither, its current state is left
    /// unchanged.
    /// </summary>
    public void SetControlEnablement(bool hasUsers, bool hasConnection)
    {
        if (hasUsers)
        {
            appsNewCategoryButton.Enabled = Controller.OpChecker.CanCreateRootAppCategory(DataProvider);
        }
        else
        {
            if (hasConnection)
            {
                appsNewCategoryButton.Enabled = true;
            }
        }
    }

    /// <summary>
    /// A null parent creates a root category. The grid reloads only when the controller reports
    /// that a category was added.
    /// </summary>
    private void AppsNewCategoryButton_Click(object sender, EventArgs e)
    {
        if (Controller.CreateAndAddAppCategory(null))
        {
            RefreshAppGrid();
        }
    }

    private void AppsImportButton_Click(object sender, EventArgs e)
    {
        Controller.ImportApp(null);
    }

    /// <summary>
    /// Only nodes that the controller holds a value for are registered as drag sources. Clicks on
    /// empty grid space start no drag.
    /// </summary>
    private void AppGrid_MouseDown(object sender, MouseEventArgs e)
    {
        var hitNode = Controller.GridHitTest(e.Location);
        if (hitNode != null && Controller.ContainsValue(hitNode))
        {
            DragDropHandler.RegisterMouseDown(
                e, hitNode, DragDropEffects.All, _appGrid);
        }
    }

    /// <summary>
    /// A left double-click opens the app editor for an app, or the category editor for a category.
    /// Only a confirmed category edit reloads the grid.
    /// </summary>
    private void AppGrid_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Left)
        {
            var hitNode = Controller.GridHitTest(e.Location);
            var level = Controller.LevelFromNode(hitNode);
            var signApp = level as SignApp;
            if (signApp != null)
            {
                Controller.EditApp(signApp, null);
            }
            else
            {
                var signAppCategory = level as SignAppCategory;
                if (signAppCategory != null)
                {
                    if (Controller.EditAppCategory(signAppCategory))
                    {
                        RefreshAppGrid();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A right-click on blank space clears the item menu's Tag so that no stale item remains, then
    /// shows the header menu. A right-click on an app or a category stores it in the Tag and shows
    /// the item menu. Other nodes get no menu.
    /// </summary>
    private void AppGrid_MouseClick(object sender, MouseEventArgs e)
    {
        if (e.Button == MouseButtons.Right)
        {
            var hitNode = Controller.AppGridMouseClickHitTest(new Point(e.X, e.Y),
                                                              out var onBlankSpace);
            if (onBlankSpace)
            {
                appGridContextMenu.Tag = null;
                appGridHeaderContextMenu.Show(_appGrid, e.Location);
            }
            else if (hitNode != null)
            {
                var appGridValue = Controller.LevelFromNode(hitNode);
                var app = appGridValue as SignApp;
                var appCategory = appGridValue as SignAppCategory;
                if (app != null)
                {
                    appGridContextMenu.Tag = app;
                    appGridContextMenu.Show(_appGrid, e.Location);
                }
                else if (appCategory != null)
                {
                    appGridContextMenu.Tag = appCategory;
                    appGridContextMenu.Show(_appGrid, e.Location);
                }
            }
        }
    }

    /// <summary>
    /// Delete without Alt removes the selected apps and categories. Every key, Delete included, is
    /// then passed on to the mediator's floating-pane handling.
    /// </summary>
    private void AppGrid_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.KeyValue == (int)Keys.Delete && e.Alt == false)
        {
            var appItems = Controller.GetSelectedAppItems(SelectedAppOrCategory);
            Controller.DeleteAppsAndCategories(appItems);
        }

        _mediator.HandleFloatingPaneKeyUp(e);
    }

    /// <summary>
    /// The provider's category and app lookups let the shared helper resolve the dragged and target
    /// nodes and set the allowed drop effect.
    /// </summary>
    private void AppGrid_DragOver(object sender, DragEventArgs e)
    {
        var provider = DataProvider;
        GridControlUtil.TemplateOrAppGridDragOver(
            e, Controller, provider.FindAppCategory, provider.FindApp);
    }

    /// <summary>
    /// A non-null result carries the target category in Item1 and the moved items in Item2. The
    /// grid reloads only if the controller reports a move.
    /// </summary>
    private void AppGrid_DragDrop(object sender, DragEventArgs e)
    {
        var provider = DataProvider;
        var result = GridControlUtil.TemplateOrAppGridItemsMoved(
            e, Controller, provider.FindAppCategory, provider.FindApp);
        if (result != null)
        {
            var category = (SignAppCategory)result.Item1;
            var items = result.Item2;

            if (Controller.MoveToAppCategory(items, category))
            {
                RefreshAppGrid();
            }
        }
    }

    private void AppGridHeaderContextMenuImport_Click(object sender, EventArgs e)
    {
        Controller.ImportApp(null);
    }

    private void AppGridHeaderContextMenuAddCategory_Click(object sender, EventArgs e)
    {
        if (Controller.CreateAndAddAppCategory(null))
        {
            RefreshAppGrid();
        }
    }

    /// <summary>
    /// Recomputed each time the menu opens, so a change in permissions takes effect on the next
    /// right-click.
    /// </summary>
    private void AppGridHeaderContextMenu_Opening(object sender, CancelEventArgs e)
    {
        appGridHeaderContextMenuAddCategory.Enabled = Controller.OpChecker.CanCreateRootAppCategory(DataProvider);
    }

    /// <summary>
    /// Each opening first hides every ToolStripMenuItem. Separators are not ToolStripMenuItems and
    /// are left to the populate methods. A count of one builds the detailed single-item menu, while
    /// zero or several fall through to the multiple-item menu; for example, two selected apps show
    /// only Delete and possibly Remove from Category.
    /// </summary>
    private void AppGridContextMenu_Opening(object sender, CancelEventArgs e)
    {
        var appItems = Controller.GetSelectedAppItems(SelectedAppOrCategory, true).ToList();

        // Hide menu items; these should be shown as needed by the population functions.
        foreach (var item in appGridContextMenu.Items)
        {
            if (item is ToolStripMenuItem menuItem)
            {
                menuItem.Visible = false;
            }
        }

        if (appItems.Count() == 1)
        {
            PopulateAppGridContextMenuSingle();
        }
        else
        {
            PopulateAppGridContextMenuMultiple();
        }
    }

    private void AppGridContextMenuEdit_Click(object sender, EventArgs e)
    {
        var signApp = SelectedAppOrCategory as SignApp;
        if (signApp != null)
        {
            Controller.EditApp(signApp, null);
        }
        else
        {
            var appCategory = SelectedAppOrCategory as SignAppCategory;
            if (appCategory != null)
            {
                if (Controller.EditAppCategory(appCategory))
                {
                    RefreshAppGrid();
                }
            }
        }
    }

    /// <summary>
    /// Only apps can be downloaded; for a category the click does nothing.
    /// </summary>
    private async void AppGridContextMenuDownload_Click(object sender, EventArgs e)
    {
        var signApp = SelectedAppOrCategory as SignApp;
        if (signApp != null)
        {
            await _mediator.DownloadContentAsync(signApp);
        }
    }

    /// <summary>
    /// The cast assumes an app. The Configure item is shown only for apps in
    /// PopulateAppGridContextMenuSingle.
    /// </summary>
    private async void AppGridContextMenuConfigure_Click(object sender, EventArgs e)
    {
        var app = (SignApp)SelectedAppOrCategory;
        await ConfigureApp(app);
    }

    private void AppGridContextMenuViewConfiguration_Click(object sender, EventArgs e)
    {
        var app = (SignApp)SelectedAppOrCategory;
        ViewAppConfiguration(app);
    }

    private void AppGridContextMenuDelete_Click(object sender, EventArgs e)
    {
        var appItems = Controller.GetSelectedAppItems(SelectedAppOrCategory, true);
        Controller.DeleteAppsAndCategories(appItems);
    }

    /// <summary>
    /// The cast requires the stored item to be an ExternallyReferencedLevel. The item is visible
    /// only to administrators.
    /// </summary>
    private void AppGridContextMenuHistory_Click(object sender, EventArgs e)
    {
        HistoryDialog.ShowHistory(_appGrid.Images, DataProvider, (ExternallyReferencedLevel)SelectedAppOrCategory);
    }

    private void AppGridContextMenuWorkflowHistory_Click(object sender, EventArgs e)
    {
        if (SelectedAppOrCategory is SignApp signApp)
        {
            var viewModel = new WorkflowHistoryViewModel(DataProvider, signApp.UniqueId);
            var historyDialog = new WorkflowEventHistoryDialog(viewModel);
            historyDialog.ShowFromWinForms(this);
        }
    }

    private void AppGridContextMenuAddSubCategory_Click(object sender, EventArgs e)
    {
        var parent = (SignAppCategory)SelectedAppOrCategory;
        if (Controller.CreateAndAddAppCategory(parent))
        {
            RefreshAppGrid();
        }
    }

    /// <summary>
    /// A null target category tells the controller to move the selected items out of their
    /// category. The grid reloads only when something moved.
    /// </summary>
    private void AppGridContextMenuRemoveFromCategory_Click(object sender, EventArgs e)
    {
        var items = Controller.GetSelectedAppItems(SelectedAppOrCategory, true);
        if (items.Any())
        {
            if (Controller.MoveToAppCategory(items, null))
            {
                RefreshAppGrid();
            }
        }
    }

    /// <summary>
    /// The cast assumes a category. Import is shown only when the controller allows adding an app
    /// to the stored item.
    /// </summary>
    private void AppGridContextMenuImport_Click(object sender, EventArgs e)
    {
        var parent = (SignAppCategory)SelectedAppOrCategory;
        Controller.ImportApp(parent);
    }

    /// <summary>
    /// The app's UniqueId comes from the item's Tag, which PopulateAppGridContextMenuSingle sets
    /// only when the manifest names a documentation file. The controller returns the document path,
    /// and a null or empty path means nothing is opened. A launch failure is logged and reported to
    /// the user, not rethrown.
    /// </summary>
    private async void AppGridContextMenuDocumentation_Click(object sender, EventArgs e)
    {
        var uniqueId = (Guid)((ToolStripMenuItem)sender).Tag;
        appGridContextMenuDocumentation.Enabled = true;
        var docPath = await Controller.EnsureAppImportedAsync(uniqueId);
        if (!string.IsNullOrEmpty(docPath))
        {
            try
            {
                Process.Start(new ProcessStartInfo { FileName = docPath, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Logger.Error($@"Error opening app documentation file ""{docPath}"".", ex);
                MessageBox.Show(
                    $"There was an error opening the app documentation:\n\n{ex.Message}",
                    "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }

    /// <summary>
    /// Opens the "Additional Files" subfolder of the app's output directory under the local apps
    /// path, using the shell.
    /// </summary>
    private void AppGridContextMenuAdditionalFilesOpenFolder_Click(object sender, EventArgs e)
    {
        if (SelectedAppOrCategory is SignApp app)
        {
            var outputDirectory = AppImport.OutputDirectory(app.Manifest, Paths.LocalAppsPath);
            var folder = Path.Combine(outputDirectory, "Additional Files");
            Process.Start(new ProcessStartInfo
            {
                FileName = folder,
                UseShellExecute = true,
            });
        }
    }

    /// <summary>
    /// This handler and the three after it pass their workflow action as a delegate to
    /// HandlePendingChanges, so the mediator deals with unsaved changes before the action runs.
    /// </summary>
    private async void AppGridContextMenuRequestApproval_Click(object sender, EventArgs e)
    {
        var level = SelectedAppOrCategory;
        if (level is SignApp signApp)
        {
            await _mediator.HandlePendingChanges(() =>
                _mediator.HandleRequestApproval(signApp.UniqueId, typeof(SignApp)));
        }
    }

    private async void AppGridContextMenuSelfApprove_Click(object sender, EventArgs e)
    {
        var level = SelectedAppOrCategory;
        if (level is SignApp signApp)
        {
            await _mediator.HandlePendingChanges(() =>
                _mediator.HandleAutoApproval(signApp.UniqueId, typeof(SignApp)));
        }
    }

    private async void AppGridContextMenuApproveReject_Click(object sender, EventArgs e)
    {
        var level = SelectedAppOrCategory;
        if (level is SignApp signApp)
        {
            await _mediator.HandlePendingChanges(() =>
                _mediator.HandleApprovalOrRejection(signApp.UniqueId, typeof(SignApp)));
        }
    }

    private async void AppGridContextMenuCancelApprovalRequest_Click(object sender, EventArgs e)
    {
        var level = SelectedAppOrCategory;
        if (level is SignApp signApp)
        {
            await _mediator.HandlePendingChanges(() =>
                _mediator.HandleApprovalCancelation(signApp.UniqueId, typeof(SignApp)));
        }
    }

    /// <summary>
    /// Reverts the app's configuration, then reloads the grid so that the status and icons match.
    /// </summary>
    private void AppGridContextMenuRevertToApproved_Click(object sender, EventArgs e)
    {
        if (SelectedAppOrCategory is SignApp signApp)
        {
            Controller.RevertToApproved(signApp.Configuration);
            RefreshAppGrid();
        }
    }

    /// <summary>
    /// The preview is suspended while the condition editor is open and restored afterwards with the
    /// value that SuspendPreview returned.
    /// </summary>
    private void AppGridContextMenuCondition_Click(object sender, EventArgs e)
    {
        var suspendedLevel = _mediator.SuspendPreview();
        var app = (SignApp)SelectedAppOrCategory;
        Controller.EditAppCondition(app);
        _mediator.RestorePreview(suspendedLevel);
    }

    /// <summary>
    /// The file name is the clicked item's Text, which PopulateAppGridContextMenuSingle set from
    /// the manifest's additional file list.
    /// </summary>
    private void AppAdditionalFileMenuItem_Click(object sender, EventArgs e)
    {
        if (SelectedAppOrCategory is SignApp app)
        {
            var file = ((ToolStripItem)sender).Text;
            var outputDirectory = AppImport.OutputDirectory(app.Manifest, Paths.LocalAppsPath);
            var filepath = Path.Combine(Path.Combine(outputDirectory, "Additional Files"), file);
            Process.Start(new ProcessStartInfo
            {
                FileName = filepath,
                UseShellExecute = true,
            });
        }
    }

    private void RefreshAppGrid()
    {
        Controller.LoadAppGrid();
    }

    /// <summary>
    /// Shows the items that apply to the single stored item and labels them with its quoted name.
    /// For example, an item named Clock gives "&amp;Edit 'Clock'". A null item shows none of the
    /// named entries.
    /// </summary>
    private void PopulateAppGridContextMenuSingle()
    {
        var appItem = SelectedAppOrCategory;
        var name = string.Empty;
        appGridContextMenuEdit.Visible =
            appGridContextMenuDelete.Visible =
            appGridContextMenuSeparator1.Visible = appItem != null;
        if (appItem != null)
        {
            name = "'" + appItem.Name + "'";

            // Only categories get this label. For apps the old text may remain, but the item's
            // visibility is decided by the controller check below.
            if (appItem is SignAppCategory)
            {
                appGridContextMenuAddSubCategory.Text = "New Category in this &Category " + name;
            }

            appGridContextMenuHistory.Visible = DataProvider.IsAdministrator;

            appGridContextMenuEdit.Text = "&Edit " + name;
            appGridContextMenuRemoveFromCategory.Text = "&Remove " + name + " from Category";
            appGridContextMenuDelete.Text = "&Delete " + name;

            appGridContextMenuAddSubCategory.Visible = Controller.CanAddCategoryToAppCategory(appItem);
            appGridContextMenuRemoveFromCategory.Visible = Controller.CanRemoveFromAppCategory(appItem);
            appGridContextMenuImport.Visible = Controller.CanAddAppToAppCategory(appItem);
        }

        if (appItem is SignApp app)
        {
            appGridContextMenuConfigure.Text = "&Configure " + name;
            appGridContextMenuConfigure.Visible = true;
            var isConfigurable = app.IsConfigurable;
            appGridContextMenuConfigure.Enabled = isConfigurable;

            appGridContextMenuViewConfiguration.Visible = Controller.CanViewProperties(app.Configuration);

            // Each compound assignment sets one item's visibility and ORs it into the flag. The
            // Workflow submenu is shown if any approval item or the history item is visible; for
            // example, only CanViewWorkflowHistory true shows the submenu with just History.
            var approvalMenuItemsVisible = false;
            if (isConfigurable)
            {
                approvalMenuItemsVisible |=
                    appGridContextMenuRequestApproval.Visible = Controller.CanRequestApproval(app.Configuration);

                approvalMenuItemsVisible |=
                    appGridContextMenuSelfApprove.Visible = Controller.CanSelfApprove(app.Configuration);

                approvalMenuItemsVisible |=
                    appGridContextMenuApproveReject.Visible = Controller.CanApproveOrReject(app.Configuration);

                approvalMenuItemsVisible |=
                    appGridContextMenuCancelApprovalRequest.Visible = Controller.CanCancelApprovalRequest(app.Configuration);

                approvalMenuItemsVisible |=
                    appGridContextMenuRevertToApproved.Visible = Controller.CanRevertToApproved(app.Configuration);
            }
            else
            {
                // Opening hides only top-level items, so the submenu entries are reset explicitly
                // here; otherwise they would keep the visibility from an earlier app.
                appGridContextMenuRequestApproval.Visible = appGridContextMenuSelfApprove.Visible =
                    appGridContextMenuApproveReject.Visible = appGridContextMenuCancelApprovalRequest.Visible =
                    appGridContextMenuRevertToApproved.Visible = false;
            }

            var workflowMenuItemsVisible = approvalMenuItemsVisible;
            workflowMenuItemsVisible |= appGridContextMenuWorkflowHistory.Visible =
                Controller.CanViewWorkflowHistory(app.Configuration);
            appGridContextMenuWorkflow.Visible = workflowMenuItemsVisible;

            appGridContextMenuCondition.Visible = true;
            // The check mark shows whether the app already has a condition.
            appGridContextMenuCondition.Checked = app.Condition != null;

            appGridContextMenuDownload.Visible = Controller.CanDownloadContent(app);

            appGridContextMenuDocumentation.Visible = true;
            // When there is no documentation file, the item is disabled and its Tag is not
            // updated.
            if (string.IsNullOrEmpty(app.Manifest.DocumentationFile))
            {
                appGridContextMenuDocumentation.Enabled = false;
            }
            else
            {
                appGridContextMenuDocumentation.Enabled = true;
                appGridContextMenuDocumentation.Tag = app.UniqueId;
            }

            // Drops the file entries added on earlier openings but keeps Open Folder and its
            // separator. The entries are collected first because removing items while enumerating
            // the collection would throw.
            var itemsToRemove = new List<ToolStripItem>();
            foreach (ToolStripItem item in appGridContextMenuAdditionalFiles.DropDownItems)
            {
                if (item != appGridContextMenuAdditionalFilesOpenFolder && item != appGridContextMenuAdditionalFilesSeparator1)
                {
                    itemsToRemove.Add(item);
                }
            }

            foreach (var item in itemsToRemove)
            {
                appGridContextMenuAdditionalFiles.DropDownItems.Remove(item);
            }

            if (app.Manifest.AdditionalFiles.IsNullOrEmpty())
            {
                appGridContextMenuAdditionalFiles.Visible = false;
            }
            else
            {
                appGridContextMenuAdditionalFiles.Visible = true;
                // Files are listed sorted case-insensitively, and the items are named with a
                // counter that starts at 1, for example appGridContextMenuAdditionalFiles1.
                var count = 1;
                foreach (var filename in app.Manifest.AdditionalFiles.OrderBy(s => s, StringComparer.OrdinalIgnoreCase))
                {
                    var item = new ToolStripMenuItem
                    {
                        Name = "appGridContextMenuAdditionalFiles" + (count++),
                        Size = new Size(140, 22),
                        Text = filename,
                    };
                    item.Click += AppAdditionalFileMenuItem_Click;
                    appGridContextMenuAdditionalFiles.DropDownItems.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Delete is always offered. Remove from Category appears only when every selected item has a
    /// parent, and All on an empty sequence counts as true. The separator is hidden because the
    /// named items above it are not shown.
    /// </summary>
    private void PopulateAppGridContextMenuMultiple()
    {
        appGridContextMenuDelete.Text = "&Delete";
        appGridContextMenuDelete.Visible = true;
        if (Controller
            .GetSelectedAppItems(SelectedAppOrCategory, true)
            .All(x => x.Parent is not null))
        {
            appGridContextMenuRemoveFromCategory.Text = "&Remove from Category";
            appGridContextMenuRemoveFromCategory.Visible = true;
        }

        appGridContextMenuSeparator1.Visible = false;
    }

    /// <summary>
    /// Edits a clone, so a refused or cancelled edit leaves the grid's app untouched. The
    /// permission check may require a working copy to be created before the dialog opens. After the
    /// dialog is confirmed, the controller takes the edited app, its node is scrolled into view,
    /// icons are refreshed when workflow is enabled, and the preview is checked for a restart. If
    /// the dialog asked for approval, that approval request runs last.
    /// </summary>
    private async Task ConfigureApp(SignApp app)
    {
        SignApp appToEdit = (SignApp)app.Clone();
        if (Controller.OpChecker.CheckConfigureApp(appToEdit, DataProvider, out var createWorkingCopy))
        {
            if (createWorkingCopy)
            {
                DataProvider.CreateWorkingCopy(appToEdit.Configuration);
            }

            var dialog = new Wpf.Apps.SignAppConfigurationDialogWpf();
            var viewModel = new AppConfigurationManagerViewModel(
                appToEdit, DataProvider, PreviewUtil.CreatePreviewInitDataWpf(dialog), false);

            if (_mediator.ShowAppConfigurationDialog(viewModel, dialog))
            {
                Controller.UpdateApp(appToEdit);
                if (Controller.TryGetValue(appToEdit.UniqueId, out var node))
                {
                    node.EnsureVisible();
                    if (DataProvider.Settings.WorkflowEnabled)
                    {
                        Controller.UpdateImageIndexesForApp(appToEdit, appToEdit.Configuration, node);
                    }
                }

                _mediator.CheckForPreviewRestart();

                if (viewModel.ApprovalRequested)
                {
                    await _mediator.HandlePendingChanges(() =>
                        _mediator.HandleRequestApproval(appToEdit.UniqueId, typeof(SignApp)));
                }
            }
        }
    }

    /// <summary>
    /// The final true opens the same configuration dialog in view mode, and its result is ignored.
    /// </summary>
    private void ViewAppConfiguration(SignApp app)
    {
        var dialog = new Wpf.Apps.SignAppConfigurationDialogWpf();
        var viewModel = new AppConfigurationManagerViewModel(
            app, DataProvider, PreviewUtil.CreatePreviewInitDataWpf(dialog), true);

        _mediator.ShowAppConfigurationDialog(viewModel, dialog);
    }

    /// <summary>
    /// Name and Status are taken out of the list before the dialog opens, so the user cannot hide
    /// those two columns. The chosen visibility is applied only when the dialog returns true.
    /// </summary>
    private void manageColumnsToolStripMenuItem_Click(object sender, EventArgs e)
    {
        var wrapper = new FlyGridWrapper(_appGrid);
        var columnSettings = wrapper.GetColumnSettings();
        columnSettings.Remove(columnSettings.FirstOrDefault(c => string.Equals(c.Name, "Name", StringComparison.OrdinalIgnoreCase)));
        columnSettings.Remove(columnSettings.FirstOrDefault(c => string.Equals(c.Name, "Status", StringComparison.OrdinalIgnoreCase)));
        var viewModel = new ManageColumnsViewModel(columnSettings);
        var dialog = new ManageColumnsDialog(viewModel);
        if (dialog.ShowFromWinForms(this) == true)
        {
            wrapper.RestoreColumnVisibilityForGrid(viewModel.ColumnSettings);
        }
    }
}
