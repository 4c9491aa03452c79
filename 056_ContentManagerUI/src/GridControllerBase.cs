/*
 * Abstract base for grid controllers that link a tree grid view to the data model. ItemMap holds a
 * two-way mapping between level ids and grid nodes; subclasses fill it, and the public lookup,
 * hit-test and highlighting members read it. Initialize must run first to set the mediator, which
 * supplies the data provider and dialog dispatcher. SetViewIntegration must supply the grid before
 * any member that touches it. DeleteItemsAndCategories expands categories to their content, checks
 * references and permissions, asks the operator, removes scheduled items and then deletes.
 */
using System.Drawing;
using System.Linq;
using System.Text;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.UI.Controls;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.TreeGrid;
using ContentManager.UI.ViewModels;
using ContentManager.UI.Wpf;
using ContentManager.UI.Wpf.Dialogs;
using ContentManager.Util;
using static Logging;
using ZALVATRO.CloudClient.ContentLibrary;
using ZALVATRO.ContentManagerShared;
using ZalvaTro.Download.Context;
using Infragistics.Win.UltraWinDock;

namespace ContentManager.UI
{
    /// <summary>
    /// Subclasses supply LevelFromNode and fill ItemMap; the base supplies selection, hit testing,
    /// reference checks and deletion on top of them.
    /// </summary>
    public abstract class GridControllerBase : IDataProviderServiceContainer
    {
        /// <summary>
        /// Callers in this document treat a null result as a node with no model level behind it and
        /// skip that node.
        /// </summary>
        public abstract ILevel LevelFromNode(ITreeGridNode node);

        #region Properties

        /// <summary>
        /// Used to rebuild a grid node from drag-and-drop data.
        /// </summary>
        public ITreeGridNodeFactory TreeGridNodeFactory { get; } = new FlyGridNodeFactory();

        /// <summary>
        /// Null until Initialize runs; it is built from the dialog dispatcher.
        /// </summary>
        public OperationChecker OpChecker { get; private set; }

        /// <summary>
        /// Raised from the ItemCount setter with this controller as sender. Its signature matches
        /// GridControlUtil.GridLabelUpdateRequested.
        /// </summary>
        public event EventHandler<FieldEventArgs<(ITreeGrid grid, int itemCount)>> GridLabelUpdateRequested;
        /// <summary>
        /// Differs from GridHitTest by passing the hierarchy-button flag through and true as the
        /// last argument instead of false.
        /// </summary>
        public ITreeGridNode DragDropHitTest(Point point, bool includeHierarchyButton = false) => this._grid.GeneralHitTest(point, includeHierarchyButton, true);

        /// <summary>
        /// By default every id currently mapped in ItemMap counts as visible; subclasses may narrow
        /// this.
        /// </summary>
        public virtual IEnumerable<Guid> VisibleIds => ItemMap.Keys;

        /// <summary>
        /// Null before Initialize, because Mediator is still null and the conditional access
        /// short-circuits.
        /// </summary>
        public IDataProviderService DataProviderService => this.Mediator?.DataProvider;
        #endregion //Properties

        /// <summary>
        /// Gets a list of items set for update
        /// </summary>
        protected readonly ISet<Guid> _newItems = new HashSet<Guid>();

        /// <summary>
        /// A reference to the ultra-grid which is decorated by this controller
        /// </summary>
        protected ITreeGrid _grid;

        /// <summary>
        /// Mediator must be set before OpChecker is built, since DialogDispatcher reads
        /// Mediator.DialogDispatcher at that moment.
        /// </summary>
        public void Initialize(MainFormMediator mediator)
        {
            Mediator = mediator;
            OpChecker = new OperationChecker(DialogDispatcher);
        }

        public void SetViewIntegration(ITreeGrid grid)
        {
            this._grid = grid;
        }

