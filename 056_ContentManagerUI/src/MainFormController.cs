using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ContentManager.DataModel.Security;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Inspector;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Deployment;
using ContentManager.UI.Forms;
using ContentManager.UI.Properties;
using ContentManager.UI.Saving;
using ContentManager.UI.Settings;
using ContentManager.UI.Shared;
using ContentManager.UI.Subjects;
using ContentManager.UI.Timelines;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.ViewModels.Cloud.Admin;
using ContentManager.UI.Wpf;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Layers;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZalvaTro.Download.Parsers;
using ZalvaTro.Download;
using ZalvaTro.PlayerManagerLink;
using ZalvaTro.PlayerViewWpf.Fonts;
using ZalvaTro.UtilWpf.ViewModels.Fonts;
using ZALVATRO.CloudClient;
using ZALVATRO.CmCpWebShared;
using ZALVATRO.ContentManagerShared.Conditions;
using ZALVATRO.ContentManagerShared.Export;
using ZALVATRO.ContentManagerShared;
using ZALVATRO.Scripting.Antlr;
using ZALVATRO.Scripting.NCalc;
using ZALVATRO.UtilWebApiClient;
using static ContentManager.UI.TreeGrid.TreeUtil;
using static ContentManager.UI.Utilities.UiUtil;
using static Logging;
using DataModelUtils = ContentManager.DataModel.WorkflowUtils;
using File = System.IO.File;
using Path = System.IO.Path;
using Task = System.Threading.Tasks.Task;

namespace ContentManager.UI
{
    /// <summary>
    /// Controller object for the <see cref="MainForm" />.
    /// </summary>
    public class MainFormController : IDataProviderServiceContainer, IContentCreator, IAccessTokenContainer
    {
        /// <summary>
        /// Field for <see cref="DataProviderService"/> property.
        /// </summary>
        private IDataProviderService _data;

        /// <summary>
        /// Field for <see cref="TreeGrid"/> property.
        /// </summary>
        private ITreeGrid _treeGrid;

        /// <summary>
        /// Field for <see cref="Mediator"/> property.
        /// </summary>
        private MainFormMediator _mediator;

        /// <summary>
        /// Gets the object that can perform dialog-based actions on behalf of the controller.
        /// </summary>
        /// <value>
        /// The dialog dispatcher.
        /// </value>
        private IMainFormDialogDispatcher DialogDispatcher { get; set; }

        #region recentsearches
        /// <summary>
        /// Field for <see cref="RecentSearches"/> property.
        /// </summary>
        private readonly List<string> _recentSearches = new List<String>();

        /// <summary>
        /// Gets the recent searches.
        /// </summary>
        /// <value>The recent searches.</value>
        public IList<string> RecentSearches
        {
            get
            {
                return _recentSearches;
            }
        }
        #endregion

        /// <summary>
        /// Field for <see cref="_selectedNodes"/>.
        /// </summary>
        private readonly List<ITreeGridNode> _selectedNodes = new List<ITreeGridNode>();

        /// <summary>
        /// Field for <see cref="_starterSelection"/>.
        /// </summary>
        private ITreeGridNode _starterSelection;

        public ITreeGridNodeFactory TreeGridNodeFactory { get; } = new FlyGridNodeFactory();

        /// <summary>
        /// The authoring program's legacy licence, through which the about form installs a key.
        /// </summary>
        public ZALVATRO.BaseLicensing.LegacyLicense LegacyLicense { get; } =
            new ZALVATRO.BaseLicensing.LegacyLicense(ZALVATRO.BaseLicensing.LegacyLicense.ResourceContentManager);

        internal BidiMap<NodeInfo, ITreeGridNode> TreeMap { get; } = new BidiMap<NodeInfo, ITreeGridNode>();

