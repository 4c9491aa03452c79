using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZALVATRO.CmCpWebShared;
using ZalvaTro.Base;
using System.Linq;

namespace ContentManager.Services.SaveConflicts
{
	/// <summary>
	/// Compares the user's pending changes with the current stored items and records each clash in
	/// a SaveConflictData. One instance serves one save request, because _itemsInConflict builds up
	/// across every pass of LocateConflicts.
	/// </summary>
	public class SaveConflictLocator
	{
		/// <summary>
		/// Bookkeeping for each item already logged, keyed by UniqueId. Later checks use it to skip
		/// descendants, to look for scheduled children in conflict, and to downgrade conflicts to
		/// ignore-only.
		/// </summary>
		private class ItemInConflict
		{
			public ILevel ConflictItem;
			public bool ItemExistsInDatabase;
			public bool IgnoreOnlyConflict;
		}

		private SaveChangesRequest _userChanges;
		private ScheduledContentReferences _dbContentReferences;
		private Dictionary<Guid, ItemInConflict> _itemsInConflict = new Dictionary<Guid, ItemInConflict>();
		private IDictionary<Guid, ExternallyReferencedLevel> _dbItems = new Dictionary<Guid, ExternallyReferencedLevel>();
		private IDataAccess _dal;
		private ConnectionInfo _connectionInfo;

		public SaveConflictLocator(SaveChangesRequest userChanges, ScheduledContentReferences dbContentReferences,
			IDictionary<Guid, ExternallyReferencedLevel> dbItems, IDataAccess dal, ConnectionInfo ci)
		{
			if (userChanges == null) throw new ArgumentNullException("userChanges");
			if (dbContentReferences == null) throw new ArgumentNullException("dbContentReferences");
			if (dbItems == null) throw new ArgumentNullException("dbItems");
			if (dal == null) throw new ArgumentNullException("dal");
			if (ci == null) throw new ArgumentNullException("ci");

			_userChanges = userChanges;
			_dbContentReferences = dbContentReferences;
			_dbItems = dbItems;
			_dal = dal;
			_connectionInfo = ci;
		}

		/// <summary>
		/// Sorts every changed and moved item into a category and runs the matching checks. A
		/// deletion always goes to deletedItems, whatever its type.
		/// </summary>
		public SaveConflictData LocateConflicts()
		{
			SaveConflictData conflicts = new SaveConflictData();

			var companyItems = new List<ChangeItem>();         //top level company items: Developer, DeveloperType, Company, CompanyType
			var repositoryTreeItems = new List<ChangeItem>();  //other company items (Area, Location, Pop, Department, PopType, LocationType, ContentCategoryTypeRegion) and all categories
			var contentCategoryChanges = new List<ChangeItem>();//may need differently sorted from other repoitems
			var appItems = new List<ChangeItem>();
			var globalItems = new List<ChangeItem>(); //everything else (ContentTemplateType & Timing)
			var contentItems = new List<ChangeItem>();
			var templateItems = new List<ChangeItem>();
			var deletedItems = new List<ChangeItem>();

			// Moved items are added to the changed items. An item that is both edited and moved is
			// therefore visited twice, and LogConflict then overwrites its _itemsInConflict entry,
			// keyed by UniqueId.
			var allItems = new List<ChangeItem>(_userChanges.ChangeItems);
			allItems.AddRange(_userChanges.MovedItems);

			foreach (var changeItem in allItems)
			{
				if (changeItem.Operation == ChangeOperation.Delete)
					deletedItems.Add(changeItem);
				else if (changeItem.Item is ICompanyItem)
					companyItems.Add(changeItem);
				else if (changeItem.Item is CategoryBase)   //includes processes
					repositoryTreeItems.Add(changeItem);
				else if (changeItem.Item is FormatTemplateRegion)
                    repositoryTreeItems.Add(changeItem);
                else if (changeItem.Item is FormatTemplate)   //needs to be checked separate from Content/ContentCategory
					templateItems.Add(changeItem);
				else if (changeItem.Item is SignApp)   //needs to be checked separate from Content/ContentCategory
					appItems.Add(changeItem);
				else if (changeItem.Item is ContentCategory)   //taken from the sorted content category changes instead
					continue;
				else if (changeItem.Item is Content)
					contentItems.Add(changeItem);
				else
					globalItems.Add(changeItem);
			}

			// Content category changes come from the request's own sorted list, not from the loop
			// above, which skips ContentCategory items so that none is checked twice.
			contentCategoryChanges.AddRange(_userChanges.GetSortedContentCategoryChanges());

			// Order matters: company items, then repository tree items, then top-level items, then
			// deletions. Later checks read _itemsInConflict, which is filled by LogConflict during
			// the earlier passes.
			foreach (var item in companyItems)
			{
				ExternallyReferencedLevel dbParent;
				// TryGetValue leaves dbParent null when the item is not in the database. The
				// callers treat a null as deleted by another user, or as never saved.
				_dbItems.TryGetValue(item.ItemId, out dbParent);

				LocateConflictsForCompanyItem(conflicts, item, dbParent);
			}

			//now go through the repository tree level changes
			foreach (var item in repositoryTreeItems)
			{
				ExternallyReferencedLevel dbParent;
				_dbItems.TryGetValue(item.ItemId, out dbParent);

				LocateConflictsForRepositoryTreeItem(conflicts, item, dbParent);
			}

			// Content categories are checked before contents and templates. A content item whose
			// parent is already in _itemsInConflict is then skipped.
			LocateConflictsForTopLevelItems(appItems, contentCategoryChanges, contentItems, templateItems, globalItems, conflicts);

			//now go through the deleted items: need to ensure ancestors and descendants are flagged in conflict also
			LocateConflictsForDeletedItems(deletedItems, conflicts);

			return conflicts;
		}

