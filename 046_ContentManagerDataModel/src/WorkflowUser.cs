/*
 * Describes a workflow participant by name, description and e-mail address, with value equality
 * and Assign-based copying built on BaseLevel.
 */
using System;
using ContentManager.DataModel.Security;
using ContentManager.Util;
using System.ComponentModel;
using System.Xml.Serialization;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    public class WorkflowUser : BaseLevel
    {
        public override Guid UniqueId
        {
            get { return base.UniqueId; }
            set { base.UniqueId = value; }
        }

        public string Description { get; set; }

        public string EmailAddress { get; set; }

        #region Base Class Overrides
        /// <summary>
        /// Equality ignores UniqueId: two users with different ids but the same name, description
        /// and e-mail address compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            WorkflowUser toCompare = obj as WorkflowUser;
            if (toCompare == null) return false;
            if (ReferenceEquals(this, obj)) return true;

            return Name == toCompare.Name
                && Description == toCompare.Description
                && EmailAddress == toCompare.EmailAddress;
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(Name, Description, EmailAddress);
        }

        public override void Assign(object source)
        {
            if (!ReferenceEquals(this, source))
            {
                // Name is copied by the base Assign; only the two fields declared here are copied
                // explicitly.
                base.Assign(source);
                WorkflowUser workflowUser = (WorkflowUser)source;
                Description = workflowUser.Description;
                EmailAddress = workflowUser.EmailAddress;
            }
        }
        #endregion
    }
}
