using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.Util;

namespace ContentManager.DataModel
{
    /// <summary>
    /// UpdateReferencesAndClearDirty passes this instance as the IEntityLookupHelper to each
    /// top-level item's UpdateReferences, so the set itself is the lookup source those items
    /// resolve against.
    /// </summary>
    public class WorkingDataSet : IEntityLookupHelper
    {
        #region Public Properties
        
        /// <summary>
        /// Not written to XML and assigned only in ToggleChangeTracking, so a freshly created or
        /// deserialized set starts with tracking off until EnableChangeTracking is called.
        /// </summary>
        [XmlIgnore]
        public bool ChangeTrackingEnabled { get; private set; } = false;

        /// <summary>
        /// Root of the location, machine, channel and playlist tree. It may be null: every Find
        /// method that searches it then returns null or an empty list, and ClearDirty,
        /// GetAuditEntries and ToggleChangeTracking skip it.
        /// </summary>
        public Company Company { get; set; }

        /// <summary>
        /// Exposes the live queue rather than a copy. Entries leave it through ClearDeletedItems,
        /// ClearDirty(true), DeleteFromDeletedItems, Close, or AddItem when an equal item is added
        /// again.
        /// </summary>
        public IEnumerable<ExternallyReferencedLevel> DeletedItems
        {
            get { return _deletedItems; }
        }

        public IEnumerable<AccessControlList> AccessControlLists
        {
            get { return _aclRepository.Items; }
        }
        
        public ScheduledContentReferences ContentReferences
        {
            get { return _scheduledContentReferences; }
        }
        
        public IEnumerable<Content> Contents
        {
            get { return _contentRepository.Items; }
        }

        /// <summary>
        /// Settings is never null after an assignment. A null value is replaced by fresh settings
        /// carrying the global id, which is what Close gets when it assigns null.
        /// </summary>
        public DatabaseSettings Settings {
            get { return _databaseSettings; }
            set {
                _databaseSettings = value ?? new DatabaseSettings() { UniqueId = DatabaseSettings.GlobalUniqueId };
            }
        }
        
        public IEnumerable<Group> Groups
        {
            get { return _groupRepository.Items; }
        }

        /// <summary>
        /// Evaluates to true when any user is loaded, when any group reports
        /// IsActiveDirectoryObject, or finally when Settings carries the cloud-database flag. The
        /// checks run in that order and stop at the first hit.
        /// </summary>
        public bool IsSecured
        {
            get 
            {
                bool isSecured = Users.Any();

                if (!isSecured)
                {
                    foreach (var group in Groups)
                    {
                        //because we don't export JIT users for Active Directory membership set for groups, we need to double check and see if we are an AD group
                        //Even if there are no groups and no users, the group has to be an AD group in order to have AD members to access the system.
                        if (@group.IsActiveDirectoryObject)
                        {
                            isSecured = true;
                            break;
                        }
                    }
                }

                // If the database is an ZalvaTro cloud database, we shouldn't have the ability to revert the secured status. So we flag
                // it as secured if the user tries.
                if (!isSecured)
                {
                    isSecured = Settings.IsZalvatroCloudDatabase;
                }

                return isSecured;
            }
        }

        /// <summary>
        /// Delegates to MoveCategoryItem, which covers category-to-category, category-to-root and
        /// root-to-category moves and returns the instance that ends up in place.
        /// </summary>
        public SignApp MoveApp(SignApp app, SignAppCategory targetCategory)
        {
            return MoveCategoryItem(app, targetCategory, _appRepository);
        }

        public SignAppCategory MoveAppCategory(SignAppCategory category, SignAppCategory targetCategory)
        {
            return MoveCategory(category, targetCategory, _appCategoryRepository);
        }
        
        /// <summary>
        /// Moves only between two locations. If the machine has no location or the target is null,
        /// nothing changes and null is returned. Otherwise the result is read back from the
        /// target's Machines by id, so the caller receives whatever instance the target holds under
        /// that id.
        /// </summary>
        public Machine MoveMachine(Machine machine, Location targetLocation, int index)
        {
            Machine newItem = null;

            Location oldLocation = machine.Location;

            if ((oldLocation != null) && (targetLocation != null))
            {
                oldLocation.DeletePlayerForMove(machine);

                targetLocation.AddPlayerForMove(index, machine);

                newItem = targetLocation.Machines.FirstOrDefault(x => x.UniqueId == machine.UniqueId);
            }

            return newItem;
        }
        
        /// <summary>
        /// Same steps as MoveMachine, using the location's channel list: remove from the old
        /// location, insert at index in the target, then look the channel up by id.
        /// </summary>
        public Channel MoveChannel(Channel channel, Location targetLocation, int index)
        {
            Channel newItem = null;

            Location oldLocation = channel.Location;

            if ((oldLocation != null) && (targetLocation != null))
            {
                oldLocation.DeleteChannelForMove(channel);

                targetLocation.AddChannelForMove(index, channel);

                newItem = targetLocation.Channels.FirstOrDefault(x => x.UniqueId == channel.UniqueId);
            }

            return newItem;
        }

        /// <summary>
        /// Same steps as MoveMachine, using the location's playlist list; null is returned when
        /// either location is missing.
        /// </summary>
        public Playlist MovePlaylist(Playlist playlist, Location targetLocation, int index)
        {
            Playlist newItem = null;

            Location originalLocation = playlist.Location;

            if ((originalLocation != null) && (targetLocation != null))
            {
                originalLocation.DeletePlaylistForMove(playlist);

                targetLocation.AddPlaylistForMove(index, playlist);

                newItem = targetLocation.Playlists.FirstOrDefault(x => x.UniqueId == playlist.UniqueId);
            }

            return newItem;
        }

        /// <summary>
        /// The source is ParentLocation, so a location without a parent cannot be moved and null is
        /// returned.
        /// </summary>
        public Location MoveLocation(Location location, Location targetLocation, int index)
        {
            Location newItem = null;

            Location oldLocation = location.ParentLocation;

            if ((oldLocation != null) && (targetLocation != null))
            {
                oldLocation.DeleteLocationForMove(location);

                targetLocation.AddLocationForMove(index, location);

                newItem = targetLocation.Locations.FirstOrDefault(x => x.UniqueId == location.UniqueId);
            }

            return newItem;
        }
        
        /// <summary>
        /// Detaches the item from its current parent, which is either a playlist or an enclosing
        /// scheduled item, then inserts it at index in the target playlist. If the parent is
        /// neither type, nothing is removed or added and the result is null, as it is for a null
        /// target.
        /// </summary>
        public ScheduledContent MoveScheduledContent(ScheduledContent sc, Playlist targetPlaylist, int index)
        {
            ScheduledContent newItem = null;

            if (targetPlaylist != null)
            {
                Playlist originalPlaylist = sc.Parent as Playlist;
                ScheduledContent parentScheduledContent = sc.Parent as ScheduledContent;

                if (originalPlaylist != null)
                {
                    originalPlaylist.DeleteScheduledItemForMove(sc);
                }
                else if (parentScheduledContent != null)
                {
                    parentScheduledContent.DeleteContentForMove(sc);
                }

                if ((originalPlaylist != null) || (parentScheduledContent != null))
                {
                    targetPlaylist.AddScheduledItemForMove(index, sc);

                    newItem = targetPlaylist.ScheduledItems.FirstOrDefault(x => x.UniqueId == sc.UniqueId);
                }
            }

            return newItem;
        }

        /// <summary>
        /// Mirrors the playlist overload but checks for a scheduled-content parent first, inserts
        /// into the target's nested contents, and reads the result back from its ScheduledContents
        /// by id.
        /// </summary>
        public ScheduledContent MoveScheduledContent(ScheduledContent sc, ScheduledContent targetScheduledContent, int index)
        {
            ScheduledContent newItem = null;

            if (targetScheduledContent != null)
            {
                ScheduledContent parentScheduledContent = sc.Parent as ScheduledContent;
                Playlist originalPlaylist = sc.Parent as Playlist;

                if (parentScheduledContent != null)
                {
                    parentScheduledContent.DeleteContentForMove(sc);
                }
                else if (originalPlaylist != null)
                {
                    originalPlaylist.DeleteScheduledItemForMove(sc);
                }

                if ((originalPlaylist != null) || (parentScheduledContent != null))
                {
                    targetScheduledContent.AddContentForMove(index, sc);

                    newItem = targetScheduledContent.ScheduledContents.FirstOrDefault(x => x.UniqueId == sc.UniqueId);
                }
            }

            return newItem;
        }
        
        /// <summary>
        /// Templates use the generic category-item move with the template repository as the root
        /// store.
        /// </summary>
        public FormatTemplate MoveTemplate(FormatTemplate template, FormatTemplateCategory targetCategory)
        {
            return MoveCategoryItem(template, targetCategory, _templateRepository);
        }

