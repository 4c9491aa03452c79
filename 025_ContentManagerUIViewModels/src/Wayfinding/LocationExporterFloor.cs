/*
 * Describes one floor in a location export: its fixed index, whether it is included, and how many
 * records it holds. PropertyChanged is raised only when a value really changes.
 */
using System;
using System.ComponentModel;

namespace ContentManager.UI.ViewModels.Wayfinding
{
    public class LocationExporterFloor : INotifyPropertyChanged
    {
        public LocationExporterFloor(int index)
        {
            // _isSelected is already true, so this assignment raises no event; the floor simply
            // starts selected.
            IsSelected = true;
            Index = index;
        }

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public int Index { get; private set; }

        #region IsSelected

        public const string IsSelectedPropertyName = "IsSelected";
        private bool _isSelected = true;

        public bool IsSelected
        {
            get { return _isSelected; }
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

        #region RecordCount


        public const string RecordCountPropertyName = "RecordCount";
        private int _recordCount;

        /// <summary>
        /// Stays 0 until the owner assigns a count.
        /// </summary>
        public int RecordCount
        {
            get { return _recordCount; }
            set
            {
                if (_recordCount != value)
                {
                    _recordCount = value;
                    RaisePropertyChanged(RecordCountPropertyName);
                }
            }
        }
        #endregion RecordCount

        private void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so that a subclass can intercept every change notification. The null-conditional
        /// call skips the raise when no one listens.
        /// </summary>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
