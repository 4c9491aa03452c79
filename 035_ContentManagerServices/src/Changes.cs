using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.DataModel;

namespace ContentManager.Services
{
   /// <summary>
   /// Represents a set of changes made to the database.
   /// </summary>
   public abstract class Changes
   {
      /// <summary>
      /// Changes are keyed by ItemId, so adding a second change for the same item replaces the
      /// first rather than duplicating it.
      /// </summary>
      public Changes()
      {
         ContentReferences = new ScheduledContentReferences();
      }

      public IEnumerable<ChangeItem> ChangeItems
      {
         get
         {
            return _changeItems.Values;
         }
      }

      public ScheduledContentReferences ContentReferences { get; set; }
      public StorageVersionInfo StorageVersion { get; set; }

      public virtual void AddChange(ChangeItem changeItem)
      {
         // The new item goes in before clean-up so the ancestor and descendant scans see it.
         // Clean-up may then remove this same entry if an ancestor is already listed.
         _changeItems[changeItem.ItemId] = changeItem;

         CleanUpAncestorsAndDescendants(changeItem);
      }

      public void AddChanges(IEnumerable<ChangeItem> changesToAdd)
      {
         foreach (ChangeItem item in changesToAdd)
         {
            AddChange(item);
         }
      }

      public void AddScheduledContentReference(Guid contentId, ISet<Guid> schedContentIds)
      {
         ContentReferences.AddScheduledContentReference(contentId, schedContentIds);
      }

      public virtual void ApplyChangesToWorkingData(WorkingDataSet data, IdentityMap identityMap)
      {
         ApplyChanges(data, identityMap);
      }

      public bool ContainsUniqueId(Guid id)
      {
         return _changeItems.ContainsKey(id);
      }

      [XmlArray("ChangeItems")]
      public ChangeItem[] SerializableChangeItems
      {
         get
         {
            // This makes a fresh array on each read, so editing the array does not change the set.
            return ChangeItems.ToArray();
         }
         set
         {
            _changeItems.Clear();
            if (value != null)
            {
               foreach (ChangeItem item in value)
               {
                  // Unlike AddChange, Add throws on a duplicate ItemId and skips ancestor and
                  // descendant clean-up.
                  _changeItems.Add(item.ItemId, item);
               }
            }
         }
      }

      public abstract void FixUpAfterDeserialization();
      public abstract void PrepareForSerialization();

      /// <summary>
      /// When we sync changes to the cloud, if we add a Channel or Location we need to
      /// make sure all playlists and groups are saved with them. The playlists and
      /// groups need this flag because they are not AssetReferenceLevels; therefore,
      /// they can't hold references from marquee regions. We keep the references in the
      /// channel and section instead.
      /// </summary>
      protected void EnsureSaveWithApps(ChangeItem changeItem)
      {
         // See if the change item contains a channel, location, playlist, group, or exhibit.
         ICompanyItem companyItem = changeItem.Item as ICompanyItem;
         if (companyItem != null)
         {
            // Check the company item for a channel, location, playlist, group, or exhibit
            EnsureSaveWithAppsImpl(changeItem.Item);
         }
      }

      private void EnsureSaveWithAppsImpl(ExternallyReferencedLevel level)
      {
         // A Channel sets flags on its Playlist, and a Location recurses into its child nodes.
         // Anything else is left unflagged.
         if (level is Playlist)
         {
            ((Playlist) level).SerializationFlags = SerializationFlags.SerializeElementApplications;
         }
         else if (level is Channel)
         {
            ((Channel)level).Playlist.SerializationFlags = SerializationFlags.SerializeElementApplications;
         }
         else if (level is Location)
         {
            // Check all children of the location for a playlist
            foreach (ILevel child in level.Nodes)
            {
               ExternallyReferencedLevel externallyReferencedLevel = child as ExternallyReferencedLevel;
               if (externallyReferencedLevel != null)
               {
                  EnsureSaveWithAppsImpl(externallyReferencedLevel);
               }
            }
         }
      }

      protected ChangeItem ChangeItemForItemId(Guid itemId)
      {
         ChangeItem item = null;
         _changeItems.TryGetValue(itemId, out item);
         return item;
      }

      protected void ApplyChanges(WorkingDataSet data, IdentityMap identityMap)
      {
         // Apply each change in the sync request to the working data in the repository.
         foreach (ChangeItem changeItem in ChangeItems)
         {
            // Type checks go by Item, so delete entries, which have a null Item, fall through to
            // the ItemType test.
            if (changeItem.Item is ICompanyItem)
            {
               MergeCompanyItemChange(changeItem.Item, data, identityMap);
            }
            else if (changeItem.Item is DatabaseSettings)
            {
               data.Settings = (DatabaseSettings)changeItem.Item;
            }
            else if (changeItem.Operation == ChangeOperation.Delete
                  && !typeof(ICompanyItem).IsAssignableFrom(changeItem.ItemType))
            {
               // If the item was deleted, the deletion would have been propagated when
               // the descendents were considered for removal from the change list.
               // The only descendent type that isn't deleted is an ICompanyItem, so
               // only worry about looking for the ancestor for a delete change type if
               // the change item doesn't refer to an ICompanyItem.
               ExternallyReferencedLevel itemInRepository = data.FindFromRepository(changeItem.ItemId);
               // A delete for an id that is missing from the repository is silently skipped.
               if (itemInRepository != null)
               {
                  data.DeleteItemFromRepository(itemInRepository);
               }
            }
            else
            {
               MergeRepositoryItemChange(changeItem, data);
            }
         }
      }

      protected virtual void HandleDeletedItem(ChangeItem itemToDelete, Guid ancestorId)
      {
      }

