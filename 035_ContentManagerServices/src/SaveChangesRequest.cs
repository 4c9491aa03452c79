using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel;
using ContentManager.Util;
using static Logging;

namespace ContentManager.Services {
    /// <summary>
    /// Request half of a save round trip: collects the pending edits from a working data set and
    /// carries the extra state (category levels, detached descendants, moved items, audit events)
    /// needed to rebuild the object graph after XML deserialization.
    /// </summary>
    public class SaveChangesRequest : Changes {
        /// <summary>
        /// Assumes that ScanForDirtyObjects has been called before getting the result
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static SaveChangesRequest GetPendingChanges(WorkingDataSet data) {
            var result = new SaveChangesRequest();

            var auditItems = data.GetAuditEntries();
            var scheduledContentReferences = data.ContentReferences;

            foreach (var auditEntry in auditItems) {
                // Only audit entries whose level is an ExternallyReferencedLevel become change
                // items; all other entries are skipped entirely.
                bool applyAudit = (auditEntry.Level != null && auditEntry.Level is ExternallyReferencedLevel);
                if (applyAudit) {
                    // An entry counts as a delete when its level id also appears in DeletedItems,
                    // so the change item is built from the audit entry rather than from a live
                    // object.
                    bool wasDeleted = data.DeletedItems.Any(x => x.UniqueId == auditEntry.LevelId);
                    // With no company on the data set, Guid.Empty is passed as the company id.
                    var companyId = data.Company != null ? data.Company.UniqueId : Guid.Empty;
                    ChangeItem item = ChangeItem.CreateChangeItem(auditEntry, wasDeleted, companyId);
                    result.AddChange(item);
                    // Scheduled references are recorded only for Content levels and only when the
                    // data set reports some for that id.
                    if (auditEntry.Level is Content && data.HasScheduledContentReferences(auditEntry.LevelId)) {
                        var schedContentIds = scheduledContentReferences.GetReferencesForContentId(auditEntry.LevelId);
                        result.AddScheduledContentReference(auditEntry.LevelId, schedContentIds);
                    }
                }
            }

            result.StorageVersion = data.StorageVersion;

            result.User = data.User;
            result.DiagnosticAuditLogging = data.Settings.DiagnosticAuditLogging;

            result.WorkflowAuditEvents = data.WorkflowAuditEvents;

            result.AppPublishAuditEvents = data.AppPublishAuditEvents;
            return result;
        }

        /// <summary>
        /// Gets the audit entries that the user has pending for the current session
        /// </summary>
        /// <remarks>these items represent data similar to the 'dirty' flag on content, except
        /// that the data is modified and simpler so that it is easier to send back and forth
        /// over the web service and more compressible.
        /// 
        /// The audit entries should be filtered down to the "top" so there would be no two audit entries that
        /// have the same primary identifier and object type (e.g. content or appinstance)
        /// For now that logic has been moved to the server.
        /// 
        /// </remarks>
        public IEnumerable<AuditEntry> AuditOnlyItems => _auditOnlyItems;

        /// <summary>
        /// Gets the moved items.
        /// </summary>
        public IEnumerable<ChangeItem> MovedItems => _movedItems;