        /// <summary>
        /// Template categories use the generic category move with the template-category repository
        /// as the root store.
        /// </summary>
        public FormatTemplateCategory MoveTemplateCategory(FormatTemplateCategory category, FormatTemplateCategory targetCategory)
        {
            return MoveCategory(category, targetCategory, _templateCategoryRepository);
        }
        
        /// <summary>
        /// These array properties exist for XML serialization. Each getter takes a snapshot of its
        /// repository, and each setter hands the array to LoadItems on the same repository.
        /// </summary>
        public AccessControlList[] SerializableAccessControlLists
        {
            get { return AccessControlLists.ToArray(); }
            set { _aclRepository.LoadItems(value); }
        }
        
        public Content[] SerializableContents
        {
            get { return Contents.ToArray(); }
            set { _contentRepository.LoadItems(value); }
        }

        public Group[] SerializableGroups
        {
            get { return Groups.ToArray(); }
            set { _groupRepository.LoadItems(value); }
        }

        /// <summary>
        /// Passes straight through to the shared ScheduledContentReferences object, so
        /// serialization reads and writes its dictionary form directly.
        /// </summary>
        public SerializableDictionary<Guid, Guid[]> SerializableScheduledContentReferences
        {
            get { return _scheduledContentReferences.SerializableReferences; }
            set { _scheduledContentReferences.SerializableReferences = value; }
        }
        
        public FormatTemplate[] SerializableTemplates
        {
            get { return Templates.ToArray(); }
            set { _templateRepository.LoadItems(value); }
        }

        public FormatTemplateCategory[] SerializableTemplateCategories
        {
            get { return TemplateCategories.ToArray(); }
            set { _templateCategoryRepository.LoadItems(value); }
        }
        
        public SignApp[] SerializableApps
        {
            get { return Apps.ToArray(); }
            set { _appRepository.LoadItems(value); }
        }
        
        public SignAppCategory[] SerializableAppCategories
        {
            get { return AppCategories.ToArray(); }
            set { _appCategoryRepository.LoadItems(value); }
        }

        public User[] SerializableUsers
        {
            get { return Users.ToArray(); }
            set { _userRepository.LoadItems(value); }
        }

        /// <summary>
        /// Unlike the repository-backed setters, this setter appends with AddRange, so events
        /// already in the list are kept.
        /// </summary>
        public WorkflowAuditEvent[] SerializableWorkflowAuditEvents
        {
            get { return WorkflowAuditEvents.ToArray(); }
            set { _workflowAuditEvents.AddRange(value); }
        }

        /// <summary>
        /// Appends like the workflow-event setter; the list is only emptied by
        /// ClearCollectionsAfterSave.
        /// </summary>
        public CloudAppPublishAuditEvent[] SerializableAppPublishAuditEvents
        {
            get { return AppPublishAuditEvents.ToArray(); }
            set { _appPublishAuditEvents.AddRange(value); }
        }

        public StorageVersionInfo StorageVersion { get; set; }

        public IEnumerable<FormatTemplate> Templates
        {
            get { return _templateRepository.Items; }
        }

        public IEnumerable<FormatTemplateCategory> TemplateCategories
        {
            get { return _templateCategoryRepository.Items; }
        }
        
        public IEnumerable<SignApp> Apps
        {
            get { return _appRepository.Items; }
        }

        public IEnumerable<SignAppCategory> AppCategories
        {
            get { return _appCategoryRepository.Items; }
        }

        /// <summary>
        /// Current user. GetAuditEntries stamps it on every "Deleted." entry and passes it to each
        /// repository, the company and the settings when their pending changes are summarized.
        /// </summary>
        public User User { get; set; }

        public IEnumerable<User> Users
        {
            get { return _userRepository.Items; }
        }

        /// <summary>
        /// Both audit-event properties enumerate the live lists, so events added later show up in
        /// an enumeration started after the add.
        /// </summary>
        public IEnumerable<WorkflowAuditEvent> WorkflowAuditEvents => _workflowAuditEvents;

        public IEnumerable<CloudAppPublishAuditEvent> AppPublishAuditEvents => _appPublishAuditEvents;

        #endregion

        #region Public Methods

        /// <summary>
        /// Goes through AddItem, so an ACL equal to a queued deletion is revived rather than added
        /// as new.
        /// </summary>
        public bool AddAcl(AccessControlList acl)
        {
            return AddItem(acl, _aclRepository);
        }

        /// <summary>
        /// Hands the lookup helper to the ACL repository's FilterEntriesToCurrentUser; nothing else
        /// in the set is changed.
        /// </summary>
        public void Optimize(IDataLookupHelper dataHelper)
        {
            _aclRepository.FilterEntriesToCurrentUser(dataHelper);
        }

        public bool AddContent(Content content)
        {
            return AddItem(content, _contentRepository);
        }

        public bool AddGroup(Group group)
        {
            return AddItem(group, _groupRepository);
        }

        /// <summary>
        /// Picks the repository by runtime type and calls its AddItem directly. This skips the
        /// private AddItem's deleted-item revival, the IsNew marking and the tracking hand-off.
        /// Types with no repository, such as template regions, return false.
        /// </summary>
        public bool AddItemToRepository<T>(T item)
            where T : ExternallyReferencedLevel
        {
            bool success = false;

            Repository repository = GetRepositoryForItem(item);

            if (repository != null)
            {
                success = repository.AddItem(item);
            }

            return success;
        }

        /// <summary>
        /// Rejects an id already present anywhere, whether at root or nested in a template
        /// category. It then clears Parent, because repository entries are root-level items, as
        /// MoveCategoryItem shows when it adds to the repository only on a move to root.
        /// </summary>
        public bool AddTemplate(FormatTemplate template)
        {
            bool success = false;

            if (FindTemplate(template.UniqueId) == null)
            {
                template.Parent = null;

                success = AddItem(template, _templateRepository);
            }

            return success;
        }

        /// <summary>
        /// The duplicate check also searches nested categories through FindTemplateCategory, but
        /// Parent is left as given.
        /// </summary>
        public bool AddTemplateCategory(FormatTemplateCategory category)
        {
            bool success = false;

            if (FindTemplateCategory(category.UniqueId) == null)
            {
                success = AddItem(category, _templateCategoryRepository);
            }

            return success;
        }
        
        /// <summary>
        /// Same rules as AddTemplate: the id must be unused anywhere in the app trees, and the app
        /// is stored at root with Parent cleared.
        /// </summary>
        public bool AddApp(SignApp app)
        {
            bool success = false;

            if (FindApp(app.UniqueId) == null)
            {
                app.Parent = null;

                success = AddItem(app, _appRepository);
            }

            return success;
        }
        
        public bool AddAppCategory(SignAppCategory category)
        {
            bool success = false;

            if (FindAppCategory(category.UniqueId) == null)
            {
                success = AddItem(category, _appCategoryRepository);
            }

            return success;
        }

        public bool AddUser(User user)
        {
            return AddItem(user, _userRepository);
        }

        /// <summary>
        /// Records only the last event in the item's workflow history, keyed by the id that
        /// WorkflowUtils.OriginalItemUniqueId returns. Null items, items without workflow info and
        /// items with no events add nothing.
        /// </summary>
        public void AddMostRecentWorkflowEvent(IWorkflowItem workflowItem)
        {
            if ((workflowItem?.WorkflowInfo != null) && workflowItem.WorkflowInfo.WorkflowEvents.Any())
            {
                Guid originalItemId = WorkflowUtils.OriginalItemUniqueId(workflowItem);

                var workflowEvent = new WorkflowAuditEvent(workflowItem.WorkflowInfo.WorkflowEvents.Last(), originalItemId);

                _workflowAuditEvents.Add(workflowEvent);
            }
        }

        /// <summary>
        /// Null events are ignored; the others are kept until ClearCollectionsAfterSave.
        /// </summary>
        public void AddAppPublishEvent(CloudAppPublishAuditEvent publishEvent)
        {
            if (publishEvent != null)
            {
                _appPublishAuditEvents.Add(publishEvent);
            }
        }

        /// <summary>
        /// Resets dirty state on every repository, the company and the settings. Passing false
        /// keeps the queued deletions so they can still be saved or summarized.
        /// </summary>
        public void ClearDirty(bool clearDeletedItems = true)
        {
            foreach (var repository in GetRepositories())
            {
                repository.ClearDirty();
            }

            if (clearDeletedItems)
            {
                _deletedItems.Clear();
            }

            if (Company != null)
            {
                Company.IsDirty = false;
            }

            if (Settings != null)
            {
                Settings.IsDirty = false;
            }
        }

        public void ClearDeletedItems()
        {
            _deletedItems.Clear();
        }

