/*
 * Hosts the content library tree grid and turns mouse, keyboard, drag-and-drop and context-menu
 * input into calls on a ContentGridController, which does the data work. The control only works
 * after Initialize has stored the mediator, because the data provider, the drag handler and
 * several mediator calls are all reached through it. The grid's image list must also be set first,
 * because the New menus are built from it. A right-click stores the clicked content in the item
 * context menu's Tag, and SelectedContent reads that Tag back, so every item-menu handler and the
 * Delete key act on the last right-clicked content and the grid selection around it. Drag-over
 * works out the allowed effect from permissions and tree shape, and drop turns the selection into
 * a map of content to old parent category before the controller moves it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Properties;
using ContentManager.UI.Saving;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.UI.ViewModels.Preview;
using ContentManager.UI.ViewModels.Settings;
using ContentManager.UI.ViewModels.Workflow;
using ContentManager.UI.Wpf.Cloud.ContentLibrary;
using ContentManager.UI.Wpf.Settings;
using ContentManager.UI.Wpf.Workflow;
using ZalvaTro.Base;
using ZalvaTro.UtilWpf;
using static Logging;
using NineRays.Windows.Forms.Grids;
using Signage.Playlists;
using DragDropEffects = System.Windows.Forms.DragDropEffects;
using ToolStripItem = System.Windows.Forms.ToolStripItem;

namespace ContentManager.UI.Contents
{
    public partial class ContentGridControl : UserControl
    {
        /// <summary>
        /// Created with the control, so handlers and the constructor can reach it before Initialize
        /// supplies the mediator.
        /// </summary>
        public ContentGridController Controller { get; } = new ContentGridController();

        /// <summary>
        /// Set only by Initialize; until then DataProvider and DragDropHandler evaluate to null.
        /// </summary>
        private MainFormMediator         _mediator;
        /// <summary>
        /// Kept only to hand to the preview utility when Preview is clicked.
        /// </summary>
        private PlaylistPlayerService    _playlistPlayerService;

        public ContentGridControl()
        {
            // Must run first, because the next lines use _contentGrid, which InitializeComponent
            // creates.
            InitializeComponent();

            Controller.ShowUploadDialogRequested    += Controller_ShowUploadDialogRequested;
            // Gives the controller a wrapper around this grid, so its hit tests, key lookups and
            // selection queries read the same grid this control shows.
            Controller.SetViewIntegration            (new TreeGrid.FlyGridWrapper(_contentGrid));
        }

        /// <summary>
        /// Null-conditional: returns null while no mediator is set, and callers dereference it
        /// without a check.
        /// </summary>
        private IDataProviderService DataProvider => _mediator?.DataProvider;
        private ControlDragDropHandler DragDropHandler => _mediator?.NodeDragDropHandler;

        /// <summary>
        /// Must be called once before the control is used. It also has to run before
        /// SetControlEnablement, whose Items[0] is the Category entry created here.
        /// </summary>
        public void Initialize(MainFormMediator mediator, TreeGrid.FlyGridStylist stylist, ImageList treeImages, PlaylistPlayerService playlistPlayerService)
        {
            _mediator = mediator;
            // Registers the grid through the mediator's DragDropHandler member, while MouseDown
            // uses the NodeDragDropHandler member through the DragDropHandler property.
            _mediator.DragDropHandler.Register(_contentGrid);
            _playlistPlayerService = playlistPlayerService;
            // The image list is assigned before the menus are built below, because
            // InitializeContentMenuItems looks up each content type's icon in _contentGrid.Images.
            _contentGrid.Stylist   = stylist;
            _contentGrid.Images    = treeImages;

            Controller.Initialize(mediator);

            // The New button's menu gets a Category entry, a separator and the content types. The
            // two drop-downs get only the content types: top-level ones create content at the
            // root, and the item menu's entry creates it in the right-clicked category.
            InitializeRootContentMenuItems(contentNewContextMenu, AddTopLevelContentItem_Click);
            InitializeContentMenuItems(contentGridHeaderContextMenuAddContent, AddTopLevelContentItem_Click);
            InitializeContentMenuItems(contentGridContextMenuItemAddToCategory, AddContentContextItem_Click);
        }

        /// <summary>
        /// Undoes the event wiring from the designer file and the constructor. Call it before
        /// dropping the control so the grid and controller no longer hold references to these
        /// handlers.
        /// </summary>
        public void Cleanup()
        {
            _contentGrid.KeyUp -= ContentGrid_KeyUp;
            _contentGrid.MouseClick -= ContentGrid_MouseClick;
            _contentGrid.MouseDoubleClick -= ContentGrid_MouseDoubleClick;
            _contentGrid.MouseDown -= ContentGrid_MouseDown;
            _contentGrid.DragOver -= ContentGrid_DragOver;
            _contentGrid.DragDrop -= ContentGrid_DragDrop;
            Controller.ShowUploadDialogRequested -= Controller_ShowUploadDialogRequested;
        }

        public TreeGrid.TreeGrid ContentGrid => _contentGrid;

        /// <summary>
        /// Only set by a right-click on a non-system content row, so it holds the last such content
        /// even after the menu closes, and it is null before any right-click.
        /// </summary>
        public Content SelectedContent => contentGridContextMenuItem.Tag as Content;

        public void RestoreGridState(TreeGrid.FlyGridState contentGridState)
        {
            // A null state means nothing was saved, and the grid keeps its designer layout.
            if(contentGridState != null)
            {
                contentGridState.Restore(_contentGrid);
            }
        }

        /// <summary>
        /// With users, each button or menu is enabled from OpChecker permission checks against the
        /// data provider. With only a connection, everything is enabled. When both flags are false
        /// nothing is changed, so the previous enablement stays.
        /// </summary>
        public void SetControlEnablement(bool hasUsers, bool hasConnection)
        {
            var _opChecker = Controller.OpChecker;
            var _dataProvider = DataProvider;
            if (hasUsers)
            {
                // Items[0] is the Category entry added by InitializeRootContentMenuItems, because
                // the designer adds no items to this menu.
                contentNewContextMenu.Items[0].Enabled                  = contentGridHeaderContextMenuAddCategory.Enabled = _opChecker.CanCreateRootContentCategory(DataProvider);
                contentButtonPanel.Visible = _opChecker.CanCreateRootContent(_dataProvider);
                if (_opChecker.CanUseContent(_dataProvider))
                {
                    contentExportLibraryMenuItem.Enabled              = true;
                }
                else
                {
                    contentExportLibraryMenuItem.Enabled              = false;
                }
            }
            else if (hasConnection)
            {
                contentGridHeaderContextMenuAddCategory.Enabled       = true;
                contentButtonPanel.Visible                            = true;
                contentExportLibraryMenuItem.Enabled                  = true;
                contentNewContextMenu.Items[0].Enabled                = true;
            }
        }

        private void ContentGrid_MouseDown(object sender, MouseEventArgs e)
        {
            // Only left presses can start a drag; the hit node is recorded so the drag handler can
            // begin a Copy, Move or Scroll drag when the mouse moves.
            if(MouseButtons.Left == e.Button)
            {
                var content = Controller.GridHitTest(e.Location);
                if(content != null)
                {
                    DragDropHandler.RegisterMouseDown(e, content, DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll, _contentGrid);
                }
            }
        }

        private void ContentGrid_MouseClick(object sender, MouseEventArgs e)
        {
            if (MouseButtons.Right == e.Button)
            {
                // The hit test reports separately whether the click was on the header area. That
                // case shows the header menu (import, new content, new category) instead of the
                // item menu.
                var gridNode = Controller.ContentGridMouseClickHitTest(new Point(e.X, e.Y), out var hitNodeHeading);
                if (hitNodeHeading)
                {
                    contentGridHeaderContextMenu.Show(_contentGrid, e.Location);
                }
                else if (gridNode != null && Controller.TryGetKey(gridNode, out var key))
                {
                    var content = DataProvider.FindContent(key);
                    // System content never gets the item menu; a right-click on it shows nothing
                    // and leaves the Tag unchanged.
                    if(content != null && !(content is SystemContent))
                    {
                        // The Tag must be set before Show, because Show raises Opening, and the
                        // Opening handler and every item handler read it through SelectedContent.
                        contentGridContextMenuItem.Tag = content;
                        contentGridContextMenuItem.Show(_contentGrid, e.Location);
                    }
                }
            }
        }

        /// <summary>
        /// async void event handler: exceptions thrown while editing are not caught here.
        /// </summary>
        private async void ContentGrid_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (MouseButtons.Left == e.Button)
            {
                TreeGrid.ITreeGridNode gridNode = Controller.GridHitTest(e.Location);
                if(gridNode != null  && Controller.TryGetKey(gridNode, out Guid id))
                {
                    // The lookup result goes straight to the editor without a null check.
                    Content c = DataProvider.FindContent(id);
                    await EditContentAsync(c);
                }
            }
        }

        /// <summary>
        /// Runs repeatedly during a drag to set the cursor effect. WinForms raises DragDrop only if
        /// the last effect set here is not None, so every refusal below also blocks the drop.
        /// </summary>
        private void ContentGrid_DragOver(object sender, DragEventArgs e)
        {
            // e.X and e.Y are screen coordinates; DragDropHitTest receives them as they are.
            TreeGrid.ITreeGridNode hitNode = Controller.DragDropHitTest(new Point(e.X, e.Y), false);
            if(hitNode != null && Controller.TryGetKey(hitNode, out Guid id) && Guid.Empty != id)
            {
                Content hitContent = DataProvider.FindContent(id);
                // Starts as refused, so a key that no longer resolves to content leaves the drop
                // disallowed.
                e.Effect = DragDropEffects.None;
                if(hitContent != null)
                {
                    e.Effect = DragDropEffects.Copy | DragDropEffects.Move | DragDropEffects.Scroll;
                    TreeGrid.ITreeGridNode sourceNode = GetNodeFromData(e.Data);
                    // Dropping on a category targets that category; dropping on a content item
                    // targets the category that holds it. If the item sits at the root,
                    // hitCategory is null and the permission check below decides.
                    ContentCategory hitCategory = hitContent as ContentCategory ?? hitContent.Parent as ContentCategory;
                    if(!PermissionsManager.CanCreateContent(DataProvider.User, hitCategory, DataProvider))
                    {
                        e.Effect = DragDropEffects.None;
                    }
                    else if(sourceNode != null)
                    {
                        e.Effect = DragDropEffects.Move;
                        IEnumerable<TreeGrid.ITreeGridNode> selectedNodes = Controller.GetGridSelectedNodes(sourceNode);
                        foreach(var node in selectedNodes)
                        {
                            Guid sourceId;
                            if(Controller.TryGetKey(node, out sourceId) && Guid.Empty != sourceId)
                            {
                                Content movingContent = DataProvider.FindContent(sourceId);
                                // Moving takes content out of its current category, so the user
                                // also needs delete rights there; one refused item blocks the
                                // whole drop.
                                if(movingContent != null && !PermissionsManager.CanDeleteContent(DataProvider.User, movingContent.Parent as ContentCategory, DataProvider))
                                {
                                    e.Effect = DragDropEffects.None;
                                    break;
                                }
                            }
                            else if(_mediator.TryGetTemplateKey(node, out sourceId) || _mediator.TryGetAppKey(node, out sourceId))
                            {
                                if(Guid.Empty != sourceId)
                                {
                                    e.Effect = DragDropEffects.None;
                                    break;
                                }
                            }

                            // Refuses dropping a node on its own parent, and dropping it on a
                            // non-category sibling. Both would leave the node in the category it
                            // is already in.
                            if(hitNode.Equals(node.Parent)|| (EqualsHelpers.ObjectEquals(hitNode.Parent, node.Parent) && !(hitContent is ContentCategory)))
                            {
                                e.Effect = DragDropEffects.None;
                                break;
                            }
                            else if(node.HasChildren)
                            {
                                TreeGrid.ITreeGridNode parent = hitNode;
                                while(parent != null && false == parent.Equals(node))
                                {
                                    parent = parent.Parent;
                                }
                                if(EqualsHelpers.ObjectEquals(parent, node))
                                {
                                    e.Effect = DragDropEffects.None;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ContentGrid_DragDrop(object sender, DragEventArgs e)
        {
            TreeGrid.ITreeGridNode hitNode  = Controller.DragDropHitTest(new Point(e.X, e.Y), false);

            if(hitNode != null)
            {
                TreeGrid.ITreeGridNode sourceNode = GetNodeFromData(e.Data);
                if(sourceNode != null)
                {
                    // Only content drops are handled: the source must resolve to Content, must not
                    // be a SignApp, and must not be the hit node itself. Other drags fall through
                    // and change nothing.
                    ILevel sourceLevel = Controller.LevelFromNode(sourceNode);


                    if (sourceLevel is Content && !(sourceNode.Equals(hitNode)) && !(sourceLevel is SignApp) && Controller.TryGetKey(hitNode, out Guid targetId) && Guid.Empty != targetId)
                    {
                        IDataLookupHelper dataHelper = DataProvider;
                        Content targetContent = dataHelper.FindContent(targetId);
                        if(!(targetContent is ContentCategory) && hitNode.Parent != null)
                        {
                            // The drop was on a content node -- use the parent category for the destination:
                            targetContent = Controller.LevelFromNode(hitNode.Parent) as ContentCategory;
                        }

                        // For each moving item, capture the parent for being able to remove it from the old parent when the add is complete.
                        var selected        = Controller.GetGridSelectedNodes(sourceNode);
                        // Maps each moving content to the category it leaves (null when it sits at
                        // the root). The controller needs the old parents to detach items after
                        // adding them to the target.
                        var parentMapping   = new Dictionary<Content, ContentCategory>();
                        foreach (TreeGrid.ITreeGridNode node in selected)
                        {
                            ILevel nodeLevel = Controller.LevelFromNode(node);
                            Content content = nodeLevel as Content;
                            // Skips the target itself and items already directly under the target,
                            // so they are neither re-added nor detached.
                            if(content != null && nodeLevel.UniqueId != targetId && nodeLevel.Parent != targetContent)
                            {
                                ContentCategory parent =  null;
                                TreeGrid.ITreeGridNode parentNode = node.Parent;
                                // Root children keep a null parent. Otherwise the parent node's
                                // key is looked up, and an unresolved or empty key also leaves
                                // null.
                                if(!parentNode.IsRoot)
                                {
                                    Guid parentId;
                                    Controller.TryGetKey(parentNode, out parentId);
                                    if(Guid.Empty != parentId)
                                    {
                                        parent = dataHelper.FindContent(parentId) as ContentCategory;
                                    }
                                }
                                // The indexer overwrites, so content selected twice is stored
                                // once.
                                parentMapping[content] = parent;
                            }
                        }

                        ContentCategory targetCategory = targetContent as ContentCategory;
                        if(targetCategory != null)
                        {
                            // When targetContent is not a category, because the hit node had no
                            // parent or its parent is not a category, the selection is only
                            // detached from its categories. This is how a drop on the root is
                            // handled.
                            Controller.AddContentToCategory(targetCategory, parentMapping);
                        }
                        else
                        {
                            // Drop on to the root:
                            Controller.RemoveFromCategory(parentMapping.Keys);
                        }
                    }
                }
            }
        }

        private void ContentGrid_KeyUp(object sender, KeyEventArgs e)
        {
            // Key value 46 is the Delete key; Alt+Delete is left alone. The anchor for the
            // selection is SelectedContent, the last right-clicked item, not a focused row.
            if(e.KeyValue == 46 /*Delete*/ && !e.Alt) 
            {
                var contents = Controller.GetSelectedContentItems(SelectedContent);
                Controller.DeleteContents(contents);
            }
            // Every key release, including Delete, is also forwarded to the mediator.
            _mediator.HandleFloatingPaneKeyUp(e);
        }

		private void ContentImportLibraryMenuItem_Click(object sender, EventArgs e)
		{
            // Imports at the top level; the item menu's Import passes a destination category
            // instead. Conflicts are reported to the mediator's callback.
            Controller.ImportContentLibrary(null, _mediator.OnLibraryImportConflictsDetected);
		}

		private void ContentExportLibraryMenuItem_Click(object sender, EventArgs e)
		{
			try
			{
                // The dispatcher shows its dialogs against the parent form, and only the ids the
                // controller reports as visible are exported.
                var exportController = new ExportController(new ExportDialogDispatcher(ParentForm));
                exportController.ExportContentLibrary(Controller.VisibleIds, DataProvider);
            }
            catch(Exception exception)
			{
				Logger.Error("Unexpected exception while exporting content.", exception);
				MessageBox.Show("There was an error exporting the contents: " + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

        private void ContentOptionsManageColumnsMenuItem_Click(object sender, EventArgs e)
        {
            var fgWrapper = new TreeGrid.FlyGridWrapper(_contentGrid);

            var columnSettings = fgWrapper.GetColumnSettings();
            // Name and Status are taken out of the list, so the dialog never offers to hide them.
            columnSettings.Remove(columnSettings.FirstOrDefault(c => string.Equals(c.Name, "Name", StringComparison.OrdinalIgnoreCase)));

            columnSettings.Remove(columnSettings.FirstOrDefault(c => string.Equals(c.Name, "Status", StringComparison.OrdinalIgnoreCase)));

            var manageColumnsVm = new ManageColumnsViewModel(columnSettings);
            var dialog = new ManageColumnsDialog(manageColumnsVm);
            // ShowFromWinForms returns a nullable bool, so comparing with true treats both cancel
            // and a closed dialog as no change.
            if (dialog.ShowFromWinForms(this) == true)
            {
                fgWrapper.RestoreColumnVisibilityForGrid(manageColumnsVm.ColumnSettings);
            }
        }

        private void ContentHeaderContextMenuAddCategory_Click(object sender, EventArgs e)
        {
            Controller.CreateAndAddCategory(null);
        }

        private void ContentGridContextMenuItemAddSubCategory_Click(object sender, EventArgs e)
        {
            ContentCategory parent = SelectedContent as ContentCategory;
            if(parent != null)
            {
                Controller.CreateAndAddCategory(parent);
            }
        }

        /// <summary>
        /// Before the item menu shows, every top-level menu item is hidden. A single-item selection
        /// then re-enables the items allowed for that content, and any other count shows only the
        /// bulk actions. Separators are not ToolStripMenuItem, so the loop leaves them alone, and
        /// the populate methods set the one separator themselves.
        /// </summary>
        private void ContentGridContextMenuItem_Opening(object sender, CancelEventArgs e)
        {
            IList<Content> selectedNodes = Controller.GetSelectedContentItems(SelectedContent, true);
            foreach (var obj in contentGridContextMenuItem.Items)
            {
                if(obj is ToolStripMenuItem item)
                {
                    item.Visible = false;
                }
            }

            if (selectedNodes.Count == 1)
            {
                PopulateContentGridContextMenuSingle();
                return;
            }
            else
            {
                PopulateContentGridContextMenuMultiple();
            }
        }
        /// <summary>
        /// Each item's visibility comes from a static or controller permission check on the
        /// right-clicked content. Workflow drop-down items are not touched by the Opening loop, so
        /// they are set here every time.
        /// </summary>
        private void PopulateContentGridContextMenuSingle()
        {
            Content nodeContent = contentGridContextMenuItem.Tag as Content;

            // Hidden first, then shown again below only for a category on a cloud database.
            contentGridContextMenuItemUpload.Visible = false;
            contentGridContextMenuItemDelete.Visible
            = contentGridContextMenuItemDuplicate.Visible
            = contentGridContextMenuItemEdit.Visible
            = contentGridContextMenuItemCondition.Visible
            = contentGridContextMenuItemVariables.Visible
            = contentGridContextMenuItemSeparator1.Visible = nodeContent != null;

            if (nodeContent != null)
            {
                bool somethingVisible = false;
                contentGridContextMenuItemEditLayout.Visible    = ContentGridController.CanEditContentLayout(nodeContent);
                contentGridContextMenuItemEditWayfinding.Visible = ContentGridController.CanEditContentWayfinding(nodeContent);
                contentGridContextMenuItemViewProperties.Visible = Controller.CanViewProperties(nodeContent);
                // Each `|=` folds in one workflow sub-item's visibility, so the Workflow parent is
                // shown only when at least one of its six entries is visible.
                somethingVisible |= contentGridContextMenuItemRequestApproval.Visible = Controller.CanRequestApproval(nodeContent);
                somethingVisible |= contentGridContextMenuItemSelfApprove.Visible = Controller.CanSelfApprove(nodeContent);
                somethingVisible |= contentGridContextMenuItemApproveReject.Visible = Controller.CanApproveOrReject(nodeContent);
                somethingVisible |= contentGridContextMenuItemCancelApprovalRequest.Visible = Controller.CanCancelApprovalRequest(nodeContent);
                somethingVisible |= contentGridContextMenuItemRevertToApproved.Visible = Controller.CanRevertToApproved(nodeContent);
                contentGridContextMenuItemView.Visible          = ContentGridController.CanViewContentFeed(nodeContent);
                contentGridContextMenuItemPreview.Visible        = Controller.CanPreviewContent(nodeContent);
                contentGridContextMenuItemHistory.Visible = Controller.CanViewHistory();
                contentGridContextMenuItemDownload.Visible      = Controller.CanDownloadContent(nodeContent);
                somethingVisible |= contentGridContextMenuItemWorkflowHistory.Visible = Controller.CanViewWorkflowHistory(nodeContent);
                contentGridContextMenuItemAddToCategory.Visible = Controller.CanAddToCategory(nodeContent);
                contentGridContextMenuItemAddSubCategory.Visible =  Controller.CanAddCategoryToCategory(nodeContent);
                contentGridContextMenuItemRemoveFromCategory.Visible = Controller.CanRemoveFromCategory(nodeContent);
                contentGridContextMenuItemDuplicateInCategory.Visible = Controller.CanDuplicateInCategory(nodeContent);
                contentGridContextMenuItemWorkflow.Visible  = somethingVisible;

                // Try to personalize the menu items
                string quotedContentName = $"'{nodeContent.Name}'";
                
                ContentCategory nodeCategory = nodeContent as ContentCategory;
                if (nodeCategory != null)
                {
                    // Import stays hidden (from the Opening loop) unless the content is a category
                    // the user may add to.
                    contentGridContextMenuItemImport.Visible = Controller.CanAddToCategory(nodeContent);
                    contentGridContextMenuItemAddToCategory.Text = $"New Content in this C&ategory {quotedContentName}";
                    contentGridContextMenuItemAddSubCategory.Text = $"New Category in this &Category {quotedContentName}";
                    // Settings may be null, hence the type test before reading the cloud flag.
                    contentGridContextMenuItemUpload.Visible = DataProvider.Settings is object && DataProvider.Settings.IsZalvatroCloudDatabase;
                }

                contentGridContextMenuItemRemoveFromCategory.Text = $"&Remove {quotedContentName} from Category";
                contentGridContextMenuItemDelete.Text = $"&Delete {quotedContentName}";
                contentGridContextMenuItemDuplicate.Text = $"D&uplicate {quotedContentName}";
                contentGridContextMenuItemDuplicateInCategory.Text = $"Du&plicate {quotedContentName} in Category";
                contentGridContextMenuItemEdit.Text = $"&Edit {quotedContentName}...";
                contentGridContextMenuItemEditLayout.Text = $"Edit {quotedContentName} &Layout...";
                contentGridContextMenuItemEditWayfinding.Text = $"Edit {quotedContentName} &Wayfinding...";
                // Check marks show whether the content already has a condition or at least one
                // variable; Variables counts as unchecked when it is null.
                contentGridContextMenuItemCondition.Checked = nodeContent.Condition is object;
                contentGridContextMenuItemVariables.Checked = nodeContent.Variables is not null && nodeContent.Variables.Any();
            }
        }
        /// <summary>
        /// Used for any count other than one, including zero. Items hidden by the Opening loop stay
        /// hidden, so only Upload, Delete and Remove from Category can appear.
        /// </summary>
        private void PopulateContentGridContextMenuMultiple()
        {
            contentGridContextMenuItemUpload.Visible = DataProvider.Settings is object && DataProvider.Settings.IsZalvatroCloudDatabase;
            // Resets the text a previous single-item opening may have personalized.
            contentGridContextMenuItemDelete.Text = "&Delete";
            contentGridContextMenuItemDelete.Visible = true;
            // Remove from Category is offered only when every selected item has a parent; if any
            // item sits at the root, it stays hidden.
            if(Controller.GetSelectedContentItems(SelectedContent).All(x => x.Parent is not null))
            {
                contentGridContextMenuItemRemoveFromCategory.Text = "&Remove from Category";
                contentGridContextMenuItemRemoveFromCategory.Visible = true;
            }
            contentGridContextMenuItemSeparator1.Visible = false;
        }

        /// <summary>
        /// async void handlers catch and log here, because an exception escaping an async void
        /// method would be raised on the UI synchronization context.
        /// </summary>
        private async void ContentGridContextMenuItemEdit_Click(object sender, EventArgs e)
        {
            try
            {
                await EditContentAsync(SelectedContent);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception editing content.", ex);
            }
        }

        private async void ContentGridContextMenuItemEditLayout_Click(object sender, EventArgs e)
        {
            try
            {
                await EditContentAsync(SelectedContent, WormholePropertyType.Layout);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception editing content.", ex);
            }
        }

        private async void ContentGridContextMenuItemEditWayfinding_Click(object sender, EventArgs e)
        {
            try
            {
                await EditContentAsync(SelectedContent, WormholePropertyType.Wayfinding);
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception editing content.", ex);
            }
        }

        private void ContentGridContextMenuItemViewProperties_Click(object sender, EventArgs e)
        {
            Controller.ViewContent(SelectedContent);
        }

        private void ContentGridContextMenuItemDuplicate_Click(object sender, EventArgs e)
        {
            Content selected = SelectedContent;
            if(selected != null)
            {
                Controller.DuplicateContent(selected);
            }
        }

        private void ContentGridContextMenuItemDuplicateInCategory_Click(object sender, EventArgs e)
        {
            Content selected = SelectedContent;
            // Duplicating in place needs the item's parent category; content at the root does
            // nothing.
            ContentCategory category = selected.Parent as ContentCategory;
            if(category != null)
            {
                Controller.AddDuplicatedContentToCategory(selected, category);
            }
        }

        private async void ContentGridContextMenuItemRequestApproval_Click(object sender, EventArgs e)
        {
            // The content is captured into a local before the await, so the lambda still targets
            // it if the menu's Tag changes meanwhile. Pending changes are handled by the mediator
            // first, with false as its second argument.
            var content = SelectedContent;
            if (content is not null)
            {
                await _mediator.HandlePendingChanges(() => _mediator.HandleRequestApproval(content.UniqueId, typeof(Content)), false);
            }
        }

        private async void ContentGridContextMenuItemSelfApprove_Click(object sender, EventArgs e)
        {
            var content = SelectedContent;
            if (content is not null)
            {
                await _mediator.HandlePendingChanges(() => _mediator.HandleAutoApproval(content.UniqueId, typeof(Content)), false);
            }
        }

        private async void ContentGridContextMenuItemApproveReject_Click(object sender, EventArgs e)
        {
            var content = SelectedContent;
            if (content is not null)
            {
                await _mediator.HandlePendingChanges(() => _mediator.HandleApprovalOrRejection(content.UniqueId, typeof(Content)), false);
            }
        }

        private async void ContentGridContextMenuItemCancelApprovalRequest_Click(object sender, EventArgs e)
        {
            var content = SelectedContent;
            if (content is not null)
            {
                await _mediator.HandlePendingChanges(() => _mediator.HandleApprovalCancelation(content.UniqueId, typeof(Content)), false);
            }
        }

        private void ContentGridContextMenuItemRevertToApproved_Click(object sender, EventArgs e)
        {
            Content selected = SelectedContent;
            if (selected is not null)
            {
                // The grid is reloaded afterwards so the reverted values show.
                _mediator.RevertToApproved(selected);
                this.RefreshContentGrid();
            }
        }

        private void ContentGridContextMenuImport_Click(object sender, EventArgs e)
        {
            // Hard cast: this item is made visible only when the right-clicked content is a
            // ContentCategory.
            ContentCategory dest = (ContentCategory)SelectedContent;
            Controller.ImportContentLibrary(null, _mediator.OnLibraryImportConflictsDetected, dest);
        }

        private void ContentGridContextMenuItemView_Click(object sender, EventArgs e)
        {
            _mediator.ViewContentList(sender, SelectedContent);
        }

        private void ContentGridContextMenuItemPreview_Click(object sender, EventArgs e)
        {
            // The preview size is derived from the parent form's current size, so the control must
            // sit in a form.
            ContentManager.UI.Wpf.Preview.PreviewUtil.PreviewContentItemFromWinForms(ParentForm, SelectedContent, _playlistPlayerService, ContentPreviewSize, DataProvider);
        }

        private async void ContentGridContextMenuItemDownload_Click(object sender, EventArgs e)
        {
            var content = SelectedContent;
            if (content is not null)
            {
                await Controller.DownloadContentAsync(content);
            }
        }

        private void ContentGridContextMenuItemRemoveFromCategory_Click(object sender, EventArgs e)
        {
            // All the remove, delete and upload handlers act on the controller's view of the
            // selection around SelectedContent, not only the right-clicked item.
            var selected = Controller.GetSelectedContentItems(SelectedContent, true);
            if(selected.Any())
            {
                Controller.RemoveFromCategory(selected);
            }
        }

        private void ContentGridContextMenuItemDelete_Click(object sender, EventArgs e)
        {
            IList<Content> contents = Controller.GetSelectedContentItems(SelectedContent, true);
            Controller.DeleteContents(contents);
        }

        private void ContentGridContextMenuItemUpload_Click(object sender, EventArgs e)
        {
            var contents = Controller.GetSelectedContentItems(SelectedContent, true);
            Controller.UploadContents(contents);
        }

        private void ContentGridContextMenuItemWorkflowHistory_Click(object sender, EventArgs e)
        {
            var content = SelectedContent;
            if (content is not null)
            {
                // History is keyed by the original item's id, so a working copy in a workflow
                // shows the same history as the item it came from.
                Guid workflowId = WorkflowUtils.OriginalItemUniqueId(content);
                var viewModel = new WorkflowHistoryViewModel(DataProvider, workflowId);
                var dialog = new WorkflowEventHistoryDialog(viewModel);
                dialog.ShowFromWinForms(this);
            }
        }

        private void ContentGridContextMenuItemCondition_Click(object sender, EventArgs e)
        {
            // Preview is suspended while the condition editor runs and then restored to the level
            // the suspend call returned. The order matters: restoring before editing would bring
            // the preview back during the edit.
            var current = _mediator.SuspendPreview();
            Controller.EditContentCondition(SelectedContent);
            _mediator.RestorePreview(current);
        }

        private void ContentGridContextMenuItemVariables_Click(object sender, EventArgs e)
        {
            ILevel selected = _mediator.SuspendPreview();
            Controller.EditContentVariables(SelectedContent);
            _mediator.RestorePreview(selected);
        }

        private void ContentGridContextMenuItemHistory_Click(object sender, EventArgs e)
        {
            Content content = SelectedContent;
            if (content is not null)
            {
                // Shows history for the original item; if that original is not found, no dialog is
                // shown.
                Content original = DataProvider.FindContent(WorkflowUtils.OriginalItemUniqueId(content));
                if (original is not null)
                {
                    HistoryDialog.ShowHistory(_contentGrid.Images, DataProvider, original);
                }
            }
        }

        private TreeGrid.ITreeGridNode GetNodeFromData(IDataObject data)
        {
            // Callers treat a null result as "the dragged data is not a grid node".
            return Controller.TreeGridNodeFactory.CreateFromDataObject(data);
        }

        private async Task EditContentAsync(Content c, WormholePropertyType wormholePropertyType = WormholePropertyType.None)
        {
            // No second argument is passed (sc is null); the property type picks the editor
            // section, with None for a plain edit.
            await Controller.EditContentAsync(c, sc: null, wormholePropertyType);
        }

        private void RefreshContentGrid()
        {
            Controller.LoadContentGrid();
        }

        /// <summary>
        /// Reads ParentForm.Size each time it is used, so the size follows the form's current size.
        /// </summary>
        private Size ContentPreviewSize => PreviewUtil.ContentPreviewSize(ParentForm.Size);

        private void InitializeRootContentMenuItems(ToolStrip owner, EventHandler clickHandler)
        {
            // This Category entry has its own handler and a null Tag, unlike the type entries
            // whose Tag is a Type. It ends up as Items[0], which SetControlEnablement relies on.
            owner.Items.Add(CreateContentMenuItem(Resources.cm_ico_16x16_category, owner.Name, "Category", "Category", null, (_, _) =>
            {
                Controller.CreateAndAddCategory(null);
            }));
            owner.Items.Add(new ToolStripSeparator());

            InitializeContentMenuItems(owner.Items, owner.Name, clickHandler);
        }

        private void InitializeContentMenuItems(ToolStripDropDownItem owner, EventHandler clickHandler)
        {
            InitializeContentMenuItems(owner.DropDownItems, owner.Name, clickHandler);
        }

        private void InitializeContentMenuItems(ToolStripItemCollection items, string ownerName, EventHandler clickHandler)
        {
            // The array order is the menu order. Each Type becomes an item's Tag and is cast back
            // in the click handlers.
            var contentTypes = new[]
            {
                typeof(ImageContent),
                typeof(EventListContent),
                typeof(TextContent),
                typeof(MapContent),
                typeof(ChartContent),
                typeof(VirtualEarthContent),
                typeof(VideoContent),
                typeof(PdfContent),
                typeof(PowerPointContent),
                typeof(ControlPanelContent),
                typeof(ContentFeedContent),
                typeof(SyndicatedContent),
                typeof(ClockContent),
                typeof(YahooWeatherContent),
                typeof(HtmlContent),
                typeof(HtmlAppContent),
                typeof(TvContent),
                typeof(SlotTopperContent),
                typeof(ExcelContent),
                typeof(DocumentContent),
            };

            foreach (Type type in contentTypes)
            {
                // The icon is read from the grid's image list by the key for the content type, and
                // the text comes from the type's media type description.
                items.Add(CreateContentMenuItem(_contentGrid.Images.Images[LevelManager.ImageKeyForContentType(type)], ownerName, type.Name, ContentDescriptor.MediaType(type), type, clickHandler));
            }
        }

        private static ToolStripItem CreateContentMenuItem(Image image, string ownerName, string itemName, string itemText, object tag, EventHandler clickHandler)
        {
            ToolStripItem retval = new ToolStripMenuItem();
            retval.Image = image;
            retval.Name = ownerName + itemName + "MenuItem";
            retval.Size = new Size(140, 22);
            retval.Tag = tag;
            // The leading & makes the first letter of the text the mnemonic; the item's name is
            // the owner's name, then the item name, then "MenuItem".
            retval.Text = "&" + itemText;
            retval.Click += clickHandler;

            return retval;
        }

        private void AddContentContextItem_Click(object sender, EventArgs e)
        {
            // The Tag is the Type stored by CreateContentMenuItem; clicking the Category entry
            // does not reach here because it has its own handler.
            Type type = (Type)((ToolStripItem)sender).Tag;

            // Passes null as the parent when the right-clicked content is not a category.
            Controller.CreateNewContent(type, SelectedContent as ContentCategory);
        }

        private void AddTopLevelContentItem_Click(object sender, EventArgs e)
        {
            Type type = (Type)((ToolStripItem)sender).Tag;

            Controller.CreateNewContent(type, null);
        }

        private void Controller_ShowUploadDialogRequested(object sender, UploadDialogEventArgs e)
        {
            // The controller raises this event and reads DialogResult back from the args, so the
            // modal dialog must finish before the handler returns.
            e.DialogResult = new Wpf.Cloud.ContentLibrary.UploadDialog(e.ViewModel).ShowDialogFromWinForms(this);
        }
    }
}
