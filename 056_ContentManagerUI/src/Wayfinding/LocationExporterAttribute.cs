/*
 * Abstract base for one attribute that can be included in a location export. A subclass supplies
 * the display name and category, the header names, and the values for each asset, and may override
 * Prepare to take per-floor data first. IsSelected starts true and raises PropertyChanged only
 * when it actually changes; the export view model listens for that to revalidate.
 */
using System.Collections.Generic;
using System.ComponentModel;

using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;

namespace ContentManager.UI.Wayfinding
{
    internal abstract class LocationExporterAttribute : INotifyPropertyChanged
    {
        public abstract string DisplayName { get; }

        public abstract string DisplayCategory { get; }

        /// <summary>
        /// The base does nothing, so subclasses that need no per-floor setup do not override it.
        /// </summary>
        public virtual void Prepare(FloorData floorData)
        {
        }

        public abstract IEnumerable<string> HeaderNames { get; }

        public abstract IEnumerable<string> Values(Asset asset);

        #region IsSelected

        /// <summary>
        /// Starts true, so every attribute is selected when shown and the export check for "at
        /// least one attribute" passes at once if any attributes exist.
        /// </summary>
        private bool _isSelected = true;
        public const string IsSelectedPropertyName = "IsSelected";

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    RaisePropertyChanged(IsSelectedPropertyName);
                }
            }
        }

        #endregion IsSelected

        protected void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Takes a snapshot of the handler with the null-conditional operator, so having no
            // subscribers is not an error.
            PropertyChanged?.Invoke(this, e);
        }
    }
}
