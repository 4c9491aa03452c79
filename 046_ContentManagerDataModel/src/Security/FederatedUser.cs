/*
 * Describes a federated user whose group memberships are kept as a list of group ids rather than
 * as active directory groups.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel.Security
{
    public class FederatedUser : User
    {
        private readonly List<Guid> _federatedGroupIds = new List<Guid>();

        [XmlIgnore]
        public virtual IEnumerable<Guid> FederatedGroupIds
        {
            get { return _federatedGroupIds; }
            set
            {
                // Clearing first makes assignment replace the ids, and a null value leaves an
                // empty list rather than null.
                _federatedGroupIds.Clear();
                if (value != null)
                {
                    // Add federated group ids
                    _federatedGroupIds.AddRange(value);
                }
            }
        }

        public FederatedUser()
        {
        }

        public FederatedUser(string identityName, List<Group> groups)
        {
            Name = identityName ?? throw new System.ArgumentNullException("identityName");
            // Set federated group ids
            FederatedGroupIds = groups == null ? null : groups.Select(g => g.UniqueId);
        }
    }
}