		/// <summary>
		/// Handles categories and format template regions. Any clash found on the item itself stops
		/// the recursive descendant check, so the item is reported only once.
		/// </summary>
		private void LocateConflictsForRepositoryTreeItem(SaveConflictData conflicts, ChangeItem changeItem, ExternallyReferencedLevel dbItem)
		{
			string itemInConflictName = ItemInConflictName(changeItem);
			var userItem = changeItem.Item;

			if (dbItem != null)
			{
				bool isInConflict = false;

				if (ThisItemIsInConflict(dbItem, userItem))
				{
					isInConflict = MovedItemHasConflicts(changeItem, conflicts);

					if (!isInConflict)
					{
						// The version clash does not come from a move. A different set of moveable
						// children in the database still blocks the user's version, so the item is
						// logged as ignore-only.
						if (!MoveableItemContainerChildrenMatch(userItem, dbItem))
						{
							var msg = "Logging ignore-only conflict for an item with a different set of moveable children in the database.";
							Logging.Logger.Info(msg);

							LogConflict(itemInConflictName, dbItem, conflicts, false, true);
							isInConflict = true;
						}
					}
				}

				if (!isInConflict)
					LocateConflictsForItem(userItem, dbItem, conflicts, itemInConflictName, IsDeletedNodeMoved);
			}
			else
			{
				//no current item in the database
				if (!userItem.IsNew)
				{
					// A missing item with no parent is reported only when it is a category. A
					// missing non-category item with no parent produces no conflict.
					if (changeItem.ParentId != Guid.Empty || userItem is CategoryBase)
					{
						//just log this as ignore-only conflict in case any outstanding views of it havent been updated
						var msg = userItem is CategoryBase ?
							"Logging ignore-only conflict for a category deleted by another user." :
							"Logging ignore-only conflict for a descendant deleted by another user.";
						Logging.Logger.Info(msg);

						LogConflict(itemInConflictName, userItem, conflicts, false, true, true);
					}
				}
			}		
		}

		/// <summary>
		/// Handles company items such as Developer and Company. The item is ignore-only when other
		/// users have added or removed children the user did not touch.
		/// </summary>
		private void LocateConflictsForCompanyItem(SaveConflictData conflicts, ChangeItem changeItem, ExternallyReferencedLevel dbItem)
		{
			var itemInConflictName = ItemInConflictName(changeItem);
			var userItem = changeItem.Item;

			bool isInConflict = false;

			if (dbItem != null)
			{
				if (ThisItemIsInConflict(dbItem, userItem))
				{
					isInConflict = MovedItemHasConflicts(changeItem, conflicts);

					if (!isInConflict)
					{
						if (DbHasChangesToChildren(dbItem, userItem))
						{
							var msg = "Logging ignore-only conflict for a company item with children changed in the database.";
							Logging.Logger.Info(msg);

							LogConflict(itemInConflictName, dbItem, conflicts, false, true);
							isInConflict = true;
						}
					}
				}

				if (!isInConflict)
					LocateConflictsForItem(userItem, dbItem, conflicts, itemInConflictName, IsDeletedNodeMoved);
			}
			else
			{
				//no current item in the database
				if (!userItem.IsNew)
				{
					//just log this as ignore-only conflict in case any outstanding views of it havent been updated
					var msg = string.Format("Logging ignore-only conflict for a {0} deleted by another user.", userItem.GetType().Name);
					Logging.Logger.Info(msg);

					LogConflict(itemInConflictName, userItem, conflicts, false, true, true);
				}
			}
		}

