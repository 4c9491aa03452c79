using System.ComponentModel;
using System.Runtime.CompilerServices;
using ContentManager.DataModel.Security;

namespace ZALVATRO.CloudDatabaseMigrationUtility
{
    /// <summary>
    /// One repository group in the migration grid: whether to migrate it and what the analysis found (a group the cloud
    /// already holds, or a name the cloud holds more than once, which can't be mapped). A change raises PropertyChanged,
    /// so the grid's binding list reports it and the form recolours the rows.
    /// </summary>
    public class MigrateGroupRow : INotifyPropertyChanged
    {
        private bool _migrate;
        private bool _alreadyExists;
        private bool _mappable = true;

        /// <summary>A new row is not selected.</summary>
        public MigrateGroupRow(Group group)
        {
            Group = group;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Group Group { get; }

        public string Name => Group.Name;

        public string Description => Group.Description;

        public bool Migrate { get => _migrate; set => Set(ref _migrate, value); }

        public bool AlreadyExists { get => _alreadyExists; set => Set(ref _alreadyExists, value); }

        public bool Mappable { get => _mappable; set => Set(ref _mappable, value); }

        public string Status =>
            !Mappable ? "Name not unique in the cloud" :
            AlreadyExists ? "Exists in the cloud" : "Ready";

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value))
                return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
        }
    }
}
