using System.ComponentModel;
using System.Runtime.CompilerServices;
using ContentManager.DataModel;

namespace ZALVATRO.CloudDatabaseMigrationUtility
{
    /// <summary>
    /// One repository user in the migration grid: whether to migrate it, the cloud licence it gets and what the
    /// analysis found (a duplicate email, or a user the cloud already holds). A change raises PropertyChanged, so the
    /// grid's binding list reports it and the form recolours the rows.
    /// </summary>
    public class MigrateUserRow : INotifyPropertyChanged
    {
        private bool _migrate;
        private string _license = "Author";
        private string _firstName;
        private string _lastName;
        private bool _isEmailUnique = true;
        private bool _alreadyExists;

        /// <summary>
        /// A new row is not selected; the first and last names come from the user's full name (else its name), split
        /// at the first space.
        /// </summary>
        public MigrateUserRow(User user)
        {
            User = user;
            string fullName = (string.IsNullOrWhiteSpace(user.LegacyFullName) ? user.Name : user.LegacyFullName)?.Trim() ?? string.Empty;
            int space = fullName.IndexOf(' ');
            _firstName = space < 0 ? fullName : fullName.Substring(0, space);
            _lastName = space < 0 ? string.Empty : fullName.Substring(space + 1).Trim();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public User User { get; }

        public string Username => User.Name;

        public bool Migrate { get => _migrate; set => Set(ref _migrate, value); }

        /// <summary>Author, Contributor or Viewer.</summary>
        public string License { get => _license; set => Set(ref _license, value); }

        public string FirstName { get => _firstName; set => Set(ref _firstName, value); }

        public string LastName { get => _lastName; set => Set(ref _lastName, value); }

        /// <summary>The user's own email address: an edit in the grid changes the user, which the cloud user is made from.</summary>
        public string EmailAddress
        {
            get => User.EmailAddress;
            set
            {
                if (User.EmailAddress != value)
                {
                    User.EmailAddress = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        public bool IsEmailUnique { get => _isEmailUnique; set => Set(ref _isEmailUnique, value); }

        public bool AlreadyExists { get => _alreadyExists; set => Set(ref _alreadyExists, value); }

        /// <summary>A cloud user is known by its email: a user without one, or sharing it with another, can't move.</summary>
        public bool CanMigrate => IsEmailUnique && !string.IsNullOrWhiteSpace(EmailAddress);

        public string Status =>
            AlreadyExists ? "Exists in the cloud" :
            !IsEmailUnique ? "Duplicate email address" :
            string.IsNullOrWhiteSpace(EmailAddress) ? "No email address" : "Ready";

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(name);
            OnPropertyChanged(nameof(Status));
        }

        private void OnPropertyChanged([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
