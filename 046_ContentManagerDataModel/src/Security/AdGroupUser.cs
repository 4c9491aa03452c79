/*
 * Describes an active directory user, built from a domain-qualified identity name and the groups
 * the user belongs to.
 */
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.DataModel.Security
{
    public class AdGroupUser : User
    {
        private string _domainName;

        /// <summary>
        /// Name of the domain the active directory account belongs to
        /// </summary>
        public string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }

        public AdGroupUser()
        {
        }

        public AdGroupUser(string identityName, List<Group> groups)
        {
            if (identityName == null) throw new System.ArgumentNullException("identityName");
            // The name must split on the backslash into exactly two parts. "DOMAIN\account" gives
            // DomainName DOMAIN and Name account, while a name with no backslash or with two
            // backslashes throws ArgumentException.
            string[] parts = identityName.Split('\\');
            if (parts.Length!=2) throw new System.ArgumentException("Format of identityName should be domain\\name", "identityName"); 

            Name = parts[1];
            DomainName = parts[0];
            GroupIds = groups == null ? null : groups.Select(g=> g.UniqueId);
            IsActiveDirectoryObject = true;
        }

        public override string ToString()
        {
            // Rebuilds the domain-qualified form that the constructor accepts.
            return DomainName + @"\" + Name;
        }

    }
}