        /// <summary>
        /// Gets or sets the data provider service.
        /// </summary>
        public IDataProviderService DataProviderService
        {
            get
            {
                return _data;
            }
            internal set
            {
                // The handlers are moved from the old service to the new one. This keeps a
                // replaced service from raising events into this controller, and keeps the same
                // instance from being subscribed twice.
                if (!ReferenceEquals(_data, value))
                {
                    if (_data is not null)
                    {
                        _data.ConnectionFailed -= DataProviderService_ConnectionFailed;
                        _data.SendCompleted    -= DataProviderService_SendCompleted;
                    }
                    _data = value;
                    if (_data is not null)
                    {
                        _data.ConnectionFailed += DataProviderService_ConnectionFailed;
                        _data.SendCompleted            += DataProviderService_SendCompleted;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the container of the cloud subjects backing the admin center.
        /// </summary>
        public ZalvatroCloudSubjectContainer CloudSubjectContainer { get; private set; }

        /// <summary>
        /// Gets the admin center data container.
        /// </summary>
        public SubjectContainer AdminCenterDataContainer
        {
            get
            {
                return CloudSubjectContainer.AdminCenterDataContainer;
            }
        }

        public ZALVATRO.ContentManagerShared.Conditions.ICloudLabelCache LabelCache = new CloudLabelCache();

        /// <summary>
        /// Gets the layer factory that the <see cref="MainFormController"/> has registered.
        /// </summary>
        /// <value>
        /// The <see cref="ILayerFactory"/>.
        /// </value>
        public readonly ILayerFactory LayerFactory;

        /// <summary>
        /// Gets the HTTP client factory that the <see cref="MainFormController"/> has registered.
        /// </summary>
        /// <value>
        /// The <see cref="IHttpClientFactory"/>.
        /// </value>
        public readonly IHttpClientFactory ClientFactory;

        public readonly string FormatTemplateLibraryExtension = FormatTemplateLibrary.DefaultExtension;

        /// <summary>
        /// This mirrors the name of the corresponding constant in ZALVATRO.CmCpWebShared.
        /// We don't have a direct reference to that project, but its choice of file extension for content libraries
        /// will probably remain unchanged for the foreseeable future.
        /// </summary>
        public readonly string ContentLibraryExtension = ".cl";

        /// <summary>
        /// Initializes a new instance of the <see cref="MainFormController"/> class.
        /// </summary>
        public MainFormController()
        {
            // The one HTTP client factory is shared by the data provider, layers, download service
            // and cloud client. The download service is registered with the layer factory, so
            // LayerFactory must be created before it.
            ClientFactory = new HttpClientFactory();
            DataProviderService = new DataProvider(null, this, ClientFactory);
            LayerFactory = new ZalvaTro.Download.Layers.LayerFactory(ClientFactory);

            Signage.Settings.RegisterDownloadService(
                50,
                Wpf.UiUtil.CachePath,
                new WindowsFilePermissionsHandler(),
                LayerFactory,
                new DbConnectionFactory(),
                ClientFactory);

            CloudClientFactory.RegisterHttpClientFactory(ClientFactory);

            // The markup parser factory takes Signage.Settings.DownloadService, so it must be
            // registered after RegisterDownloadService.
            Parsing.RegisterMarkupParserFactory(new MarkupParserFactory(), Signage.Settings.DownloadService);
            Parsing.RegisterNCalcEvaluatorFactory(new OrigNCalcEvaluatorFactory());
            DataParsing.RegisterLiveDataParserFactory(new CmCpDataParserFactory());
            FontUtil.RegisterDownloader(new FontDownloader());
        }

        /// <summary>
        /// Sets the <see cref="IMainFormDialogDispatcher" /> and <see cref="ITreeGrid" /> objects that allow the
        /// controller to interact with UI elements, including handling the creation of data provider services.
        /// </summary>
        /// <param name="dialogDispatcher">The <see cref="IMainFormDialogDispatcher"/> object.</param>
        /// <param name="treeGrid">The <see cref="ITreeGrid"/> object.</param>
        public void SetViewIntegration(
            IMainFormDialogDispatcher dialogDispatcher,
            ITreeGrid treeGrid)
        {
            DialogDispatcher = dialogDispatcher;
            // OpChecker and CloudSubjectContainer only exist after this call, so operations that
            // use them require SetViewIntegration to have run first.
            OpChecker = new OperationChecker(dialogDispatcher);
            CloudSubjectContainer = new ZalvatroCloudSubjectContainer(dialogDispatcher);
            _treeGrid = treeGrid;
        }

        public void CleanUp()
        {
            Signage.Settings.DownloadService.Dispose();
        }

        /// <summary>
        /// Gets the operation checker that can validate proposed operations based on the security settings.
        /// </summary>
        /// <value>
        /// The operation checker.
        /// </value>
        public OperationChecker OpChecker { get; private set; }

        /// <summary>
        /// Connects a <see cref="MainFormMediator"/> to the controller.
        /// </summary>
        /// <param name="mediator">The mediator object.</param>
        public void SetMediator(MainFormMediator mediator)
        {
            // Set Mediator to be used by Controller
            _mediator = mediator;
        }

        /// <summary>
        /// Loads the tree grid.
        /// </summary>
        public void LoadTreeGrid()
        {
            // Expanded node ids are captured before the rows and TreeMap are cleared, so the
            // rebuilt tree can restore the user's expansion state.
            ITreeGrid soGrid = _treeGrid;
            HashSet<Guid> expandedIds = new ();
            GetExpanded(soGrid.TypedRows, TreeMap, expandedIds);

            soGrid.BeginUpdate();

            IList kidNodes = soGrid.Rows;
            // Rows and TreeMap are cleared together so that no stale node-to-level mapping
            // survives the rebuild.
            kidNodes.Clear();
            TreeMap.Clear();

            try
            {
                var company = DataProviderService.Company;
                if (company is not null)
                {
                    var treeBranchTop = AddNode(company, kidNodes, expandedIds);
                    if (treeBranchTop is not null)
                        treeBranchTop.Expanded = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception.", ex);
            }

            // EndUpdate runs even when building the tree throws, because the exception is caught
            // and logged above rather than rethrown.
            _treeGrid.EndUpdate();
            _treeGrid.RecalculateGrid();
            RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: false);
        }

        public CloudLabelRetrievalSettings GetCloudLabelSettings()
        {
            var companyId = DataProviderService.Settings?.ZalvatroCloudCompanyId ?? Guid.Empty;
            return new CloudLabelRetrievalSettings(LabelCache, this, GetZalvatroCloudUrl(), companyId);
        }

        #region importing

        /// <summary>
        /// Adds the node and its child levels.
        /// </summary>
        /// <param name="level">The parent level.</param>
        /// <param name="nodes">The kids.</param>
        /// <param name="expandedIds"></param>
        /// <returns>The newly created tree node.</returns>
        private ITreeGridNode AddNode(ILevel level, IList nodes, ISet<Guid> expandedIds)
        {
            ITreeGridNode treeNode = null;
            IDataLookupHelper lookupHelper = DataProviderService;

            // Levels the user cannot view get no node, and neither do any of their descendants,
            // because recursion into children happens only inside this branch.
            if (OpChecker.CanViewLevel(level, lookupHelper))
            {
                treeNode = NewTreeNode(level);
                treeNode.AddToList(nodes);

                if (expandedIds.Contains(level.UniqueId))
                {
                    treeNode.Expanded = true;
                }

                FillStructureTree(level, treeNode, true, expandedIds);
            }

            return treeNode;
        }

        /// <summary>
        /// Gets the data model objects that were loaded from the database in the most
        /// recent call to the <see cref="LoadContentGrid"/> method.
        /// </summary>
        /// <value>
        /// The unique identifier collection.
        /// </value>
        public IEnumerable<Guid> VisibleContentIds { get { return _mediator.VisibleContentIds; } }

        /// <summary>
        /// Gets the data model objects that were loaded from the database in the most
        /// recent call to the <see cref="LoadAppGrid"/> method.
        /// </summary>
        /// <value>
        /// The unique identifier collection.
        /// </value>
        public IEnumerable<Guid> VisibleAppIds { get { return _mediator.VisibleAppIds; } }

        /// <summary>
        /// Populates the content grid with <see cref="Content"/> objects found using the "current" view.
        /// </summary>
        /// <returns>The number of items displayed.</returns>
        public int LoadContentGrid()
        {
            var result = _mediator.LoadContentGrid();
            return result;
        }

        /// <summary>
        /// Populates the app grid with <see cref="SignApp"/> objects found using the "current" view.
        /// </summary>
        /// <returns>The number of items displayed.</returns>
        public int LoadAppGrid()
        {
            var result = _mediator.LoadAppGrid();
            return result;
        }

        #endregion

        /// <summary>
        /// Returns whether the database has updates since it was last opened.
        /// </summary>
        /// <returns>true if it has updates; false otherwise.</returns>
        /// <remarks>
        /// Displays a warning message if it has updates.
        /// </remarks>
        private bool StorageHasUpdates(IDataProviderHelper dataHelper)
        {
            var hasUpdates = dataHelper.StorageHasUpdates();
            if (hasUpdates)
            {
                DialogDispatcher.ShowWarningMessage(
                    "The database has updates since it was last opened. Please refresh and try the import again.",
                    "Import");
            }
            return hasUpdates;
        }

        /// <summary>
        /// Updates the player timeline, content thumbnail, and preview window.
        /// </summary>
        /// <param name="refreshTimeline">True if the timeline should be refreshed.</param>
        /// <param name="checkPreviewRestart">True if the preview should be restarted.</param>
        public void RefreshPreviewAndTimeline(bool refreshTimeline = true, bool checkPreviewRestart = true)
        {
            if (refreshTimeline)
            {
                OnRefreshTimelineRequested();
            }

            if(checkPreviewRestart)
            {
                OnCheckPreviewRestartRequested();
            }
        }

        /// <summary>
        /// Occurs when the preview window can be restarted.
        /// </summary>
        public event EventHandler CheckPreviewRestartRequested;

        /// <summary>
        /// Raises the <see cref="E:CheckPreviewRestartRequested"/> event.
        /// </summary>
        private void OnCheckPreviewRestartRequested()
        {
            CheckPreviewRestartRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Occurs when the timeline should be refreshed.
        /// </summary>
        public event EventHandler RefreshTimelineRequested;

        /// <summary>
        /// Raises the <see cref="E:RefreshTimelineRequested"/> event.
        /// </summary>
        private void OnRefreshTimelineRequested()
        {
            RefreshTimelineRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Creates a new content object of the specified type, using the specified preferred parent category.
        /// </summary>
        /// <param name="contentType">The type of the new content.</param>
        /// <param name="parentCategory">May be null.</param>
        public Content CreateNewContent(Type contentType, ContentCategory parentCategory)
        {
            return _mediator.CreateNewContent(contentType, parentCategory);
        }

        public ContentCategory CreateAndAddCategory(ContentCategory parentCategory = null)
        {
            return _mediator.CreateAndAddCategory(parentCategory);
        }

        /// <summary>
        /// Gets the content ids.
        /// </summary>
        /// <value>The content ids.</value>
        public IEnumerable<Guid> ContentIds
        {
            get
            {
                return _mediator.ContentIds;
            }
        }

        /// <summary>
        /// Sets up to create a new tree item with the given parameters, for instance importing or copying
        /// a <see cref="Channel"/>, <see cref="Playlist"/>, <see cref="Location"/> or <see cref="Machine"/>.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>
        ///   <c>true</c> if the item can be added; otherwise, <c>false</c>.
        /// </returns>
        public bool AddTreeItem(TreeItemCreationData data)
        {
            var canAdd = true;
            if (OpChecker.CheckAddTreeItem(data, DataProviderService))
            {
                AccessControlList acl = null;
                var childLevel = data.Child;
                ExternallyReferencedLevel childEntity = null;
                if (childLevel is ExternallyReferencedLevel linkableChild)
                {
                    childEntity = linkableChild;
                    // Only entities that EntityPropertiesForm can edit show a dialog. Cancelling
                    // that dialog sets canAdd to false and nothing is added. Other entities are
                    // added without prompting.
                    if (EntityPropertiesForm.CanEditEntity(childEntity))  // EnityPropertiesForm does the actually edit for csl and pl - no dialog needed
                    {
                        acl = AclForEntity(childEntity);
                        canAdd = DialogDispatcher.EditEntity(childEntity, DataProviderService, acl);
                    }
                }
                if (canAdd)
                {
                    AddTreeItemCore(data);
                    // The ACL is stored only after the entity has been added to the data store.
                    if (acl is not null)
                        DataProviderService.SetAclForEntity(childEntity, acl);
                }
            }

            return canAdd;
        }

        /// <summary>
        /// Adds the tree item core.
        /// </summary>
        /// <param name="data">The data..</param>
        private void AddTreeItemCore(TreeItemCreationData data)
        {
            var child = data.Child;
            var childNode = NewTreeNode(child);

            var parent = data.Parent;
            if (parent is not null)
            {
                // A child whose parent has no tree node is never attached to the parent or
                // persisted, and no error is reported.
                if (TreeMap.TryGetValue(new NodeInfo(parent), out var parentNode) && parentNode is not null)
                {
                    var index2 = IndexForAddedTreeItem(parentNode, LevelManager.NodeTypeForLevel(child));
                    parentNode.Items.Insert(index2, childNode);
                    parentNode.Expanded = true;
                    _treeGrid.Invalidate();

                    // The data model always receives the child at position 0. The tree position is
                    // computed separately from the type ordering, so the two orders can differ.
                    parent.AddChildLevel(child, 0);
                    child.Parent = parent;

                    _data.UpdateLevel(parent);
                    _data.UpdateLevel(child);
                }
            }
            else
            {
                _treeGrid.AddNode(childNode);
                TreeMap.Add(new NodeInfo(child), childNode);
                _data.AddLevel(child);
                _treeGrid.Invalidate();
            }

            // Descendants are added recursively with the newly added child as their parent. This
            // relies on the child's node already being in TreeMap, which NewTreeNode guarantees.
            if (child.Nodes is not null)
            {
                foreach (var item in child.Nodes)
                {
                    AddTreeItemCore(new TreeItemCreationData(child, item));
                }
            }
        }

        public bool EditProperties(ILevel level)
        {
            var updated = false;

            if (level is Company || level is Location || level is Channel || level is Playlist)
            {
                var lvl = (ExternallyReferencedLevel) level;
                if (CheckEditLevelProperties(level))
                {
                    var acl = AclForEntity(lvl);
                    if (DialogDispatcher.EditEntity(level, DataProviderService, acl))
                    {
                        updated = true;
                        UpdateTopLevelTreeNode(level);
                    }
                }
            }

            return updated;
        }

        /// <summary>
        /// Updates the tree node given the new properties of a top-level level.
        /// </summary>
        /// <param name="level">The <see cref="Level"/> to update.</param>
        public void UpdateTopLevelTreeNode(ILevel level)
        {
            var node = TreeMap[new NodeInfo(level)];
            node.Value = TreeViewNodeCaption(DataProviderService, level);

            if (level is Machine mach)
            {
                UpdateMachineImage(mach);
            }

            if (level is Channel || level is Playlist)
            {
                if (level is Playlist playlist)
                {
                    var index = _treeGrid.ImageIndexForLevel(DataProviderService, level);
                    node.ImageIndex = node.SelectedImageIndex = index;
                }
                else
                    UpdateChannel((Channel)level);

                RefreshPreviewAndTimeline(refreshTimeline: false, checkPreviewRestart: true);
            }
        }

        /// <summary>
        /// Counts siblings until the first one that must follow the child type, giving the slot
        /// that keeps type groups ordered. Siblings missing from TreeMap are skipped over but still
        /// counted.
        /// </summary>
        private int IndexForAddedTreeItem(ITreeGridNode parentNode, NodeType childNodeType)
        {
            int index = 0;
            if (parentNode.Items != null && parentNode.Items.Count > 0)
            {
                foreach (var sibNode in parentNode.TypedItems)
                {
                    if (TreeMap.TryGetKey(sibNode, out var sibInfo))
                    {
                        var sibType = sibInfo.ObjectType;
                        if (IsFollowingNodeTypeForChildNodeType(childNodeType, sibType))
                        {
                            break;
                        }
                    }
                    index++;
                }
            }
            return index;
        }

        /// <summary>
        /// Calculate the index in the tree grid where the a new child should be inserted based on the 
        /// given parameters, if any.
        /// </summary>
        /// <param name="targetParent"></param>
        /// <param name="childNodeType"></param>
        /// <param name="targetChildUniqueId"></param>
        /// <param name="indexIntoTargetCollection"></param>
        /// <returns></returns>
        public int IndexForAddedTreeItem(
            ILevel targetParent,
            NodeType childNodeType,
            Guid targetChildUniqueId,
            int indexIntoTargetCollection)
        {
            int index = 0;

            NodeInfo targetKey = new NodeInfo(targetParent);
            ITreeGridNode parentNode;
            if (TreeMap.TryGetValue(targetKey, out parentNode) && parentNode.Items != null && parentNode.Items.Count > 0)
            {
                foreach (var sibNode in parentNode.TypedItems)
                {
                    if (TreeMap.TryGetKey(sibNode, out var sibInfo))
                    {
                        var sibType = sibInfo.ObjectType;
                        if (IsFollowingNodeTypeForChildNodeType(childNodeType, sibType))
                        {
                            // An empty target id means "insert at the first sibling that must
                            // follow this type". Otherwise the scan stops at the named sibling,
                            // and the extra increment places the new item just after it.
                            if (targetChildUniqueId == Guid.Empty || sibInfo.Id == targetChildUniqueId)
                            {
                                if (targetChildUniqueId != Guid.Empty)
                                {
                                    // We found the target child, and the target sibling has a higher index
                                    index++;
                                }
                                break;
                            }
                        }
                    }
                    index++;
                }
            }

            // The caller's collection offset is added only when no specific sibling was targeted.
            // When one was, the position is already fully determined by that sibling.
            var extraIndexIntoTarget = targetChildUniqueId == Guid.Empty ? indexIntoTargetCollection : 0;
            return index + extraIndexIntoTarget;
        }

        /// <summary>
        /// Returns true when a sibling of the given type must come after a new child of
        /// childNodeType. This defines the tree ordering: channels, then playlists, then locations,
        /// then machines. Any other child type returns false, which always appends.
        /// </summary>
        private bool IsFollowingNodeTypeForChildNodeType(NodeType childNodeType, NodeType siblingNodeType)
        {
            bool result = false;
            switch (childNodeType)
            {
                case NodeType.LevelChannel:
                    // Channels go before everything else
                    result = true;
                    break;
                case NodeType.LevelPlaylist:
                    // Playlists go after channels but before everything else
                    result = siblingNodeType != NodeType.LevelChannel;
                    break;
                case NodeType.Level2:
                    // Locations go before other locations and machines
                    result = (siblingNodeType == NodeType.Level2 || siblingNodeType == NodeType.Level3);
                    break;
                case NodeType.Level3:
                    // Machines go before other machines
                    result = siblingNodeType == NodeType.Level3;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Checks whether the user can delete all the specified <see cref="ILevel"/> objects
        /// in terms of permissions and workflow states.
        /// </summary>
        /// <param name="itemsToDelete">The items to delete.</param>
        /// <returns></returns>
        public bool CheckDeleteTreeItems(IEnumerable<ILevel> itemsToDelete)
        {
            var deleteStatus = DeleteUtils.CheckDeleteTreeItems(itemsToDelete, DataProviderService);
            if (deleteStatus == DeleteStatus.ErrorPermissions)
            {
                DialogDispatcher.ShowErrorMessage(
                    "You don't have sufficient permissions to delete all selected items.",
                    "Permissions");
            }
            else if (deleteStatus == DeleteStatus.ErrorWorkflow)
            {
                DialogDispatcher.ShowErrorMessage(
                    "You cannot delete all items due to workflow status.",
                    "Workflow Status");
            }

            return deleteStatus == DeleteStatus.Success;
        }

        /// <summary>
        /// Gets the access token of the user who is currently logged in, or null if there is no logged-in user.
        /// </summary>
        /// <value>
        /// The access token.
        /// </value>
        public string AccessToken
        {
            get
            {
                return OidcContext.Instance?.AccessToken;
            }
        }

        /// <summary>
        /// Gets the content data model objects that were loaded from the database in the most
        /// recent call to the <see cref="LoadTemplateGrid"/> method.
        /// </summary>
        /// <value>
        /// The unique identifier collection.
        /// </value>
        public IEnumerable<Guid> VisibleTemplateIds { get { return _mediator.VisibleTemplateIds; } }
        #region deleting

        /// <summary>
        /// Deletes the selected <see cref="Content"/> or <see cref="ContentCategory"/> objects.
        /// </summary>
        /// <param name="itemsToDelete">The items to delete.</param>
        /// <param name="showConfirmation">if set to <c>true</c> then confirm with the user.</param>
        /// <remarks>
        /// NOTE1: Assumes that the All Content Grid is visible and active.
        /// </remarks>
        /// <remarks>
        /// NOTE2: This method is also used to delete <see cref="FormatTemplate" />
        /// and <see cref="ScheduledFormatTemplate" /> categories and objects.
        /// </remarks>
        public void DeleteTemplatesAndCategories(
            IEnumerable<ILevel> itemsToDelete,
            bool showConfirmation = true)
        {
            _mediator.DeleteTemplatesAndCategories(itemsToDelete, showConfirmation);
        }

        /// <summary>
        /// Deletes the apps and categories.
        /// </summary>
        /// <param name="itemsToDelete">The items to delete.</param>
        /// <param name="showConfirmation">if set to <c>true</c> then show a confirmation dialog.</param>
        public void DeleteAppsAndCategories(
            IEnumerable<ILevel> itemsToDelete,
            bool showConfirmation = true)
        {
            _mediator.DeleteAppsAndCategories(itemsToDelete, showConfirmation);
        }

        /// <summary>
        /// Deletes the contents.
        /// </summary>
        /// <param name="contents">The contents.</param>
        /// <param name="showConfirmation">if set to <c>true</c> [show confirmation].</param>
        public void DeleteContents(IList<Content> contents, bool showConfirmation)
        {
            _mediator.DeleteContents(contents, showConfirmation);
        }

        /// <summary>
        /// Deletes the specified <see cref="ILevel"/> objects.
        /// </summary>
        /// <param name="itemsToDelete">The items to delete.</param>
        public void DeleteTreeItems(IEnumerable<ILevel> itemsToDelete)
        {
            DeleteTreeItemsCore(itemsToDelete);
        }

        /// <summary>
        /// Deletes the specified <see cref="ILevel"/> objects.
        /// </summary>
        /// <param name="itemsToDelete">The items to delete.</param>
        private void DeleteTreeItemsCore(IEnumerable<ILevel> itemsToDelete)
        {
            BidiMap<NodeInfo, ITreeGridNode> theMap = TreeMap;
            foreach (var item in itemsToDelete)
            {
                var key = new NodeInfo(item);
                if (theMap.TryGetValue(key, out var treeNode))
                {
                    // The map entry and data are removed before reselection and node removal.
                    // Items without a tree node are skipped entirely and never deleted from the
                    // data.
                    theMap.Remove(key);
                    //clean-up
                    DataProviderService.Delete(item);

                    // Update the image for a machine if a template is removed
                    if (item is ScheduledFormatTemplate)
                    {
                        var parent = item.Parent;
                        UpdateMachineImage(parent);
                    }

                    // Move to a new sensible selected node, if the deleted node is selected.
                    if(_treeGrid.IsSelectedNode(treeNode))
                    {
                        // If the deleted node is selected, selection moves to the next sibling,
                        // then the previous one, then the parent, so something nearby stays
                        // selected.
                        var selectedNode = treeNode.GetNextSibling();
                        if (selectedNode is null)
                        {
                            selectedNode = treeNode.GetPrevSibling();
                            if (selectedNode is null)
                            {
                                selectedNode = treeNode.GetParent();
                            }
                        }

                        if (selectedNode is not null)
                        {
                            _treeGrid.SelectNode(selectedNode);
                        }
                    }

                    //update the UI
                    treeNode.Remove();
                }
            }
            _treeGrid.Invalidate();

            RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: true);
        }

        public void DeleteScheduledContent(ScheduledContent schContent)
        {
            if (TreeMap.TryGetValue(new NodeInfo(schContent), out var node))
            {
                node?.Remove();
            }
        }
        #endregion

        /// <summary>
        /// Updates the specified tree node with according to the latest information for the item.
        /// </summary>
        /// <param name="node">The node to be updated.</param>
        /// <param name="item">The item associated with the node.</param>
        private void UpdateNodeName(ITreeGridNode node, ILevel item)
        {
            node.Value = TreeViewNodeCaption(DataProviderService, item);
        }

        /// <summary>
        /// Handle the event that a template has been updated.
        /// </summary>
        /// <param name="templateId"></param>
        public void HandleUpdatedTemplate(Guid templateId)
        {
            BidiMap<NodeInfo, ITreeGridNode> theMap = TreeMap;
            // Look for a subscription node that uses the template
            var keys = new List<NodeInfo>(theMap.Keys);
            foreach (var key in keys)
            {
                // Keys are copied before the loop so the map can change while subscription nodes
                // are rebuilt.
                if (templateId == key.AssociatedId && key.ObjectType == NodeType.Level4)
                {
                    // Look for a node to update
                    var schedFormatTemplate = LevelManager.FindLevel(DataProviderService, key) as ScheduledFormatTemplate;
                    if (schedFormatTemplate is not null && schedFormatTemplate.Template.UniqueId == templateId)
                    {
                        if (theMap.TryGetValue(key, out var treeNode))
                        {
                            // Update names and stuff
                            FillStructureTree(schedFormatTemplate, treeNode, true);

                            UpdateMachineImage(schedFormatTemplate.Parent);
                        }
                    }
                }
            } // foreach
        }

        public void UpdateSubscription(Subscription subscription, bool deleted)
        {
            if (TreeMap.TryGetValue(new NodeInfo(subscription), out var treeNode))
            {
                if (deleted)
                {
                    treeNode.Remove();
                }
                else
                {
                    treeNode.Value = TreeViewNodeCaption(DataProviderService, subscription);
                }
            }
        }

        public void UpdateViews(Content content)
        {
            _mediator.UpdateContentNode(content);

            var id = content.UniqueId;
            BidiMap<NodeInfo, ITreeGridNode> theMap = TreeMap;

            // Look for a app/content schedule node that uses the target content
            var keys = new List<NodeInfo>(theMap.Keys);
            foreach (var key in keys)
            {
                if (id == key.AssociatedId)
                {
                    if ((key.ObjectType == NodeType.Level4) || (key.ObjectType == NodeType.LevelRegion)
                        || (key.ObjectType == NodeType.LevelApp))
                    {
                        if (theMap.TryGetValue(key, out var treeNode))
                        {
                            // Only nodes whose scheduled content still points at this content are
                            // refreshed. Children are left as they are (updateChildNodes is
                            // false).
                            if (LevelFromNode(treeNode) is ScheduledContent schContent && schContent.ContentUniqueId == id)
                            {
                                FillStructureTree(schContent, treeNode, false);
                            }
                        }
                    }
                }
            }
        }

        public void MarkScheduledContentEditedAndUpdateViews(ScheduledContent schItem, bool updateChildNodes)
        {
            var item = _data.FindScheduledItem(schItem.UniqueId);
            item.Assign(schItem);

            var sNode = new NodeInfo(item);
            if (TreeMap.TryGetValue(sNode, out var node))
            {
                if (schItem is ScheduledSignApp schSignApp && _data.Settings.WorkflowEnabled)
                {
                    UpdateImageIndexesForApp(schSignApp.App, schSignApp.Configuration, node);
                }

                FillStructureTree(item, node, updateChildNodes);
            }
        }

        /// <summary>
        /// Performs handling associated with tree node changes when channel properties change.
        /// </summary>
        /// <param name="channel">The channel.</param>
        private void UpdateChannel(Channel channel)
        {
            // update any subscription names
            foreach (var key in new List<NodeInfo>(TreeMap.Keys))
            {
                if (key.ObjectType == NodeType.LevelSubscription)
                {
                    if (LevelManager.FindLevel(DataProviderService, key) is Subscription subscription
                        && subscription.ChannelUniqueId == channel.UniqueId
                        && TreeMap.TryGetValue(key, out var subscriptionNode))
                    {
                        subscriptionNode.Value = TreeViewNodeCaption(DataProviderService, subscription);
                    }
                }
            }

            // update channel icon
            var node = TreeMap[new NodeInfo(channel)];
            var imageIndex = _treeGrid.ImageIndexForLevel(DataProviderService, channel);
            node.ImageIndex = node.SelectedImageIndex = imageIndex;
        }

        /// <summary>
        /// Updates the image index on the <see cref="M:ContentManager.UI.TreeGrid.ITreeGridNode" /> associated with the given <see cref="M:ContentManager.DataModel.Level" />.
        /// </summary>
        /// <param name="parent"></param>
        private void UpdateMachineImage(ILevel parent)
        {
            // Find machine node
            while (parent is not null && parent is not Machine){
                parent = parent.Parent;
            }

            if (parent is Machine &&
                TreeMap.TryGetValue(new NodeInfo(parent), out var node))
            {
                var imageIndex = _treeGrid.ImageIndexForLevel(_data, parent);
                if (imageIndex != node.ImageIndex)
                {
                    node.TreeGrid.BeginUpdate();
                    node.ImageIndex = imageIndex;
                    node.SelectedImageIndex = imageIndex;
                    node.TreeGrid.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Checks whether the current user can start broadcasting of the specified <see cref="Channel"/>
        /// to the specified <see cref="Machine"/> or its parent <see cref="Location"/>.
        /// </summary>
        /// <param name="level">The target location where playback will be performed.</param>
        /// <returns>true if the current user can perform the start broadcast operation against; false otherwise.</returns>
        public bool CheckStartStopBroadcasting(ILevel level)
        {
            var succeeded = true;
            if (!CanStartStopBroadcasting(level))
            {
                DialogDispatcher.ShowErrorMessage(
                    "You don't have sufficient permissions to start or stop broadcasting of this " + "Takeover".ToLower() + ".",
                    "Permissions");
                succeeded = false;
            }
            return succeeded;
        }

        /// <summary>
        /// Gets a value indicating whether the current user can start or stop broadcasting to the specified level.
        /// </summary>
        /// <param name="level">The target location where playback will be performed.</param>
        /// <returns>true if broadcasting can be started or stopped; false otherwise.</returns>
        public bool CanStartStopBroadcasting(ILevel level)
        {
            return OpChecker.CanDeploy(level, DataProviderService);
        }

        #region import

        /// <summary>
        /// Returns whether the current user can (and has enough storage space and database updates) to import a
        /// player into the given location.
        /// </summary>
        /// <param name="location">The location where the data is to be imported.</param>
        /// <returns>true if the current user can perform the import with the results shown; false otherwise.</returns>
        public bool CheckImportSign(Location location)
        {
            var noUpdates = !StorageHasUpdates(DataProviderService);
            if (noUpdates)
                noUpdates = OpChecker.CheckImportSign(location, DataProviderService);

            return noUpdates;
        }
        #endregion

        /// <summary>
        /// Clears the highlighting of items in the grids.
        /// </summary>
        public void ClearNewHighlighting()
        {
            _mediator.ClearGridHighlighting();
        }

        public Content ContentForScheduledItem(ScheduledContent sc)
        {
            return _mediator.ContentForScheduledItem(sc);
        }

        /// <summary>
        /// Moves the specified scheduled content from its current location to the 
        /// given destination container at the specified index.
        /// </summary>
        /// <param name="scheduledContent">The scheduled content to be moved.</param>
        /// <param name="destSchContainer">The target scheduled container (e.g. playlist or scheduled category).</param>
        /// <param name="index">The target index within the given container.</param>
        public void MoveScheduledContent(ScheduledContent scheduledContent, ScheduledContent destSchContainer, int index)
        {
            var schLevelsToNodes = TreeMap;
            var needsRefresh = false;

            // Get the node for the scheduled item to be re-parented
            if (schLevelsToNodes.TryGetValue(new NodeInfo(scheduledContent), out var node) && node is not null)
            {
                var sourceSchContainer = scheduledContent.Parent as ScheduledContent;
                if (ReferenceEquals(sourceSchContainer, destSchContainer))
                {
                    // When moving within the same container and the node currently sits before the
                    // target, removing it first shifts every later sibling down by one. For
                    // example, moving from 1 to 4 among five items must insert at 3.
                    if (node.Index < index)
                    {
                        // Adjust target index for the assumed move
                        index--;
                    }
                    // Move the level's child within its parent. 
                    sourceSchContainer.MoveContent(index, scheduledContent);

                    // Move the node within its container by its target index
                    MoveNode(node, index);
                    needsRefresh = true;
                }
                else
                {
                    if (schLevelsToNodes.TryGetValue(new (destSchContainer), out var destSchContainerNode))
                    {
                        // Move the scheduled content from its source Container to the destination container,
                        //  initiating a cascade of updates from  the selected Container level up to the hosting Location/Company 

                        // Move the scheduled content by its target index, which can expand its possible directions
                        _data.MoveScheduledContent(scheduledContent, destSchContainer, index);

                        // Move the corresponding tree node in the tree grid as well
                        MoveNode(node, destSchContainerNode, index);

                        needsRefresh = true;
                    }
                }

                if (needsRefresh)
                {
                    RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: true);
                }
            }
        }

        public void MoveScheduledTemplate(ScheduledFormatTemplate scheduledTemplate, Playlist destMenu, int index)
        {
            var schLevelsToNodes = TreeMap;

            // Get the node for the scheduled item to be re-parented
            if (schLevelsToNodes.TryGetValue(new NodeInfo(scheduledTemplate), out var node) && node is not null)
            {
                var sourceSchContainer = scheduledTemplate.FindParentPlaylist();
                if (ReferenceEquals(sourceSchContainer, destMenu))
                {
                    // Same-container reorder: removing the node first shifts the target slot down
                    // by one when the node sits before it, so the index is decremented before both
                    // the data move and MoveNode.
                    if (node.Index < index)
                    {
                        // Adjust target index for the assumed move
                        index--;
                    }
                    // Move the level's child within its parent.
                    sourceSchContainer.MoveScheduledItem(index, scheduledTemplate);

                    // Move the node within its container by its target index
                    MoveNode(node, index);
                }
                else
                {
                    // A playlist with no Location is shown under its parent's node, so the tree
                    // lookup uses the parent. Otherwise the playlist's own node is used. If the
                    // lookup fails, destNode is null and MoveNode reuses the old parent.
                    var destMenuFoundLocation = destMenu.Location is null ? destMenu.Parent : destMenu;
                    schLevelsToNodes.TryGetValue(new NodeInfo(destMenuFoundLocation), out var destNode);

                    // Move the scheduled content from its source Container to the destination container,
                    _data.MoveScheduledContent(scheduledTemplate, destMenu, index);

                    // Move the corresponding tree node in the tree grid as well
                    MoveNode(node, destNode, index);
                }

                RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: true);
            }
        }

        public void MoveScheduledApp(ScheduledSignApp schApp, Playlist destMenu, int index)
        {
            var schLevelsToNodes = TreeMap;

            // Get the node for the scheduled item to be re-parented
            if (schLevelsToNodes.TryGetValue(new NodeInfo(schApp), out var node) && node is not null)
            {
                var schRegion = schApp.FindParentRegion();
                var sourceSchContainer = schApp.FindParentPlaylist();
                // Only a direct child of the playlist (no enclosing region) is reordered in place.
                // An app inside a region always takes the cross-container path, even when the
                // playlist is the same.
                if (ReferenceEquals(sourceSchContainer, destMenu) && schRegion is null)
                {
                    if (node.Index < index)
                    {
                        // Adjust target index for the assumed move
                        index--;
                    }
                    // Move the level's child within its parent.
                    sourceSchContainer.MoveScheduledItem(index, schApp);

                    // Move the node within its container by its target index
                    MoveNode(node, index);
                }
                else
                {
                    var destMenuFoundLocation = destMenu.Location is null ? destMenu.Parent : destMenu;
                    schLevelsToNodes.TryGetValue(new NodeInfo(destMenuFoundLocation), out var destNode);

                    // Move the scheduled content from its source Container to the destination container,
                    _data.MoveScheduledContent(schApp, destMenu, index);

                    // Move the corresponding tree node in the tree grid as well
                    MoveNode(node, destNode, index);
                }

                RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: true);
            }
        }

        /// <summary>
        /// Moves the machine.
        /// </summary>
        /// <param name="machine">The machine.</param>
        /// <param name="location">The location.</param>
        /// <param name="indexIntoMachines">The index within the list of machines inside the target location.</param>
        /// <param name="indexIntoTreeGrid">The index within the set of all hierarchy siblings.</param>
        public void MoveMachine(Machine machine, Location location, int indexIntoMachines, int indexIntoTreeGrid)
        {
            var schLevelsToNodes = TreeMap;

            // Get the node for the machine item to be re-parented
            if (schLevelsToNodes.TryGetValue(new NodeInfo(machine), out var node) && node is not null)
            {
                var sourceLocation = machine.Location;
                if (ReferenceEquals(sourceLocation, location))
                {
                    // Both the tree index and the machines-list index are decremented together.
                    // This assumes the node's tree position and its list position are ordered the
                    // same way relative to the target.
                    if (node.Index < indexIntoTreeGrid)
                    {
                        // Adjust target indexIntoTreeGrid/indexIntoMachines for the assumed move
                        indexIntoTreeGrid--;
                        indexIntoMachines--;
                    }

                    // Move the machine within its location.
                    sourceLocation.MovePlayer(indexIntoMachines, machine);

                    // Move the node within its container by its target index
                    MoveNode(node, indexIntoTreeGrid);
                }
                else
                {
                    schLevelsToNodes.TryGetValue(new NodeInfo(location), out var destNode);

                    // Move the machine from its source location to the destination location,
                    _data.MoveMachine(machine, location, indexIntoMachines);

                    // Move the corresponding tree node in the tree grid as well
                    MoveNode(node, destNode, indexIntoTreeGrid);
                }

                RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: false);
            }
        }

        public void MoveLocation(Location sourceLocation, Location targetLocation, int index, int indexIntoTreeGrid)
        {
            var schLevelsToNodes = TreeMap;

            // Get the node for the machine item to be re-parented
            if (schLevelsToNodes.TryGetValue(new (sourceLocation), out var node) && node is not null)
            {
                // The cast assumes a location's parent is always a Location. A company-level
                // parent of another type would throw here.
                var topLevelLocation = (Location)sourceLocation.Parent;
                if (ReferenceEquals(topLevelLocation, targetLocation))
                {
                    // As with machines, both indices shift by one only when the node precedes the
                    // target in the tree. The tree index and the list index must stay in step.
                    if (node.Index < indexIntoTreeGrid)
                    {
                        // Adjust target indexIntoTreeGrid/indexIntoLocations for the assumed move
                        indexIntoTreeGrid--;
                        index--;
                    }

                    // Move the location within its top-level location.
                    topLevelLocation.MoveLocation(index, sourceLocation);

                    // Move the node within its container by its target index
                    MoveNode(node, indexIntoTreeGrid);
                }
                else
                {
                    schLevelsToNodes.TryGetValue(new (targetLocation), out var destNode);

                    // Move the location from its source location to the destination location,
                    _data.MoveLocation(sourceLocation, targetLocation, index);

                    // Move the corresponding tree node in the tree grid as well
                    MoveNode(node, destNode, indexIntoTreeGrid);
                }

                RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: false);
            }
        }

        public void MoveChannel(Channel channel, Location location, int indexIntoChannels, int indexIntoTreeGrid)
        {
            var schLevelsToNodes = TreeMap;

            // Get the node for the machine item to be re-parented
            if (schLevelsToNodes.TryGetValue(new (channel), out var node) && node is not null)
            {
                var sourceLocation = (Location)channel.Parent;
                if (ReferenceEquals(sourceLocation, location))
                {
                    if (node.Index < indexIntoTreeGrid)
                    {
                        // Adjust target indexIntoTreeGrid/indexIntoChannels for the assumed move
                        indexIntoTreeGrid--;
                        indexIntoChannels--;
                    }

                    // Move the channel within its location.
                    sourceLocation.MoveChannel(indexIntoChannels, channel);

                    // Move the node within its container by its target index
                    MoveNode(node, indexIntoTreeGrid);
                }
                else
                {
                    schLevelsToNodes.TryGetValue(new (location), out var destNode);

                    // Move the channel from its source location to the destination location,
                    _data.MoveChannel(channel, location, indexIntoChannels);

                    // Move the corresponding tree node in the tree grid as well
                    MoveNode(node, destNode, indexIntoTreeGrid);
                }

                RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: false);
            }
        }

        public void MovePlaylist(Playlist playlist, Location location, int indexIntoPlaylists, int indexIntoTreeGrid)
        {
            var schLevelsToNodes = TreeMap;

            // Get the node for the machine item to be re-parented
            if (schLevelsToNodes.TryGetValue(new (playlist), out var node) && node is not null)
            {
                var sourceLocation = (Location)playlist.Parent;
                if (ReferenceEquals(sourceLocation, location))
                {
                    if (node.Index < indexIntoTreeGrid)
                    {
                        // Adjust target index for the assumed move
                        indexIntoTreeGrid--;
                        indexIntoPlaylists--;
                    }
                    // Move the playlist within its location.
                    sourceLocation.MovePlaylist(indexIntoPlaylists, playlist);

                    // Move the node within its container by its target index
                    MoveNode(node, indexIntoTreeGrid);
                }
                else
                {
                    schLevelsToNodes.TryGetValue(new (location), out var destNode);

                    // Move the playlist from its source location to the destination location,
                    _data.MovePlaylist(playlist, location, indexIntoPlaylists);

                    // Move the corresponding tree node in the tree grid as well
                    MoveNode(node, destNode, indexIntoTreeGrid);
                }

                RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: false);
            }
        }

        public Machine CopyMachine(Machine machine, Location location, int targetIndexIntoMachines, int indexIntoTreeGrid)
        {
            Machine result = null;
            if(TreeMap.TryGetValue(new NodeInfo(location), out var node))
            {
                result = machine.CopyTo<Machine>(location, targetIndexIntoMachines, DataProviderService);

                var treeNode = NewTreeNode(result);
                node.Items.Insert(indexIntoTreeGrid, treeNode);
                FillStructureTree(result, treeNode, true);
                node.Expanded = true;

                RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: false);
            }
            return result;
        }

        public Location CopyLocation(Location srcLocation, Location tgtLocation, int index, int indexIntoTreeGrid)
        {
            Location result = null;
            if (TreeMap.TryGetValue(new NodeInfo(tgtLocation), out var node))
            {
                result = srcLocation.CopyTo<Location>(tgtLocation, index, DataProviderService);
                result.Name = srcLocation.Name;

                var treeNode = NewTreeNode(result);
                node.Items.Insert(indexIntoTreeGrid, treeNode);
                FillStructureTree(result, treeNode, true);
                node.Expanded = true;

                RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: false);
            }

            return result;
        }

        public Channel CopyChannel(Channel channel, Location location, int targetIndexIntoChannels, int indexIntoTreeGrid)
        {
            Channel result = null;
            if (TreeMap.TryGetValue(new NodeInfo(location), out var node))
            {
                result = channel.CopyTo<Channel>(location, targetIndexIntoChannels, DataProviderService);
                result.Name = channel.Name;

                var treeNode = NewTreeNode(result);
                node.Items.Insert(indexIntoTreeGrid, treeNode);
                FillStructureTree(result, treeNode, true);
                node.Expanded = true;

                RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: false);
            }
            return result;
        }

