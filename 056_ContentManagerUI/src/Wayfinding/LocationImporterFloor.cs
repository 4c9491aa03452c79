/*
 * Describes one floor found in the import data and how it should be brought in. It holds the
 * floor's source index, the chosen import action (Append unless changed), its record count and the
 * destination floor index it maps to. Each editable property raises PropertyChanged only when its
 * value actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ContentManager.UI.Wayfinding {
	internal class LocationImporterFloor : INotifyPropertyChanged {
		public const string ImportActionPropertyName = "ImportAction";
		public const string RecordCountPropertyName = "RecordCount";
		public const string DestinationIndexPropertyName = "DestinationIndex";
		

		public int SourceIndex { get; private set; }

		public FloorImportAction ImportAction {
			get { return _importAction; }
			set {
				if (_importAction != value) {
					_importAction = value;
					RaisePropertyChanged(ImportActionPropertyName);
				}
			}
		}
		private FloorImportAction _importAction = FloorImportAction.Append;

		/// <summary>
		/// A new array is returned on every read, and its order is the order a bound list shows the
		/// actions in.
		/// </summary>
		public IEnumerable<FloorImportAction> AvailableImportActions {
			get {
				//define the order to use in the UI:
				return new[] {
					FloorImportAction.Ignore,
					FloorImportAction.Append,
					FloorImportAction.Replace
				};
			}
		}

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

		public int DestinationIndex {
			get { return _destinationIndex; }
			set {
				if (_destinationIndex != value) {
					_destinationIndex = value;
					RaisePropertyChanged(DestinationIndexPropertyName);
				}
			}
		}
		private int _destinationIndex;

		public LocationImporterFloor(int index) {
			SourceIndex = index;
		}

		private void RaisePropertyChanged(string propertyName) {
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e) {
			// Copying the handler to a local first means an unsubscribe between the null check and
			// the call cannot leave a null delegate to invoke.
			var copy = PropertyChanged;
			if (copy != null) {
				copy(this, e);
			}
		}
	}
}
