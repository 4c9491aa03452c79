/*
 * Holds one group's name, description, member list and identifier as bindable values for a grid
 * row, and raises PropertyChanged only when a value actually differs. UpdateFromGroup fills all
 * four from a group and can be called again on the same instance to refresh it.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using System;
using System.ComponentModel;
using System.Linq;

namespace ContentManager.UI.Subjects
{
    public class GroupGridViewModel : INotifyPropertyChanged
    {
        #region Constructors

        /// <summary>
        /// Without a group, the strings stay null and UniqueId stays Guid.Empty until the
        /// properties or UpdateFromGroup set them.
        /// </summary>
        public GroupGridViewModel()
            : base()
        {
        }

        public GroupGridViewModel(Group group, IDataLookupHelper dataHelper)
            : this()
        {
            UpdateFromGroup(group, dataHelper);
        }

        #endregion

        #region Fields

        private string _name;
        private string _description;
        private string _members;
        private Guid _uniqueId;

        #endregion

        #region Properties

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Comparing first keeps bindings from refreshing on an unchanged value; every
                // property here follows the same rule.
                if (value != _name)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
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
            get
            {
                return _members;
            }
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

        #endregion

        public void UpdateFromGroup(Group group, IDataLookupHelper dataHelper)
        {
            Name = group.Name;
            Description = group.Description;
            // The users are joined with a semicolon and a space, each in its string form. For
            // example, two users give "first; second", and no users give the empty string.
            Members = string.Join("; ", group.GetUsers(dataHelper));
            UniqueId = group.UniqueId;
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each notification carries a literal property name, which must match the property for
        /// bindings to refresh.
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
