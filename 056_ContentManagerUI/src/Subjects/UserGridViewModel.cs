/*
 * Holds one user's name, full name, email address, identifier and group membership as bindable
 * values for a grid row, and raises PropertyChanged only when a value actually changes.
 * UpdateFromUser copies all of them from a user and can be called again to refresh an existing
 * instance.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using System;
using System.ComponentModel;
using System.Linq;

namespace ContentManager.UI.Subjects
{
    public class UserGridViewModel : INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Without a user, the strings stay null and UniqueId stays Guid.Empty until the properties
        /// or UpdateFromUser set them.
        /// </summary>
        public UserGridViewModel()
            : base()
        {
        }

        public UserGridViewModel(User user, IDataLookupHelper dataHelper)
            : this()
        {
            UpdateFromUser(user, dataHelper);
        }

        #endregion

        #region Fields

        private string _userName;
        private string _fullName;
        private string _emailAddress;
        private Guid _uniqueId;
        /// <summary>
        /// Display text for group membership, built by UpdateFromUser.
        /// </summary>
        private string _memberOf;

        #endregion

        #region Properties

        public string UserName
        {
            get
            {
                return _userName;
            }
            set
            {
                // Equal values are ignored so that bindings are not refreshed needlessly; every
                // property here follows the same rule.
                if (value != _userName)
                {
                    _userName = value;
                    NotifyPropertyChanged("UserName");
                }
            }
        }

        public string FullName
        {
            get
            {
                return _fullName;
            }
            set
            {
                if (value != _fullName)
                {
                    _fullName = value;
                    NotifyPropertyChanged("FullName");
                }
            }
        }

        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                if (value != _emailAddress)
                {
                    _emailAddress = value;
                    NotifyPropertyChanged("EmailAddress");
                }
            }
        }

        public Guid UniqueId
        {
            get
            {
                return _uniqueId;
            }
            set
            {
                if (value != _uniqueId)
                {
                    _uniqueId = value;
                    NotifyPropertyChanged("UniqueId");
                }
            }
        }

        public string MemberOf
        {
            get
            {
                return _memberOf;
            }
            set
            {
                if (value != _memberOf)
                {
                    _memberOf = value;
                    NotifyPropertyChanged("MemberOf");
                }
            }
        }

        #endregion

        public void UpdateFromUser(User user, IDataLookupHelper dataHelper)
        {
            UserName = user.Name;
            // The full name is taken from the user's Description.
            FullName = user.Description;
            EmailAddress = user.EmailAddress;
            UniqueId = user.UniqueId;
            // Administrators get the fixed text "Administrators", and their groups are not looked
            // up. Any other user gets their groups joined by a semicolon and a space: two groups
            // give "first; second", and no groups give the empty string.
            MemberOf = user.IsAdministrator
               ? "Administrators"
               : string.Join("; ", dataHelper.FindGroupsForUser(user));
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each notification carries a literal property name, which must match the property for
        /// bindings to update.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