        /// <summary>
        /// Hit-tests the dropped file's coordinates, looks the node's id up through itemFind, and
        /// climbs Parent until the runtime type equals categoryType exactly; subclasses do not
        /// match. The hit item itself is returned if it already has that type. Example: a content
        /// item under a category of categoryType yields that category. Returns null if nothing is
        /// hit or no ancestor matches.
        /// </summary>
        public ILevel DragDropHitTest(DroppedFileCoordinates df, Type categoryType, Func<Guid, ExternallyReferencedLevel> itemFind)
        {
            ILevel result = null;
            var node = this.DragDropHitTest(new Point(df.X, df.Y));
            if (node != null && this.ItemMap.TryGetKey(node, out Guid key))
            {
                ILevel item = itemFind(key);
                while(item is not null && item.GetType() != categoryType)
                    {
                    item = item.Parent;
                }
                result = item;
            }
            return result;
        }
        #region Collections

        protected readonly IDictionary<string, int> _gridColumnMap = new Dictionary<string, int>();

        /// <summary>
        /// Two-way map: each id maps to one grid node and each node back to its id. The wrappers
        /// below expose lookups without exposing the map.
        /// </summary>
        protected BidiMap<Guid, ITreeGridNode> ItemMap { get; } = new();

        public bool TryGetKey(ITreeGridNode node, out Guid key)
        {
            return ItemMap.TryGetKey(node, out key);
        }

        public bool TryGetValue(Guid key, out ITreeGridNode node)
        {
            return ItemMap.TryGetValue(key, out node);
        }

        public bool ContainsValue(ITreeGridNode node)
        {
            return ItemMap.ContainsValue(node);
        }
        /// <summary>
        /// Tests whether <paramref name="node"/> belongs to grid associated with this controller
        /// </summary>
        public bool IsMatchingGrid(ITreeGridNode node)
        {
            // Grids are matched by name only, so two grids with the same Name would both match.
            return _grid.Name == node.TreeGridName;
        }

        public IEnumerable<ITreeGridNode> GetGridSelectedNodes(ITreeGridNode selectedNode)
            => this._grid.GetSelectedNodes(selectedNode);

        public ITreeGridNode GridHitTest(Point point)
        {
            return GeneralHitTest(_grid, point);
        }
        #endregion //Collecttions

        #region Methods

        /// <summary>
        /// Passes _newItems along with the map so the helper can act on the items marked for
        /// update.
        /// </summary>
        public void ClearNodeHighlighting()
        {
            TreeUtil.ClearNodeHighlighting(_grid, ItemMap, _newItems);
        }

        public bool CanDownloadContent(Content c)
        {
            // A fresh context with a preview machine is built on every call.
            var ctx = new BasicContext(Machine.CreatePreviewMachine(DataProviderService), DataProviderService);
            return OpChecker.CanDownloadContent(c, ctx);
        }

        #endregion //Methods

        #region Template Method pattern

        protected IMainFormDialogDispatcher DialogDispatcher => Mediator.DialogDispatcher;
        protected MainFormMediator Mediator { get; private set; }
        protected List<ColumnSettings> ColumnSettingsDefault { get; set; }

        // The itemCount property allows the dynamic setting of the grid title
        // It raises an event to prompt its owner MainForm to adjust the window title accordingly.
        private int _itemCount;
        /// <summary>
        /// The setter raises GridLabelUpdateRequested on every assignment, even when the value does
        /// not change.
        /// </summary>
        protected int ItemCount
        {
            get => this._itemCount;

            set
            {
                this._itemCount = value;
                OnGridLabelUpdateRequested((this._grid, this._itemCount));
            }
        }

        /// <summary>
        /// Returns true and warns the operator when the storage changed since it was opened;
        /// callers are expected to abort the import in that case.
        /// </summary>
        protected bool StorageHasUpdates(IDataProviderHelper dataHelper)
        {
            var result = dataHelper.StorageHasUpdates();
            if (result)
            {
                DialogDispatcher.ShowWarningMessage("The database has updates since it was last opened. Please refresh and try the import again.",
                    "Import");
            }
            return result;
        }

        protected AccessControlList AclForEntity(ExternallyReferencedLevel entity)
        {
            return OpChecker.AclForEntity(entity, DataProviderService);
        }

        protected enum ContentRefType
        {
            Content, Template, App
        };

