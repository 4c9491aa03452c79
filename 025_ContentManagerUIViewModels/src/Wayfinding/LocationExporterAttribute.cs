/*
 * Abstract base for one selectable attribute of a location export. Subclasses name it, group it by
 * category, give its column headers and produce its values for each asset. Prepare is a hook that
 * takes floor data, and its default does nothing. IsSelected starts true and raises
 * PropertyChanged only when it really changes.
 */
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.DataModel.Wayfinding;
using System.ComponentModel;

namespace ContentManager.UI.ViewModels.Wayfinding
{
	public abstract class LocationExporterAttribute : INotifyPropertyChanged
	{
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

		public abstract string DisplayName { get; }
		public abstract string DisplayCategory { get;}
		public abstract IEnumerable<string> HeaderNames { get; }
		public abstract IEnumerable<string> Values(Asset asset);

		public virtual void Prepare(FloorData floorData)
		{
		}


		#region INotifyPropertyChanged

		protected void RaisePropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		#endregion INotifyPropertyChanged
	}
}
