/*
 * Holds one floor's export state for a bound view: a fixed index, plus a selection flag and a
 * record count that notify listeners when they change. A floor starts out selected with zero
 * records.
 */
using System;
using System.ComponentModel;

namespace ContentManager.UI.Wayfinding {
	internal class LocationExporterFloor : INotifyPropertyChanged {
		public const string IsSelectedPropertyName = "IsSelected";
		public const string RecordCountPropertyName = "RecordCount";

		public int Index { get; private set; }

		public bool IsSelected {
			get { return _isSelected; }
			set {
				// The equality check stops a redundant assignment, such as the constructor's
				// IsSelected = true, from raising PropertyChanged.
				if (_isSelected != value) {
					_isSelected = value;
					RaisePropertyChanged(IsSelectedPropertyName);
				}
			}
		}
		private bool _isSelected = true;
		
		public int RecordCount {
			get { return _recordCount; }
			set {
				if (_recordCount != value) {
					_recordCount = value;
					RaisePropertyChanged(RecordCountPropertyName);
				}
			}
		}
		private int _recordCount;


		public LocationExporterFloor(int index) {
			IsSelected = true;
			Index = index;
		}

		private void RaisePropertyChanged(string propertyName) {
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
			PropertyChanged?.Invoke(this, e);
		}
	}
}