        /// <summary>
        /// Returns false when deletion must not proceed. Empty or null input passes at once.
        /// Content referenced from an unopened company blocks deletion with a warning. Otherwise,
        /// if any item has a referrer that is not itself being deleted, the operator is asked and a
        /// refusal returns false.
        /// </summary>
        protected bool CheckReferencesForDeletion(IEnumerable<Content> resolvedContentItems, ContentRefType refType, IDictionary<Guid, IList<ILevel>> references)
        {
            if (resolvedContentItems == null || !resolvedContentItems.Any())
            {
                references = new Dictionary<Guid, IList<ILevel>>();
                return true;
            }

            string sContent;
            string sType;
            string sReferences;
            switch (refType)
            {
                case ContentRefType.Template:
                    sContent = "templates";
                    sType = "Template";
                    sReferences = "players, channels, and/or playlists";
                    break;
                case ContentRefType.App:
                    sContent = "apps";
                    sType = "App";
                    sReferences = "players, channels, and/or playlists";
                    break;
                case ContentRefType.Content:
                    sContent = "contents";
                    sType = "Content";
                    sReferences = "players, channels, playlists, database settings, and/or other content items";
                    break;
                default:
                    throw new ArgumentException("Unknown ContentRefType: " + refType);
            }
            var hasErrorsInUnopenedCompanies = false;
            IList<Content> companyRefTemplates = new List<Content>();
            ISet<Guid> resolvedContentIds = new HashSet<Guid>(resolvedContentItems.Select(s => s.UniqueId));
            foreach (var content in resolvedContentItems)
            {
                var refs = references.ContainsKey(content.UniqueId) ? references[content.UniqueId] : null;
                // Items with no entry or an empty reference list never raise a warning.
                if (refs is { Count: > 0 })
                {
                    // Only the first reference is inspected for a Company.
                    if (refs[0] is Company) // one reference from an unopened company is enough to get a warning, also we don't want an error for each level, so we exit early
                    {
                        companyRefTemplates.Add(content);
                        hasErrorsInUnopenedCompanies = true;
                    }
                    else
                    {
                        // Referrers that are themselves being deleted do not count. Example:
                        // deleting A and B, where B is A's only referrer, sets no flag.
                        var refInUse = refs.FirstOrDefault(s => !resolvedContentIds.Contains(s.UniqueId));
                        hasErrorsInUnopenedCompanies |= refInUse != null;
                    }
                }
            }

            var returnStatus = true;
            if (hasErrorsInUnopenedCompanies)
            {
                // The prompt path runs only when no company references were found; any company
                // reference takes the warning path and cannot be overridden.
                if (!companyRefTemplates.Any())
                {
                    var deleteQuestionBuilder = new StringBuilder(
                        $"Some of the {sContent} you are trying to delete are in use by {sReferences}.");
                    deleteQuestionBuilder.AppendLine();
                    deleteQuestionBuilder.AppendLine();
                    deleteQuestionBuilder.Append($"Are you sure you want to continue deleting the {sContent} you selected?");
                    var deleteQuestion = deleteQuestionBuilder.ToString();

                    if (!DialogDispatcher.ShowPromptMessage(deleteQuestion, sType + " In Use"))
                    {
                        returnStatus = false;
                    }
                }
                else
                {
                    var errMessageBuilder = new StringBuilder("The following " + sContent + " are used in unopened companies:");
                    errMessageBuilder.AppendLine();
                    errMessageBuilder.Append(DialogHelper.LevelListMessage(companyRefTemplates));
                    errMessageBuilder.AppendLine();
                    errMessageBuilder.AppendLine();
                    errMessageBuilder.AppendFormat("To delete the {0}, first remove scheduled occurrences of them in the unopened companies.", sContent);
                    var errMessage = errMessageBuilder.ToString();
                    DialogDispatcher.ShowWarningMessage(errMessage, $"{sType} In Use");
                    returnStatus = false;
                }
            }

            return returnStatus;
        }

