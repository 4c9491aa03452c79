using System.Linq;
using System.Windows.Forms;

namespace ContentManager.UI
{
    public partial class MainForm
    {
        private void AddTreeItem(TreeGrid.TreeItemCreationData data)
        {
            bool validate = Controller.AddTreeItem(data);
            if (validate)
                _templateDesignerControl.InvalidateViewer();
        }

        private void TreeGridItemAddClick(object sender, System.EventArgs e)
        {
            var data = (TreeGrid.TreeItemCreationData)((System.Windows.Forms.ToolStripMenuItem)sender).Tag;
            AddTreeItem(data);
        }

        private void TreeGrid_TopRowChange(object sender)
        {
            _timeline?.InvalidateRows();
        }

        private void TreeGrid_NodeExpandChange(object sender, NineRays.Windows.Forms.Data.NodeBase node)
        {
            _timeline?.InvalidateRows();
        }

        private void ToolsShowAllPanesToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            ShowAllPanes();
        }

        private void ShowAllPanes()
        {
            ultraDockManager1.ShowAll();
            viewAppsMenuItem.Checked = true;
            viewTemplatesMenuItem.Checked = true;
            viewContentMenuItem.Checked = true;
            viewUsersMenuItem.Checked = true;
            viewGroupsMenuItem.Checked = true;
            CheckUserPermissions();
        }

        private void TreeGrid_DragLeave(object sender, System.EventArgs e)
        {
            ClearContentRegionConflict();
            StopTreeGridDragOverThread();
            _treeDragDropSource = null;
            _treeDragDropTarget = null;
        }

        private void CheckTreeGridDragOverConflictSingle(TreeGrid.ValidationState state, ContentManager.DataModel.ILevel source, ContentManager.DataModel.ILevel target, System.Drawing.Point location)
        {
            if (source == _treeDragDropSource && target == _treeDragDropTarget)
            {
                return;
            }

            _treeDragDropSource = source;
            _treeDragDropTarget = target;
            switch (state)
            {
                case TreeGrid.ValidationState.MediaTypeConflict:
                case TreeGrid.ValidationState.UnsupportedTypeConflict:
                    {
                        if (target is ContentManager.DataModel.ScheduledFormatTemplateRegion region)
                        {
                            var content = source is ContentManager.DataModel.ScheduledContent schedContent
                                ? schedContent.Content
                                : (ContentManager.DataModel.Content)source;
                            ShowContentRegionConflict(state, content, region, location);
                        }

                        break;
                    }

                case TreeGrid.ValidationState.ScheduleFormatTemplatePermissionConflict:
                case TreeGrid.ValidationState.ScheduleContentPermissionConflict:
                case TreeGrid.ValidationState.SubscriptionPermissionConflict:
                case TreeGrid.ValidationState.AddItemPermissionConflict:
                    ShowPermissionConflict(state, source, target, location);
                    break;

                case TreeGrid.ValidationState.SubscriptionAlreadyExists:
                    ShowSubscriptionConflict(target, location);
                    break;

                case TreeGrid.ValidationState.WorkflowConflict:
                    ShowWorkflowConflict(source, location);
                    break;

                case TreeGrid.ValidationState.NoSource:
                case TreeGrid.ValidationState.NoTarget:
                case TreeGrid.ValidationState.LevelConflict:
                case TreeGrid.ValidationState.Valid:
                    ClearContentRegionConflict();
                    break;
            }
        }