		/// <summary>
		/// A deletion whose parent, or whose content for scheduled content, is also being deleted
		/// is skipped. The ancestor's own check covers it.
		/// </summary>
		private void LocateConflictsForDeletedItems(IEnumerable<ChangeItem> deletedItems, SaveConflictData conflicts)
		{
			foreach (var changeItem in deletedItems)
			{
				var noDeletedAncestor = true;
				if (changeItem.ParentId != Guid.Empty)
					noDeletedAncestor = !deletedItems.Any(s => s.ItemId == changeItem.ParentId);

				if (noDeletedAncestor && typeof (ScheduledContent).IsAssignableFrom(changeItem.ItemType))
					noDeletedAncestor = !deletedItems.Any(s => s.ItemId == changeItem.ItemContentId); 

				if (noDeletedAncestor)
				{
					ExternallyReferencedLevel dbItemInConflict;
					_dbItems.TryGetValue(changeItem.ItemId, out dbItemInConflict);

					if (dbItemInConflict != null)
					{
						//get the concurrency version from the Items table.  It should be the version from Audit_Table, unless another user 
						//has performed another edit, in which case, it should have a higher version which we need to log an ignore-only conflict for, assumign
						//the user hasnt also performed a different edit because their version wouldnt match.  Another user may have moved it and this save
						//may be the undelete... if so, row version would match and ignore-only conflict received is expected to be logged.
						if (changeItem.ItemRowVersion < dbItemInConflict.RowVersion)
						{
							Logging.Logger.Info("Logging conflict for a user-deleted item that was updated by another user.");
							LogConflict(ItemInConflictName(changeItem), dbItemInConflict, conflicts, true, false, false);

							//if not a moved item, also flag the parent if its in the database
							if (!_userChanges.MovedItems.Any(x => x.ItemId == changeItem.ItemId))
							{
								//if its been moved, descendants are not determined to be deleted using this method and before getting here
								//an ItemInConflict would have been added for it and descendants

								if (changeItem.ParentId != dbItemInConflict.ParentId)
								{
									EnsureIgnoreOnlyConflict(changeItem.ParentId, conflicts);
								}
							}
						}
					}
				}
			}
		}

		private void LocateConflictsForTopLevelItems(IEnumerable<ChangeItem> appChangeItems, IEnumerable<ChangeItem> contentCategoryChangeItems,
			IEnumerable<ChangeItem> contentChangeItems, IEnumerable<ChangeItem> templateChangeItems, IEnumerable<ChangeItem> globalChangeItems, SaveConflictData conflicts)
		{
			LocateConflictsForContentCategories(contentCategoryChangeItems, conflicts);
			LocateConflictsForContents(contentChangeItems, conflicts);
			LocateConflictsForTemplates(templateChangeItems, conflicts);
			LocateConflictsForApps(appChangeItems, conflicts);
			LocateConflictsForRepositoryItems(globalChangeItems, conflicts);
		}

		private void LocateConflictsForContentCategories(IEnumerable<ChangeItem> items, SaveConflictData conflicts)
		{
			foreach (var changeItem in items)
			{
				ExternallyReferencedLevel itemInDb;
				_dbItems.TryGetValue(changeItem.ItemId, out itemInDb);

				var item = changeItem.Item as Content;
				var dbItem = itemInDb as Content;

				var itemInConflictName = ItemInConflictName(changeItem);

				// Descendants of an item that is already in conflict are skipped, because the
				// ancestor's conflict already covers them. Root items, whose ParentId is empty,
				// are always checked.
				if (changeItem.ParentId == Guid.Empty || !_itemsInConflict.ContainsKey(changeItem.ParentId))    //allow to locate conflicts deeper in the tree - descendant of root
				{
					if (dbItem != null)
					{
						// A clash on scheduled items in the container is checked first. Once it is
						// found, the move and recursive checks are skipped.
						bool isInConflict = ScheduledItemContainerHasConflicts(itemInConflictName, item, dbItem, conflicts, false);

						if (!isInConflict)
							isInConflict = ThisItemIsInConflict(dbItem, item) && MovedItemHasConflicts(changeItem, conflicts);
						
						if (!isInConflict)
							LocateConflictsForItem(item, dbItem, conflicts, itemInConflictName, IsDeletedNodeMoved);
                    }
                    else
                    {
                        // An item marked IntentionallyIgnored that is missing from the database is
                        // only traced at debug level.
                        if (changeItem.Operation != ChangeOperation.IntentionallyIgnored)
                        {
                            Logging.Logger.Info("Logging ignore-only conflict for a category deleted by another user.");
                            LogConflict(itemInConflictName, item, conflicts, false, true, true);
                        }
                        else
                            Logging.Logger.DebugFormat("Not checking conflicts for item not in database \"{0}\" ({1})", item.Name, item.UniqueId);
                    }
                }
			}
		}

