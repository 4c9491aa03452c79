/*
 * Stores access control lists and keeps a second index from level id to list, so the list for a
 * level is found in one lookup. Each load, add, replace, delete and clear path updates that index
 * alongside the base repository. A later list for the same level replaces the earlier one in the
 * index. FilterEntriesToCurrentUser pushes one subject-id set into every list held in the index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel.Security
{
    public class AccessControlListRepository : Repository<AccessControlList>
    {
        readonly IDictionary<Guid, AccessControlList> _accessControlListMap
            = new Dictionary<Guid, AccessControlList>();

        public override void LoadItems(IEnumerable<ILevel> items)
        {
            base.LoadItems(items);
            // add items to _accessControlListMap
            foreach (AccessControlList item in Items)
            {
                // Indexer assignment means that when two lists share a LevelId, the one enumerated
                // last is kept.
                _accessControlListMap[item.LevelId] = item;
            }
        }

        public AccessControlList FindAclForLevel(ExternallyReferencedLevel level)
        {
            AccessControlList accessControlList;
            // Returns null when no list is indexed for the level.
            _accessControlListMap.TryGetValue(level.UniqueId, out accessControlList);
            return accessControlList;
        }

        public void FilterEntriesToCurrentUser(IDataLookupHelper dataHelper)
        {
            HashSet<Guid> subjectIds = null;
            // With no user, an administrator or an impersonating session, the set stays null. That
            // clears every list's filter, so all entries are visible.
            if (dataHelper.User != null && !dataHelper.IsAdministrator && !dataHelper.IsImpersonating)
            {
                // The set holds the ids of all groups found for the user plus the user's own id.
                subjectIds = new HashSet<Guid>(dataHelper.FindGroupsForUser(dataHelper.User).Select(gr => gr.UniqueId))
                {
                    dataHelper.User.UniqueId
                };
            }
            foreach (AccessControlList acl in _accessControlListMap.Values)
            {
                acl.FilterEntriesToCurrentUser(subjectIds);
            }
        }

        public override void Clear()
        {
            _accessControlListMap.Clear();
            base.Clear();
        }

        public override bool AddItem(ILevel item)
        {
            var acl = item as AccessControlList;
            if (acl != null)
            {
                _accessControlListMap[acl.LevelId] = acl;
            }
            return base.AddItem(item);
        }

        public override bool DeleteItem(ILevel item)
        {
            var acl = item as AccessControlList;
            if (acl != null)
            {
                // Removes whatever list is indexed under that level id.
                _accessControlListMap.Remove(acl.LevelId);
            }
            return base.DeleteItem(item);
        }

        public override bool ReplaceItem(ILevel item)
        {
            var acl = item as AccessControlList;
            if (acl != null)
            {
                _accessControlListMap[acl.LevelId] = acl;
            }
            return base.ReplaceItem(item);
        }
    }
}