        private void CheckTreeGridDragOverConflictMultiple(TreeGrid.ValidationState state, ContentManager.DataModel.ILevel source, ContentManager.DataModel.ILevel target, System.Drawing.Point location)
        {
            if (target == null || (source == _treeDragDropSource && target == _treeDragDropTarget))
                return;
            _treeDragDropSource = source;
            _treeDragDropTarget = target;
            string targetType = ContentManager.DataModel.DataModelUtil.DisplayNameForLevel(target);
            string name = ContentManager.UI.Shared.LevelManager.NameForLevel(target, DataProvider);
            switch (state)
            {
                case TreeGrid.ValidationState.MediaTypeConflict:
                    UpdateConflictToolTip("Conflict", $"{targetType} '{name}' does not accept all content media types", location);
                    break;
                case TreeGrid.ValidationState.UnsupportedTypeConflict:
                    UpdateConflictToolTip("Conflict", $"{targetType} '{name}' does not support apps", location);
                    break;
                case TreeGrid.ValidationState.ScheduleFormatTemplatePermissionConflict:
                case TreeGrid.ValidationState.ScheduleContentPermissionConflict:
                case TreeGrid.ValidationState.SubscriptionPermissionConflict:
                case TreeGrid.ValidationState.AddItemPermissionConflict:
                    UpdateConflictToolTip("Access Denied", $"Insufficient permission to add all items to {targetType} '{name}'", location);
                    break;
                case TreeGrid.ValidationState.SubscriptionAlreadyExists:
                    UpdateConflictToolTip("Subscription Exists", $"One or more subscriptions already exist in {targetType} '{name}'", location);
                    break;
                case TreeGrid.ValidationState.NoSource:
                case TreeGrid.ValidationState.NoTarget:
                case TreeGrid.ValidationState.LevelConflict:
                case TreeGrid.ValidationState.Valid:
                default:
                    ClearContentRegionConflict();
                    break;
            }
        }

