using GalaSoft.MvvmLight;
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace ContentManager.UI.PlayerStatus
{
    /// <summary>
    /// A class for displaying a status column in the player status monitor.
    /// </summary>
    public class StatusColumnViewModel : ViewModelBase, ICloneable
    {
        private bool _selected;
        private bool _default;
        private ListSortDirection? _sortDirection;

        /// <summary>
        /// Suggested initial widths in pixels for the fixed columns of the status monitor.
        /// </summary>
        public const int MachineDefaultWidth = 254;
        public const int StatusDefaultWidth = 110;
        public const int VersionDefaultWidth = 110;
        public const int DisplayPowerDefaultWidth = 45;

        /// <summary>
        /// Instantiates a new instance of <see cref="StatusColumnViewModel"/> with default property values.
        /// </summary>
        public StatusColumnViewModel()
        {
            this.HasCaption = true;
            this.CanSort = true;
        }

        /// <summary>
        /// Gets or sets the status column.
        /// </summary>
        public StatusColumn Column { get; set; }

        public int? Width { get; set; }

        public ListSortDirection? SortDirection
        {
            get { return _sortDirection; }
            set
            {
                // A column that cannot sort never keeps a sort direction, so CanSort must be set
                // before SortDirection or the assigned value is dropped.
                _sortDirection = CanSort ? value : default(ListSortDirection?);
            }
        }

        /// <summary>
        /// Gets or sets whether the column is default for the AHV, which means that it cannot be unselected.
        /// </summary>
        [XmlIgnore]
        public bool Default
        {
            get
            {
                return _default;
            }
            set
            {
                // Making a column default forces it selected, writing the field directly so no
                // change notification is raised here.
                if (value)
                {
                    _selected = true;
                }
                _default = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the column is selected.
        /// </summary>
        [XmlIgnore]
        public bool Selected
        {
            get
            {
                return _selected;
            }
            set
            {
                // A default column can only be set to selected; attempts to unselect it are
                // ignored and raise no notification.
                if (!Default || (value && value != _selected))
                {
                    _selected = value;
                    RaisePropertyChanged(nameof(Selected));
                }
            }
        }

        /// <summary>
        /// Gets or sets whether the column can be sorted.
        /// </summary>
        [XmlIgnore]
        public bool CanSort { get; set; }

        [XmlIgnore]
        public bool Localized { get; set; }

        [XmlIgnore]
        public string LocalizedColumnName
        {
            get
            {
                // Looks up a resource keyed "status-" plus the enum name and falls back to the
                // bare enum name when no such resource exists.
                var resource = (string)System.Windows.Application.Current.TryFindResource($"status-{Column.ToString()}");
                return resource ?? Column.ToString();
            }
        }

        [XmlIgnore]
        public bool HasCaption { get; set; }

        /// <summary>
        /// Equality and the hash code depend on Column alone, so two view models of the same column
        /// are the same item in sets and lookups whatever their width, sort or selection.
        /// </summary>
        public override bool Equals(object obj)
        {
            var equal = false;
            if (obj is StatusColumnViewModel other)
            {
                equal = other.Column == Column;
            }
            return equal;
        }

        public override int GetHashCode()
        {
            return Column.GetHashCode();
        }

        public object Clone()
        {
            // The initializer runs in written order: CanSort is still its default true when
            // SortDirection is copied, and Default is copied before Selected so a default clone
            // stays selected.
            return new StatusColumnViewModel()
            {
                Column = Column,
                Default = Default,
                Selected = Selected,
                SortDirection = SortDirection,
                Width = Width,
                Localized = Localized,
                HasCaption = HasCaption,
                CanSort = CanSort
            };
        }
    }
}
