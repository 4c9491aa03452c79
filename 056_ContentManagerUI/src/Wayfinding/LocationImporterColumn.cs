/*
 * Base for one source column in a location import. It keeps the column's source name and position,
 * whether the column is selected, and an editable destination name, and raises PropertyChanged for
 * the last two. Subclasses supply DisplayCategory and may override CanProvideDestination, which is
 * false here.
 */
using System;
using System.ComponentModel;

namespace ContentManager.UI.Wayfinding {
	internal abstract class LocationImporterColumn : INotifyPropertyChanged {
		public const string IsSelectedPropertyName = "IsSelected";
		public const string CanProvideDestinationPropertyName = "CanProvideDestination";
		public const string DestinationNamePropertyName = "DestinationName";


		public string SourceName { get; private set; }

		public int Index { get; private set; }

		public bool IsSelected {
			get { return _isSelected; }
			set {
				if (_isSelected != value) {
					_isSelected = value;
					RaisePropertyChanged(IsSelectedPropertyName);
				}
			}
		}
		private bool _isSelected = true;

		public virtual bool CanProvideDestination {
			get { return false; }
		}
		public string DestinationName {
			get { return _destinationName; }
			set {
				// Null is stored as an empty string, so DestinationName never returns null.
				if (value == null) {
					value = string.Empty;
				}
				if (_destinationName != value) {
					_destinationName = value;
					RaisePropertyChanged(DestinationNamePropertyName);
				}
			}
		}
		private string _destinationName = string.Empty;

		public abstract string DisplayCategory { get; }

		public bool SourceNameEquals(string name) {
			return string.Equals(SourceName, name, StringComparison.InvariantCultureIgnoreCase);
		}

		public LocationImporterColumn(string name, int index) {
			// The chained assignment gives SourceName the raw name, while DestinationName goes
			// through its setter. A null name therefore leaves SourceName null and DestinationName
			// empty.
			SourceName = DestinationName = name;
			Index = index;
		}

		protected void RaisePropertyChanged(string propertyName) {
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
			var copy = PropertyChanged;
			if (copy != null) {
				copy(this, e);
			}
		}
	}
}
