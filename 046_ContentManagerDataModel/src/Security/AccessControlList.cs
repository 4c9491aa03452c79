/*
 * Holds the permission entries attached to one level, identified by LevelId, and works out what
 * access a subject has for an operation. Access dispatches on the subject's runtime type to one of
 * four evaluators, and each of them scans Entries in order. Entries returns a per-user filtered
 * snapshot once FilterEntriesToCurrentUser has set one, and otherwise the full list. While a
 * filter is active, evaluation, serialization and dependent items all see only the filtered view.
 * Equality and hashing depend only on LevelId.
 */
using System;
using System.Collections.Generic;
using ContentManager.Util;
using System.Xml.Serialization;
using System.Linq;

namespace ContentManager.DataModel.Security
{
    [Serializable]
    public class AccessControlList : ExternallyReferencedLevel
    {
        public AccessControlList()
        { }

        /// <summary>
        /// Binds the list to the level through its UniqueId; AccessControlListRepository keys its
        /// lookup map on this value.
        /// </summary>
        public AccessControlList(ExternallyReferencedLevel level)
        {
            LevelId = level.UniqueId;
        }

        public virtual void FilterEntriesToCurrentUser(ISet<Guid> subjectIds)
        {
            // A null or empty set removes the filter, so Entries returns every entry again.
            if (subjectIds == null || subjectIds.Count == 0)
            {
                _filteredEntries = null;
                return;
            }

            // Keeps the entries whose subject is in the set, plus every SignAccess entry whatever
            // its subject.
            IEnumerable<AccessControlEntry> filteredEntries =
                _entries.Where(entry => subjectIds.Contains(entry.SubjectId) ||
                                        entry.Operation == Operation.SignAccess);

            // The entries are copied into a new list, so entries added to _entries later do not
            // show in Entries until the filter is applied again.
            _filteredEntries = new List<AccessControlEntry>(filteredEntries);
        }

        #region Public Properties
        Guid _levelId;

        [XmlElement("Level")]
        public virtual Guid LevelId
        {
            get { return _levelId; }
            set { _levelId = value; }
        }

        [XmlIgnore]
        public virtual IEnumerable<AccessControlEntry> Entries
        {
            // Callers get the filtered snapshot when one is set and the full list otherwise, and
            // cannot tell which of the two they received.
            get { return _filteredEntries ?? _entries; }
            set { ProcessListChange(_entries, value, "Permissions"); }
        }

        IEnumerable<AccessControlEntry> _filteredEntries;
        readonly IList<AccessControlEntry> _entries = new List<AccessControlEntry>();

        [XmlArray("Entries")]
        public virtual AccessControlEntry[] SerializableEntries
        {
            // Reads through Entries, so while a filter is active only the filtered entries are
            // emitted.
            get { return new List<AccessControlEntry>(Entries).ToArray(); }
            set { Entries = new List<AccessControlEntry>(value); }
        }
        #endregion

        /// <summary>
        /// Search user's active directory groups for permissions.
        /// Deny always has priority.
        /// </summary>
        private OperationAccess AdGroupUserAccess(AdGroupUser user, Operation operation, IDataLookupHelper dataHelper)
        {
            // Starts at None, and each matching entry overwrites the result unless it is already
            // Deny. Deny therefore sticks once reached; otherwise the last matching entry in
            // Entries decides.
            OperationAccess actualAccess = OperationAccess.None;
            // The user's group ids go into a set so that each membership test is a hash lookup.
            var groupIds = new HashSet<Guid>(user.GroupIds);
            foreach (var entry in Entries)
            {
                // locate entries for operation
                if (entry.Operation == operation)
                {
                    // find AdGroup for access entry
                    Group group = dataHelper.FindGroup(entry.SubjectId);
                    // Only active directory groups count here; groups that are not active
                    // directory objects are handled by FederatedGroupUserAccess.
                    if (group != null && group.IsActiveDirectoryObject)
                    {
                        // determine if group is a group for the user
                        if (groupIds.Contains(group.UniqueId))
                        {
                            // Example: if matching entries come in the order Deny, then another
                            // value, the result stays Deny. If the other value comes first, a
                            // later Deny still replaces it.
                            if (actualAccess != OperationAccess.Deny)
                            {
                                actualAccess = entry.Access;
                            }
                        } 
                    }
                }
            }
            return actualAccess;
        }

