/*
 * Grid row for a user account, showing user name, full name, email address, id and group
 * membership. Each setter raises PropertyChanged only when the value actually changes.
 * UpdateFromUser refreshes every column from a User, looking up group membership through the data
 * helper; the parameterless constructor leaves the fields at their defaults for callers that fill
 * them in themselves.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using System.ComponentModel;

namespace ContentManager.UI.ViewModels.Subjects
{
    /// <summary>
    /// Use an instance of this class as the grid item for a users browse list.
    /// </summary>
    public class UserGridViewModel : INotifyPropertyChanged
    {
        private string _userName;
        private string _fullName;
        private string _emailAddress;
        private Guid _uniqueId;
        private string _memberOf;

        public UserGridViewModel() { }

        public UserGridViewModel(User user, IDataLookupHelper dataHelper)
        {
            UpdateFromUser(user, dataHelper);
        }
      
        public string UserName
        {
            get { return _userName; }
            set
            {
                if (value != _userName)
                {
                    _userName = value;
                    NotifyPropertyChanged("UserName");
                }
            }
        }

        public string FullName
        {
            get { return _fullName; }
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
            get { return _emailAddress; }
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
            get { return _uniqueId; }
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
            get { return _memberOf; }
            set {
                if (value != _memberOf)
                {
                    _memberOf = value;
                    NotifyPropertyChanged("MemberOf");
                }
            }
        }

        /// <summary>
        /// Can be called again on an existing row to refresh it; columns whose values are unchanged
        /// raise no notification.
        /// </summary>
        public void UpdateFromUser(User user, IDataLookupHelper dataHelper)
        {
            UserName = user.Name;
            // The full-name column is taken from the user's Description.
            FullName = user.Description;
            EmailAddress = user.EmailAddress;
            UniqueId = user.UniqueId;
            // Administrators are shown as "Administrators" without looking up their groups. Other
            // users show their groups joined with "; ", for example "Editors; Viewers", or an
            // empty string when they belong to none.
            MemberOf = user.IsAdministrator ? "Administrators" : String.Join("; ", dataHelper.FindGroupsForUser(user));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The empty default name is the INotifyPropertyChanged convention for "all properties
        /// changed".
        /// </summary>
        private void NotifyPropertyChanged(string propertyName = "")
        {
           if (PropertyChanged != null)
           {
               PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
           }
        }        

    }

}