        /// <summary>
        /// Runs DeleteUtils.CheckDeleteReferringItems for each item that has referrers and stores
        /// each result by id. It stops at the first failure, so later items get no entry. Items
        /// without referrers never get an entry. The matching error dialog is shown, and true is
        /// returned only on success.
        /// </summary>
        protected bool CheckDeleteReferences(IDictionary<Guid, IList<ILevel>> referringItems,
            IEnumerable<Content> itemsToDelete, IDataLookupHelper dataHelper, out IDictionary<Guid, DeleteReferringItemsCheckResult> checkResults)
        {
            var deleteStatus = DeleteStatus.Success;

            checkResults = new Dictionary<Guid, DeleteReferringItemsCheckResult>();
            foreach (var content in itemsToDelete)
            {
                if (referringItems.TryGetValue(content.UniqueId, out var referring))
                {
                    var check = DeleteUtils.CheckDeleteReferringItems(referring, content, dataHelper);
                    checkResults[content.UniqueId] = check;
                    if (!check.IsSuccess)
                    {
                        deleteStatus = check.Status;
                        break;
                    }
                }
            }

            // Success matches no case in ShowDeleteCheckErrorMessage, so no dialog appears then.
            ShowDeleteCheckErrorMessage(deleteStatus);

            return deleteStatus == DeleteStatus.Success;
        }

        /// <summary>
        /// Collects the ancestor variables of <paramref name="c"/> into a map
        /// with Key = variable name, Value = {level, variable type}
        /// and lets the operator edit the variables of <paramref name="c"/>
        /// </summary>
        protected bool EditTemplateOrContentVariables(Content c)
        {
            var result = false;
            // Variable names are compared with Event.Comparer.
            var allVariableMap = new Dictionary<string, Tuple<ILevel, string>>(Event.Comparer);
            c.CollectAncestorVariables(allVariableMap, DataProviderService.Settings);

            IPlayerContext ctx = PlayerContext.FromEntity(c, DataProviderService);

            // A null result leaves c unchanged and the method returns false; any other result
            // replaces c.Variables.
            var variables = DialogDispatcher.ShowVariablesDialog(c, ctx, DataProviderService.Settings, allVariableMap);
            if (variables != null)
            {
                c.Variables = variables;
                result = true;
            }

            return result;
        }

        /// <summary>
        /// The items will be deleted only if it is successful
        /// </summary>
        protected IEnumerable<ILevel> DeleteItemsAndCategories(IEnumerable<ILevel> categoriesAndItemsToDelete, bool showConfirmation,
            ContentRefType contentRefType)
        {
            // Returns only the levels actually deleted. An empty list means nothing happened:
            // there was no provider, the operator cancelled, or a check failed.
            var dataHelper = DataProviderService;
            var deletedItems = new List<ILevel>();
            if (dataHelper == null)
                return deletedItems;

            //Request confirmation from the operator
            if (showConfirmation)
            {
                // The single-item message names the item; any other count uses a generic question.
                var confirmDeleteMessage = categoriesAndItemsToDelete.Count() == 1
                    ? $"Are you sure you want to delete the item '{categoriesAndItemsToDelete.First().Name}'?"
                    : "Are you sure you want to delete these items?";

                if (!DialogDispatcher.ShowPromptMessage(confirmDeleteMessage, "Confirm Deletion"))
                {
                    return deletedItems;
                }
            }
            //The scheduled changes will be refreshed if playlist is affected
            var scheduleItemsUpdated = false;

            // separate selected items by type, parents first
            var contentsToDelete = new List<Content>();
            var categoriesToDelete = new List<CategoryBase>();
            // Levels that are neither categories nor Content implementing ICategoryChild are
            // ignored.
            foreach (var node in categoriesAndItemsToDelete)
            {
                if (node is CategoryBase category)
                {
                    categoriesToDelete.Add(category);
                }
                else if (node is ICategoryChild itemChild && itemChild is Content content)
                {
                    contentsToDelete.Add(content);
                }
            }

            // Check if references
            // For a category, delete of its descendants will be checked too
            var deleteItems = new List<Content>(contentsToDelete);
            foreach(var cat in categoriesToDelete)
            {
                // Cast throws InvalidCastException if a category holds a descendant that is not
                // Content.
                deleteItems.AddRange(cat.DescendantItems.Cast<Content>());
            }

            var references = dataHelper.FindContentReferences(deleteItems);
            // Permission and workflow checks run first; because of the short-circuit, the in-use
            // prompt appears only if they pass.
            if (!CheckDeleteReferences(references, deleteItems, dataHelper, out IDictionary<Guid, DeleteReferringItemsCheckResult> delCheckResults) 
                || !CheckReferencesForDeletion(deleteItems, contentRefType, references))
            { 
                return deletedItems;
            } 

            // Remove scheduled
            foreach (var item in deleteItems)
            {
                // Items without a stored check result get a default-constructed one.
                var refCheck = delCheckResults.ContainsKey(item.UniqueId) ? delCheckResults[item.UniqueId] : new DeleteReferringItemsCheckResult();
                // Scheduled references are removed before any deletion takes place.
                Mediator.RemoveScheduledItems(refCheck.ReferringScheduledItems);
                scheduleItemsUpdated |= refCheck.ReferringScheduledItems.Any();
            }

            // now delete categories and its children templates
            foreach (var content in contentsToDelete)
            {
                dataHelper.Delete(content);
                deletedItems.Add(content);
            }

            foreach (var cat in categoriesToDelete)
            {
                dataHelper.Delete(cat);
                deletedItems.Add(cat);
            }

            // Refresh preview & timeline if anything changed
            if (scheduleItemsUpdated)
            {
                Mediator.RefreshPreviewAndTimeline();
            }

            return deletedItems;
        }

