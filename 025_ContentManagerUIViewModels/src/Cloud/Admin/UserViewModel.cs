/*
 * Wraps one server user record for display and editing, with change notification on every settable
 * property. Group membership is kept in two forms: _groupIds holds the ids of the user's groups,
 * and Groups lists every group with a selected flag, built only on demand by LoadUserGroups. Any
 * membership change collapses that list again, so the next expansion is rebuilt from the current
 * ids and group set. GroupCount reads whichever form is active.
 */
using ZALVATRO.CloudClient.Admin;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

#nullable enable
namespace ContentManager.UI.ViewModels.Cloud.Admin
{
    public class UserViewModel : SubjectViewModel
    {
        public UserViewModel(AdminCenterUser acUser)
            : base(acUser.Id, acUser.Description)
        {
            FirstName = acUser.FirstName;
            LastName = acUser.LastName;
            Email = acUser.Email;
            Provider = acUser.Provider;            
            Status = acUser.Status;
            LicenseType = acUser.LicenseType;
            // Either link is null when the record lacks it.
            SelfLink = acUser.Links?.Self?.Href;
            GroupsLink = acUser.Links?.Groups?.Href;
            LastAccess = acUser.LastAccess;

            IsAdministrator = acUser.IsAdministrator;
            IsTermsAndConditionsApprover = acUser.IsTermsAndConditionsApprover;

            // A null id list leaves the user with no groups rather than failing.
            if (acUser.GroupIds != null)
            {
                _groupIds.AddRange(acUser.GroupIds);
            }            
        }

        private string? _firstName;
        private string? _lastName;
        private string? _email;
        private bool _isAdministrator;
        private bool _isTermsAndConditionsApprover;
        private string? _status;
        private string? _licenseType;
        private string? _provider;
        private DateTime? _lastAccess;

        private readonly List<string> _groupIds = new();
        private ObservableCollection<SelectedSubjectViewModel> _groups = new ObservableCollection<SelectedSubjectViewModel>();

        public override string SelfLink { get; }
        public string? GroupsLink { get; }

        public string? FirstName
        {
            get => _firstName;
            set => SetProperty(ref _firstName, value);
        }
        public string? LastName
        {
            get => _lastName;
            set => SetProperty(ref _lastName, value);
        }
        public string? Email
        {
            get => _email;
            set => SetProperty(ref _email, value);
        }
        public bool IsAdministrator
        {
            get => _isAdministrator;
            set => SetProperty(ref _isAdministrator, value);
        }
        public bool IsTermsAndConditionsApprover
        {
            get => _isTermsAndConditionsApprover;
            set => SetProperty(ref _isTermsAndConditionsApprover, value);
        }
        
        public ObservableCollection<SelectedSubjectViewModel> Groups => _groups;
        public IEnumerable<string> GroupIds => _groupIds;        
        public string? Status
        {
            get => _status;
            private set => SetProperty(ref _status, value);
        }
        public string? LicenseType
        {
            get => _licenseType;
            private set => SetProperty(ref _licenseType, value);
        }
        public string? Provider
        {
            get => _provider;
            private set => SetProperty(ref _provider, value);
        }

        /// <summary>
        /// The comparison ignores case, so any casing of the provider name matches; a null provider
        /// gives false.
        /// </summary>
        public bool IsZalvatroProvider => Provider != null && Provider.Equals("ZALVATRO", StringComparison.InvariantCultureIgnoreCase);

        public DateTime? LastAccess
        {
            get => _lastAccess;            
            private set
            {
                if (_lastAccess != value)
                {
                    _lastAccess = value;
                    OnPropertyChanged();
                    // LastAccessString is derived from this value, so a change to it is raised as
                    // well.
                    OnPropertyChanged(nameof(LastAccessString));
                }
            }
        }
        
        /// <summary>
        /// Shown in local time with the current culture's default format, or as N/A when no access
        /// time is known.
        /// </summary>
        public string LastAccessString => LastAccess == null ? "N/A" : LastAccess.Value.ToLocalTime().ToString();

        //GROUPS

        public int GroupCount
        {
            // While the list is collapsed this counts the stored ids; once it is expanded it
            // counts the entries whose Selected is true.
            get
            {
                if (!GroupsExpanded)
                {
                    return _groupIds.Count;
                }
                else
                {
                    return _groups.Count(x => x.Selected);
                }
            }
        }

        private bool GroupsExpanded { get; set; } = false;

        public string? LoggedInUserId { get; set; }

        /// <summary>
        /// A user compares unequal when LoggedInUserId is not set, so that user can be deleted.
        /// </summary>
        public bool CanBeDeleted => !Id.Equals(LoggedInUserId, StringComparison.Ordinal);

        /// <summary>
        /// Does nothing while the list is already expanded, so repeated calls keep the current
        /// selections. Example: ids {g1} with groups g1 and g2 give two entries, g1 selected and g2
        /// not.
        /// </summary>
        public void LoadUserGroups(IEnumerable<GroupViewModel> allGroups)
        {
            if (!GroupsExpanded)
            {
                GroupsExpanded = true;
                var hset = new HashSet<string>(GroupIds);
                foreach (var group in allGroups)
                {
                    var ssvm = new SelectedSubjectViewModel(group.Id, group.Name, hset.Contains(group.Id));
                    _groups.Add(ssvm);
                }
            }
        }

        /// <summary>
        /// Collapses the expanded list even when selected is false, so the next LoadUserGroups
        /// includes the new group; only a selected group is stored and counted.
        /// </summary>
        public void AddGroup(string groupId, bool selected)
        {
            ClearUserGroups();
            if (selected)
            {
                _groupIds.Add(groupId);
                OnPropertyChanged(nameof(GroupCount));
            }
        }

        public void RemoveGroup(string groupId)
        {
            ClearUserGroups();
            // The count change is raised only when the id was actually present.
            if (_groupIds.Remove(groupId))
            {
                OnPropertyChanged(nameof(GroupCount));
            }
        }

        public void ClearUserGroups()
        {
            _groups.Clear();
            GroupsExpanded = false;
        }

        /// <summary>
        /// Copies the edited fields back, then replaces the stored group ids and collapses the
        /// group list. The count is compared across the swap: three selected groups before and two
        /// ids after raise GroupCount, while equal counts do not.
        /// </summary>
        public void ApplyEditUserViewModel(UserViewModel editvm)
        {
            Email = editvm.Email;
            FirstName = editvm.FirstName;
            LastName = editvm.LastName;
            Description = editvm.Description;
            IsAdministrator = editvm.IsAdministrator;
            IsTermsAndConditionsApprover = editvm.IsTermsAndConditionsApprover;
            Provider = editvm.Provider;
            Status = editvm.Status;
            LicenseType = editvm.LicenseType;
            LastAccess = editvm.LastAccess;

            var origGroupCount = GroupCount;
            ClearUserGroups();
            _groupIds.Clear();
            if (editvm.GroupIds != null)
            {
                _groupIds.AddRange(editvm.GroupIds);
            }            
            if (origGroupCount != GroupCount)
            {
                OnPropertyChanged(nameof(GroupCount));
            }
        }

        public override string GetName()
        {
            return Email;
        }
    }
}