        /// <summary>
        /// Returns change items ordered by category depth, shallowest first, so a new parent folder
        /// is saved before the folders and content placed under it.
        /// </summary>
        public IEnumerable<ChangeItem> GetSortedContentCategoryChanges() {
            // this function is used to find out which content categories changed and when updating need to update from
            // top to bottom, i.e. so that the lowest level, e.g. folder are updated last, after new parent folders

            var result = new List<ChangeItem>();

            var sortedChanges = new SortedDictionary<int, List<Guid>>();
            // Groups category ids by depth; SortedDictionary then enumerates the depths in
            // ascending order. Ids at the same depth keep no guaranteed order among themselves.
            foreach (KeyValuePair<Guid, int> de in _contentCategoryLevels) {
                if (!sortedChanges.ContainsKey(de.Value))
                    sortedChanges[de.Value] = new List<Guid>();
                sortedChanges[de.Value].Add(de.Key);
            }

            //with sorted dictionary, the ids are now sorted by level
            foreach (KeyValuePair<int, List<Guid>> de in sortedChanges) {
                foreach (var itemId in de.Value) {
                    var changeItem = ChangeItemForItemId(itemId);
                    // A category whose change item has since been removed from the change list is
                    // skipped.
                    if (changeItem != null) {
                        result.Add(changeItem);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets or sets the user.
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to save audit entries for every save 
        /// (for diagnostic purposes)..
        /// </summary>
        public bool DiagnosticAuditLogging { get; set; }

        #region Overrides of Changes

        /// <summary>
        /// Adds the specified change.
        /// </summary>
        /// <param name="changeItem">The change item.</param>
        public override void AddChange(ChangeItem changeItem) {
            // The base add runs first; the three steps after it read changeItem.Item and its
            // parent chain to record channel, company, depth and move data.
            base.AddChange(changeItem);
            AssignCompanyAndChannelIds(changeItem);
            AssignContentCategoryLevel(changeItem);
            AddMovedContentItem(changeItem);
        }

        #endregion

        #region SerizableProperties

        /// <summary>
        /// XML serialization goes through these array and dictionary wrappers, since the private
        /// collections behind the public enumerables have no setters.
        /// </summary>
        [XmlArray("AuditOnlyItems")]
        public AuditEntry[] SerializableAuditOnlyItems {
            get {
                return AuditOnlyItems.ToArray();
            }
            // A null array leaves the list empty rather than failing.
            set {
                _auditOnlyItems.Clear();
                if (value != null) {
                    _auditOnlyItems.AddRange(value);
                }
            }
        }

        public SerializableDictionary<Guid, List<IsDirtyItem>> SerializableUpdatedAuditOnlyItemIds {
            get {
                return _updatedAuditOnlyItems;
            }
            // Unlike the array setters, a null dictionary here throws when enumerated.
            set {
                _updatedAuditOnlyItems.Clear();
                foreach (var pair in value) {
                    _updatedAuditOnlyItems[pair.Key] = pair.Value;
                }
            }
        }

        public SerializableDictionary<Guid, int> SerializableContentCategoryLevels {
            get {
                return _contentCategoryLevels;
            }
            set {
                _contentCategoryLevels.Clear();
                foreach (var pair in value) {
                    _contentCategoryLevels[pair.Key] = pair.Value;
                }
            }
        }

        public SerializableDictionary<Guid, Content> SerializableContentCategoryDescendants {
            get {
                return _contentCategoryDescendants;
            }
            set {
                _contentCategoryDescendants.Clear();
                foreach (var pair in value) {
                    _contentCategoryDescendants[pair.Key] = pair.Value;
                }
            }
        }

        [XmlArray("MovedItems")]
        public ChangeItem[] SerializableMovedItems {
            get {
                return MovedItems.ToArray();
            }
            set {
                _movedItems.Clear();
                if (value != null) {
                    _movedItems.AddRange(value);
                }
            }
        }

        [XmlArray("WorkflowAuditEvents")]
        public WorkflowAuditEvent[] SerializableWorkflowAuditEvents {

            get => WorkflowAuditEvents.ToArray();
            // Routes through WorkflowAuditEvents, so the backing list is cleared and refilled
            // rather than replaced.
            set => WorkflowAuditEvents = value; //`this will use the non-array version
        }

        /// <summary>
        /// Excluded from XML; only the array form is serialized.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<WorkflowAuditEvent> WorkflowAuditEvents {
            get => _workflowAuditEvents; set {
                _workflowAuditEvents.Clear();
                if (value != null)
                    _workflowAuditEvents.AddRange(value);
            }
        }

        [XmlArray("AppPublishAuditEvents")]
        public CloudAppPublishAuditEvent[] SerializableAppPublishAuditEvents {

            get => AppPublishAuditEvents.ToArray();
            set => AppPublishAuditEvents = value; //`this will use the non-array version
        }

        [XmlIgnore]
        public IEnumerable<CloudAppPublishAuditEvent> AppPublishAuditEvents {
            get => _appPublishAuditEvents; set {
                _appPublishAuditEvents.Clear();
                if (value != null)
                    _appPublishAuditEvents.AddRange(value);
            }
        }
        #endregion //SerizableProperties

        #region IFixedupDerserializable

        /// <summary>
        /// Rebuilds state that XML serialization loses: category children, dirty and new flags, and
        /// company ids, all of which Apply depends on.
        /// </summary>
        public override void FixUpAfterDeserialization() {
            foreach (var change in ChangeItems) {
                Content content = change.Item as Content;
                if (content != null) {
                    ContentCategory category = content as ContentCategory;
                    if (category != null) {
                        // Children are reattached first so that the descendant lookups in the
                        // second loop can find them.
                        RestoreContentCategoryDescendants(category);
                    }
                }
                if (change.Item != null) {
                    change.Item.IsDirty = true;
                    // Only Add operations are marked new; updates stay dirty but not new.
                    if (change.Operation == ChangeOperation.Add) {
                        change.Item.IsNew = true;
                    }
                }

                var companyItem = change.Item as ICompanyItem;
                if (companyItem != null) {
                    companyItem.CompanyId = change.CompanyId;
                }
            }

            // Second pass: descendants that were folded into an updated ancestor are found inside
            // that ancestor's restored tree and flagged dirty again.
            foreach (var pair in _updatedAuditOnlyItems) {
                var id = pair.Key;
                var ancestor = ChangeItemForItemId(id);
                if (ancestor != null) {
                    if (ancestor.Item != null) {
                        foreach (var changeItemToFind in pair.Value) {
                            var item = ancestor.Item.FindDescendentItem(changeItemToFind.UniqueId) as BaseLevel;
                            if (item != null) {
                                item.IsDirty = true;
                                item.SetNewNonRecursive(changeItemToFind.IsNew);
                                // See if the item is in the _movedItems...
                                var movedItem = _movedItems.FirstOrDefault(x => x.ItemId == changeItemToFind.UniqueId);
                                if (movedItem != null && movedItem.Item != null) {
                                    // Set the flag that the item is dirty, the attempt to re-parent this item will fail in the Apply
                                    // and cause the item to be set as a Delete change item.
                                    movedItem.Item.IsDirty = true;
                                }
                            }
                            else {
                                Logger.WarnFormat("Problem setting dirty status after deserializing. Item for id {0} not found", changeItemToFind.UniqueId);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Lazy clean up method called on client side just before serializing.
        /// It will note which content are content categoires and store off the children objects before serializing.
        /// </summary>
        public override void PrepareForSerialization() {
            foreach (var change in ChangeItems) {
                var content = change.Item as Content;
                if (content != null) {
                    var category = content as ContentCategory;
                    if (category != null) {
                        StoreContentCategoryDescendants(category);
                    }
                }

                // Applied to every change, categories or not.
                EnsureSaveWithApps(change);
            }
        }

        #region overrides in ContentManager.Services.Changes
        /// <summary>
        /// When a change is folded into an ancestor, the deleted item is kept as an audit-only
        /// entry and, for an updated ancestor or a moved item, its id is recorded under the
        /// ancestor so its dirty state can be restored after deserialization.
        /// </summary>
        protected override void HandleDeletedItem(ChangeItem itemToDelete, Guid ancestorId) {
            base.HandleDeletedItem(itemToDelete, ancestorId);
            _auditOnlyItems.Add(itemToDelete.AuditTableItem);
            // ancestorChangeItem is dereferenced without a null check, so ancestorId is expected
            // to have a change item.
            var ancestorChangeItem = ChangeItemForItemId(ancestorId);

            var isMoved = itemToDelete.Item != null && itemToDelete.Item.UndoData.WasMoved;

            if (ancestorChangeItem.Operation == ChangeOperation.Update || isMoved) {

                if (!_updatedAuditOnlyItems.ContainsKey(ancestorId)) {
                    _updatedAuditOnlyItems[ancestorId] = new List<IsDirtyItem>();
                }
                var isNewItem = itemToDelete.Item != null && itemToDelete.Item.IsNew;
                var isDirtyItem = new IsDirtyItem { UniqueId = itemToDelete.ItemId, IsNew = isNewItem };
                _updatedAuditOnlyItems[ancestorId].Add(isDirtyItem);

                // Ids already recorded under the deleted item move up to the new ancestor, keeping
                // every list keyed by an id still present in the change list.
                if (_updatedAuditOnlyItems.ContainsKey(itemToDelete.ItemId)) {
                    _updatedAuditOnlyItems[ancestorId].AddRange(_updatedAuditOnlyItems[itemToDelete.ItemId]);
                    _updatedAuditOnlyItems.Remove(itemToDelete.ItemId);
                }
            }
            if (isMoved) {
                AddMovedItem(itemToDelete);
            }
        }

        /// <summary>
        /// Only non-delete changes whose item belongs to a company or a category can be folded into
        /// an ancestor.
        /// </summary>
        protected override bool IsCandidateForRemovalFromChangeList(ChangeItem changeItem) {
            bool result = false;
            if (changeItem != null && changeItem.Item != null && changeItem.Operation != ChangeOperation.Delete) {
                var item = changeItem.Item;
                result = (item is ICompanyItem || item is ICategoryChild);
            }
            return result;
        }
        #endregion
        
        #region Private Methods

        /// <summary>
        /// Records the original parent id when undo data knows it; a null original parent leaves
        /// PreviousParentId unset.
        /// </summary>
        private void AddMovedItem(ChangeItem itemToDelete) {
            var originalParent = itemToDelete.Item.UndoData.OriginalParent;
            if (originalParent != null) {
                itemToDelete.PreviousParentId = originalParent.UniqueId;
            }
            _movedItems.Add(itemToDelete);
        }

        private void AddMovedContentItem(ChangeItem item) {
            if (item.Item != null && item.Item.UndoData.WasMoved) {
                AddMovedItem(item);
            }
        }

        /// <summary>
        /// Depth counts the item itself, so a category with no parent gets 1 and its child category
        /// gets 2.
        /// </summary>
        private void AssignContentCategoryLevel(ChangeItem changeItem) {
            var item = changeItem.Item;
            if (item is ContentCategory) {
                var count = 0;
                ILevel parent = item;
                while (parent != null) {
                    count++;
                    parent = parent.Parent;
                }
                _contentCategoryLevels[item.UniqueId] = count;
            }
        }
        /// <summary>
        /// Takes the nearest Channel walking up from the item, including the item itself; the
        /// company id is copied only when the item has one.
        /// </summary>
        private void AssignCompanyAndChannelIds(ChangeItem item) {
            var inner = item.Item;
            if (inner != null) {
                ILevel level;
                for (level = inner; level != null; level = level.Parent) {
                    if (level is Channel) {
                        item.ChannelId = level.UniqueId;
                        break;
                    }
                }
                var companyItem = inner as ICompanyItem;
                if (companyItem != null) {
                    if (companyItem.CompanyId.HasValue) {
                        item.CompanyId = companyItem.CompanyId.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Children are taken from their own change items when present; otherwise from the stored
        /// descendant map, recursing into nested categories. Children found in neither are logged
        /// and left out.
        /// </summary>
        private void RestoreContentCategoryDescendants(ContentCategory category) {
            foreach (var contentId in category.ChildContentIds) {
                var childChangeItem = ChangeItemForItemId(contentId);
                if (childChangeItem == null || childChangeItem.Item == null) {
                    if (_contentCategoryDescendants.ContainsKey(contentId)) {
                        var child = _contentCategoryDescendants[contentId];
                        //NOTE:  the call to AddReferencedContent() will assume parent child relationship from child to parent.
                        category.AddReferencedContent(child);
                        var childCategory = child as ContentCategory;
                        if (childCategory != null) {
                            RestoreContentCategoryDescendants(childCategory);
                        }
                    }
                    else {
                        Logger.WarnFormat("RestoreContentCategoryDescendants:  unable to restore child content id {0} of {1}", contentId, category);
                    }
                }
                else {
                    category.AddReferencedContent((Content)childChangeItem.Item);
                }
            }
        }

        /// <summary>
        /// Only children lacking a usable change item are stored, matching the lookup order in
        /// RestoreContentCategoryDescendants.
        /// </summary>
        private void StoreContentCategoryDescendants(ContentCategory category) {
            foreach (var node in category.Nodes) {
                var childChangeItem = ChangeItemForItemId(node.UniqueId);
                if (childChangeItem == null || childChangeItem.Item == null) {
                    // we stuff the legacy object node into the a Content map, because the
                    // IChangeSummaryItem is expected to change to a content.
                    // Once this gets deserialized on the server, the conversion will be made.
                    // (and the client no longer calls StoreContentCategoryDescendants)
                    _contentCategoryDescendants[node.UniqueId] = (Content)node;
                    var childCategory = node as ContentCategory;
                    if (childCategory != null) {
                        StoreContentCategoryDescendants(childCategory);
                    }
                }
            }
        }

        #endregion

        #region Data members

        readonly List<AuditEntry> _auditOnlyItems = new List<AuditEntry>();
        readonly SerializableDictionary<Guid, int> _contentCategoryLevels = new SerializableDictionary<Guid, int>();
        readonly SerializableDictionary<Guid, List<IsDirtyItem>> _updatedAuditOnlyItems = new SerializableDictionary<Guid, List<IsDirtyItem>>();
        readonly SerializableDictionary<Guid, Content> _contentCategoryDescendants = new SerializableDictionary<Guid, Content>();
        readonly List<WorkflowAuditEvent> _workflowAuditEvents = new List<WorkflowAuditEvent>();
        readonly List<CloudAppPublishAuditEvent> _appPublishAuditEvents = new List<CloudAppPublishAuditEvent>();
        /// <summary>
        /// The collection of items that have been moved in the changes list.
        /// </summary>
        private readonly List<ChangeItem> _movedItems = new List<ChangeItem>();

        #endregion
    }
}