		private void LocateConflictsForTemplates(IEnumerable<ChangeItem> items, SaveConflictData conflicts)
		{
			foreach (var changeItem in items)
			{
				ExternallyReferencedLevel itemInDb;
				_dbItems.TryGetValue(changeItem.ItemId, out itemInDb);

				var item = changeItem.Item as Content;
				var dbItem = itemInDb as Content;

				var itemInConflictName = ItemInConflictName(changeItem);

				if (dbItem != null)
				{
					bool isInConflict = ScheduledItemContainerHasConflicts(itemInConflictName, item, dbItem, conflicts, true);

                    if (!isInConflict)
                        isInConflict = ThisItemIsInConflict(dbItem, item) && MovedItemHasConflicts(changeItem, conflicts);

					if (!isInConflict)
						isInConflict = LocateConflictsForItem(item, dbItem, conflicts, itemInConflictName);
				}
				else
				{
					//no current item in the database
					//this should only happen for a top-level item - since code disallows deleting a Content Folder item that 
					//still had children (ignore-only conflicts for those)

					if (changeItem.Operation != ChangeOperation.IntentionallyIgnored && _userChanges.ContentReferences.HasScheduledContentReferences(item.UniqueId))
					{
						//scheduled template deleted
						Logging.Logger.Info("Logging ignore-only conflict for a scheduled template deleted by another user.");
						LogConflict(itemInConflictName, item, conflicts, false, true, true);
					}
					else if (!item.IsNew && changeItem.ParentId != Guid.Empty)
					{
						//just log this as ignore-only conflict in case any outstanding views of it havent been updated
						Logging.Logger.Info("Logging ignore-only conflict for a descendant template deleted by another user.");
						LogConflict(itemInConflictName, item, conflicts, false, true, true);
					}
                    else
                        Logging.Logger.DebugFormat("Not checking conflicts for item not in database \"{0}\" ({1})", item.Name, item.UniqueId);
                }
			}
		}

		/// <summary>
		/// Checks for conflicts for App items and logs if there are any
		/// </summary>
		private void LocateConflictsForApps(IEnumerable<ChangeItem> items, SaveConflictData conflicts)
		{
			foreach (var changeItem in items)
			{
				ExternallyReferencedLevel itemInDb;
				_dbItems.TryGetValue(changeItem.ItemId, out itemInDb);

				var item = changeItem.Item as SignApp;
				var dbItem = itemInDb as SignApp;

				var itemInConflictName = ItemInConflictName(changeItem);

				if (dbItem != null)
				{
					// The normal checks are skipped only when the app has a version clash that
					// comes from a move.
					if (!ThisItemIsInConflict(dbItem, item) || !MovedItemHasConflicts(changeItem, conflicts))
						LocateConflictsForItem(item, dbItem, conflicts, itemInConflictName);
				}
				else
				{
					//no current item in the database
					//this should only happen for a top-level item - since code disallows deleting a Content Folder item that 
					//still had children (ignore-only conflicts for those)

					if (!item.IsNew && changeItem.ParentId != Guid.Empty)
					{
						//just log this as ignore-only conflict in case any outstanding views of it havent been updated
						Logging.Logger.Info("Logging ignore-only conflict for a descendant app deleted by another user.");
						LogConflict(itemInConflictName, item, conflicts, false, true, true);
					}
                    else
                        Logging.Logger.DebugFormat("Not checking conflicts for item not in database \"{0}\" ({1})", item.Name, item.UniqueId);
                }
			}    
		}

		private void LocateConflictsForContents(IEnumerable<ChangeItem> items, SaveConflictData conflicts)
		{
			foreach (var changeItem in items)
			{
				ExternallyReferencedLevel itemInDb;
				_dbItems.TryGetValue(changeItem.ItemId, out itemInDb);

				var item = changeItem.Item as Content;
				var dbItem = itemInDb as Content;

				var itemInConflictName = ItemInConflictName(changeItem);

				if (changeItem.ParentId == Guid.Empty || !_itemsInConflict.ContainsKey(changeItem.ParentId))    //allow to locate conflicts deeper in the tree - descendant of root
				{
					if (dbItem != null)
					{
						//item already existed in the database (probably was saved for approval)			
						bool isInConflict = ItemAlreadyHasWorkingCopy(itemInConflictName, item, dbItem, items, conflicts);

						if (!isInConflict)
							isInConflict = ThisItemIsInConflict(dbItem, item) && MovedItemHasConflicts(changeItem, conflicts);
						
						if (!isInConflict)
							LocateConflictsForItem(item, dbItem, conflicts, itemInConflictName);
					}
					else
					{
						//no current item in the database
						if (!ItemIsWorkingCopyDeletedInDb(itemInConflictName, item, conflicts) &&
							!item.IsNew && changeItem.ParentId != Guid.Empty)
						{
							//just log this as ignore-only conflict in case any outstanding views of it havent been updated
							Logging.Logger.Info("Logging ignore-only conflict for a descendant content item deleted by another user.");
							LogConflict(itemInConflictName, item, conflicts, false, true, true);
						}
                        else
                            Logging.Logger.DebugFormat("Not checking conflicts for item not in database \"{0}\" ({1})", item.Name, item.UniqueId);
                    }
				}
			}
		}

		private void LocateConflictsForRepositoryItems(IEnumerable<ChangeItem> items, SaveConflictData conflicts)
		{
			//loop through all Process children of the company tree and add any conflicts
			foreach (var changeItem in items)
			{
				var itemInConflictName = ItemInConflictName(changeItem);

				ExternallyReferencedLevel dbItem;
				_dbItems.TryGetValue(changeItem.ItemId, out dbItem);

				if (dbItem != null)
				{
					var userItem = changeItem.Item;
					LocateConflictsForItem(userItem, dbItem, conflicts, itemInConflictName);
				}
                else
                    Logging.Logger.DebugFormat("Not checking conflicts for item not in database \"{0}\" ({1})", changeItem.Item.Name, changeItem.ItemId);
            }
		}