        public void ClearCollectionsAfterSave()
        {
            // Dirty flags are not reset here; ClearDirty covers those.
            ClearDeletedItems();

            // These also need to clear any data that would have been saved to the db.
            _workflowAuditEvents.Clear();
            _appPublishAuditEvents.Clear();
        }

        /// <summary>
        /// Empties the company, settings, every repository, the deleted-item queue and the
        /// scheduled-content references. Setting Settings to null installs default settings. The
        /// audit-event lists and ChangeTrackingEnabled keep their current values.
        /// </summary>
        public void Close()
        {
            Company = null;
            Settings = null;

            _contentRepository.Clear();
            _templateRepository.Clear();
            _templateCategoryRepository.Clear();
            _appRepository.Clear();
            _appCategoryRepository.Clear();
            _userRepository.Clear();
            _groupRepository.Clear();
            _aclRepository.Clear();

            _deletedItems.Clear();
            _scheduledContentReferences.Clear();
        }
        
        /// <summary>
        /// With no name templates, FindUniqueName falls back to its " - Copy" patterns.
        /// </summary>
        public Content CopyContent(Content orig)
        {
            return CopyContent(orig, null);
        }

        public Content CopyContent(Content orig, string[] nameTemplates)
        {
            // CopyContent is passed as the child-copy function, so every non-reference child is
            // also copied through this method and added to the content repository.
            // CreateContentCopy copies children without adding them.
            var content = CopyContentInternal(orig, CopyContent);

            WorkflowUtils.SetAsNewIndependentItem(content);

            // Uniqueness is checked against every root-level content. Example: with "Logo" and
            // "Logo - Copy" present, the copy is named "Logo - Copy (2)".
            var existingNames = Contents.Select(item => item.Name);

            content.Name = FindUniqueName(existingNames, orig.Name, nameTemplates);

            // Returns null when the repository refuses the copy, so callers must check the result.
            bool added = AddContent(content);

            if (!added)
            {
                return null;
            }

            return content;
        }

        public FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory)
        {
            return CopyTemplate(orig, targetCategory, null);
        }

        /// <summary>
        /// Names must be unique among siblings: the root template list when targetCategory is null,
        /// otherwise that category's templates. Permissions are copied for the template and for
        /// each of its regions.
        /// </summary>
        public FormatTemplate CopyTemplate(FormatTemplate orig, FormatTemplateCategory targetCategory, string[] nameTemplates)
        {
            var copy = BaseLevel.CopyLevel(orig);

            copy.CreationTime = DateTime.Now;

            var existingNames = targetCategory == null
                                    ? Templates.Select(item => item.Name)
                                    : targetCategory.Templates.Select(item => item.Name);

            copy.Name = FindUniqueName(existingNames, orig.Name, nameTemplates);

            copy.Parent = targetCategory;

            CopyPermssions(orig, copy);

            int index = 0;

            // Regions are paired by position, so the copy's region order has to match the
            // original's. When the copy has fewer regions, ElementAtOrDefault yields null and that
            // region is skipped.
            foreach (var region in orig.FormatTemplateRegions)
            {
                FormatTemplateRegion regionReferencyCopy = copy.FormatTemplateRegions.ElementAtOrDefault(index++);

                if (regionReferencyCopy != null)
                {
                    CopyPermssions(region, regionReferencyCopy);
                }
            }

            // Inside a category the copy is attached to the category and not to the repository. At
            // root it goes through AddTemplate, and the method returns null if that id already
            // exists.
            if (targetCategory != null)
            {
                targetCategory.AddTemplate(copy);
            }
            else
            {
                return AddTemplate(copy) ? copy : null;
            }

            return copy;
        }