      /// <summary>
      /// Looks up and down the tree for items already in the change list that are made
      /// unnecessary by the change item being added, and removes them from the list.
      /// </summary>
      private void CleanUpAncestorsAndDescendants(ChangeItem changeItem)
      {
         // The base never prunes, so this block runs only when a derived class opts in by
         // overriding.
         if (IsCandidateForRemovalFromChangeList(changeItem))
         {
            ILevel changeItemLevel = changeItem.Item;
            var changeItemsToRemoveAndTheirAncestors = new List<Tuple<Guid, Guid>>();
            ISet<Guid> changeItemIds = new HashSet<Guid>(_changeItems.Keys);
            // This returns the nearest listed ancestor. Guid.Empty means none was found, so a root
            // item with an empty id cannot be told apart.
            Guid ancestorId = AncestorForChangeItem(changeItemLevel, changeItemIds);
            if (ancestorId != default(Guid))
            {
               // We are adding a child of an item that exists in the change list - remove
               // the parent.
               changeItemsToRemoveAndTheirAncestors.Add(new Tuple<Guid, Guid>(changeItemLevel.UniqueId, ancestorId));
            }
            else if (changeItemLevel.Nodes.Count > 0)
            {
               // We have an item with children that is already in the change list. We
               // remove it and its children because cloud sync doesn't handle deleting
               // a parent if this operation should also delete a child. The
               // file-wrapper based sync will just remove the parent and it and the
               // descendants will be handled correctly. Without removing each child
               // present in the change list, the file wrapper location would have all of
               // the descendants ready to delete but the parent would be gone.
               foreach (ChangeItem item in _changeItems.Values)
               {
                  if (item.Item != null)
                  {
                     // Determine if this item is an descendant of the change item
                     ILevel current = item.Item.Parent;
                     while (current != null)
                     {
                        if (current.UniqueId == changeItemLevel.UniqueId)
                        {
                           changeItemsToRemoveAndTheirAncestors.Add(new Tuple<Guid, Guid>(item.ItemId, changeItemLevel.UniqueId));
                           break;
                        }

                        current = current.Parent;
                     }
                  }
               }
            }

            // Entries whose operation is Delete are kept even when they are found redundant. For a
            // kept child-of-listed-ancestor, the new entry itself stays in the set.
            foreach (var itemAndAncestor in changeItemsToRemoveAndTheirAncestors)
            {
               // The list is built fully before any removal, so the dictionary is not modified
               // while it is being enumerated.
               ChangeItem descendantChangeItem = _changeItems[itemAndAncestor.Item1];
               if (descendantChangeItem.Operation != ChangeOperation.Delete)
               {
                  HandleDeletedItem(descendantChangeItem, itemAndAncestor.Item2);
                  _changeItems.Remove(itemAndAncestor.Item1);
               }
            }
         }
      }

      private Guid AncestorForChangeItem(ILevel level, ISet<Guid> itemIds)
      {
         List<Guid> ancestors = new List<Guid>();

         ILevel current = level.Parent;
         while (current != null)
         {
            ancestors.Add(current.UniqueId);
            current = current.Parent;
         }

         // Ancestors are ordered from the parent upward, so the first match is the closest one.
         return ancestors.FirstOrDefault(g => itemIds.Contains(g));
      }

      /// <summary>
      /// Derived classes should override and determine if this change item should be removed from the list of changes.
      /// </summary>
      /// <param name="changeItem"></param>
      protected virtual bool IsCandidateForRemovalFromChangeList(ChangeItem changeItem)
      {
         // Unless the derived class replaces this functionality, we assume that we should not remove it.
         return false;
      }

      private void MergeRepositoryItemChange(ChangeItem changeItem, WorkingDataSet workingData)
      {
         ExternallyReferencedLevel item = changeItem.Item;
         // A region is swapped through its found parent. An unknown or parentless region is
         // dropped without notice.
         if (item is FormatTemplateRegion)
         {
            FormatTemplateRegion currentRegion = workingData.FindRegion(item.UniqueId);
            if (currentRegion != null && currentRegion.Parent != null)
               currentRegion.Parent.ReplaceChildLevel(item);
         }
         else
         {
            workingData.ReplaceItem(item);
         }
      }

      private void MergeCompanyItemChange(ExternallyReferencedLevel item, WorkingDataSet workingData, IdentityMap identityMap)
      {
         // A new Company is adopted only when the working set has none yet.
         if (workingData.Company == null && item is Company && item.IsNew)
         {
            workingData.Company = (Company)item;
            return;
         }

         ILevel currentItem = FindCompanyItem(item.UniqueId, workingData, identityMap);

         // An item not found in the working data is not added, so a new non-company item is
         // ignored here.
         if (currentItem != null)
         {
            ILevel parent = currentItem.Parent;

            if (parent != null)
            {
               parent.ReplaceChildLevel(item);
            }
            else if (currentItem is Company)
            {
               workingData.Company = (Company)item;
            }
            else
            {
               Logging.Logger.InfoFormat(@"Found company item with no parent ""{0}"" (id={1}, type={2}", currentItem.Name, currentItem.UniqueId, currentItem.GetType().Name);
            }
         }
      }

      private ILevel FindCompanyItem(Guid id, WorkingDataSet data, IdentityMap identityMap)
      {
         ILevel currentItem = null;
         // The identity map is tried first. If it is null or misses the id, data.Company is
         // searched, and that call throws when data.Company is null.
         if (identityMap == null || !identityMap.TryGetValue(id, out currentItem))
            currentItem = data.Company.FindDescendentItem(id);
         return currentItem;
      }

      private Dictionary<Guid, ChangeItem> _changeItems = new Dictionary<Guid, ChangeItem>();
   }
}