		/// <summary>
		/// Checks children depth-first before the node itself, and returns true if a conflict was
		/// logged anywhere in the subtree. Only the top call passes nodeInConflictName; children
		/// are named by their own Name.
		/// </summary>
		private bool LocateConflictsForItem(ExternallyReferencedLevel userNode, ExternallyReferencedLevel dbNode, SaveConflictData conflicts, string nodeInConflictName = null, Predicate<ILevel> nodeMovedPredicate = null)
		{
			bool ret = false;

			//recursively step through the tree users are attempting to save and check that
			//all their nodes that are already in the database have the same timestamps in the database
			//that were present when they queried the data they are changing

			//check descendants - children, grandchildren, etc.
			foreach (var n in userNode.Nodes)
			{
				//now we dont hold temporary copies of IScheduledItems, always should be an ExternallyReferencedLevel
				var childNode = n as ExternallyReferencedLevel;    //should always be not null
				if (childNode != null)
				{
					// User children with no match in the database are not followed here.
					// CheckVersionsOnChildNodes handles them, and only under a dirty node.
					ILevel dbChildNode = dbNode.Nodes.FirstOrDefault(s => s.UniqueId == childNode.UniqueId);
					if (dbChildNode != null)
					{
						bool isInConflict = LocateConflictsForItem(childNode, (ExternallyReferencedLevel)dbChildNode, conflicts, null, nodeMovedPredicate);
						ret = ret || isInConflict;
					}
				}
			}

			//check this node itself if dirty
			if (userNode.IsDirtyNonRecursive)
			{
				bool isIgnoreOnly;
				if (IsInConflict(userNode, dbNode, out isIgnoreOnly))
				{
					var itemName = !string.IsNullOrWhiteSpace(nodeInConflictName) ? nodeInConflictName : userNode.Name;
					LogConflict(itemName, dbNode, conflicts, false, isIgnoreOnly);
					ret = true;
				}

				// Clean descendants of a dirty node are still checked. Saving the node writes its
				// whole subtree, so a stale child or a deleted child must also be reported.
				var didChangeLevels = CheckVersionsOnChildNodes(userNode, dbNode, false, conflicts, nodeMovedPredicate);

				ret = ret || didChangeLevels;
			}

			return ret;
		}

