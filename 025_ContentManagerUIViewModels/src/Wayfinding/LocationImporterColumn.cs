/*
 * Abstract base for one source column in a location import. A column starts selected, with its
 * destination name equal to its source name. Subclasses supply DisplayCategory and may override
 * CanProvideDestination. ImportLocationsViewModel watches IsSelected and DestinationName to rerun
 * validation.
 */
using System;
using System.ComponentModel;

namespace ContentManager.UI.ViewModels.Wayfinding
{
	public abstract class LocationImporterColumn : INotifyPropertyChanged
	{
		/// <param name="name">The name of the column from the source file.</param>
		/// <param name="index">The index of the column in the source file.</param>
		public LocationImporterColumn(string name, int index)
		{
			// Both names start as the file's column name, so an untouched column maps to a
			// destination of the same name.
			SourceName = DestinationName = name;
			Index = index;
		}


		/// <summary>
		/// Used to describe the category of import column.  All columns must
		/// supply a display category.
		/// </summary>
		public abstract string DisplayCategory { get; }

		public string SourceName { get; private set; }
		public int Index { get; private set; }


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
		public const string IsSelectedPropertyName = "IsSelected";
		private bool _isSelected = true;

		/// <summary>
		/// False here. When it is false, the import view model checks duplicates by SourceName and
		/// ignores DestinationName. The base class never raises a change under this property name.
		/// </summary>
		public virtual bool CanProvideDestination
		{
			get { return false; }
		}
		public const string CanProvideDestinationPropertyName = "CanProvideDestination";

		public string DestinationName
		{
			get { return _destinationName; }
			set
			{
				// Null becomes an empty string, so the property is never null and setting null
				// twice raises only once.
				if (value == null)
					value = String.Empty;

				if (_destinationName != value)
				{
					_destinationName = value;
					RaisePropertyChanged(DestinationNamePropertyName);
				}
			}
		}
		public const string DestinationNamePropertyName = "DestinationName";
        private string _destinationName = String.Empty;

		public bool SourceNameEquals(string name)
		{
			// Compares case-insensitively in the invariant culture, the same way destination
			// duplicates are grouped.
			return String.Equals(SourceName, name, StringComparison.InvariantCultureIgnoreCase);
		}


		#region INotifyPropertyChanged

		protected void RaisePropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}

		#endregion INotifyPropertyChanged
	}
}
