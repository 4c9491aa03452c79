/*
 * Grid row for a security group, showing its name, description, member list and id. Each setter
 * raises PropertyChanged only when the value actually changes, so a bound grid redraws only the
 * cells that differ. UpdateFromGroup refreshes every column from a Group; the parameterless
 * constructor leaves all fields at their defaults for callers that set the properties themselves.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using System.ComponentModel;

namespace ContentManager.UI.ViewModels.Subjects
{
    /// <summary>
    /// Use an instance of this class as the grid item for a groups browse list.
    /// </summary>
    public class GroupGridViewModel : INotifyPropertyChanged
    {        
        private string _name;
        private string _description;
        private string _members;
        private Guid _uniqueId;

        public GroupGridViewModel() { }

        public GroupGridViewModel(Group group, IDataLookupHelper dataHelper)
        {
            UpdateFromGroup(group, dataHelper);
        }
      
        public string Name
        {
            get { return _name; }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
 
        public string Description
        {
            get { return _description; }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public string Members
        {
            get { return _members; }
            set
            {
                if (value != _members)
                {
                    _members = value;
                    NotifyPropertyChanged("Members");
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

        /// <summary>
        /// Can be called again on an existing row to refresh it, and only columns whose values
        /// differ raise notifications.
        /// </summary>
        public void UpdateFromGroup(Group group, IDataLookupHelper dataHelper)
        {
            Name = @group.Name;
            Description = group.Description;
            // Users are joined in the order GetUsers returns them, separated by "; "; two users
            // named UserA and UserB give "UserA; UserB", and a group with no users gives an empty
            // string.
            Members = String.Join("; ", group.GetUsers(dataHelper));
            UniqueId = @group.UniqueId;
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