		/// <summary>
		/// Starting with the (recursively) current item in the database, and the corresponding item in the user's changes, look for conflicts.
		/// A save conflict is flagged when the user attempts to update a node with the same version as the original database node.
		/// A save conflict is logged when the user is attempting to update a ScheduledContent node that has already been updated in the database since the user's copy.
		/// </summary>
		private bool CheckVersionsOnChildNodes(ExternallyReferencedLevel userNode, ExternallyReferencedLevel dbNode, bool checkCurrentNode, 
			SaveConflictData conflicts, Predicate<ILevel> nodeMovedPredicate = null)
		{
			var ret = false;

			if (checkCurrentNode)
			{
				bool isIgnoreOnly;

				if (IsInConflict(userNode, dbNode, out isIgnoreOnly))
				{
					//there's a node that's in the database that the user is trying to save but they are attempting to save
					//it as the same version as it was when they fetched it, so they are in conflict of another user who has saved
					//the item in the database since, or may be able to be "ignore-only" conflict

					Logging.Logger.Info(string.Format("Logging ignore-only conflict for {0} for a descendent modified by another user.", dbNode));
					LogConflict(userNode.Name, dbNode, conflicts, false, true);
					ret = true;
				}
			}

			if (!ret)
			{
				//check descendants - children, and grandchildren
				foreach (var n in userNode.Nodes)
				{
					//skip temporary copies of Scheduled Items
					var childNode = n as ExternallyReferencedLevel;    //should always be not null
					if (childNode != null)
					{
						var dbChildNode = dbNode.Nodes.FirstOrDefault(s => s.UniqueId == childNode.UniqueId) as ExternallyReferencedLevel;
						if (dbChildNode != null)
						{
							var didChangeLevels = CheckVersionsOnChildNodes(childNode, dbChildNode, true, conflicts, nodeMovedPredicate);
							ret = ret || didChangeLevels;
						}
						else
						{
							//no match in the database, so only flag a save conflict if the node is going to be deleted (not a descendent also being moved)

							//then the item has not been deleted
							//but can happen on non-dirty descendents that have been moved since moving enables saving, the check may need to be done
							//differently (in the code that originally detects moves) that first identifies the dirty node(s), the db version(s), and
							//checks for use-or-ignore conflicts, and also could check children of dirty nodes at that point to identify ignore-only
							//conflicts also instead of just looking at dirty nodes and their current db versions

							if (!childNode.IsNew && (nodeMovedPredicate == null || !nodeMovedPredicate(childNode)))
							{
								Logging.Logger.Info(string.Format("Logging ignore-only conflict for {0} for a descendent deleted by another user.", childNode));
								LogConflict(childNode.Name, childNode, conflicts, false, true, true);

								ret = true;
							}
						}
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Returns true only for conflicts on the container's own version or on its scheduled
		/// children. The child-mismatch check further down logs a conflict but leaves the return
		/// value false, so the caller still runs its other checks.
		/// </summary>
		private bool ScheduledItemContainerHasConflicts(string itemInConflictName, Content item, Content dbItem, SaveConflictData conflicts, bool forTemplate)
		{
			bool isInConflict = false;

			var folderType = forTemplate ? "template" : "category";

			//does user have any references to scheduled items
			if (_userChanges.ContentReferences.HasScheduledContentReferences(item.UniqueId) ||
				_dbContentReferences.HasScheduledContentReferences(item.UniqueId))
			{
				var detector = CreateEntityConflictDetector(item, dbItem);

				if (detector.IsOlderVersion())
				{
					isInConflict = true;

					Logging.Logger.InfoFormat("Logging ignore-only conflict for a {0} item with changes from another user.", folderType);
					LogConflict(itemInConflictName, dbItem, conflicts, false, true);
				}
				else
				{
					//the db has changes by another user for a scheduled child item
					//check that the user-change is also in conflict of changes by another user in any child items

					//look for a conflict on any scheduled modifications by another user, since they can't be copied after
					isInConflict = _itemsInConflict.Values.FirstOrDefault(s =>
						s.ConflictItem is ScheduledContent && ((ScheduledContent)s.ConflictItem).ContentUniqueId == item.UniqueId) != null;

					if (isInConflict)
					{
						Logging.Logger.InfoFormat("Logging ignore-only conflict for a {0} with changes from another user and at least one scheduled item in conflict.", folderType);
						LogConflict(itemInConflictName, dbItem, conflicts, false, true);						
					}
				}
			}

			if (!isInConflict 
				&& !ScheduledContainerChildrenMatch(item, dbItem) //Different sets of child objects.
				&& ConflictsHasScheduledItem(conflicts.Conflicts, dbItem)) //Scheduled modifications?
			{
				Logging.Logger.InfoFormat("Logging ignore-only conflict for a {0} with changes (child mismatch) from another user and at least one scheduled item in conflict.", folderType);
				LogConflict(itemInConflictName, dbItem, conflicts, false, true);
			}

			return isInConflict;
		}

		/// <summary>
		/// Expects the item to be in _dbItems; dbItem is dereferenced without a null check. Every
		/// caller first confirms that the database item exists.
		/// </summary>
		private bool MovedItemHasConflicts(ChangeItem changeItem, SaveConflictData conflicts)
		{
			var ret = false;

			//if parent changed, register an ignore-only conflict
			ExternallyReferencedLevel dbItem;
			_dbItems.TryGetValue(changeItem.ItemId, out dbItem);
			var userItem = changeItem.Item;

			// A different parent in the database means the item was moved by one of the two users.
			// The user's view of the tree is stale, so only ignoring the save is allowed.
			if (userItem.ParentId != dbItem.ParentId)
			{
				//just log this as ignore-only conflict in case any outstanding views of it havent been updated
				var itemInConflictName = ItemInConflictName(changeItem);
				var msg = string.Format("Logging ignore-only conflict for a {0} with a different parent.", changeItem.ItemType.Name);
				Logging.Logger.Info(msg);
				LogConflict(itemInConflictName, userItem, conflicts, false, true);
				ret = true;

				//moved - flag the previous parent and parent as ignore-only conflicts also, if exists in database
				var moveRecord = _userChanges.MovedItems.FirstOrDefault(x => x.ItemId == changeItem.ItemId);
				if (moveRecord != null)
				{
					EnsureIgnoreOnlyConflict(moveRecord.PreviousParentId, conflicts);
					EnsureIgnoreOnlyConflict(moveRecord.ParentId, conflicts);
				}
			}

			return ret;
		}

		/// <summary>
		/// Does nothing for ids never logged, including Guid.Empty. Otherwise it narrows both the
		/// tracking entry and the recorded conflict to Ignore only.
		/// </summary>
		private void EnsureIgnoreOnlyConflict(Guid itemInConflictId, SaveConflictData conflicts)
		{
			if (_itemsInConflict.ContainsKey(itemInConflictId))
			{
				_itemsInConflict[itemInConflictId].IgnoreOnlyConflict = true;
				var conflict = conflicts.AllConflicts.FirstOrDefault(x => x.LevelId == itemInConflictId);
				if (conflict != null)
				{
					conflict.Resolutions = new List<ResolutionType> { ResolutionType.Ignore };
					conflict.Resolution = ResolutionType.Ignore;
				}
			}
		}

		private bool ItemIsWorkingCopyDeletedInDb(string itemInConflictName, Content item, SaveConflictData conflicts)
		{
			bool ret = false;

			if (!item.IsNew && !item.IsOriginalItem)
			{
				//just log this as ignore-only conflict in case any outstanding views of it havent been updated
				Logging.Logger.Info("Logging ignore-only conflict for working copy content item that has been deleted by another user.");
				LogConflict(itemInConflictName, item, conflicts, false, true, true);
				ret = true;
			}

			return ret;
		}

		private bool ItemAlreadyHasWorkingCopy(string itemInConflictName, Content item, Content dbItem, IEnumerable<ChangeItem> contentChangeItems, SaveConflictData conflicts)
		{
			bool ret = false;

			if (!item.IsNew)
			{
				if (dbItem.HasWorkingCopy)
				{
					// The conflict applies only when this save also adds the related item, so both
					// users would end up creating a working copy.
					var itemChange = contentChangeItems.FirstOrDefault(x => x.ItemId == item.RelatedItemId && x.Operation == ChangeOperation.Add);

					if (itemChange != null)
					{
						//just log this as ignore-only conflict in case any outstanding views of it havent been updated
						Logging.Logger.Info("Logging ignore-only conflict for content item that had a working copy created by another user.");
						LogConflict(itemInConflictName, item, conflicts, false, true, true);
						ret = true;
					}
				}
			}

			return ret;
		}

        /// <summary>
        /// Does the conflicts list contain a ScheduledItem child of the parent?
        /// </summary>
        /// <typeparam name="T">The Content type in need of reviewing.</typeparam>
        /// <param name="conflicts">The set of conflicts currently in conflict.</param>
        /// <param name="dbItem">The item in the database we're saving.</param>
		private bool ConflictsHasScheduledItem<T>(IEnumerable<SaveConflict> conflicts, T dbItem) where T : Content
		{
			bool ret = false;

			//look for a conflict on the target being scheduled, since the editors won't be updated to contain it
			ret = _itemsInConflict.Values.FirstOrDefault(s =>
				s.ItemExistsInDatabase && s.ConflictItem is ScheduledContent && ((ScheduledContent)s.ConflictItem).ContentUniqueId == dbItem.UniqueId) != null;

			return ret;
		}

		/// <summary>
		/// Used as the nodeMovedPredicate. A missing child that is still somewhere in _dbItems is
		/// treated as moved, not deleted.
		/// </summary>
		private bool IsDeletedNodeMoved(ILevel item)
		{
			bool ret;

			ret = _dbItems.ContainsKey(item.UniqueId);

			if (ret)
				Logging.Logger.InfoFormat("Non-dirty descendant item for id={0} was moved by the user - no conflict logged.", item.UniqueId);

			return ret;
		}

		private bool DbHasChangesToChildren(ExternallyReferencedLevel dbItem, ExternallyReferencedLevel userItem)
		{
			HashSet<ILevel> childrenRemovedInDb;
			HashSet<ILevel> childrenAddedInDb;
			SaveConflictUtils.FindChildDifferences(dbItem, userItem, out childrenRemovedInDb, out childrenAddedInDb);

			var ret = false;

			var movedItemIds = new HashSet<Guid>(_userChanges.MovedItems.Select(x => x.ItemId));

			// Children removed in the database that the user is neither deleting nor moving would
			// let the user re-add or delete other children against a stale list.
			if (childrenRemovedInDb.Any())
			{
				//if user is trying to delete one, whatever ignoreonly conflict is reported above for a delete is sufficient
				//if user is trying to add one, a use-or-ignore conflict will be generated by that already
				//but if user is not trying to add/delete the db child, need an ignoreonly conflicts so they can't add/delete another instead

				var dbChildrenRemoved = new HashSet<Guid>(childrenRemovedInDb.Select(x => x.UniqueId));
				var userDeletedItemIds = new HashSet<Guid>(_userChanges.ChangeItems.Where(x => x.Operation == ChangeOperation.Delete).Select(y => y.ItemId));

				ret = dbChildrenRemoved.Any(x => !userDeletedItemIds.Contains(x) && !movedItemIds.Contains(x));
			}

			if (!ret && childrenAddedInDb.Any())
			{
				//if user is trying to delete one, whatever ignoreonly conflict is reported above for a delete is sufficient
				//if user is trying to add one, a use-or-ignore conflict will be generated by that already
				//but if user is not trying to add/delete the db child, need an ignoreonly conflicts so they can't add/delete another instead

				var dbChildrenAdded = new HashSet<Guid>(childrenAddedInDb.Select(x => x.UniqueId));
				// Any database child the user also has as new counts as the user's own add. Only
				// the other additions, which are not moved, make this true.
				var userAddedItemIds = new HashSet<Guid>(childrenAddedInDb.Where(x => x.IsNew).Select(y => y.UniqueId));

				ret = dbChildrenAdded.Any(x => !userAddedItemIds.Contains(x) && !movedItemIds.Contains(x));
			}

			return ret;
		}

		/// <summary>
		/// Each conflict gets the item's newest history entry, with the current item state put over
		/// the snapshot. When no history exists, a placeholder entry is made so the conflict can
		/// still be recorded.
		/// </summary>
		private void LogConflict(string userNodeName, ILevel nodeInConflict, SaveConflictData conflicts, bool userNodeDeleted, bool ignoreOnly, bool dbNodeDeleted = false)
		{
			Logging.Logger.Warn(string.Format("Save conflict detected for {0} (userNodeDeleted={1}, ignoreOnly={2}, dbNodeDeleted={3}).",
				nodeInConflict, userNodeDeleted, ignoreOnly, dbNodeDeleted));

			//get the current history entry for the item, replacing snapshot (which will have been wrong) with the right information

			var historyEntries = _dal.QueryHistoryForItem(_connectionInfo, nodeInConflict.UniqueId, 0, 1);
			var curHist = historyEntries != null && historyEntries.Count > 0 ? historyEntries[0] : null;
			if (curHist != null)
			{
				curHist.SetLevelBasic(nodeInConflict as BaseLevel);
			}
			else
			{
				curHist = new AuditEntry(null, nodeInConflict as BaseLevel, "History missing for this item.");
				Logging.Logger.Warn(string.Format("No history found for conflict for {0}.", nodeInConflict));
			}

			var conflict = conflicts.AddConflict(userNodeName, curHist, userNodeDeleted, ignoreOnly);

			// The item is tracked only when AddConflict returns a conflict. Later checks therefore
			// see only items that were actually recorded.
			if (conflict != null)
			{
				var itemInConflict = new ItemInConflict
				{
					ConflictItem = nodeInConflict,
					ItemExistsInDatabase = !dbNodeDeleted,
					IgnoreOnlyConflict = ignoreOnly
				};
				_itemsInConflict[nodeInConflict.UniqueId] = itemInConflict;
			}
		}

		#region comparison

		/// <summary>
		/// Returns false when either item is null, so a missing side counts as a mismatch.
		/// </summary>
		private bool ScheduledContainerChildrenMatch(ExternallyReferencedLevel item, ExternallyReferencedLevel dbItem)
		{
			bool ret = false;

			if (item != null && dbItem != null)
				ret = item.MatchesChildren(dbItem);

			return ret;
		}

		/// <summary>
		/// Returns true unless both items are categories. Other types never cause a child-mismatch
		/// conflict.
		/// </summary>
		private bool MoveableItemContainerChildrenMatch(ExternallyReferencedLevel item, ExternallyReferencedLevel dbItem)
		{
			bool ret = true;

			var containerItem = item as CategoryBase;
			var containerDbItem = dbItem as CategoryBase;

			if (containerItem != null && containerDbItem != null)
				ret = containerItem.MatchesChildren(containerDbItem);

			return ret;
		}

		/// <summary>
		/// Prefers the name from the audit entry, if present, over the name in the change item.
		/// </summary>
		private static string ItemInConflictName(ChangeItem changeItem)
		{
			var ret = changeItem.ItemName;

			if (changeItem.AuditTableItem != null && !string.IsNullOrWhiteSpace(changeItem.AuditTableItem.LevelName))
				ret = changeItem.AuditTableItem.LevelName;

			return ret;
		}

		/// <summary>
		/// A clean item is never in conflict here, whatever its version. The ignore-only flag is
		/// thrown away.
		/// </summary>
		private static bool ThisItemIsInConflict(ExternallyReferencedLevel dbItem, ExternallyReferencedLevel userItem)
		{
			bool ignoreOnly;    //dont care

			return userItem.IsDirtyNonRecursive && IsInConflict(userItem, dbItem, out ignoreOnly);
		}

		/// <summary>
		/// A node is in conflict when its dirty and the version it was edited with 
		/// doesnt match the version in the database.
		/// </summary>
		private static bool IsInConflict(ExternallyReferencedLevel userNode, ExternallyReferencedLevel dbNode, out bool ignoreOnly)
		{
			ignoreOnly = false;

			var ret = false;

			if (userNode != null && dbNode != null)
			{
				ret = CreateEntityConflictDetector(userNode, dbNode).IsInConflict(out ignoreOnly);
			}

			return ret;
		}

		/// <summary>
		/// Create a conflict detector for the given entity type.
		/// </summary>
		private static EntityConflictDetector CreateEntityConflictDetector(ExternallyReferencedLevel userNode, ExternallyReferencedLevel dbNode)
		{
			// Uses a specialised detector only when both nodes have the same specialised type.
			// Otherwise it falls back to the generic detector, or returns null when either node is
			// null.
			var ret = (EntityConflictDetector)null;

			if (userNode is ScheduledCategory && dbNode is ScheduledCategory)
				ret = new ScheduledCategoryConflictDetector((ScheduledCategory)userNode, (ScheduledCategory)dbNode);
			else if (userNode is ScheduledFormatTemplate && dbNode is ScheduledFormatTemplate)
				ret = new ScheduledFormatTemplateConflictDetector((ScheduledFormatTemplate)userNode, (ScheduledFormatTemplate)dbNode);
			else if (userNode is Channel && dbNode is Channel)
				ret = new ChannelConflictDetector((Channel)userNode, (Channel)dbNode);
			else if (userNode != null && dbNode != null)
				ret = new EntityConflictDetector(userNode, dbNode);

			return ret;
		}

		#endregion
	}
}
