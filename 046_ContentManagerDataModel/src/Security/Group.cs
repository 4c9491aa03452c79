/*
 * Represents a group of users whose membership is kept mainly as a set of user ids, with a list of
 * User objects retained alongside. Membership is tested in one of two ways: when both group and
 * user are active directory objects, the user's own GroupIds are checked; otherwise the group's id
 * set is. GetUsers turns the ids back into User objects through the lookup helper.
 * AccessControlList relies on Contains when it evaluates group entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel.Security
{
    #region Group
	public class Group : Subject
	{
        public Group() { }
        private const string IsMemberKey = "IsMember";

        readonly ISet<Guid> _userIds = new HashSet<Guid>();

        [Obsolete("Use UserIds only.")]
        [XmlIgnore]
        public virtual IList<User> Users
        {
            get { return _users; }
            set
            {
                _users = new List<User>(value);
                // The ids are seeded from the users only while the set is still empty; an id set
                // that already has entries is left as it is.
                if (_userIds.Count == 0)
                {
                    foreach (var user in value)
                        _userIds.Add(user.UniqueId);
                }
            }
        }
        List<User> _users = new List<User>();

        [XmlArray("Users")]
        public virtual User[] SerializableUsers
        {
            get { return _users.ToArray(); }
            set
            {
                if (_userIds.Count == 0)
                {
                    foreach (var user in value)
                        _userIds.Add(user.UniqueId);
                }
            }
        }

        [XmlIgnore]
        public virtual IEnumerable<Guid> UserIds
        {
            get { return _userIds; }
            protected internal set { ReplaceItems(_userIds, value); }
        }

        [XmlArray("UserIds")]
        public virtual string[] SerializableUserIds
        {
            get
            {
                // Ids are written as Guid strings; the setter parses them back with new Guid,
                // which throws FormatException on a malformed value.
                var ids = new string[_userIds.Count];
                var ii = 0;
                foreach (var id in _userIds) ids[ii++] = id.ToString();
                return ids;
            }
            set
            {
                _userIds.Clear();
                foreach (var id in value) _userIds.Add(new Guid(id));
            }
        }

        public virtual bool Contains(User user)
        {
            bool contains = false;
            // Membership comes from the user's GroupIds only when both sides are active directory
            // objects. FirstOrDefault returns Guid.Empty when no id matches, and the comparison
            // treats that as not found.
            if (IsActiveDirectoryObject && user.IsActiveDirectoryObject)
            {
                contains = user.GroupIds.FirstOrDefault(s => s.Equals(UniqueId)) != Guid.Empty;
            }
            else
            {
                contains = Contains(user.UniqueId);
            }
            return contains;
        }

        private bool Contains(Guid userId)
        {
            return _userIds.Contains(userId);
        }

        public virtual void AddUser(User user)
        {
	        // Duplicates are detected by id, so adding the same user twice changes nothing and
	        // marks no change.
	        if (!_userIds.Contains(user.UniqueId))
	        {
	            _users.Add(user);
	            _userIds.Add(user.UniqueId);
                MarkChanged("Users");
	        }
        }

        public virtual void DeleteUser(User user)
        {
            Delete(user.UniqueId, _userIds, "Users");
        }

        public virtual IList<User> GetUsers(IDataLookupHelper dataHelper)
        {
            var users = new List<User>(_userIds.Count);
            foreach (var userId in _userIds)
            {
                var user = dataHelper.FindUser(userId);
                // Ids with no matching user are skipped, so the result can be shorter than
                // UserIds.
                if (user != null)
                {
                    users.Add(user);
                }
            }
            return users;
        }

        public override string ToString()
        {
            return Name;
        }

        public override void Assign(object source)
        {
            if (this != source)
            {
                base.Assign(source);
                Group src = (Group) source;
                UserIds = src.UserIds;
                IsActiveDirectoryObject = src.IsActiveDirectoryObject;
                AdsPath = src.AdsPath;

            }
        }
    }
    #endregion
}