        /// <summary>
        /// The auto-approve lookup runs only when workflow is enabled, because the OR
        /// short-circuits.
        /// </summary>
        protected void SetWorkflowStatus(IWorkflowConfigurationSource parentCategory, IWorkflowItem content)
        {
            // New items are approved when workflow is off, or when the parent config allows
            // auto-approve. Otherwise they are Pending.
            content.WorkflowStatus =
                (!DataProviderService.Settings.WorkflowEnabled ||
                 WorkflowUtils.AutoApproveIsEnabledForConfigSource(parentCategory, DataProviderService))
                    ? ApprovalStatus.Approved
                    : ApprovalStatus.ApprovalPending;
        }

        /// <summary>
        /// Gets the selected items of the grid
        /// </summary>
        protected IList<T> GetSelectedTreeGridItems<T>(T selectedItem, bool forContextMenu = false) where T : ILevel
        {
            // The SelectedRows property deliberately forces a summary row to be removed from the selection
            var selectedRows = this._grid.TypedSelectedRows;
            IList<ITreeGridNode> orderedSelectedRows = selectedRows.Any()
                ? selectedRows.OrderBy(x => x.Index).ToList()
                : new List<ITreeGridNode>();

            var selectedItems = new List<T>(orderedSelectedRows.Count);

            foreach (var node in orderedSelectedRows)
            {
                var item = LevelFromNode(node);
                if (item is T typedItem)
                {
                    selectedItems.Add(typedItem);
                }
            }

            if (forContextMenu && !selectedItems.Contains(selectedItem))
            {
                selectedItems.Clear();
                selectedItems.Add(selectedItem);
            }

            return selectedItems;
        }

        /// <summary>
        /// Statuses without a case, including Success, show nothing.
        /// </summary>
        protected void ShowDeleteCheckErrorMessage(DeleteStatus deleteStatus)
        {
            switch (deleteStatus)
            {
                case DeleteStatus.ErrorPermissions:
                    DialogDispatcher.ShowErrorMessage("You don't have sufficient permissions to delete all selected items.", "Permissions");
                    break;
                case DeleteStatus.ErrorWorkflow:
                    DialogDispatcher.ShowErrorMessage("You cannot delete all items due to workflow status.", "Workflow Status");
                    break;
                case DeleteStatus.ErrorWorkflowApprovedSchedApps:
                    DialogDispatcher.ShowErrorMessage("You cannot delete all items because you have at least one approved scheduled app referencing a content item to be deleted.", "Workflow Status");
                    break;
            }
        }

        protected GridControllerBase()
        {
        }

        #endregion //Template Method pattern

        private void OnGridLabelUpdateRequested((ITreeGrid grid, int itemCount) args)
        {
            GridLabelUpdateRequested?.Invoke(this, new FieldEventArgs<(ITreeGrid grid, int itemCount)>(args));
        }

        /// <summary>
        /// Plain hit test with both flags false, used by GridHitTest.
        /// </summary>
        private static ITreeGridNode GeneralHitTest(ITreeGrid grid, Point point)
        {
            return grid.GeneralHitTest(point, false, false);
        }


    }
}