        /// <summary>
        /// Search user's federated groups for permissions.
        /// Deny always has priority.
        /// </summary>
        private OperationAccess FederatedGroupUserAccess(FederatedUser user, Operation operation, IDataLookupHelper dataHelper)
        {
            // Same Deny-sticks rule as AdGroupUserAccess, but matched against the user's federated
            // group ids.
            OperationAccess actualAccess = OperationAccess.None;
            var groupIds = new HashSet<Guid>(user.FederatedGroupIds);
            foreach (var entry in Entries)
            {
                // locate entries for operation
                if (entry.Operation == operation)
                {
                    // find federated group for access entry
                    Group group = dataHelper.FindGroup(entry.SubjectId);
                    // Mirrors the active directory check: only groups that are not active
                    // directory objects are matched here.
                    if (group != null && !group.IsActiveDirectoryObject)
                    {
                        // determine if group is a group for the user
                        if (groupIds.Contains(group.UniqueId))
                        {
                            if (actualAccess != OperationAccess.Deny)
                            {
                                actualAccess = entry.Access;
                            }
                        }
                    }
                }
            }
            return actualAccess;
        }

        /// <summary>
        /// Search group for permissions
        /// </summary>
        private OperationAccess GroupAccess(Group group, Operation operation)
        {
            // Unlike the user evaluators, the first entry whose subject is the group itself
            // decides. There is no membership lookup and no Deny priority.
            var actualAccess = OperationAccess.None;

            if (group != null)
            {
                var groupId = group.UniqueId;
                foreach (var entry in Entries)
                {
                    if (entry.Operation == operation && groupId == entry.SubjectId)
                    {
                        actualAccess = entry.Access;
                        break;
                    }
                }
            }
            return actualAccess;
        }

        public override string ToString()
        {
            return string.Format("{0} (level:{1})", base.ToString(), LevelId);
        }

        /// <summary>
        /// Access permission priority:
        /// 1. user permissions
        /// 2. user group membership permissions, where Deny has priority
        /// </summary>
        private OperationAccess UserAccess(IDataLookupHelper dataHelper, User user, Operation operation)
        {
            // Scans entries for the operation, letting an entry for the user itself win over any
            // group entry.
            OperationAccess actualAccess = OperationAccess.None;

            if (user != null)
            {
                Guid userId = user.UniqueId;
                foreach (var entry in Entries)
                {
                    // locate entries for operation
                    if (entry.Operation != operation) 
                        continue;

                    // An entry naming the user directly ends the scan and replaces any group
                    // result collected before it, even Deny. Entries after it are never examined.
                    if (userId == entry.SubjectId)
                    {
                        actualAccess = entry.Access;
                        break;
                    }
                    
                    // find group for access entry
                    Group group = dataHelper.FindGroup(entry.SubjectId);
                    // Subjects that resolve to no group, such as entries for other users, are
                    // skipped.
                    if (group == null) 
                        continue;
                    
                    // determine if group is a group for the user
                    if (group.Contains(user) && actualAccess != OperationAccess.Deny)
                    {
                        // Group entries follow the Deny-sticks rule. Example: a group Deny
                        // followed by a user entry with another value yields that value, because
                        // the user entry overwrites the result and breaks out of the loop.
                        actualAccess = entry.Access;
                    }
                }
            }
            return actualAccess;
        }

        public virtual OperationAccess Access(Subject subject, Operation operation, IDataLookupHelper dataHelper)
        {
            // The order of the type checks matters: FederatedUser and AdGroupUser both derive from
            // User and would otherwise fall through to UserAccess. A null subject or any other
            // Subject type returns None.
            OperationAccess access = OperationAccess.None;

            var federatedUser = subject as FederatedUser;
            if (federatedUser != null)
            {
                access = FederatedGroupUserAccess(federatedUser, operation, dataHelper);
            }
            else
            {
                var adGroupUser = subject as AdGroupUser;
                if (adGroupUser != null)
                {
                    access = AdGroupUserAccess(adGroupUser, operation, dataHelper);
                }
                else
                {
                    var group = subject as Group;
                    if (group != null)
                    {
                        access = GroupAccess(group, operation);
                    }
                    else
                    {
                        var user = subject as User;
                        if (user != null)
                        {
                            access = UserAccess(dataHelper, user, operation);
                        }
                    }
                }
            }

            return access;
        }

        protected override IList<ILevel> DependentPersistentItems
        {
            get
            {
                // Adds Entries, which is the filtered view if a filter is active.
                var items = new List<ILevel>(base.DependentPersistentItems);
                items.AddRange(Entries);
                return items;
            }
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                AccessControlList src = (AccessControlList) source;
                LevelId = src.LevelId;
                // When the Cloning flag is set, the entries are duplicated through
                // CloneEnumerable; otherwise the source's entry objects are passed in as they are.
                Entries = Cloning ?
                    CloneEnumerable(src.Entries) : src.Entries;
            }
        }

        public override bool Equals(object obj)
        {
            bool ok = false;
            var acl = obj as AccessControlList;
            if (acl != null)
            {
                // Two lists are equal when they belong to the same level, whatever their entries.
                ok = LevelId == acl.LevelId;
            }
            return ok;
        }

        public override int GetHashCode()
        {
            return LevelId.GetHashCode();
        }
    }
}