        public void CopyPlaylist(Playlist playlist, Location location, int indexIntoPlaylists, int indexIntoTreeGrid)
        {
            if (TreeMap.TryGetValue(new NodeInfo(location), out var node))
            {
                var result = playlist.CopyTo<Playlist>(location, indexIntoPlaylists, DataProviderService);
                result.Name = playlist.Name;

                var treeNode = NewTreeNode(result);
                node.Items.Insert(indexIntoTreeGrid, treeNode);
                FillStructureTree(result, treeNode, true);
                node.Expanded = true;

                RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: false);
            }
        }

        public void CopyScheduledContent(ScheduledContent scheduledContent, ScheduledFormatTemplateRegion destSchRegion, int index)
        {
            // Scheduled content whose content record has been removed is not copied.
            if (DataProviderService.FindContent(scheduledContent.ContentUniqueId) is null)
            {
                // We have a scheduled content that points to content that has been removed, just bail
                return;
            }

            var result = scheduledContent.CopyTo<ScheduledContent>(destSchRegion, index, DataProviderService);
            AddTreeNodes(destSchRegion, result, index);

            RefreshPreviewAndTimeline(refreshTimeline: false, checkPreviewRestart: true);
        }

        private void AddTreeNodes(ScheduledContent parentSchContent, ScheduledContent schContent, int index)
        {
            if(TreeMap.TryGetValue(new NodeInfo(parentSchContent), out var node))
            {
                var treeNode = CreateTreeBranch(schContent);
                // Out-of-range indexes, including negative ones, append instead of throwing.
                if (0 <= index && index < node.Items.Count)
                {
                    node.Items.Insert(index, treeNode);
                }
                else
                {
                    node.Items.Add(treeNode);
                }
            }

            RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: false);
        }

        public void CopyScheduledTemplate(ScheduledFormatTemplate scheduledTemplate, Playlist destMenu, int index)
        {
            var schLevelsToNodes = TreeMap;

            // Get the node for the scheduled item to be re-parented
            if (schLevelsToNodes.TryGetValue(new NodeInfo(scheduledTemplate), out var node) && node is not null)
            {
                // The destination tree node is the playlist itself when its parent is a Location;
                // otherwise the scheduled item is displayed under the playlist's parent node.
                var destMenuFoundLocation = destMenu.Parent is not Location ? destMenu.Parent : destMenu;
                var cloneSearchKey = new NodeInfo(destMenuFoundLocation);
                if (schLevelsToNodes.TryGetValue(cloneSearchKey, out var destNode) && destNode is not null)
                {
                    // copy the scheduled item to the destination container,
                    var result = scheduledTemplate.CopyTo<ScheduledFormatTemplate>(destMenu, index, DataProviderService);
                    var schChild = result;
                    var schNode = NewTreeNode(schChild);
                    destNode.Items.Insert(index, schNode);
                    FillStructureTree(schChild, schNode, true);
                    destNode.Expanded = true;
                    UpdateMachineImage(destMenu);

                    RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: true);
                }
            }
        }

        public void CopyScheduledApp(ScheduledSignApp schApp, Playlist destPlaylist, int index)
        {
            var schLevelsToNodes = TreeMap;

            // Get the node for the scheduled item to be re-parented
            if (schLevelsToNodes.TryGetValue(new NodeInfo(schApp), out var node) && node is not null)
            {
                var destPlaylistFoundLocation = destPlaylist.Parent is not Location ? destPlaylist.Parent : destPlaylist;
                var cloneSearchKey = new NodeInfo(destPlaylistFoundLocation);
                if (schLevelsToNodes.TryGetValue(cloneSearchKey, out var destNode) && destNode is not null)
                {
                    // copy the scheduled item to the destination container,
                    var result = schApp.CopyTo<ScheduledSignApp>(destPlaylist, index, DataProviderService);
                    var schChild = result;
                    var schNode = NewTreeNode(schChild);
                    destNode.Items.Insert(index, schNode);
                    FillStructureTree(schChild, schNode, true);
                    destNode.Expanded = true;
                    UpdateMachineImage(destPlaylist);

                    RefreshPreviewAndTimeline(refreshTimeline: true, checkPreviewRestart: true);
                }
            }
        }

        public void CreateScheduledApp(SignApp app, ExternallyReferencedLevel parent, int index)
        {
            // parent is either a user-visible playlist or region

            if (OpChecker.CheckCreateScheduledApp(app, parent, DataProviderService))
            {
                var saLevel = new ScheduledSignApp {
                    Content = app,
                    Parent = parent,
                };

                if (app.SuggestedRecurrence is not null)
                {
                    var copy = BaseLevel.CopyLevel(app.SuggestedRecurrence);
                    ((ScheduledContent) saLevel).AddRecurrence(copy);
                }

                var node = NewTreeNode(saLevel);

                var original = Guid.Empty;
                // The id of the item currently at the insertion index tells AddLevel which item
                // the new level goes before. An index past the end gives an empty id, meaning
                // append. The tree insert itself uses the raw index.
                if (index >= 0 && index < parent.Nodes.Count)
                {
                    original = parent.Nodes[index].UniqueId;
                }

                TreeMap[new NodeInfo(parent)].Items.Insert(index, node);
                DataProviderService.AddLevel(saLevel, original);

                node.ExpandAll();
                RefreshPreviewAndTimeline(refreshTimeline: false, checkPreviewRestart: true);
            }
        }

        public void CreateScheduledTemplate(FormatTemplate template, ILevel parent, int index)
        {
            if (OpChecker.CheckCreateScheduledTemplate(template, parent, DataProviderService))
            {
                var stLevel = Playlist.CreateScheduledTemplate(template, parent);
                var node = NewTreeNode(stLevel);

                foreach (var scRegion in stLevel.ScheduledContents)
                {
                    var regNode = NewTreeNode(scRegion);
                    node.Items.Add(regNode);
                }

                var original = Guid.Empty;
                if (index >= 0 && index < parent.Nodes.Count)
                {
                    original = parent.Nodes[index].UniqueId;
                }

                TreeMap[new NodeInfo(parent)].Items.Insert(index, node);
                DataProviderService.AddLevel(stLevel, original);
                UpdateMachineImage(parent);

                node.ExpandAll();
                RefreshPreviewAndTimeline(refreshTimeline: false, checkPreviewRestart: true);
            }
        }

        private void Subscribe(Channel channel, ILevel parent, int index, Guid nextChildId)
        {
            // create the subscription and add it to the set hierarchy
            var sLevel = new Subscription {
                ChannelUniqueId = channel.UniqueId,
                Parent = parent
            };
            var node = NewTreeNode(sLevel);
            TreeMap[new NodeInfo(parent)].Items.Insert(index, node);
            DataProviderService.AddLevel(sLevel, nextChildId);

            RefreshPreviewAndTimeline(refreshTimeline: false, checkPreviewRestart: true);
        }

        public void Subscribe(Channel channel, Location location)
        {
            var atLeastOneCreated = false;
            var atLeastOneNotAllowed = false;
            var atLeastOneExisted = false;

            foreach (var child in location.DescendantMachines)
            {
                // Administrators bypass the per-machine subscribe permission. Machines already
                // subscribed to this channel are counted rather than duplicated.
                if (DataProviderService.IsAdministrator || PermissionsManager.CanSubscribe(DataProviderService.User, channel, child, DataProviderService))
                {
                    if (child.Subscriptions.Any(s => s.ChannelUniqueId == channel.UniqueId) == false)
                    {
                        Subscribe(channel, child);
                        atLeastOneCreated = true;
                    }
                    else
                    {
                        atLeastOneExisted = true;
                    }
                }
                else
                {
                    atLeastOneNotAllowed = true;
                }
            }

            string message = null;
            // Message selection covers every combination of "already existed" and "not permitted".
            // When every machine got a new subscription, no flag except created is set and no
            // message is shown.
            if (!atLeastOneCreated && !atLeastOneNotAllowed)
            {
                message = "The " + "Takeover".ToLower() + " was already subscribed to all players at the location.";
            }
            else if (atLeastOneExisted && !atLeastOneNotAllowed)
            {
                message = "Some players at the location were already subscribed to the " + "Takeover".ToLower() + ".";
            }
            else if (!atLeastOneExisted & atLeastOneNotAllowed)
            {
                message = "Some subscriptions couldn't be created due to permissions.";
            }
            else if (atLeastOneExisted & atLeastOneNotAllowed)
            {
                message = "Some players at the location were already subscribed to the " + "Takeover".ToLower() +
                          ", and some subscriptions couldn't be created due to permissions.";
            }

            if (!string.IsNullOrWhiteSpace(message))
            {
                DialogDispatcher.ShowInformationMessage(message, "Takeover Subscription");
            }
        }

        public void Subscribe(Channel channel, ILevel target)
        {
            var index = 0;
            Guid uniqueId;
            Machine parent;
            if (target is Machine m)
            {
                parent = m;
                // For a machine target, the new subscription is placed after all scheduled items,
                // before the first existing subscription (or at the end when there are none).
                index = parent.Playlist.ScheduledItems.Count();
                var subsc = parent.Subscriptions;
                uniqueId = subsc.Any() ? subsc.First().UniqueId : Guid.Empty;
            }
            else if (target is Subscription s)
            {
                parent = (Machine)s.Parent;
                // A new subscription goes directly after the target one. Subscriptions are indexed
                // after the channel playlist's scheduled items, so subtracting that count gives
                // the position within Subscriptions. The next subscription's id, or empty when the
                // target is last, tells AddLevel where to place the record.
                index = s.Index;
                var subsc = parent.Subscriptions;
                var adjustedIndex = index - parent.Playlist.ScheduledItems.Count();
                uniqueId = adjustedIndex < subsc.Count() - 1 ? subsc.ElementAt(adjustedIndex + 1).UniqueId : Guid.Empty;
                index += 1;
            }
            else
            {
                throw new ArgumentException("Target must be a Machine or Subscription instance.", nameof(target));
            }

            Subscribe(channel, parent, index, uniqueId);
        }

        /// <summary>
        /// Determines whether the specified <see cref="ScheduledSignApp"/> can be configured
        /// and if so whether a new working configuration copy is needed, and if so creates one.
        /// </summary>
        /// <param name="sc">The scheduled content.</param>
        /// <param name="updateSchedAppNode">When true <see cref="MarkScheduledContentEditedAndUpdateViews"/> will be called.</param>
        /// <returns><c>true</c> if the scheduled app can be configured; otherwise, <c>false</c>.</returns>
        public bool CheckConfigureScheduledAppAndEnsureWorkingCopy(ScheduledSignApp sc, bool updateSchedAppNode = false)
        {
            var canBeConfigured = OpChecker.CheckConfigureScheduledApp(sc, DataProviderService, out var needsNewWorkingCopy);

            if (needsNewWorkingCopy)
            {
                DataProviderService.CreateWorkingCopy(sc.Configuration);

                if (updateSchedAppNode)
                {
                    MarkScheduledContentEditedAndUpdateViews(sc, updateChildNodes: false);
                }
            }

            return canBeConfigured;
        }

        /// <summary>
        /// Checks whether the current user can edit the specified scheduled apps.
        /// Determines whether working copies need to be created first.
        /// </summary>
        /// <param name="schedApps">The scheduled apps.</param>
        /// <returns></returns>
        public bool CheckEditScheduledApps(IEnumerable<ScheduledSignApp> schedApps)
        {
            return OpChecker.CheckEditScheduledApps(schedApps, DataProviderService);
        }

        /// <summary>
        /// Checks whether the current user can view the
        /// specified scheduled apps.
        /// </summary>
        /// <param name="schedApps">The scheduled apps.</param>
        /// <returns></returns>
        public bool CheckViewScheduledApps(IEnumerable<ScheduledSignApp> schedApps)
        {
            return OpChecker.CheckViewScheduledApps(schedApps, DataProviderService);
        }

        public void AddScheduledContentRecurrence(ScheduledContent sc, Recurrence rec)
        {
            sc.AddRecurrence(rec);
        }

        public void RemoveScheduledContentRecurrence(ScheduledContent sc, Recurrence rec)
        {
            sc.RemoveRecurrence(rec);
        }

        public void AddScheduledFormatTemplateRecurrence(ScheduledFormatTemplate sft, Recurrence rec)
        {
            sft.AddRecurrence(rec);
        }

        public void RemoveScheduledFormatTemplateRecurrence(ScheduledFormatTemplate sft, Recurrence rec)
        {
            sft.RemoveRecurrence(rec);
        }

        public void AddScheduledFormatTemplateRegionRecurrence(ScheduledFormatTemplateRegion sftr, Recurrence rec)
        {
            // A region that still inherits has no individual recurrences of its own. Adding one
            // switches it to individual recurrences containing only the new one, rather than
            // copying the inherited set.
            var recs = new List<Recurrence>();
            if (!sftr.InheritRecurrences)
            {
                recs.AddRange(sftr.Recurrences);
            }
            recs.Add(rec);

            sftr.UseIndividualRecurrences(recs);
        }

        public void RemoveScheduledFormatTemplateRegionRecurrence(ScheduledFormatTemplateRegion sftr, Recurrence rec)
        {
            // Removing the last individual recurrence reverts the region to inheriting from its
            // parent, so a region is never left with an empty individual schedule. While
            // inheriting, removal does nothing.
            if (!sftr.InheritRecurrences)
            {
                sftr.RemoveRecurrence(rec);
                if (!sftr.Recurrences.Any())
                {
                    sftr.UseParentRecurrences();
                }
            }
        }

        public void AddScheduledContentInterruption(ScheduledContent sc, Interruption interruption)
        {
            sc.AddInterruption(interruption);
        }

        public void RemoveScheduledContentInterruption(ScheduledContent sc, Interruption interruption)
        {
            sc.RemoveInterruption(interruption);
        }

        public void AddScheduledFormatTemplateInterruption(ScheduledFormatTemplate sft, Interruption interruption)
        {
            sft.AddInterruption(interruption);
        }

        public void RemoveScheduledFormatTemplateInterruption(ScheduledFormatTemplate sft, Interruption interruption)
        {
            sft.RemoveInterruption(interruption);
        }

        public void RemoveRecurrencesAndInterruptions(ScheduledContent scheduledItem)
        {
            // The collections are copied before iterating because RemoveRecurrence and
            // RemoveInterruption modify the lists being enumerated.
            foreach (var rec in new List<Recurrence>(scheduledItem.Recurrences))
            {
                scheduledItem.RemoveRecurrence(rec);
            }

            foreach (var interruption in new List<Interruption>(scheduledItem.Interruptions))
            {
                scheduledItem.RemoveInterruption(interruption);
            }

            if (scheduledItem is ScheduledFormatTemplateRegion sftr)
            {
                // After clearing, a region goes back to inheriting its template's recurrences
                // instead of having none.
                sftr.InheritRecurrences = true;
            }
        }

        public bool CheckEditScheduledContent(IScheduled scheduledItem)
        {
            return OpChecker.CheckEditScheduledContent(scheduledItem, DataProviderService);
        }

        public bool CreateScheduledContent(Content content, ScheduledContent schContainer, int index)
        {
            var result = false;

            // schContainer is either a ScheduledContent (for creating a ScheduledCategory content) or
            // a ScheduledFormatTemplateRegion (for scheduling a piece of Content)
            if (schContainer is ScheduledFormatTemplateRegion schTmplContainer &&
                OpChecker.CheckCreateScheduledContent(content, schTmplContainer, DataProviderService))
            {
                ScheduleContent(content, schTmplContainer, index);
                result = true;
            }
            return result;
        }

        public ScheduledContent ScheduleContent(Content content, ScheduledContent parentSchContent, int index)
        {
            var schContent = parentSchContent.Schedule(DataProviderService, index, content);
            AddTreeNodes(parentSchContent, schContent, index);
            return schContent;
        }

        /// <summary>
        /// Create a tree branch (nodes and scheduled content) given the specified scheduled content.
        /// </summary>
        /// <param name="schContent">The scheduled content.</param>
        /// <returns>A scheduled tree node and its children.</returns>
        private ITreeGridNode CreateTreeBranch(ScheduledContent schContent)
        {
            var result = NewTreeNode(schContent);
            if (schContent is ScheduledCategory)
            {
                foreach (var schKid in schContent.ScheduledContents)
                {
                    var child = CreateTreeBranch(schKid);
                    result.Items.Add(child);
                }
            }
            return result;
        }

        /// <summary>
        /// Convert the given <paramref name="level"/> into a tree view node. (Was AddTreeNode)
        /// </summary>
        /// <param name="level">The <see cref="Level"/> to convert to a node.</param>
        /// <returns>The newly created tree view node.</returns>
        private ITreeGridNode NewTreeNode(ILevel level)
        {
            var index = _treeGrid.ImageIndexForLevel(_data, level);

            var treeNode = TreeGridNodeFactory.Create(TreeViewNodeCaption(_data, level), 0);
            treeNode.ImageIndex = index;
            treeNode.SelectedImageIndex = index;
            // Registering here keeps TreeMap in step with every created node. The indexer
            // overwrites any previous node recorded for the same level.
            TreeMap[new NodeInfo(level)] = treeNode;
            return treeNode;
        }

        /// <summary>
        /// Fills in kid sections of the tree grid under the specified node (using the given level).
        /// </summary>
        /// <param name="parentLevel">Corresponding to the top node.</param>
        /// <param name="parentNode">The node that should contain the tree (any nodes will be replaced).</param>
        /// <param name="updateChildNodes">When true then update all children.</param>
        private void FillStructureTree(ILevel parentLevel, ITreeGridNode parentNode, bool updateChildNodes)
        {
            FillStructureTree(parentLevel, parentNode, updateChildNodes, new HashSet<Guid>());
        }

        private delegate void FillStructureTreeCallback(ILevel parentLevel, ITreeGridNode parentNode, bool updateChildNodes, ISet<Guid> expandedIds);

        /// <summary>
        /// Fills in kid sections of the tree grid under the specified node (using the given level).
        /// </summary>
        /// <param name="parentLevel">Corresponding to the top node.</param>
        /// <param name="parentNode">The node that should contain the tree (any nodes will be replaced).</param>
        /// <param name="updateChildNodes">When true then update all children.</param>
        /// <param name="expandedIds">Level Ids of expanded nodes.</param>
        private void FillStructureTree(ILevel parentLevel, ITreeGridNode parentNode, bool updateChildNodes, ISet<Guid> expandedIds)
        {
            if (parentNode is not null)
            {
                UpdateNodeName(parentNode, parentLevel);

                if (updateChildNodes)
                {
                    //detach and remove any existing sub tree
                    var curNodes = parentNode.TypedItems;
                    var kidNodes = parentNode.Items;

                    if (curNodes is not null)
                    {
                        if (curNodes.Any())
                        {
                            var theMap = TreeMap;
                            foreach (var node in curNodes)
                            {
                                // Old child nodes are dropped from TreeMap before Items is
                                // cleared. Otherwise the map would keep nodes that are no longer
                                // in the grid. Only direct children are removed; deeper
                                // descendants' entries remain.
                                theMap.Remove(node);
                            }
                        }
                        kidNodes.Clear();

                        //add any new nodes
                        AddChildNodes(parentLevel, expandedIds, kidNodes);
                    }
                }
            }
        }

        private void AddChildNodes(ILevel parentLevel, ISet<Guid> expandedIds, IList kidNodes)
        {
            var nodeKids = parentLevel.Nodes;
            if (nodeKids is not null)
            {
                if (nodeKids.Count > 0)
                {
                    foreach (var nodeKid in nodeKids)
                    {
                        try
                        {
                            // Update reference levels
                            if (nodeKid is ScheduledContent child)
                            {
                                // Scheduled children have their references refreshed before their
                                // node is built, so captions and images reflect current content.
                                child.UpdateReferences(DataProviderService, true);
                            }

                            AddNode(nodeKid, kidNodes, expandedIds);
                        }
                        catch (Exception ex)
                        {
                            // A failure on one child is logged and skipped, so the rest of the
                            // siblings still load.
                            Logger.Warn("Error adding tree node for " + nodeKid + ".", ex);
                        }
                    }
                }
            }
        }

        #region timeline

        /// <summary>
        /// Loads the timeline items.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="rowIndex">Index of the row.</param>
        public void LoadTimelineItems(TimelineRow row, int rowIndex)
        {
            row.ClearLists();
            var node = _treeGrid.NodeForVisibleIndex(rowIndex);
            if (node is not null)
            {
                if (LevelFromNode(node) is IScheduled schedItem)
                {
                    LoadTimelineItemsInternal(row, schedItem);
                }
            }
        }

        /// <summary>
        /// Loads the timeline items internal.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="schedule">That that the row corresponds to.</param>
        private static void LoadTimelineItemsInternal(TimelineRow row, IScheduled schedule)
        {
            row.Recurrences = new List<Recurrence>(schedule.Recurrences);

            var color = LevelManager.ColorByLevel(schedule as ILevel);
            // Own recurrences use alpha 112 in the item's color. An inheriting region uses its
            // template's color at alpha 80 with a hatch, to show the schedule is borrowed.
            var backColor = Color.FromArgb(112, color);

            HatchStyle? style = null;
            if (schedule is ScheduledFormatTemplateRegion region)
            {
                if (region.InheritRecurrences)
                {
                    color = LevelManager.ColorByLevel(region.FindParentTemplate());
                    backColor = Color.FromArgb(80, color);
                    style = HatchStyle.WideUpwardDiagonal;
                }
            }

            if (schedule is ScheduledContent)
            {
                row.Interruptions = schedule.Interruptions;
            }

            row.BackColor = backColor;
            row.BorderColor = color;
            row.HatchStyle = style;
        }

        #endregion

        /// <summary>
        /// Removes the specified scheduled items from their playlists and the tree grid.
        /// </summary>
        /// <param name="scheduledItems">The scheduled items.</param>
        /// <remarks>
        /// NOTE: Could be one item; could also be a scheduled category and its children.
        /// </remarks>
        public void RemoveScheduledItems(IEnumerable<ScheduledContent> scheduledItems)
        {
            foreach (var scheduledItem in scheduledItems)
            {
                var schPlaylist = scheduledItem.FindParentPlaylist();
                if (schPlaylist is not null)
                {
                    schPlaylist.DeleteScheduledContent(scheduledItem);
                    // The machine icon depends on its scheduled templates, so it is recalculated
                    // after a template is removed.
                    if (scheduledItem is ScheduledFormatTemplate)
                    {
                        var parent = scheduledItem.Parent;
                        UpdateMachineImage(parent);
                    }
                }
            }
            DeleteTreeItemsCore(scheduledItems);
        }

        /// <summary>
        /// Replaces the scheduled content's <paramref name="oldRecurrence"/> with the <paramref name="newRecurrence"/>.
        /// </summary>
        /// <param name="sc">The item to be edited.</param>
        /// <param name="oldRecurrence">The old recurrence.</param>
        /// <param name="newRecurrence">The new recurrence.</param>
        public void EditScheduledContentRecurrence(ScheduledContent sc, Recurrence oldRecurrence, Recurrence newRecurrence)
        {
            if (ChildRecurrencesNotValid(sc, newRecurrence))
            {
                if (DialogDispatcher.ShowPromptMessage("This change conflicts with the schedules of child items. " +
                    "Do you wish to force the change?",
                    "Schedule Conflict"))
                {
                    sc.ReplaceRecurrence(oldRecurrence, newRecurrence);
                }
            }
            else
            {
                sc.ReplaceRecurrence(oldRecurrence, newRecurrence);
            }
        }

        /// <summary>
        /// Replaces the scheduled content's <paramref name="oldRecurrence"/> with the <paramref name="newRecurrence"/>.
        /// </summary>
        /// <param name="sft">The item to be edited.</param>
        /// <param name="oldRecurrence">The old recurrence.</param>
        /// <param name="newRecurrence">The new recurrence.</param>
        public void EditScheduledFormatTemplateRecurrence(ScheduledFormatTemplate sft,
                                    Recurrence oldRecurrence, Recurrence newRecurrence)
        {
            if (!ChildRecurrencesNotValid(sft, newRecurrence) ||
                DialogDispatcher.ShowPromptMessage("This change conflicts with the schedules of child items. " +
                    "Do you wish to force the change?",
                    "Schedule Conflict"))
            {
                sft.ReplaceRecurrence(oldRecurrence, newRecurrence);
            }
        }

        /// <summary>
        /// Replaces the scheduled content's <paramref name="oldRecurrence"/> with the <paramref name="newRecurrence"/>.
        /// </summary>
        /// <param name="sftr">The item to be edited.</param>
        /// <param name="oldRecurrence">The old recurrence.</param>
        /// <param name="newRecurrence">The new recurrence.</param>
        public void EditScheduledFormatTemplateRegionRecurrence(ScheduledFormatTemplateRegion sftr,
                                    Recurrence oldRecurrence, Recurrence newRecurrence)
        {
            if (!ChildRecurrencesNotValid(sftr, newRecurrence) ||
                DialogDispatcher.ShowPromptMessage("This change conflicts with the schedules of child items. " +
                    "Do you wish to force the change?",
                    "Schedule Conflict"))
            {
                sftr.ReplaceRecurrence(oldRecurrence, newRecurrence);
            }
        }

        /// <summary>
        ///  Replaces the scheduled content's <paramref name="oldInterruption"/> with the <paramref name="newInterruption"/>.
        /// </summary>
        /// <param name="sc">The item to be edited.</param>
        /// <param name="oldInterruption">The old interruption.</param>
        /// <param name="newInterruption">The new interruption.</param>
        public void EditScheduledContentInterruption(ScheduledContent sc, Interruption oldInterruption, Interruption newInterruption)
        {
            sc.ReplaceInterruption(oldInterruption, newInterruption);
        }

        /// <summary>
        /// Returns true when any recurrence of any descendant is not contained in the proposed
        /// recurrence. Any mismatch, direct or in a descendant, short-circuits the check.
        /// </summary>
        private bool ChildRecurrencesNotValid(IScheduled scheduledLevel, Recurrence recurrence)
        {
            var result = false;
            var children = ((ILevel) scheduledLevel).Nodes;
            if (children is not null)
            {
                foreach (IScheduled scheduledChild in children)
                {
                    // Test that the overriding recurrence contains all child recurrences
                    foreach (var rec in scheduledChild.Recurrences)
                    {
                        result = !recurrence.Contains(rec);
                        if (result)
                        {
                            return result;
                        }
                    }
                    // Test the child's kids
                    result = ChildRecurrencesNotValid(scheduledChild, recurrence);
                    if (result)
                    {
                        return result;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the scheduled content's <paramref name="oldInterruption"/> with the <paramref name="newInterruption"/>.
        /// </summary>
        /// <param name="sft">The item to be edited.</param>
        /// <param name="oldInterruption">The old interruption.</param>
        /// <param name="newInterruption">The new interruption.</param>
        public void EditScheduledFormatTemplateInterruption(ScheduledFormatTemplate sft, Interruption oldInterruption, Interruption newInterruption)
        {
            sft.ReplaceInterruption(oldInterruption, newInterruption);
        }

        public bool CheckEditLevelProperties(ILevel level)
        {
            return OpChecker.CheckEditLevelProperties(level, DataProviderService);
        }

        public IEnumerable<ILevel> FindExpiredScheduledContents()
        {
            var expired = new List<ILevel>();
            var todayDate = DateTime.Today;

            var allChannels = DataProviderService.Company.DescendantChannels;
            var allPlaylists = DataProviderService.Company.DescendantPlaylists;
            var allMachines = DataProviderService.Company.DescendantMachines;

            foreach (var child in allChannels)
            {
                var scheduledContents = child.FindExpiredScheduledContent(todayDate);
                expired.AddRange(scheduledContents);
            }

            foreach (var child in allMachines)
            {
                var scheduledContents = child.FindExpiredScheduledContent(todayDate);
                expired.AddRange(scheduledContents);
            }

            foreach (var child in allPlaylists)
            {
                var scheduledContents = child.FindExpiredScheduledContent(todayDate);
                expired.AddRange(scheduledContents);
            }

            return expired;
        }
        #region workflow

        /// <summary>
        /// Reverts the specified workflow item to its last approved version.
        /// </summary>
        /// <param name="wfItem">The workflow item.</param>
        public void RevertToApproved(IWorkflowItem wfItem)
        {
            _data.RevertToApproved(wfItem);
        }

        public bool CanRequestApproval(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanRequestApproval(wfItem, DataProviderService);
        }

        public bool CanApproveOrReject(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanApproveOrRejectItem(wfItem, DataProviderService);
        }

        public bool CanSelfApprove(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanSelfApprove(wfItem, DataProviderService);
        }

        public bool CanCancelApprovalRequest(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanCancelApprovalRequest(wfItem, DataProviderService);
        }

        public bool CanRevertToApproved(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanRevertToApproved(wfItem, DataProviderService);
        }

        public bool CanViewProperties(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanViewProperties(wfItem, DataProviderService);
        }

        public bool CanDownloadContent(ScheduledContent sc)
        {
            var playerContext = PlayerContext.FromScheduledContent(sc, DataProviderService);
            return OpChecker.CanDownloadContent(sc.Content, playerContext);
        }

        public bool CanViewWorkflowHistory(IWorkflowItem wfItem)
        {
            return WorkflowPermissionsManager.CanViewWorkflowHistory(wfItem, DataProviderService);
        }

        public void CheckWorkflowTasks()
        {
            var dataService = DataProviderService;
            if (dataService?.Settings?.WorkflowEnabled == true)
            {
                var todoList = dataService.FindWorkflowItemsForCriteria(WorkflowTaskSearchCriteria.Approver);
                if (todoList.Any())
                {
                    var statusMessage = "You currently have items to approve.";
                    OnShowStatusRequested(statusMessage, true, string.Empty);
                }
            }
        }

        public void SetWorkflowStatus(IWorkflowConfigurationSource parentCategory,
            IWorkflowItem content)
        {
            // Set WorkflowStatus to Pending or Approved depending on workflow and autoApprove settings
            content.WorkflowStatus =
                !DataProviderService.Settings.WorkflowEnabled ||
                    DataModelUtils.AutoApproveIsEnabledForConfigSource(parentCategory, DataProviderService)
                ? ApprovalStatus.Approved
                : ApprovalStatus.ApprovalPending;
        }

        public void SetNewScheduledAppsAndContentToApproved()
        {
            _data.SetNewScheduledAppsAndContentToApproved(out var contentUpdated, out var appsUpdated);
            if (contentUpdated)
            {
                // Reload the content grid
                LoadContentGrid();
            }

            if (appsUpdated)
            {
                // Reload the app grid
                LoadAppGrid();
            }
        }
        #endregion

        /// <summary>
        /// Downloads the content of the supplied scheduled content object.
        /// </summary>
        /// <param name="sc">The scheduled content to be downloaded.</param>
        /// <returns></returns>
        public async Task DownloadContentAsync(ScheduledContent sc)
        {
            var playerContext = PlayerContext.FromScheduledContent(sc, DataProviderService);
            if (sc.Content is not null)
            {
                await _mediator.DownloadContentAsync(sc.Content, playerContext);
            }
        }

        #region grid methods

        /// <summary>
        /// Restores the order of columns in the content grid.
        /// </summary>
        internal void RestoreColumnOrder()
        {
            var userSettings = Properties.Settings.Default;
            _mediator.RestoreColumnOrder(userSettings);
            _mediator.FilterContentGridColumns();
        }

        /// <summary> 
        /// Restores the visibility of columns in the content grid.
        /// </summary>
        internal void RestoreColumnVisibility()
        {
            var userSettings = Properties.Settings.Default;
            _mediator.RestoreColumnVisibility(userSettings);
        }

        /// <summary>
        /// Resets the order of columns in the content grid to the natural (alphabetical) order.
        /// </summary>
        /// <seealso cref="RestoreColumnVisibility"/>
        internal void ResetColumnOrder()
        {
            var userSettings = Properties.Settings.Default;
            _mediator.ResetColumnOrder(userSettings);
        }

        /// <summary>
        /// Filters the content grid columns according to the set data model type.
        /// </summary>
        public void FilterContentGridColumns()
        {
            _mediator.FilterContentGridColumns();
        }

        #endregion

        #region move methods

        /// <summary>
        /// Moves the specified node to the specified index within its parent.
        /// </summary>
        /// <param name="node">The node to be moved.</param>
        /// <param name="index">The target index.</param>
        private void MoveNode(ITreeGridNode node, int index)
        {
            MoveNode(node, null, index);
        }

        /// <summary>
        /// Moves the specified node to a different parent (specified by another node) and index.
        /// </summary>
        /// <param name="node">The node to be moved.</param>
        /// <param name="targetParentNode">The target parent node; will not be moved if null.</param>
        /// <param name="index">The target index.</param>
        private void MoveNode(ITreeGridNode node, ITreeGridNode targetParentNode, int index)
        {
            // Capture the parent before Remove(), because a detached node no longer reports its
            // old parent. A null target means "reorder within the same parent", so the saved
            // parent is reused for that case.
            var parentNode = node.Parent;
            node.Remove();

            if (targetParentNode is null)
            {
                targetParentNode = parentNode;
            }
            // An index at or past the end appends, so callers may pass Count or any larger value
            // without going out of range. A negative index is not clamped and reaches Insert
            // unchanged.
            if (index >= targetParentNode.Items.Count)
            {
                targetParentNode.Items.Add(node);
            }
            else
            {
                targetParentNode.Items.Insert(index, node);
            }

            node.Selected = false;
        }

        #endregion

        #region event handling

        /// <summary>
        /// Handles the ConnectionFailed event of the DataProviderService control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ContentManager.Services.DataProviderEventArgs"/> instance containing the event data.</param>
        void DataProviderService_ConnectionFailed(object sender, DataProviderEventArgs e)
        {
            DialogDispatcher.ShowWarningMessage(
                $"Could not connect to '{e.ConnectionInfo}'.",
                "Connection Failed");
        }

        public event EventHandler<ShowStatusEventArgs> ShowStatusRequested;

        private void OnShowStatusRequested(
            string statusMessage,
            bool isWarning,
            string detailedText)
        {
            ShowStatusRequested?.Invoke(this, new ShowStatusEventArgs(statusMessage, isWarning, detailedText));
        }

        private void DataProviderService_SendCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error is not null)
            {
                var statusMessage = "Unable to send E-mail message. Please verify connectivity or settings.";
                OnShowStatusRequested(statusMessage: statusMessage, isWarning: true, detailedText: string.Empty);
            }
        }

        #endregion

        #region miscellaneous

        /// <summary>
        /// Displays a dialog box revealing information about the selected player or grouping.
        /// </summary>
        /// <param name="level">The <see cref="ILevel"/> object.</param>
        public void InspectPlayer(ILevel level)
        {
            var report = new Report(level, DataProviderService);
            DialogDispatcher.ShowInspector(report);
        }

        /// <summary>
        /// Clears the admin center data container by resetting the subject tree.
        /// It should be called when the logged-in user changes.
        /// After calling this method, call <see cref="RefreshZalvatroCloudUserDataAsync"/> to reload the data if necessary.
        /// </summary>
        public void ClearAdminCenterDataContainer()
        {
            CloudSubjectContainer.Clear();
        }

        /// <summary>
        /// Reloads all data from ZALVATRO Cloud container backing the admin center
        /// necessary for the user-centric view (user accounts and security policies).
        /// </summary>
        /// <returns></returns>
        public async Task RefreshZalvatroCloudUserDataAsync()
        {
            await CloudSubjectContainer.RefreshZalvatroCloudUserDataAsync(DataProviderService);
        }

        /// <summary>
        /// Finds the level that corresponds to the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The matching <see cref="Level"/> or null if not found.</returns>
        public ILevel LevelFromNode(ITreeGridNode node)
        {
            ILevel level = null;
            if (node is not null)
            {
                // Nodes from other grids are resolved by the mediator, because TreeMap only covers
                // this tree grid.
                if (node.TreeGridName==_treeGrid.Name) {
                    if (TreeMap.TryGetKey(node, out var nodeKey))
                    {
                        level = LevelManager.FindLevel(DataProviderService, nodeKey);
                    }
                }
                else
                {
                    level = _mediator.LevelFromNode(node);
                }
            }
            return level;
        }

        public void InitializeZalvatroCloudWhitelist(ICmSettingFactory settingsFactory = null)
        {
            var settings = (settingsFactory ?? new CmSettingsFactory()).CreateCloudAuthSettings();

            if (!string.IsNullOrWhiteSpace(settings.ZalvatroCloudUrl))
            {
                var whitelist = new HashSet<string>();

                if (Uri.TryCreate(settings.ZalvatroCloudUrl, UriKind.Absolute, out var cloudUri))
                {
                    // matching the cloud domain only allows the corresponding standard services
                    string cloudDomain = Regex.Escape(cloudUri.Host) + "$";
                    whitelist.Add(cloudDomain);
                }

                foreach (var host in settings.ZalvatroCloudHosts)
                {
                    whitelist.Add(host);
                }

                CloudServerWhitelist.RegisterWhitelist(whitelist);
            }
        }

        public bool HasConnection
        {
            get
            {
                return DataProviderService.ConnectionInfo is not null &&
                       DataProviderService.Company is not null;
            }
        }

        /// <summary>
        /// Exports the database to file.
        /// </summary>
        public void ExportDatabaseToFile()
        {
            var extension = ".zip";
            var filter = $"Backup Databases (*{extension})|*{extension}|All Files (*.*)|*.*";
            var dialogTitle = "Export Database to File";
            var dataProvider = DataProviderService;
            if (DialogDispatcher.SaveFile(filter, extension, dialogTitle, out var filePath))
            {
                var result = Result.Error;
                string tempDir = null;
                var outputPath = filePath;
                try
                {
                    // create a temporary directory to hold the exported files
                    tempDir = Path.Combine(Path.GetTempPath(), "Database" + DateTime.Now.Ticks);
                    System.IO.Directory.CreateDirectory(tempDir);

                    // save to that directory
                    var target = new ConnectionInfo(tempDir);
                    result = dataProvider.SaveTo(dataProvider.User, target, independent: false, closeAfterSave: true);
                    if (result == Result.Succeeded)
                    {
                        // and then zip it into the target zip file
                        using (var archive = new ZipArchive(File.Create(filePath), ZipArchiveMode.Create))
                        {
                            string[] fileNames = System.IO.Directory.GetFiles(tempDir);
                            foreach (var path in fileNames)
                            {
                                archive.CreateEntryFromFile(path, Path.GetFileName(path));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Error while exporting database to \"" + tempDir + "\".", ex);
                    result = Result.Error;
                }
                finally
                {
                    // A partial zip is deleted on any failure. The temp folder is always removed,
                    // on success or failure.
                    if (result != Result.Succeeded
                        && outputPath is not null && File.Exists(outputPath))
                    {
                        File.Delete(outputPath);
                    }

                    if (tempDir is not null && System.IO.Directory.Exists(tempDir))
                    {
                        System.IO.Directory.Delete(tempDir, recursive: true);
                    }
                }

                if (result != Result.Succeeded)
                {
                    DialogDispatcher.ShowErrorMessage("The database could not be exported.", "Error Exporting Database");
                }
            }
        }

        public async Task EditContentAsync(Content content, ScheduledContent sc, WormholePropertyType wormholePropertyType)
        {
            await _mediator.EditContentAsync(content, sc, wormholePropertyType);
        }

        /// <summary>
        /// Retrieves matching <see cref="AccessControlList"/> from the database and provides defaults
        /// and adjustments based on the security settings.
        /// </summary>
        /// <param name="entity">Ideally, must have been obtained from the database.</param>
        /// <returns>Never null, but may not considered modified.</returns>
        private AccessControlList AclForEntity(ExternallyReferencedLevel entity)
        {
            return OpChecker.AclForEntity(entity, DataProviderService);
        }

        #endregion

        public DeploymentController CreateDeploymentController(IDeploymentDialogDispatcher dlgDispatcher, bool canHaveWebSigns)
        {
            return new DeploymentController(
                DataProviderService,
                dlgDispatcher,
                this,
                new CmSettingsFactory().CreateCloudAuthSettings(),
                canHaveWebSigns);
        }

        /// <summary>
        /// Updates the image index on the specified <paramref name="treeNode"/> using the given <paramref name="app"/> and its <paramref name="appConfig"/>.
        /// </summary>
        /// <param name="app">The app.</param>
        /// <param name="appConfig">The application configuration.</param>
        /// <param name="treeNode">The tree node to update.</param>
        public void UpdateImageIndexesForApp(SignApp app, SignAppConfiguration appConfig, ITreeGridNode treeNode)
        {
            var imageIndex = _treeGrid.ImageIndexForApp(app, appConfig, DataProviderService);
            treeNode.ImageIndex = treeNode.SelectedImageIndex = imageIndex;
        }

        /// <summary>
        /// Gets the selected tree grid items.
        /// </summary>
        /// <typeparam name="T">Either <see cref="Level" /> or a derived type.</typeparam>
        /// <param name="selectedItem">The selected item from the context menu.</param>
        /// <param name="forContextMenu">If true, then the returned collection will contain the if and only if it isn't otherwise in the collection.</param>
        /// <returns>A collection of the selected items.</returns>
        public IList<T> GetSelectedTreeGridItems<T>(T selectedItem, bool forContextMenu = false)
          where T : ILevel
        {
            return GetSelectedTreeGridItems(_treeGrid, selectedItem, forContextMenu);
        }

        /// <summary>
        /// Gets the selected grid items.
        /// </summary>
        /// <param name="selectedContent">The selected content.</param>
        /// <param name="forContextMenu">If true, then the returned collection will contain the content if and only if it isn't otherwise in the collection.</param>
        /// <returns>A collection of the selected content.</returns>
        public IList<Content> GetSelectedContentItems(Content selectedContent, bool forContextMenu = false)
        {
            return _mediator.GetSelectedContentItems(selectedContent, forContextMenu);
        }

        public IEnumerable<ILevel> GetSelectedAppItems(ILevel selectedAppOrCategory, bool forContextMenu = true)
        {
            return _mediator.GetSelectedAppItems(selectedAppOrCategory, forContextMenu);
        }

        private IList<T> GetSelectedTreeGridItems<T>(ITreeGrid grid, T selectedItem, bool forContextMenu = false)
            where T : ILevel
        {
            var selectedNodes = !grid.TypedSelectedRows.Any()
                ? new List<ITreeGridNode>()
                : grid.TypedSelectedRows.OrderBy(x => x.Index).ToList();

            var items = new List<T>(selectedNodes.Count);

            foreach (var node in selectedNodes)
            {
                var level = LevelFromNode(node);
                if (level is T tLevel)
                {
                    items.Add(tLevel);
                }
            }

            // For a context menu, a right-clicked item outside the current selection replaces the
            // selection with just that item.
            if (forContextMenu && !items.Contains(selectedItem))
            {
                items.Clear();
                items.Add(selectedItem);
            }

            return items;
        }

        public void SaveTreeGridSettings(Properties.Settings userSettings)
        {
            _mediator.SaveTreeGridSettings(userSettings);
        }

        /// <summary>
        /// Handles the asynchronous components of drag-drop CM operations.
        /// Notably displays a status message and deletes local temp files.
        /// </summary>
        /// <param name="df"></param>
        public void HandleAsynchronousDragDrop(DroppedFileCoordinates df)
        {
            if (!HasConnection)
            {
                return;
            }
            var path = df.File.Path;
            var extension = Path.GetExtension(path);
            if (extension.Equals(".dsapp",StringComparison.OrdinalIgnoreCase))
            {
                _mediator.ImportApp(df, path);
            }
            else if (extension.Equals(ContentLibraryExtension, StringComparison.OrdinalIgnoreCase))
            {
                _mediator.ImportContentLibrary(df, path);
            }
            else if (extension.Equals(FormatTemplateLibraryExtension, StringComparison.OrdinalIgnoreCase))
            {
                _mediator.ImportTemplateLibrary(df, path);
            }
            else if (ContentDescriptor.TypeFromFileExtension(extension) is not null)
            {
                _mediator.ImportContent(df);
            }
        }

        public (string statusString, Point windowLocation) ChannelServiceOperationEnded(ChannelService cs)
        {
            string statusString = null;
            var point = Point.Empty;
            var ids = cs.ChannelIds;
            var attributesList = cs.AttributesList;
            if (ids is not null && ids.Any() &&
                attributesList is not null && attributesList.Any())
            {
                var id = ids[0];
                var attributes = attributesList[0];

                // used for the status string and window location below
                var channel = (Channel)cs.UserState;
                // The indexer is used rather than TryGetValue, so a channel without a node may
                // throw before the null check is reached.
                var node = TreeMap[new NodeInfo(channel)];
                if (node is not null)
                {
                    node.EnsureVisible();
                    var r = _treeGrid.GetEditableCellRectangle(0, node);
                    point = new Point(r.Right, r.Top);
                    statusString = attributes is null
                        ? "Takeover did not return data"
                        : $"{"Takeover"} {id} is {(attributes.IsPlaying ? string.Empty : "not ")}broadcasting";
                }
            }
            return (statusString, window_location: point);
        }

        #region tree grid accessors

        /// <summary>
        /// Returns the "currently selected object" in the TreeGrid.
        /// <seealso cref="FirstSelectedTreeGridNodeAsLevel"/>
        /// </summary>
        /// <returns>The current selection or null if none was found.</returns>
        public ILevel SelectedTreeGridNodeAsLevel()
        {
            var rows = _treeGrid?.TypedSelectedRows;
            ILevel result = null;
            if (rows is not null && rows.Count() == 1)
            {
                var node = rows.First();
                result = LevelFromNode(node);
            }
            return result;
        }

        /// <summary>
        /// Returns the first "currently selected object" in the TreeGrid.
        /// <seealso cref="SelectedTreeGridNodeAsLevel"/>
        /// </summary>
        /// <returns>The current selection or null if none was found.</returns>
        public ILevel FirstSelectedTreeGridNodeAsLevel()
        {
            var rows = _treeGrid?.TypedSelectedRows;
            ILevel result = null;
            if (rows is not null && rows.Any())
            {
                var node = rows.First();
                result = LevelFromNode(node);
            }
            return result;
        }

        public IEnumerable<ITreeGridNode> GetTreeGridSelectedNodes()
        {
            return _treeGrid.GetSelectedNodes(null);
        }

        public IEnumerable<ITreeGridNode> GetTreeGridSelectedNodes(ITreeGridNode selectedNode)
        {
            return _treeGrid.GetSelectedNodes(selectedNode);
        }

        public IEnumerable<ITreeGridNode> GetAppGridSelectedNodes(ITreeGridNode selectedNode)
        {
            return _mediator.GetAppGridSelectedNodes(selectedNode);
        }
        #endregion

        /// <summary>
        /// Prepares to the <see cref="MainFormController"/> to accept new selections.
        /// </summary>
        /// <seealso cref="HandleTreeGridSelectionChanged"/>
        public void HandleTreeGridSelectionChanging()
        {
            _selectedNodes.Clear();
            _selectedNodes.AddRange(GetTreeGridSelectedNodes());
        }

        /// <summary>
        /// Handles a change of the selection in the tree grid.
        /// </summary>
        /// <remarks>
        /// This method is used to make sure that the tree started is "single selection";
        /// it does this by taking the new most recent selection and deselecting
        /// all others
        /// </remarks>
        public void HandleTreeGridSelectionChanged()
        {
            // Selection changes raised during batch updates, including DeselectNodes itself, are
            // ignored to avoid re-entrancy.
            if (_treeGrid.IsUpdating)
            {
                return;
            }

            var selectedNodes = GetTreeGridSelectedNodes();
            var mostRecentSelection = selectedNodes.FirstOrDefault(x => !_selectedNodes.Contains(x));
            var mostRecentWasSelected = mostRecentSelection?.Selected == true;

            // Multi-selection is limited to siblings of the first-selected node. Selecting a node
            // under a different parent deselects everything except that newest node.
            if (_starterSelection is not null && mostRecentWasSelected && selectedNodes.Count()>1)
            {
                List<ITreeGridNode> nodesToDeselect = new ();
                if (!EqualsHelpers.ObjectEquals(_starterSelection.Parent, mostRecentSelection!.Parent))
                {
                    nodesToDeselect.AddRange(selectedNodes.Where(node => !EqualsHelpers.ObjectEquals(node, mostRecentSelection)));
                }
                DeselectNodes(nodesToDeselect);
                nodesToDeselect.Clear();
                nodesToDeselect.AddRange(selectedNodes.Where(node => !EqualsHelpers.ObjectEquals(_starterSelection.Parent, node.Parent) && !EqualsHelpers.ObjectEquals(node, mostRecentSelection)));
                DeselectNodes(nodesToDeselect);
            }

            _treeGrid.RefreshNodes();

            if (mostRecentWasSelected)
            {
                _starterSelection = mostRecentSelection;
            }
        }

        private void DeselectNodes(IEnumerable<ITreeGridNode> nodesToDeselect)
        {
            _treeGrid.BeginUpdate();
            foreach (var node in nodesToDeselect)
            {
                node.Selected = false;
            }
            _treeGrid.EndUpdate();
        }

        public bool SelectRootTreeGridNode()
        {
            return _treeGrid.SelectRootNode();
        }

        public void SelectTreeGridNode(ITreeGridNode node, bool isCompany)
        {
            node.Selected = true;
            node.TreeGrid.SelectNode(node);

            var m_node = node;
            if (isCompany && node.HasChildren
                && node.Expanded)
            {
                var child = node.TypedItems.FirstOrDefault();
                if (child is not null)
                {
                    m_node = child;
                }
            }
            m_node.EnsureVisible();
        }

        public ITreeGridNode TreeGridDragDropHitTest(Point point)
        {
            return DragDropHitTest(_treeGrid, point);
        }

        public ITreeGridNode TreeGridHitTest(Point point)
        {
            return GeneralHitTest(_treeGrid, point);
        }

        #region tree node-related

        private static ITreeGridNode GeneralHitTest(ITreeGrid grid, Point point)
        {
            return grid.GeneralHitTest(point, false, false);
        }

        private static ITreeGridNode DragDropHitTest(ITreeGrid grid, Point point, bool includeHierarchyButton = false)
        {
            return grid.GeneralHitTest(point, includeHierarchyButton, true);
        }
        #endregion

        /// <summary>
        /// The trigger event types the triggers dialog offers for an item; every type for any item
        /// that holds triggered behaviors.
        /// </summary>
        public IEnumerable<ContentManager.UI.Forms.Triggers.TriggerEventType> AllowedTriggerEventTypes(ITriggeredBehaviorProvider item)
        {
            return item == null
                ? Enumerable.Empty<ContentManager.UI.Forms.Triggers.TriggerEventType>()
                : (ContentManager.UI.Forms.Triggers.TriggerEventType[])Enum.GetValues(typeof(ContentManager.UI.Forms.Triggers.TriggerEventType));
        }
    }
}