        private void TreeGrid_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            StartTreeGridDragOverThread();
        }

        /// <summary>
        /// Returns a editor node from the data returned by a tree grid node's Data property.
        /// </summary>
        /// <param name="data">The data to parse, preferably that provided by a tree grid node .</param>
        /// <returns>A corresponding editor node.</returns>
        private TreeGrid.ITreeGridNode GetNodeFromData(System.Windows.Forms.IDataObject data)
        {
            return Controller.TreeGridNodeFactory.CreateFromDataObject(data);
        }

        /// <summary>
        /// Called when the drag-and-drop operation moves over a tree grid or channel/playlist editing control.
        /// </summary>
        /// <param name="e"></param>
        /// <param name="target">The desired target node.</param>
        private void TreeGridOrRegionViewerDragOver(System.Windows.Forms.DragEventArgs e, TreeGrid.ITreeGridNode target)
        {
            // Get the node (either it's the current one or we create it).
            TreeGrid.ITreeGridNode sourceNode = GetNodeFromData(e.Data);
            // Get the corresponding database objects.
            ContentManager.DataModel.ILevel source = Controller.LevelFromNode(sourceNode);
            ContentManager.DataModel.ILevel target1 = Controller.LevelFromNode(target);

            var state = TreeGrid.ValidationState.LevelConflict;
            System.Collections.Generic.IEnumerable<ContentManager.DataModel.ILevel> sources = System.Array.Empty<ContentManager.DataModel.ILevel>();

            if (source != target1)
            {
                // This boolean makes the drop warn or let go in some cases, such as copying a channel multiple times 
                // within the same playlist (duplication).
                bool allowDuplicates =
                    (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control &&
                    System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Alt);

                if (source is ContentManager.DataModel.ICompanyItem)
                {
                    // Get the actual representation of the selected nodes.	
                    // Complex objects have to be captured at this point because drag and drop will change 
                    // selection and that will affect the selected nodes.
                    sources = Controller.GetSelectedTreeGridItems<ContentManager.DataModel.ILevel>(
                        source, false);
                }
                else if (source is ContentManager.DataModel.Apps.SignApp || source is ContentManager.DataModel.FormatTemplate)
                {
                    // templates may be dragged
                    
                }
                else if (source is ContentManager.DataModel.Content)
                {
                    // Get the actual representation of the selected nodes.	
                    // Complex objects have to be captured at this point because drag and drop will change 
                    // selection and that will affect the selected nodes.
                    sources = Controller.GetSelectedContentItems(
                        _contentGridControl.SelectedContent, false);
                }

                TreeGrid.TreeGridDragDropValidation validator = new TreeGrid.TreeGridDragDropValidation(Controller.OpChecker);
                state = validator.ValidateDragOver(source, target1, DataProvider, sources, allowDuplicates, true);
            }

            bool multipleSource = sources.Count() > 1;

            if (multipleSource)
            {
                CheckTreeGridDragOverConflictMultiple(state, source, target1, _treeGrid.PointToClient(new System.Drawing.Point(e.X, e.Y)));
            }
            else
            {
                CheckTreeGridDragOverConflictSingle(state, source, target1, _treeGrid.PointToClient(new System.Drawing.Point(e.X, e.Y)));
            }
            e.Effect = state == TreeGrid.ValidationState.Valid
                ? System.Windows.Forms.DragDropEffects.Move | System.Windows.Forms.DragDropEffects.Copy | System.Windows.Forms.DragDropEffects.Scroll
                : System.Windows.Forms.DragDropEffects.None;
            _currentTreeGridNodeDraggedOver = target;
        }


        private void TreeGrid_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Get the target node.	
            TreeGrid.ITreeGridNode target = Controller.TreeGridDragDropHitTest(new System.Drawing.Point(e.X, e.Y));
            TreeGridOrRegionViewerDragOver(e, target);
        }

        /// <summary>
        /// Start a thread to provide auto expansion and other work during drag.
        /// </summary>
        private void StartTreeGridDragOverThread()
        {
            if (_treeGridDragOverThread == null)
            {
                _treeGridDragCancelSource = new System.Threading.CancellationTokenSource();
                _treeGridDragOverThread = new System.Threading.Thread(TreeGridDragOverThreadMeat);
                _treeGridDragOverThread.Start();
            }
        }

        /// <summary>
        /// Cancel drag thread.
        /// </summary>
        private void StopTreeGridDragOverThread()
        {
            if (_treeGridDragOverThread != null)
            {
                _treeGridDragCancelSource.Cancel();
                _treeGridDragCancelSource.Dispose();
                _treeGridDragCancelSource = null;
                _treeGridDragOverThread = null;
            }
        }

        /// <summary>
        /// This thread does things that are time sensitive and/or should be done when user pauses on drag over.
        /// </summary>
        private void TreeGridDragOverThreadMeat()
        {
            TreeGrid.ITreeGridNode nodeBeingDraggedOver = _currentTreeGridNodeDraggedOver;
            var hoverStartTime = System.DateTime.Now;            // Keeps track of when mouse was hovering.
            System.TimeSpan hoverDuration = System.TimeSpan.FromSeconds(1); // How long it has to hover to trigger an event.
            while (true)
            {
                System.Threading.Thread.Sleep(100);
                if (_treeGridDragCancelSource == null || _treeGridDragCancelSource.IsCancellationRequested)
                {
                    break;
                }

                if (!ZalvaTro.Base.EqualsHelpers.ObjectEquals(_currentTreeGridNodeDraggedOver, nodeBeingDraggedOver))
                {
                    // Hovering switch nodes, restart hover time.
                    nodeBeingDraggedOver = _currentTreeGridNodeDraggedOver;
                    hoverStartTime = System.DateTime.Now;
                }
                else if (nodeBeingDraggedOver != null)
                {
                    // Hovering the same node for a comfortable while. Check if we've been here long to trigger certain events.
                    if (System.DateTime.Now - hoverStartTime > hoverDuration)
                    {
                        hoverStartTime = System.DateTime.Now;
                        if (!Disposing && !IsDisposed && IsHandleCreated)
                        {
                            // Only do things in the right thread (UI).
                            BeginInvoke(new System.Action<TreeGrid.ITreeGridNode>(InvokedOnTreeGridDragOverHover), nodeBeingDraggedOver);
                        }
                    }
                }
            }
        }

        private static void InvokedOnTreeGridDragOverHover(TreeGrid.ITreeGridNode node)
        {
            if (node != null && !node.Expanded)
            {
                node.Expanded = true;
            }
        }

        private void TreeGrid_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            StopTreeGridDragOverThread();

            // Get the target node.	
            TreeGrid.ITreeGridNode target = Controller.TreeGridDragDropHitTest(new System.Drawing.Point(e.X, e.Y));
            // Get the node (either it's the current one or we create it).
            TreeGrid.ITreeGridNode sourceNode = GetNodeFromData(e.Data);
            // There's no need to refresh fpr the deployed data here since 
            // it's going to be refreshed by the operation itself.
            if (sourceNode == null || target == null) return;

            // Get the database objects.
            ContentManager.DataModel.ILevel sourceLevel = Controller.LevelFromNode(sourceNode);
            ContentManager.DataModel.ILevel targetLevel = Controller.LevelFromNode(target);
            if (sourceLevel is ContentManager.DataModel.Location && targetLevel is ContentManager.DataModel.Location
            && targetLevel is not ContentManager.DataModel.Company && (Controller.GetTreeGridSelectedNodes().Count() == 1))
            {
                // Single location, pop-up a menu controller allowing users to move or copy
                var allowDuplicates = (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control
                 && System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Alt);
                this.treeGridDragDropContextMenu.Tag = new TreeGrid.TreeItemDragDropData(sourceLevel, targetLevel, allowDuplicates);
                this.treeGridDragDropContextMenu.Show(new System.Drawing.Point(e.X, e.Y));
                return;
            }

            if (sourceLevel is ContentManager.DataModel.Channel sourceChannel
                && targetLevel is ContentManager.DataModel.Location targetLocation)
            {
                if (_nodeDragDropHandler.CurrentMouseEvent.Button == System.Windows.Forms.MouseButtons.Right
                    && (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift || System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control))
                {
                    Controller.Subscribe(sourceChannel, targetLocation);
                    return;
                }
            }

            TreeGridOrRegionViewerDragDrop(sourceLevel, targetLevel, target);
            if (Controller.SelectedTreeGridNodeAsLevel() == targetLevel)
            {
                CheckSelectedTreeGridNodes();
            }
        }

        /// <summary>
        /// Handle a dragdrop op from the treegrid or from the channel or playlist editing control. Will not refresh
        /// the deployed data.
        /// </summary>
        /// <param name="sourceLevel">The source level.</param>
        /// <param name="targetLevel">The target level.</param>
        /// <param name="target">The target node.</param>
        private void TreeGridOrRegionViewerDragDrop(ContentManager.DataModel.ILevel sourceLevel, ContentManager.DataModel.ILevel targetLevel, TreeGrid.ITreeGridNode target)       
        {
            System.ArgumentNullException.ThrowIfNull(target, nameof(target));
            bool allowDuplicates = (System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Control
                        && System.Windows.Forms.Control.ModifierKeys != System.Windows.Forms.Keys.Alt);
            if (sourceLevel != null && targetLevel != null)
            {
                bool expanded = target.Expanded;

                // Expand the target if needed.
                if (!expanded
                    && targetLevel is not ContentManager.DataModel.ScheduledCategory
                    && (sourceLevel is not ContentManager.DataModel.Machine || targetLevel is not ContentManager.DataModel.Machine)
                    && (sourceLevel is not ContentManager.DataModel.ScheduledFormatTemplate || targetLevel is not ContentManager.DataModel.ScheduledFormatTemplate))
                {
                    target.Expanded = true;
                }

                // Complex objects have to be captured at this processing point because drag and drop will change 
                // selection and that will affect the selected nodes.
                if (sourceLevel is ContentManager.DataModel.ICompanyItem)
                {
                    System.Collections.Generic.IEnumerable<ContentManager.DataModel.ILevel> sources = Controller.GetSelectedTreeGridItems<ContentManager.DataModel.ILevel>(
                        sourceLevel, false);
                    _treeGridCutCopyPasteController.PasteCompanyItems(sourceLevel, sources, targetLevel, allowDuplicates);
                }
                else if (sourceLevel is ContentManager.DataModel.Apps.SignApp)
                {
                    DragDropSignApp(targetLevel);
                }
                else if (sourceLevel is ContentManager.DataModel.FormatTemplate)
                {
                    DragDropTemplate(targetLevel);
                }
                else if (sourceLevel is ContentManager.DataModel.Content)
                {
                    if (targetLevel is ContentManager.DataModel.ScheduledContent targetScheduledContent)
                    {
                        DragDropContent(targetScheduledContent);
                    }
                }

                _timeline?.InvalidateRows();
                _templateDesignerControl?.InvalidateViewer();
            }
        }

        private void DragDropContent(ContentManager.DataModel.ScheduledContent targetScheduledContent)
        {
            ContentManager.DataModel.ScheduledContent targetRegion = targetScheduledContent.FindParentRegion();
            if (targetRegion != null)
            {
                int index = IndexForAncestorRegion(targetScheduledContent, targetRegion);
                var sources = Controller.GetSelectedContentItems(_contentGridControl.SelectedContent, false);
                bool created = sources.Aggregate(false, (current, content) => current |
                    Controller.CreateScheduledContent(content, targetRegion, index++));
                if (created)
                {
                    _timeline?.InvalidateRows();
                    CheckForPreviewRestart();
                }
            }
        }

        private void DragDropSignApp(ContentManager.DataModel.ILevel targetLevel)
        {

            int index = 0;
            ContentManager.DataModel.ExternallyReferencedLevel extTarget = null;
            if (targetLevel is ContentManager.DataModel.Channel || targetLevel is ContentManager.DataModel.Playlist)
            {
                extTarget = (ContentManager.DataModel.ExternallyReferencedLevel)targetLevel;
            }
            else if (targetLevel is ContentManager.DataModel.ScheduledContent targetScheduledContent)
            {
                // Apps and templates operate differently in this area.  Templates are a ScheduledContent for both
                // regions and channels/playlists.  Apps only insert into Channels and Playlists.  This allows us to drop
                // apps into channels and playlists, but allows us to control the insertion index on regions.  Main
                // control region menu processing may be a better place to handle external/external dragdrop.

                ContentManager.DataModel.ScheduledContent parentRegion = targetScheduledContent.FindParentRegion();
                if (parentRegion == null)
                {
                    IndexAndTargetParentForTargetScheduledItem(targetScheduledContent, out index, out extTarget);
                }
                else
                {
                    index = IndexForAncestorRegion(targetScheduledContent, parentRegion);
                    extTarget = parentRegion;
                }
            }

            if (extTarget != null)
            {
                var sources = Controller.GetSelectedAppItems(_appsControl.SelectedAppOrCategory,
                    false).Where(x => x is ContentManager.DataModel.Apps.SignApp);

                foreach (ContentManager.DataModel.ILevel item in sources)
                {
                    var app = (ContentManager.DataModel.Apps.SignApp)item;
                    Controller.CreateScheduledApp(app, extTarget, index++);
                }
            }
        }

        private void DragDropTemplate(ContentManager.DataModel.ILevel targetLevel)
        {
            int index = 0;
            ContentManager.DataModel.ExternallyReferencedLevel extTarget = null;
            if (targetLevel is ContentManager.DataModel.Channel || targetLevel is ContentManager.DataModel.Playlist)
            {
                extTarget = (ContentManager.DataModel.ExternallyReferencedLevel)targetLevel;
            }
            else if (targetLevel is ContentManager.DataModel.ScheduledContent targetScheduledContent)
            {
                // Apps and templates operate differently in this area.  Templates are a ScheduledContent for both
                // regions and channels/playlists.  Apps only insert into Channels and Playlists.  This allows us to drop
                // apps into channels and playlists, but allows us to control the insertion index on regions.  Main
                // control region menu processing may be a better place to handle external/external dragdrop.
                IndexAndTargetParentForTargetScheduledItem(targetScheduledContent, out index, out extTarget);
            }

            if (extTarget != null)
            {
                var sources = _repositoryMediator.GetSelectedTemplateItems(_templateGridControl.SelectedTemplateOrCategory,
                    false).Where(x => x is ContentManager.DataModel.FormatTemplate);
                foreach (ContentManager.DataModel.ILevel item in sources)
                {
                    var template = (ContentManager.DataModel.FormatTemplate)item;
                    Controller.CreateScheduledTemplate(template, extTarget, index++);
                }
            }
        }

        private static void IndexAndTargetParentForTargetScheduledItem(ContentManager.DataModel.ScheduledContent targetScheduledContent,
            out int index, out ContentManager.DataModel.ExternallyReferencedLevel targetExtLevel)
        {
            ContentManager.DataModel.ScheduledContent targetTemplate = targetScheduledContent;
            if (!(targetTemplate is ContentManager.DataModel.ScheduledFormatTemplate ||
                  targetTemplate is ContentManager.DataModel.Apps.ScheduledSignApp))
            {
                targetTemplate = targetScheduledContent.FindParentTemplate();
            }
            ContentManager.DataModel.ExternallyReferencedLevel targetParent = targetTemplate.FindParentChannel();
            if (targetParent == null)
            {
                targetParent = targetTemplate.FindParentPlaylist();
            }
            if (targetTemplate.Parent is ContentManager.DataModel.ScheduledFormatTemplateRegion)
            {
                var region = (ContentManager.DataModel.ScheduledContent)targetTemplate.Parent.Parent;
                ContentManager.DataModel.Playlist playlist = region.FindParentPlaylist();
                index = playlist != null
                    ? playlist.IndexOfScheduledItem(region) + 1
                    : targetParent.Nodes.IndexOf(region) + 1;
            }
            else
            {
                index = targetParent.Nodes.IndexOf(targetTemplate) + 1;
            }

            targetExtLevel = targetParent;
        }

        private static int IndexForAncestorRegion(ContentManager.DataModel.ScheduledContent targetScheduledContent, ContentManager.DataModel.ScheduledContent targetRegion)
        {
            ContentManager.DataModel.ScheduledContent cursor = targetScheduledContent;
            int index = 0;
            if (cursor is not ContentManager.DataModel.ScheduledFormatTemplateRegion)
            {
                while (cursor.Parent is not ContentManager.DataModel.ScheduledFormatTemplateRegion)
                {
                    cursor = (ContentManager.DataModel.ScheduledContent)cursor.Parent;
                }
                index = 1 + targetRegion.IndexOfScheduledContent(cursor);
            }

            return index;
        }

        /// <summary>
        /// Mouse double click - for expanding and navigating.
        /// This is a separate event so we can distinguish it from regular single clicks.
        /// This is sent after a MouseDown event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void TreeGrid_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                await HandleTreeGridDoubleClick(e);
            }
            catch (System.Exception exception)
            {
                Logging.Logger.Error("Unexpected exception handling tree grid double click event.", exception);
            }
        }

        private async System.Threading.Tasks.Task HandleTreeGridDoubleClick(System.Windows.Forms.MouseEventArgs e)
        {
            const System.Windows.Forms.MouseButtons left = System.Windows.Forms.MouseButtons.Left;
            if (e.Button == left)
            {
                TreeGrid.ITreeGridNode target = Controller.TreeGridHitTest(e.Location);
                if (target != null)
                {
                    ContentManager.DataModel.ILevel level = Controller.LevelFromNode(target);
                    if (level != null)
                    {
                        if (level is ContentManager.DataModel.ScheduledFormatTemplateRegion || level is ContentManager.DataModel.ScheduledFormatTemplate)
                        {
                            target.Expanded = !target.Expanded;
                        }
                        else if (level is ContentManager.DataModel.ScheduledContent scheduled)
                        {
                            if (scheduled is ContentManager.DataModel.Apps.ScheduledSignApp sApp)
                            {
                                await ConfigureScheduledApp(sApp);
                            }
                            else if (!(scheduled.Content is ContentManager.DataModel.SystemContent)
                                && !(scheduled.Content is ContentManager.DataModel.ContentCategory))
                            {
                                await EditContentAsync(scheduled);
                            }
                            else
                            {
                                target.Expanded = !target.Expanded;
                            }
                        }
                        else
                        {
                            // Single expand / contract.
                            target.Expanded = !target.Expanded;
                        }
                    }
                }
            }
        }

        private void TreeGrid_SelectionChanging(object sender, System.EventArgs e)
        {
            Controller.HandleTreeGridSelectionChanging();
        }

        private void TreeGrid_SelectionChanged(object sender, System.EventArgs e)
        {
            Controller.HandleTreeGridSelectionChanged();

            CheckSelectedTreeGridNodes();
        }

        private void TreeGrid_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            System.Windows.Forms.MouseButtons button = e.Button;
            if (button == System.Windows.Forms.MouseButtons.Left || button == System.Windows.Forms.MouseButtons.Right)
            {
                // Get the target node.	
                TreeGrid.ITreeGridNode target = Controller.TreeGridHitTest(e.Location);

                if (target != null)
                {
                    var allowed = System.Windows.Forms.DragDropEffects.Move;
                    ContentManager.DataModel.ILevel level = Controller.LevelFromNode(target);
                    if (level is ContentManager.DataModel.Channel && (button == System.Windows.Forms.MouseButtons.Right &&
                        (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift || System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)))
                        allowed = System.Windows.Forms.DragDropEffects.Copy;
                    if (level is ContentManager.DataModel.Location || level is ContentManager.DataModel.Playlist
                        || level is ContentManager.DataModel.Channel || level is ContentManager.DataModel.ScheduledContent
                        || level is ContentManager.DataModel.Subscription)
                    {
                        _nodeDragDropHandler.RegisterMouseDown(e, target, allowed, _treeGrid);
                    }
                }
            }
        }

        private async void LevelDeployMenuItem_Click(object sender, System.EventArgs e)
        {
            var mi = (System.Windows.Forms.ToolStripMenuItem)sender;
            bool showAdvancedOptions = System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift;

            RemoveOrphanedWebSigns(mi.Tag as ContentManager.DataModel.ILevel);
            AutoGenerateCloudSigns(mi.Tag as ContentManager.DataModel.ILevel);
            await HandlePendingChanges(() => HandleDeployItem(showAdvancedOptions, mi.Tag,
                ZalvaTro.Deploy.DeploymentMode.Default));
        }

        private void RemoveOrphanedWebSigns(ContentManager.DataModel.ILevel level)
        {
            var webSigns = ContentManager.DataModel.WebSign.GetOrphanedCloudSigns(
                (ContentManager.DataModel.ExternallyReferencedLevel)level, DataProvider);
            foreach (ContentManager.DataModel.WebSign webSign in webSigns)
            {
                DataProvider.Company.RemoveWebSign(webSign);
            }
        }

        /// <summary>
        /// For cloud databases we automatically create web signs used by cloud segments. This is essential
        /// because we don't give direct access to web signs for cloud segments. This needs to occur before
        /// the media validation is done so we get ahead of it.
        /// </summary>
        /// <param name="level">Level being deployed.</param>
        private void AutoGenerateCloudSigns(ContentManager.DataModel.ILevel level)
        {
            if (DataProvider.Settings != null && DataProvider.Settings.IsZalvatroCloudDatabase)
            {
                // Web signs apply to external levels, get those.
                if (level is ContentManager.DataModel.ExternallyReferencedLevel extLevel)
                {
                    var webSigns = ContentManager.DataModel.WebSign.GetAutoGeneratedCloudSigns(
                        extLevel, DataProvider);
                    foreach (ContentManager.DataModel.WebSign webSign in webSigns)
                    {
                        DataProvider.Company.AddWebSign(webSign);
                    }
                }
            }
        }

        private System.Threading.Tasks.Task HandleDeployItem(bool showAdvancedOptions,
            object itemType,
            ZalvaTro.Deploy.DeploymentMode deploymentMode)
        {
            if (itemType is ContentManager.DataModel.ILevel level)
            {
                Controller.CreateDeploymentController(new Deployment.DeploymentDialogDispatcher(this, deploymentMode), true)
                    .Deploy(level, showAdvancedOptions);
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private System.Threading.Tasks.Task RefreshBroadcasting(ContentManager.DataModel.Channel channel)
        {
            ContentManager.DataModel.SftpConnectionProperties properties = ContentManager.DataModel.SftpConnectionProperties.FindRemoteConnectionProperties(channel);
            if (ContentManager.DataModel.SftpConnectionProperties.IsValid(properties))
            {
                var channelService = new ZALVATRO.ContentManagerShared.ChannelService(properties, Controller.LayerFactory);
                channelService.OperationEnded += ChannelService_OperationEnded;
                channelService.UserState = channel;
                channelService.FatalError += ChannelService_FatalError;
                channelService.GetStatus(channel.DeploymentId);
            }
            else
            {
                const string message = "Cannot complete action: Incomplete connection properties. Check the properties" +
                                       " using the takeover's properties dialog.";
                MessageBox.Show(message, @"Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return System.Threading.Tasks.Task.CompletedTask;
        }

        private void ChannelService_OperationEnded(object sender, System.EventArgs e)
        {
            var cs = (ZALVATRO.ContentManagerShared.ChannelService)sender;
            ChannelServiceOperationEnded(cs);
        }

        private void ChannelServiceOperationEnded(ZALVATRO.ContentManagerShared.ChannelService cs)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new System.Action<ZALVATRO.ContentManagerShared.ChannelService>(ChannelServiceOperationEnded), cs);
            }
            else
            {
                (string message, System.Drawing.Point location) = Controller.ChannelServiceOperationEnded(cs);
                if (location != System.Drawing.Point.Empty)
                {
                    var timestamp = "As of " + System.DateTime.Now.ToString();
                    // Show tooltip giving the title.
                    UpdateInfoToolTip(message, timestamp, _treeGrid, location);
                }
                cs.Dispose();
            }
        }

        private void ChannelService_FatalError(object sender, ZalvaTro.Download.FatalErrorEventArgs e)
        {
            var cs = (ZALVATRO.ContentManagerShared.ChannelService)sender;
            var args = new System.Collections.Generic.KeyValuePair<ZALVATRO.ContentManagerShared.ChannelService, ZalvaTro.Download.FatalErrorEventArgs>(cs, e);

            if (InvokeRequired)
            {
                BeginInvoke(new System.Action<System.Collections.Generic.KeyValuePair<ZALVATRO.ContentManagerShared.ChannelService, ZalvaTro.Download.FatalErrorEventArgs>>
                    (ChannelServiceFatalError), args);
            }
            else
            {
                ChannelServiceFatalError(args);
            }
        }

        private static void ChannelServiceFatalError(System.Collections.Generic.KeyValuePair<ZALVATRO.ContentManagerShared.ChannelService, ZalvaTro.Download.FatalErrorEventArgs> arg)
        {
            (arg.Key).Dispose();
        }
    }
}
