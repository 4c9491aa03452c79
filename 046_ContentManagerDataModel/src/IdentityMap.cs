/*
 * Keeps a lookup from each level's UniqueId to the level object. Load rebuilds it from a working
 * data set: it walks the company, app category, template and template category trees, and it adds
 * the flat lists of groups, users, access control lists, apps and contents. Later calls add,
 * replace or drop entries one at a time. Retrieval checks the requested type and that the item
 * still sits in its parent's Nodes, and it drops stale entries as it finds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;

namespace ContentManager.DataModel
{
    public class IdentityMap
    {
        private readonly IDictionary<Guid, ILevel> _identityMap = new Dictionary<Guid, ILevel>();

        public void Load(WorkingDataSet workingData)
        {
            // Clearing first means ids missing from the new working data don't survive a reload.
            _identityMap.Clear();

            if (workingData.Company != null)
            {
                workingData.Company.IterateLevels(delegate (ILevel level, out Boolean keepGoing)
                {
                    // Indexer assignment rather than Add, so a duplicate id overwrites the earlier
                    // entry and the one stored last wins. Setting keepGoing to true visits the
                    // whole tree.
                    _identityMap[level.UniqueId] = level;
                    keepGoing = true;
                });
            }

            foreach (Group group in workingData.Groups)
            {
                _identityMap[group.UniqueId] = group;
            }

            foreach (User user in workingData.Users)
            {
                _identityMap[user.UniqueId] = user;
            }

            foreach (AccessControlList acl in workingData.AccessControlLists)
            {
                _identityMap[acl.UniqueId] = acl;
            }

            foreach (SignApp app in workingData.Apps)
            {
                _identityMap[app.UniqueId] = app;
            }

            foreach (SignAppCategory cat in workingData.AppCategories)
            {
                cat.IterateLevels(delegate (ILevel level, out Boolean keepGoing)
                {
                    _identityMap[level.UniqueId] = level;
                    keepGoing = true;
                });
            }

            foreach (FormatTemplate template in workingData.Templates)
            {
                template.IterateLevels(delegate (ILevel level, out Boolean keepGoing)
                {
                    _identityMap[level.UniqueId] = level;
                    keepGoing = true;
                });
            }

            foreach (FormatTemplateCategory cat in workingData.TemplateCategories)
            {
                cat.IterateLevels(delegate (ILevel level, out Boolean keepGoing)
                {
                    _identityMap[level.UniqueId] = level;
                    keepGoing = true;
                });
            }

            foreach (Content content in workingData.Contents)
            {
                _identityMap[content.UniqueId] = content;
            }
        }

        public void Clear()
        {
            _identityMap.Clear();
        }

        public void Clear<T>() where T : ILevel
        {
            // Keys are copied into a list before removal because removing from a dictionary while
            // enumerating it throws.
            List<Guid> keysToRemove = new List<Guid>(_identityMap.Where(x => x.Value is T).Select(y => y.Key));
            foreach (Guid key in keysToRemove)
            {
                _identityMap.Remove(key);
            }
        }

        public void DeleteItem(ILevel item)
        {
            _identityMap.Remove(item.UniqueId);
        }

        public void UpdateItem(ILevel item)
        {
            _identityMap[item.UniqueId] = item;
        }

        public void UpdateItemRecursively(ILevel item)
        {
            BaseLevel bl = item as BaseLevel;
            if (bl != null)
            {
                // Every level the walk visits is added or replaced, including the root item and
                // ones already mapped.
                bl.IterateLevels(delegate (ILevel level, out Boolean keepGoing)
                {
                    keepGoing = true;
                    UpdateItem(level);
                });
            }
        }

        public bool TryGetValue(Guid id, out ILevel result)
        {
            // Asking for ILevel makes the type test pass for any stored entry, so false means the
            // id is absent or was stale and has just been purged.
            result = RetrieveItem<ILevel>(id);
            return (result != null);
        }

        public T RetrieveItem<T>(Guid id)
            where T : ILevel
        {
            T result = default(T);
            ILevel candidate;
            // An id mapped to an object of another type returns default without removing the
            // entry.
            if (_identityMap.TryGetValue(id, out candidate) && candidate is T)
            {
                T tCandidate = (T)candidate;
                result = tCandidate;

                // If the item is part of the tree, the parent link should be all we need to verify
                if (result.Parent != null && !result.Parent.Nodes.Contains(result))
                {
                    // Something bad happened: The item does not belong to the parent anymore
                    result = default(T);
                    // Purging the entry makes later lookups for this id miss directly.
                    _identityMap.Remove(id);
                }
            }
            return result;
        }
    }
}