        public FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory)
        {
            return CopyTemplateCategory(orig, targetCategory, null);
        }

        /// <summary>
        /// Works like CopyTemplate, but permissions are also copied down the whole node tree
        /// through CopyPermssionsRecursive, and the copy is attached with AddCategory or
        /// AddTemplateCategory.
        /// </summary>
        public FormatTemplateCategory CopyTemplateCategory(FormatTemplateCategory orig, FormatTemplateCategory targetCategory, string[] nameTemplates)
        {
            var copy = BaseLevel.CopyLevel(orig);

            copy.CreationTime = DateTime.Now;

            var existingNames = targetCategory == null
                                ? TemplateCategories.Select(item => item.Name)
                                : targetCategory.Categories.Select(item => item.Name);

            copy.Name = FindUniqueName(existingNames, orig.Name, nameTemplates);

            copy.Parent = targetCategory;

            CopyPermssions(orig, copy);
            CopyPermssionsRecursive(orig, copy);

            if (targetCategory != null)
            {
                targetCategory.AddCategory(copy);
            }
            else
            {
                return AddTemplateCategory(copy) ? copy : null;
            }

            return copy;
        }

        /// <summary>
        /// Tries the original name first, then formats candidates from the templates with {0} as
        /// the original name and {1} as the attempt count. Once the attempts outrun the array, the
        /// last template is reused. Null or empty template arrays fall back to the defaults.
        /// </summary>
        private static string FindUniqueName(IEnumerable<string> existingNames, string originalName, string[] nameTemplates)
        {
            if ((nameTemplates == null) || (nameTemplates.Length == 0))
            {
                nameTemplates = new[] { "{0} - Copy", "{0} - Copy ({1})" };
            }

            string name = originalName;

            bool match = false;

            int index = 0;

            while (!match)
            {
                ++index;
                // existingNames is enumerated again on every pass, so a lazy query sees the
                // collection as it is at each check.
                match = !existingNames.Contains(name);

                if (!match)
                {
                    // Trace with the defaults and existing names {"A", "A - Copy"}: pass 1 rejects
                    // "A" and builds template 0, "A - Copy"; pass 2 rejects that and builds
                    // template 1 with index 2, "A - Copy (2)"; pass 3 accepts it. So counting
                    // starts at 2.
                    name = string.Format(nameTemplates[Math.Min(index-1, nameTemplates.Length - 1)], originalName, index);
                }
            }

            return name;
        }

        /// <summary>
        /// Copies the content and, recursively, its non-reference children. Unlike CopyContent, it
        /// does not rename, reset workflow state, or add anything to the repository.
        /// </summary>
        public Content CreateContentCopy(Content orig)
        {
            return CopyContentInternal(orig, CreateContentCopy);
        }
        
        /// <summary>
        /// Removal uses List.Remove, so the first entry equal to the item is dropped; the return
        /// value says whether one was found.
        /// </summary>
        public bool DeleteFromDeletedItems(ExternallyReferencedLevel item)
        {
            return _deletedItems.Remove(item);
        }

        /// <summary>
        /// Containers, meaning non-template contents with at least one entry in Contents, are only
        /// unlinked from their related version, removed from their repository and queued as
        /// deleted. Their children are left in the store, for the reason the comment below gives.
        /// All other items take the cascading DeleteItem path.
        /// </summary>
        public bool RemoveItem<T>(T item)
            where T : ExternallyReferencedLevel
        {
            bool success;

            if ((item is Content content) && !(item is FormatTemplate) && (content.Contents != null) && content.Contents.Any())
            {
                // We always want to save a deleted pair of versions of a container in order to not have
                // to deep delete images and layouts on the ones that are still in the db,
                // but aren't in the main tree anymore. Let the webservice clean up the pairs.

                bool changeTrackingEnabled;

                // A related version is marked as the original and its link is cleared, so it no
                // longer points at the removed container.
                if (content.RelatedItemId != Guid.Empty)
                {
                    Content related = FindContent(content.RelatedItemId);

                    if (related != null)
                    {
                        related.IsOriginalItem = true;
                        related.RelatedItemId = Guid.Empty;
                    }
                }

                // The queue step uses the same rule as DeleteItem: it is skipped only when the
                // content repository has tracking off while the set has it on.
                success = DeleteItemFromRepositoryInternal(item, out changeTrackingEnabled);

                if (success && changeTrackingEnabled)
                {
                    AddToDeletedItems(content);
                }
            }
            else
            {
                success = DeleteItem(item);
            }

            return success;
        }
        
        /// <summary>
        /// Cascades by type before removing the item itself. Groups and users lose their ACL
        /// entries, and users are also removed from every group. Containers delete their child
        /// contents, except Alternate, Event List and Fallback entries, and unlink their related
        /// version. Categories and locations delete nested referenced levels. Channels, playlists
        /// and scheduled items delete their scheduled children. Each recursive call removes, queues
        /// and drops the ACL of its own item.
        /// </summary>
        public bool DeleteItem<T>(T item)
            where T : ExternallyReferencedLevel
        {
            bool success = true;

            if (item is Group group)
            {
                DeleteSubjectAcls(group);
            }
            else if (item is User user)
            {
                foreach (var kv in Groups)
                {
                    kv.DeleteUser(user);
                }

                DeleteSubjectAcls(user);
            }
            else if ((item is Content container) && !(item is FormatTemplate))
            {
                // Entries under these three keys are treated as links and are not deleted with the
                // container; CopyContentInternal likewise keeps their ids instead of copying them.
                foreach (var kv in container.Contents.Where(pair =>
                    (pair.Key != "Alternate") && (pair.Key != "Event List") && (pair.Key != "Fallback")))
                {
                    Content inner = FindContent(kv.Value);

                    if (inner != null)
                    {
                        DeleteItem(inner);
                    }
                }

                if (container.RelatedItemId != Guid.Empty)
                {
                    var clone = FindContent(container.RelatedItemId);

                    if (clone != null)
                    {
                        clone.IsOriginalItem = true;
                        clone.RelatedItemId = Guid.Empty;
                    }
                }
            }
            else if (item is CategoryBase category)
            {
                foreach (var catItem in category.Nodes.Where(x => x is ExternallyReferencedLevel))
                {
                    ExternallyReferencedLevel externalItem = (ExternallyReferencedLevel)catItem;

                    DeleteItem(externalItem);
                }
            }
            else if (item is Location location)
            {
                foreach (var locItem in location.Nodes.Where(x => x is ExternallyReferencedLevel))
                {
                    ExternallyReferencedLevel externalItem = (ExternallyReferencedLevel)locItem;

                    DeleteItem(externalItem);
                }
            }
            else if (item is Channel channel)
            {
                foreach (var scheduledContent in channel.Playlist.ScheduledItems)
                {
                    DeleteItem(scheduledContent);
                }
            }
            else if (item is Playlist playlist)
            {
                foreach (var scheduledContent in playlist.ScheduledItems)
                {
                    DeleteItem(scheduledContent);
                }
            }
            else if (item is ScheduledContent scheduledContent)
            {
                // Removing a scheduled app also asks every channel and machine in the company to
                // drop any app configuration stored under this item's id.
                if (item is ScheduledSignApp)
                {
                    foreach (var dest in Company.DescendantChannels.Concat(Company.DescendantMachines))
                    {
                        dest.TryDeleteScheduledAppConfiguration(item.UniqueId);
                    }
                }

                foreach (var innerScheduledContent in scheduledContent.ScheduledContents)
                {
                    DeleteItem(innerScheduledContent);
                }
            }

            // Starts as true, so items that are not removed from a repository still count toward
            // queuing when the delete succeeds.
            bool changeTrackingEnabled = true;

            // Company items and items whose parent is a category are not removed from a repository
            // here, and success stays true for them.
            if (!(item is ICompanyItem) && !(item.Parent is CategoryBase))
            {
                success = DeleteItemFromRepositoryInternal(item, out changeTrackingEnabled);              
            }

            // Any deleted item other than an ACL also takes down the ACL bound to it, as found by
            // FindAclForLevel.
            if (success && !(item is AccessControlList))
            {
                _aclRepository.DeleteItem(FindAclForLevel(item));
            }

            // The deletion is skipped only when the item's repository has tracking off while the
            // set has it on, which is the state SetExternalUsersAndGroups leaves users and groups
            // in. AddToDeletedItems also skips items still flagged IsNew.
            if (success && changeTrackingEnabled)
            {
                ExternallyReferencedLevel extLevel = item;

                if (extLevel != null)
                {
                    AddToDeletedItems(extLevel);
                }
            }

            return success;
        }

        /// <summary>
        /// Removes the item from its repository only: no cascade, no ACL removal, and nothing is
        /// queued. Items with no repository report success.
        /// </summary>
        public bool DeleteItemFromRepository<T>(T item)
            where T : ExternallyReferencedLevel
        {
            bool changeTrackingEnabled;

            return DeleteItemFromRepositoryInternal(item, out changeTrackingEnabled);
        }
        
        /// <summary>
        /// Turns tracking off everywhere. It returns the ids of repositories whose tracking was
        /// already off, but only when the set itself was on. Passing that set to
        /// EnableChangeTracking keeps those repositories off afterwards.
        /// </summary>
        public ISet<Guid> DisableChangeTracking()
        {
            return ToggleChangeTracking(false, new HashSet<Guid>());
        }

        /// <summary>
        /// With an empty exclusion set, every repository is switched back on, including users and
        /// groups loaded through SetExternalUsersAndGroups.
        /// </summary>
        public void EnableChangeTracking()
        {
            EnableChangeTracking(new HashSet<Guid>());
        }

        public void EnableChangeTracking(ISet<Guid> disabledRepositoryIds)
        {
            ToggleChangeTracking(true, disabledRepositoryIds);
        }

        public AccessControlList FindAcl(Guid id)
        {
            return _aclRepository.Find(id);
        }

        public AccessControlList FindAclForLevel(ExternallyReferencedLevel level)
        {
            return _aclRepository.FindAclForLevel(level);
        }

        /// <summary>
        /// Checks root-level categories first and then nested ones; a nested hit of another type is
        /// discarded by the cast.
        /// </summary>
        public SignAppCategory FindAppCategory(Guid id)
        {
            return _appCategoryRepository.Find(id) ?? _appCategoryRepository.FindDescendent(id) as SignAppCategory;
        }

        public Channel FindChannel(Guid id)
        {
            Channel channel = null;

            if (Company != null)
            {
                channel = Company.DescendantChannels.FirstOrDefault(s => s.UniqueId == id);
            }

            return channel;
        }

        public Channel FindChannelByName(string name)
        {
            Channel channel = null;

            if (Company != null)
            {
                channel = Company.DescendantChannels.FirstOrDefault(s => s.Name == name);
            }

            return channel;
        }

        /// <summary>
        /// Only the single loaded company can match; any other id, or no company, gives null.
        /// </summary>
        public Company FindCompany(Guid id)
        {
            if ((Company == null) || (Company.UniqueId != id))
            {
                return null;
            }

            return Company;
        }

        public Content FindContent(Guid id)
        {
            return _contentRepository.Find(id);
        }
        
        /// <summary>
        /// Searches only the root-level entries of each repository, in a fixed order, and returns
        /// the first hit. Items nested in categories are not found here, unlike with FindTemplate
        /// or FindApp.
        /// </summary>
        public ExternallyReferencedLevel FindFromRepository(Guid id)
        {
            ExternallyReferencedLevel item = null;

            item = _contentRepository.Find(id);

            if (item == null)
            {
                item = _templateRepository.Find(id);
            }

            if (item == null)
            {
                item = _aclRepository.Find(id);
            }

            if (item == null)
            {
                item = _userRepository.Find(id);
            }

            if (item == null)
            {
                item = _groupRepository.Find(id);
            }

            if (item == null)
            {
                item = _appRepository.Find(id);
            }

            if (item == null)
            {
                item = _templateCategoryRepository.Find(id);
            }

            if (item == null)
            {
                item = _appCategoryRepository.Find(id);
            }

            return item;
        }

        public Group FindGroup(Guid id)
        {
            return _groupRepository.Find(id);
        }

        public Location FindLocation(Guid id)
        {
            Location location = null;

            if (Company != null)
            {
                location = Company.DescendantLocations.FirstOrDefault(s => s.UniqueId == id);
            }

            return location;
        }

        public Machine FindMachine(Guid id)
        {
            Machine machine = null;

            if (Company != null)
            {
                machine = Company.DescendantMachines.FirstOrDefault(s => s.UniqueId == id);
            }

            return machine;
        }

        public Machine FindMachineByName(string name)
        {
            Machine machine = null;

            if (Company != null)
            {
                machine = Company.DescendantMachines.FirstOrDefault(s => s.Name == name);
            }

            return machine;
        }

        public Playlist FindPlaylist(Guid id)
        {
            Playlist playlist = null;

            if (Company != null)
            {
                playlist = Company.DescendantPlaylists.FirstOrDefault(s => s.UniqueId == id);
            }

            return playlist;
        }

        public ResourceDataSource FindResourceSet(Guid id)
        {
            ResourceDataSource resource = null;

            if (Company != null)
            {
                resource = Company.DescendantResourceSet.FirstOrDefault(s => s.UniqueId == id);
            }

            return resource;
        }
        
        /// <summary>
        /// Regions sit under templates, so the root templates and then the template-category trees
        /// are searched. A hit that is not a region becomes null through the cast, and the search
        /// moves on.
        /// </summary>
        public FormatTemplateRegion FindRegion(Guid id)
        {
            FormatTemplateRegion region = _templateRepository.FindDescendent(id) as FormatTemplateRegion;

            if (region == null)
            {
                region = _templateCategoryRepository.FindDescendent(id) as FormatTemplateRegion;
            }

            return region;
        }

        public ScheduledContent FindScheduledItem(Guid id)
        {
            ScheduledContent item = null;

            if (Company != null)
            {
                item = Company.FindScheduledItem(id);
            }

            return item;
        }

        /// <summary>
        /// Gathers the company's descendant playlists plus the playlist of every machine and
        /// channel. It then walks each playlist's scheduled tree and collects every entry whose
        /// ContentUniqueId equals the content's id. A content scheduled twice yields two entries.
        /// </summary>
        public ICollection<ScheduledContent> FindScheduledOccurrences(Content item)
        {
            var results = new List<ScheduledContent>();

            if (Company != null)
            {
                var queue = new List<Playlist>();

                queue.AddRange(Company.DescendantPlaylists);

                foreach (var mc in Company.DescendantMachines)
                {
                    queue.Add(mc.Playlist);
                }

                foreach (var chan in Company.DescendantChannels)
                {
                    queue.Add(chan.Playlist);
                }

                foreach (var playlist in queue)
                {                    
                    FindAllScheduledContent(playlist, item, results);
                }
            }

            return results;
        }

        /// <summary>
        /// Looks only at machine playlists, skipping machines without one, and stops at the first
        /// subscription with a matching id.
        /// </summary>
        public Subscription FindSubscription(Guid id)
        {
            Subscription subscription = null;

            if (Company != null)
            {
                foreach (var mc in Company.DescendantMachines)
                {
                    if (mc.Playlist != null)
                    {
                        subscription = mc.Playlist.Subscriptions.FirstOrDefault(s => s.UniqueId == id);

                        if (subscription != null)
                        {
                            break;
                        }
                    }
                }
            }

            return subscription;
        }
        
        /// <summary>
        /// Reads each machine's Subscriptions rather than its playlist, and keeps those whose
        /// ChannelUniqueId equals the channel's id.
        /// </summary>
        public ICollection<Subscription> FindSubscriptions(Channel channel)
        {
            var channelSubscriptions = new List<Subscription>();

            if (Company != null)
            {
                foreach (var mc in Company.DescendantMachines)
                {
                    channelSubscriptions.AddRange(mc.Subscriptions.Where(sub => sub.ChannelUniqueId == channel.UniqueId));
                }
            }
            
            return channelSubscriptions;
        }

        /// <summary>
        /// A root template is tried first; otherwise the template-category trees are searched for a
        /// nested template.
        /// </summary>
        public FormatTemplate FindTemplate(Guid id)
        {
            FormatTemplate template = _templateRepository.Find(id);

            if (template == null)
            {
                template = _templateCategoryRepository.FindDescendent(id) as FormatTemplate;
            }

            return template;
        }

        /// <summary>
        /// Root categories first, then categories nested inside other categories.
        /// </summary>
        public FormatTemplateCategory FindTemplateCategory(Guid id)
        {
            FormatTemplateCategory category = _templateCategoryRepository.Find(id);

            if (category == null)
            {
                category = _templateCategoryRepository.FindDescendent(id) as FormatTemplateCategory;
            }

            return category;
        }

        public SignApp FindApp(Guid id)
        {
            SignApp app = _appRepository.Find(id);

            if (app == null)
            {
                app = _appCategoryRepository.FindDescendent(id) as SignApp;
            }

            return app;
        }
        
        public User FindUser(Guid id)
        {
            return _userRepository.Find(id);
        }

        /// <summary>
        /// Builds the summary in a fixed order. First comes one "Deleted." entry for each queued
        /// item that is a BaseLevel. Next come each repository's pending changes in GetRepositories
        /// order. Last come the company's and the settings' changes, when those are dirty.
        /// </summary>
        public virtual IList<AuditEntry> GetAuditEntries()
        {
            var summary = new List<AuditEntry>();

            foreach (var item in DeletedItems)
            {
                if (item is BaseLevel level)
                {
                    summary.Add(new AuditEntry(User, level, "Deleted."));
                }
            }

            SummarizeChanges(summary);

            var user = User;

            if (Company != null)
            {
                if (Company.IsDirty)
                {
                    summary.AddRange(Company.PendingChanges(user));                
                }
            }

            if (Settings != null)
            {
                if (Settings.IsDirty)
                {
                    summary.AddRange(Settings.PendingChanges(user));
                }
            }

            return summary;
        }

        public bool HasScheduledContentReferences(Guid uniqueId)
        {
            return _scheduledContentReferences.HasScheduledContentReferences(uniqueId);
        }

        /// <summary>
        /// The Load methods hand collections straight to the repositories' LoadItems. Unlike
        /// AddItem, they do not flag items new, revive queued deletions or copy the tracking state
        /// onto items.
        /// </summary>
        public void LoadAcls(IEnumerable<AccessControlList> acls)
        {
            _aclRepository.LoadItems(acls);
        }
                
        public void LoadAppCategories(IEnumerable<SignAppCategory> categories)
        {
            _appCategoryRepository.LoadItems(categories);
        }

        public void LoadContents(IEnumerable<Content> contents)
        {
            _contentRepository.LoadItems(contents);
        }

        public void LoadGroups(IEnumerable<Group> groups)
        {
            _groupRepository.LoadItems(groups);
        }

        /// <summary>
        /// Replaces or merges the reference map in the shared ScheduledContentReferences object, as
        /// that object decides; HasScheduledContentReferences reads from it.
        /// </summary>
        public void LoadScheduledContentReferences(IDictionary<Guid, ISet<Guid>> references)
        {
            _scheduledContentReferences.LoadScheduledContentReferences(references);
        }
        
        public void LoadTemplates(IEnumerable<FormatTemplate> templates)
        {
            _templateRepository.LoadItems(templates);
        }

        public void LoadTemplateCategories(IEnumerable<FormatTemplateCategory> categories)
        {
            _templateCategoryRepository.LoadItems(categories);
        }
        
        public void LoadApps(IEnumerable<SignApp> apps)
        {
            _appRepository.LoadItems(apps);
        }

        public void LoadUsers(IEnumerable<User> users)
        {
            _userRepository.LoadItems(users);
        }

        /// <summary>
        /// Categories, templates and apps may sit inside category trees, so they take the
        /// parent-aware paths below. Other items are replaced in their repository, and items
        /// without one return false.
        /// </summary>
        public bool ReplaceItem(ExternallyReferencedLevel item)
        {
            bool replaced = false;

            if (item is SignAppCategory category)
            {
                replaced = ReplaceCategory(category, FindAppCategory, _appCategoryRepository);
            }
            else if (item is FormatTemplateCategory category1)
            {
                replaced = ReplaceCategory(category1, FindTemplateCategory, _templateCategoryRepository);
            }
            else if (item is FormatTemplate template)
            {
                replaced = ReplaceTemplate(template);
            }
            else if (item is SignApp app)
            {
                replaced = ReplaceApp(app);
            }
            else
            {
                Repository repository = GetRepositoryForItem(item);

                if (repository != null)
                {
                    replaced = repository.ReplaceItem(item);
                }
            }

            return replaced;
        }

        /// <summary>
        /// An ACL with no entries counts as none. With no stored ACL, giving none succeeds as a
        /// no-op and giving one adds it. With a stored ACL, giving none deletes it, and giving one
        /// updates the stored ACL under its existing id.
        /// </summary>
        public bool SetAclForEntity(ExternallyReferencedLevel level, AccessControlList acl)
        {
            bool success = false;

            AccessControlList nonEmptyAcl = acl != null && acl.Entries.Any() ? acl : null;

            var currentAcl = FindAclForLevel(level);

            if (currentAcl == null)
            {
                success = (nonEmptyAcl == null) || AddAcl(nonEmptyAcl);
            }
            else
            {
                if (nonEmptyAcl == null)
                {
                    success = DeleteItem(currentAcl);
                }
                else
                {
                    // Reusing the stored id makes UpdateItem target the existing ACL instead of
                    // adding a second one for the same level.
                    nonEmptyAcl.UniqueId = currentAcl.UniqueId;

                    success = UpdateAcl(nonEmptyAcl);
                }
            }

            return success;
        }

        /// <summary>
        /// Switches tracking off for users and groups before loading them. While the set's own
        /// tracking is on, DeleteItem then does not queue deletions from these two repositories,
        /// and DisableChangeTracking reports them as already off.
        /// </summary>
        public void SetExternalUsersAndGroups(IEnumerable<User> users, IEnumerable<Group> groups)
        {
            _userRepository.ToggleChangeTracking(false);
            _groupRepository.ToggleChangeTracking(false);

            LoadUsers(users);
            LoadGroups(groups);
        }

        /// <summary>
        /// For each content id referenced by the company's scheduled items, an app is looked up
        /// first and content second; for an app, its Configuration is the workflow item. Items
        /// still in New status are approved. appsUpdated turns true whenever any app is found and
        /// contentsUpdated whenever any content is found, even if nothing was in New.
        /// </summary>
        public void SetNewScheduledAppsAndContentToApproved(out bool contentsUpdated, out bool appsUpdated)
        {
            contentsUpdated = false;
            appsUpdated = false;

            if (Company != null)
            {
                foreach (Guid id in Company.ContentIdsForAllScheduledContent())
                {
                    IWorkflowItem workflowItem = null;

                    SignApp app = FindApp(id);

                    if (app == null)
                    {
                        workflowItem = FindContent(id);
                        contentsUpdated = contentsUpdated || workflowItem != null;
                    }
                    else
                    {
                        workflowItem = app.Configuration;
                        appsUpdated = true;
                    }

                    if ((workflowItem != null) && (workflowItem.WorkflowStatus == ApprovalStatus.New))
                    {
                        WorkflowUtils.SetAsApprovedIndependentItem(workflowItem);
                    }
                }
            }
        }

        public bool UpdateAcl(AccessControlList item)
        {
            return UpdateItem(item, _aclRepository);
        }

        /// <summary>
        /// Like every UpdateItem call, this adds the item when the repository has nothing to
        /// update.
        /// </summary>
        public bool UpdateContent(Content item)
        {
            return UpdateItem(item, _contentRepository);
        }
        
        public bool UpdateGroup(Group item)
        {
            return UpdateItem(item, _groupRepository);
        }
        
        /// <summary>
        /// Resolves references for every top-level item and the company through this set, repairs
        /// their children's parent links and clears their dirty flags. Settings are only marked
        /// clean. The deleted-item queue is left alone, unlike in ClearDirty(true).
        /// </summary>
        public void UpdateReferencesAndClearDirty()
        {
            foreach (var user in Users)
            {
                UpdateTopLevelReferences(user, this, true);
            }

            foreach (var group in Groups)
            {
                UpdateTopLevelReferences(group, this, true);
            }

            foreach (var content in Contents)
            {
                UpdateTopLevelReferences(content, this, true);
            }

            foreach (var template in Templates)
            {
                UpdateTopLevelReferences(template, this, true);
            }

            foreach (var templateCategory in TemplateCategories)
            {
                UpdateTopLevelReferences(templateCategory, this, true);
            }

            foreach (var app in Apps)
            {
                UpdateTopLevelReferences(app, this, true);
            }

            foreach (var appCategory in AppCategories)
            {
                UpdateTopLevelReferences(appCategory, this, true);
            }

            if (Company != null)
            {
                UpdateTopLevelReferences(Company, this, true);
            }

            foreach (var acl in AccessControlLists)
            {
                UpdateTopLevelReferences(acl, this, true);
            }

            if (Settings != null)
            {
                Settings.IsDirty = false;
            }
        }

        /// <summary>
        /// The dirty flag is cleared after UpdateReferences and FixParentRefsOfKids have run, so
        /// anything those steps mark dirty is reset too. A null item does nothing.
        /// </summary>
        public static void UpdateTopLevelReferences<T>(T item, IEntityLookupHelper data, bool clearDirty)
            where T : ExternallyReferencedLevel
        {
            if (item != null)
            {
                item.UpdateReferences(data, clearDirty);

                ExternallyReferencedLevel.FixParentRefsOfKids(item);

                if (clearDirty)
                {
                    item.IsDirty = false;
                }
            }
        }

        public bool UpdateTemplate(FormatTemplate item)
        {
            // Runs before either branch, so nested templates also have every scheduled occurrence
            // synced with their current child contents.
            MergeScheduledItems(item);

            if (item.Parent != null)
            {
                // A category clone was used to create or update this item, but it wasn't applied
                // to the main repositories and database object. Do that now.
                
                return EnsureCloneUpdateApplied(item, FindTemplate);
            }

            // At root, UpdateItem falls back to adding the template if the repository has no entry
            // to update.
            return UpdateItem(item, _templateRepository);
        }

        public bool UpdateTemplateCategory(FormatTemplateCategory item)
        {
            if (item.Parent != null)
            {
                // A category clone was used to create or update this item, but it wasn't applied
                // to the main repositories and database object. Do that now.

                return EnsureCloneUpdateApplied(item, FindTemplateCategory);
            }

            // Same split as UpdateTemplate, without the schedule merge: nested categories go
            // through clone application, root ones through the repository.
            return UpdateItem(item, _templateCategoryRepository);
        }

        public bool UpdateApp(SignApp app)
        {
            if (app.Parent != null)
            {
                // A category clone was used to create or update this item, but it wasn't applied
                // to the main repositories and database object. Do that now.

                return EnsureCloneUpdateApplied(app, FindApp);
            }

            // Root-level apps are updated in the app repository, or added there when they are
            // missing.
            return UpdateItem(app, _appRepository);
        }

        public bool UpdateAppCategory(SignAppCategory item)
        {
            if (item.Parent != null)
            {
                // A category clone was used to create or update this item, but it wasn't applied
                // to the main repositories and database object. Do that now.

                return EnsureCloneUpdateApplied(item, FindAppCategory);
            }

            return UpdateItem(item, _appCategoryRepository);
        }
        
        public bool UpdateUser(User item)
        {
            return UpdateItem(item, _userRepository);
        }

        #endregion

        #region Private Properties and Methods

        /// <summary>
        /// Ignores items the repository already holds. If an equal item is waiting in the deleted
        /// queue, that queued instance is revived instead: it takes the new values, keeps its
        /// stored row versions and is the one added. Otherwise the item is flagged IsNew. An added
        /// item copies the set's current tracking state.
        /// </summary>
        private bool AddItem<T>(T item, Repository<T> repository)
            where T : ExternallyReferencedLevel
        {
            bool added = false;

            if (!repository.Contains(item))
            {
                var newItem = item;

                // IndexOf matches by Equals, so a different instance equal to the deleted one is
                // found.
                int deletedItemsIndex = _deletedItems.IndexOf(item);

                if (deletedItemsIndex >= 0)
                {
                    var deletedItem = _deletedItems[deletedItemsIndex];
                    _deletedItems.RemoveAt(deletedItemsIndex);

                    // Assign copies the new values onto the deleted instance. The version data
                    // must be read before this Assign, because the instance's own stored row
                    // versions are what gets kept.
                    var versionInfo = deletedItem.GetDatabaseVersionData();

                    deletedItem.Assign(item);

                    // IsNew is raised only around SetRowVersion and then lowered, so the revived
                    // instance ends up not new, and a later delete queues it again.
                    deletedItem.IsNew = true;
                    deletedItem.SetRowVersion(versionInfo);
                    deletedItem.IsNew = false;

                    newItem = (T)deletedItem;
                }
                else
                {
                    newItem.IsNew = true;
                }

                added = repository.AddItem(newItem);

                if (added)
                {
                    newItem.ChangeTrackingEnabled = ChangeTrackingEnabled;
                }
            }

            return added;
        }

        /// <summary>
        /// Returns whether the item was queued.
        /// </summary>
        private bool AddToDeletedItems(ExternallyReferencedLevel item)
        {
            bool queued = false;

            // Nothing in the db is deleted, it isn't in the objects returned from the db.
            if (!item.IsNew)
            {
                queued = true;
                _deletedItems.Add(item);
            }

            return queued;
        }
        
        /// <summary>
        /// Copies the level, stamps the creation time, detaches it from any parent and copies its
        /// ACL. It then rebuilds the Contents map: Alternate, Event List and Fallback entries keep
        /// pointing at the original content, other entries point at a copy made by copyFunction,
        /// and entries whose content cannot be found are dropped.
        /// </summary>
        private Content CopyContentInternal(Content orig, Func<Content, Content> copyFunction)
        {
            var copy = BaseLevel.CopyLevel(orig);

            copy.CreationTime = DateTime.Now;
            copy.Parent = null;

            CopyPermssions(orig, copy);

            if (copy.Contents.Count > 0)
            {
                IDictionary<string, Guid> copyContentMap =
                    new Dictionary<string, Guid>(copy.Contents.Count);

                foreach (var kv in orig.Contents)
                {
                    var key = kv.Key;
                    Content content = FindContent(kv.Value);

                    if (content != null)
                    {
                        if ((key == "Alternate") || (key == "Event List") || (key == "Fallback"))
                        {
                            copyContentMap[key] = kv.Value;
                        }
                        else
                        {
                            Content contentCopy = copyFunction(content);

                            // The copy function may have renamed the child, since CopyContent
                            // gives it a unique name, so the child's original name is restored.
                            contentCopy.Name = content.Name;

                            // A key equal to the child's own id is rewritten to the copy's id, and
                            // for a ContentCategory the child copy is also attached through
                            // AddContent. Any other key, such as "Body", stays as it is while its
                            // value becomes the copy's id.
                            if (key == content.UniqueId.ToString())
                            {
                                key = contentCopy.UniqueId.ToString();

                                if (copy is ContentCategory category)
                                {
                                    category.AddContent(contentCopy);
                                }                                
                            }

                            copyContentMap[key] = contentCopy.UniqueId;
                        }
                    }
                }

                copy.Contents = copyContentMap;
            }

            return copy;
        }
        
        /// <summary>
        /// Copies the original's ACL, binds it to the copy's id and stores it through
        /// SetAclForEntity. An original without an ACL leaves the copy without one, and an ACL with
        /// no entries stores nothing.
        /// </summary>
        private void CopyPermssions(ExternallyReferencedLevel orig, ExternallyReferencedLevel copy)
        {
            AccessControlList currentAcl = FindAclForLevel(orig);

            if (currentAcl != null)
            {
                AccessControlList newAcl = BaseLevel.CopyLevel(currentAcl);

                newAcl.LevelId = copy.UniqueId;

                SetAclForEntity(copy, newAcl);
            }
        }

        /// <summary>
        /// Walks the original and copy trees in parallel, pairing children by position. The index
        /// advances only when the original's child is a referenced level, and each pair is
        /// processed depth-first.
        /// </summary>
        private void CopyPermssionsRecursive(ExternallyReferencedLevel orig, ExternallyReferencedLevel copy)
        {
            int index = 0;

            foreach (ILevel child in orig.Nodes)
            {
                ExternallyReferencedLevel refChild = child as ExternallyReferencedLevel;

                if (refChild != null)
                {
                    ExternallyReferencedLevel refChildCopy = copy.Nodes.ElementAtOrDefault(index++) as ExternallyReferencedLevel;

                    if (refChildCopy != null)
                    {
                        CopyPermssions(refChild, refChildCopy);
                        CopyPermssionsRecursive(refChild, refChildCopy);
                    }
                }
            }
        }

        /// <summary>
        /// Sets changeTrackingEnabled to false only when the item's repository has tracking off
        /// while the set has it on; callers then leave the deletion out of the queue. Items with no
        /// repository count as deleted.
        /// </summary>
        private bool DeleteItemFromRepositoryInternal<T>(T item, out bool changeTrackingEnabled)
            where T : ExternallyReferencedLevel
        {
            var success = true;

            changeTrackingEnabled = true;

            Repository repository = GetRepositoryForItem(item);

            if (repository != null)
            {
                success = repository.DeleteItem(item);

                if (!repository.ChangeTrackingEnabled && ChangeTrackingEnabled)
                {
                    changeTrackingEnabled = false;
                }
            }
            
            return success;
        }

        /// <summary>
        /// Rebuilds each ACL's entry list without the entries whose SubjectId is the subject's id.
        /// ACLs that end up empty stay in the repository, and ACLs with null or no entries are left
        /// untouched.
        /// </summary>
        private void DeleteSubjectAcls(Subject subject)
        {
            if (subject != null)
            {
                foreach (var acl in AccessControlLists)
                {
                    var entries = acl.Entries;

                    if ((entries != null) && entries.Any())
                    {
                        IList<AccessControlEntry> remainingEntries = new List<AccessControlEntry>();

                        foreach (var entry in entries)
                        {
                            if (subject.UniqueId != entry.SubjectId)
                            {
                                remainingEntries.Add(entry);
                            }
                        }

                        acl.Entries = remainingEntries;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the stored instance by id through findFunction and copies the clone's values onto
        /// it when the two are different objects. It returns false only when nothing is stored
        /// under that id.
        /// </summary>
        private bool EnsureCloneUpdateApplied<T>(T item, Func<Guid, T> findFunction)
            where T : ExternallyReferencedLevel
        {
            var repo = findFunction(item.UniqueId);

            if ((repo != null) && (repo != item))
            {
                repo.Assign(item);
            }

            return repo != null;
        }

        /// <summary>
        /// The visitor always sets keepGoing to true, so every scheduled item in the playlist's
        /// tree is visited.
        /// </summary>
        private void FindAllScheduledContent(Playlist playlist, Content c, List<ScheduledContent> results)
        {
            playlist.IterateScheduledContent((ScheduledContent scheduledContent, out bool keepGoing) =>
                                             {
                                                 if (scheduledContent.ContentUniqueId == c.UniqueId)
                                                 {
                                                     results.Add(scheduledContent);
                                                 }

                                                 keepGoing = true;
                                             });
        }

        /// <summary>
        /// Specific types are tested before broader ones. FormatTemplateRegion comes before
        /// FormatTemplate, and FormatTemplate before Content, so regions get no repository and
        /// templates never land in the content repository. Unmatched types return null.
        /// </summary>
        private Repository GetRepositoryForItem(ILevel item)
        {
            Repository repository = null;

            if (item is AccessControlList)
            {
                repository = _aclRepository;
            }
            else if (item is Group)
            {
                repository = _groupRepository;
            }
            else if (item is User)
            {
                repository = _userRepository;
            }
            else if (item is SignApp)
            {
                repository = _appRepository;
            }
            else if (item is FormatTemplateRegion)
            {
                repository = null;
            }
            else if (item is FormatTemplate)
            {
                repository = _templateRepository;
            }
            else if (item is Content)
            {
                repository = _contentRepository;
            }
            else if (item is FormatTemplateCategory)
            {
                repository = _templateCategoryRepository;
            }
            else if (item is SignAppCategory)
            {
                repository = _appCategoryRepository;
            }

            return repository;
        }

        /// <summary>
        /// Fixed order shared by ClearDirty, ToggleChangeTracking and SummarizeChanges, so audit
        /// entries follow this sequence too.
        /// </summary>
        private IEnumerable<Repository> GetRepositories()
        {
            yield return _aclRepository;
            yield return _contentRepository;
            yield return _groupRepository;
            yield return _templateRepository;
            yield return _templateCategoryRepository;
            yield return _appRepository;
            yield return _appCategoryRepository;
            yield return _userRepository;
        }

        /// <summary>
        /// For each scheduled occurrence of the container, removes scheduled children whose content
        /// is no longer a child node and queues them as deleted. It then appends any child node
        /// that is not yet scheduled. Example: children {A, B} with scheduled entries for {A, C}
        /// drops C and schedules B at the end. For a ContentCategory it then recurses into every
        /// child, once per occurrence.
        /// </summary>
        private void MergeScheduledItems(Content container)
        {
            bool isTopLevel = true;
            
            foreach (var scheduled in FindScheduledOccurrences(container)) 
            {
                Dictionary<Guid, bool> foundLookup = new Dictionary<Guid, bool>();
                Dictionary<Guid, Content> childContentLookup = new Dictionary<Guid, Content>();

                // Every node of the container must be a Content, because this foreach casts each
                // one.
                foreach (Content innerContent in container.Nodes)
                {
                    foundLookup[innerContent.UniqueId] = false;
                    childContentLookup[innerContent.UniqueId] = innerContent;
                }

                var scheduledToRemove = new List<ScheduledContent>();

                foreach (var scheduledContent in scheduled.ScheduledContents)
                {
                    Guid refId = scheduledContent.ContentUniqueId;

                    if (foundLookup.ContainsKey(refId))
                    {
                        foundLookup[refId] = true;
                    }
                    else
                    {
                        scheduledToRemove.Add(scheduledContent);
                    }
                }
                
                foreach (var sc in scheduledToRemove)
                {
                    scheduled.DeleteContent(sc);

                    AddToDeletedItems(sc);

                    // isTopLevel is true only while the first occurrence of this call is
                    // processed, so only then is a removed region entry's content queued as well.
                    if (isTopLevel && (sc is ScheduledFormatTemplateRegion) && (sc.Content != null))
                    {
                        AddToDeletedItems(sc.Content);
                    }
                }

                foreach (Content innerContent in container.Nodes)
                {
                    if (!foundLookup[innerContent.UniqueId])
                    {
                        scheduled.Schedule(this, 
                                           scheduled.ScheduledContents.Count(), 
                                           childContentLookup[innerContent.UniqueId]);
                    }
                }

                isTopLevel = false;

                if (container is ContentCategory)
                {
                    foreach (Content child in container.Nodes)
                    {
                        MergeScheduledItems(child);
                    }
                }
            }
        }
        
        /// <summary>
        /// Handles three cases: category to category, category to root, and root to category. On a
        /// move to root, the item is added to the repository, its parent is cleared and it is
        /// marked changed. On a move into a category, it is removed from the repository. When the
        /// destination refuses the item, the instance already held under that id is returned. A
        /// root-to-root call changes nothing and returns the item.
        /// </summary>
        private T MoveCategoryItem<T>(T categoryItem, CategoryBase targetCategory, Repository<T> repository)
            where T : ExternallyReferencedLevel
        {
            T newItem = categoryItem;

            CategoryBase originalCategory = categoryItem.Parent as CategoryBase;

            if ((originalCategory != null) && (targetCategory != null))
            {
                originalCategory.DeleteItemForMove(categoryItem);

                if (!targetCategory.AddItemForMove(categoryItem))
                {
                    newItem = targetCategory.FindItem(categoryItem.UniqueId) as T;
                }
            }
            else if (originalCategory != null)
            {
                originalCategory.DeleteItemForMove(categoryItem);

                // The item is detached from its category even if the repository refuses it; in
                // that case the instance the repository holds under that id is returned.
                if (repository.AddItem(categoryItem))
                {
                    categoryItem.Parent = null;
                    categoryItem.MarkChangedForMoveToRootLevel();
                }
                else
                {
                    newItem = repository.Find(categoryItem.UniqueId);
                }
            }
            else if (targetCategory != null)
            {
                repository.DeleteItem(categoryItem);

                if (!targetCategory.AddItemForMove(categoryItem))
                {
                    newItem = targetCategory.FindItem(categoryItem.UniqueId) as T;
                }
            }

            return newItem;
        }

        /// <summary>
        /// Same three cases as MoveCategoryItem, but it uses the category-specific add and delete
        /// calls and searches nested categories when the target refuses the category.
        /// </summary>
        private T MoveCategory<T>(T category, CategoryBase targetCategory, Repository<T> repository)
            where T : CategoryBase
        {
            T newItem = category;

            CategoryBase originalCategory = category.Parent as CategoryBase;

            if ((originalCategory != null) && (targetCategory != null))
            {
                originalCategory.DeleteCategoryForMove(category);

                if (!targetCategory.AddCategoryForMove(category))
                {
                    newItem = targetCategory.FindDescendantCategory(category.UniqueId) as T;
                }
            }
            else if (originalCategory != null)
            {
                originalCategory.DeleteCategoryForMove(category);

                if (repository.AddItem(category))
                {
                    category.Parent = null;
                    category.MarkChangedForMoveToRootLevel();
                }
                else
                {
                    newItem = repository.Find(category.UniqueId);
                }
            }
            else if (targetCategory != null)
            {
                repository.DeleteItem(category);

                if (!targetCategory.AddCategoryForMove(category))
                {
                    newItem = targetCategory.FindDescendantCategory(category.UniqueId) as T;
                }
            }

            return newItem;
        }

        /// <summary>
        /// If the stored app's parent id differs from the incoming ParentId, with Guid.Empty
        /// meaning root, the stored app is first moved. It goes to that category, or to root when
        /// no category has that id. The new item then replaces the stored one inside its parent, or
        /// in the repository when it is at root or was not found.
        /// </summary>
        private bool ReplaceApp(SignApp item)
        {
            var replaced = false;

            var existingApp = FindApp(item.UniqueId);

            if (existingApp != null)
            {
                var existingParentId = existingApp.Parent?.UniqueId ?? Guid.Empty;

                if (existingParentId != item.ParentId)
                {
                    var existingParent = FindAppCategory(item.ParentId);

                    existingApp = MoveCategoryItem(existingApp, existingParent, _appRepository);
                }
            }

            if (existingApp?.Parent != null)
            {
                existingApp.Parent.ReplaceChildLevel(item);

                replaced = true;
            }
            else
            {
                replaced = _appRepository.ReplaceItem(item);
            }

            return replaced;
        }
                
        /// <summary>
        /// Same steps as ReplaceApp, using template lookups and the template repository.
        /// </summary>
        private bool ReplaceTemplate(FormatTemplate item)
        {
            var replaced = false;

            var existingTemplate = FindTemplate(item.UniqueId);

            if (existingTemplate != null)
            {
                var existingParentId = existingTemplate.Parent?.UniqueId ?? Guid.Empty;

                if (existingParentId != item.ParentId)
                {
                    var existingParent = FindTemplateCategory(item.ParentId);

                    existingTemplate = MoveCategoryItem(existingTemplate, existingParent, _templateRepository);
                }
            }

            if (existingTemplate?.Parent != null)
            {
                existingTemplate.Parent.ReplaceChildLevel(item);

                replaced = true;
            }
            else
            {
                replaced = _templateRepository.ReplaceItem(item);
            }

            return replaced;
        }

        /// <summary>
        /// Same steps as ReplaceApp, with the lookup and repository passed in so both category
        /// kinds share it.
        /// </summary>
        private bool ReplaceCategory<T>(T item, Func<Guid, T> findCategoryFunction, Repository<T> repository)
            where T : CategoryBase
        {
            var replaced = false;

            var existingCategory = findCategoryFunction(item.UniqueId);

            if (existingCategory != null)
            {
                var existingParentId = existingCategory.Parent?.UniqueId ?? Guid.Empty;

                if (existingParentId != item.ParentId)
                {
                    var existingParent = findCategoryFunction(item.ParentId);

                    existingCategory = MoveCategory(existingCategory, existingParent, repository);
                }
            }

            if (existingCategory?.Parent != null)
            {
                existingCategory.Parent.ReplaceChildLevel(item);

                replaced = true;
            }
            else
            {
                replaced = repository.ReplaceItem(item);
            }

            return replaced;
        }

        /// <summary>
        /// Each repository appends its own entries to the shared list, stamped with the current
        /// user.
        /// </summary>
        private void SummarizeChanges(List<AuditEntry> summary)
        {
            var user = User;

            foreach (var repository in GetRepositories())
            {
                repository.SummarizeChanges(user, summary);
            }                      
        }
                
        /// <summary>
        /// Example: with the set on and the user repository off, disabling returns that
        /// repository's id, and enabling with that set turns on every repository but that one. The
        /// exclusion set is honoured only when the set was off before the call; enabling an
        /// already-enabled set turns every repository on.
        /// </summary>
        private ISet<Guid> ToggleChangeTracking(bool enable, ISet<Guid> disabledRepositoryIds)
        {
            var disabledRepositories = new HashSet<Guid>();

            var wasDisabled = !enable && ChangeTrackingEnabled;
            var wasEnabled = enable && !ChangeTrackingEnabled;

            ChangeTrackingEnabled = enable;

            foreach (var repository in GetRepositories())
            {
                if (wasDisabled && !repository.ChangeTrackingEnabled)
                {
                    disabledRepositories.Add(repository.UniqueId);
                }

                if (!wasEnabled || !disabledRepositoryIds.Contains(repository.UniqueId))
                {
                    repository.ToggleChangeTracking(enable);
                }
            }

            if (Company != null)
            {
                Company.ChangeTrackingEnabled = enable;
            }

            if (Settings != null)
            {
                Settings.ChangeTrackingEnabled = enable;
            }

            return disabledRepositories;
        }

        /// <summary>
        /// When the repository has nothing to update, the item is added instead with IsNew cleared,
        /// and the call reports success whatever that add returns. Only a null item returns false.
        /// </summary>
        private bool UpdateItem<T>(T item, Repository<T> repository)
            where T : ExternallyReferencedLevel
        {
            bool updated = false;

            if (item != null)
            {
                updated = repository.UpdateItem(item);

                if (!updated)
                {
                    item.IsNew = false;
                    repository.AddItem(item);

                    updated = true;
                }
            }

            return updated;
        }

        private readonly AccessControlListRepository _aclRepository = new AccessControlListRepository();
        private readonly Repository<Content> _contentRepository = new Repository<Content>();
        /// <summary>
        /// Starts from the same default, carrying the global id, that the Settings setter installs
        /// for null.
        /// </summary>
        private DatabaseSettings _databaseSettings = new DatabaseSettings() { UniqueId = DatabaseSettings.GlobalUniqueId };
        /// <summary>
        /// Ordered queue of stored items removed since the last clear. AddItem searches it so a
        /// re-added item is revived instead of being inserted as new.
        /// </summary>
        private readonly List<ExternallyReferencedLevel> _deletedItems = new List<ExternallyReferencedLevel>();
        private readonly Repository<Group> _groupRepository = new Repository<Group>();
        /// <summary>
        /// Shared with the ContentReferences property and the serializable dictionary, and emptied
        /// by Close.
        /// </summary>
        private readonly ScheduledContentReferences _scheduledContentReferences = new ScheduledContentReferences();
        private readonly Repository<FormatTemplate> _templateRepository = new Repository<FormatTemplate>();
        private readonly Repository<FormatTemplateCategory> _templateCategoryRepository = new Repository<FormatTemplateCategory>();
        private readonly Repository<SignAppCategory> _appCategoryRepository = new Repository<SignAppCategory>();
        private readonly Repository<SignApp> _appRepository = new Repository<SignApp>();
        private readonly Repository<User> _userRepository = new Repository<User>();
        /// <summary>
        /// Both audit lists collect events between saves; ClearCollectionsAfterSave empties them,
        /// and Close does not.
        /// </summary>
        private readonly List<WorkflowAuditEvent> _workflowAuditEvents = new List<WorkflowAuditEvent>();
        private readonly List<CloudAppPublishAuditEvent> _appPublishAuditEvents = new List<CloudAppPublishAuditEvent>();
        #endregion
    }
}
