/*
 * Describes one floor of a location import: its source index, what to do with it, the destination
 * index it maps to, and its record count. Each setter raises PropertyChanged only on a real
 * change. ImportLocationsViewModel listens for ImportAction and DestinationIndex to revalidate,
 * and it seeds DestinationIndex from the available floors.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ContentManager.UI.ViewModels.Wayfinding
{
	public class LocationImporterFloor : INotifyPropertyChanged
	{
		public LocationImporterFloor(int index)
		{
			SourceIndex = index;
		}

		public int SourceIndex { get; private set; }

		#region ImportAction

		public FloorImportAction ImportAction
		{
			get { return _importAction; }
			set
			{
				if (_importAction != value)
				{
					_importAction = value;
					RaisePropertyChanged(ImportActionPropertyName);
				}
			}
		}
		public const string ImportActionPropertyName = "ImportAction";
        /// <summary>
        /// Append by default, so every new floor takes part in the import until it is set to
        /// Ignore.
        /// </summary>
        private FloorImportAction _importAction = FloorImportAction.Append;

        public IEnumerable<FloorImportAction> AvailableImportActions
		{
			get
			{
				// Returns a new array on each read, in the order offered to the user.
				return new FloorImportAction[]
				{
					FloorImportAction.Ignore,
					FloorImportAction.Append,
					FloorImportAction.Replace
				};
			}
		}

		#endregion ImportAction

		#region RecordCount


		public const string RecordCountPropertyName = "RecordCount";
		private int _recordCount;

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

		#region DestinationIndex


		public const string DestinationIndexPropertyName = "DestinationIndex";
		/// <summary>
		/// Stays 0 until seeded or chosen, so two floors that are not ignored and both left at 0
		/// are reported as duplicates.
		/// </summary>
		private int _destinationIndex = 0;

		public int DestinationIndex
		{
			get { return _destinationIndex; }
			set
			{
				if (_destinationIndex != value)
				{
					_destinationIndex = value;
					RaisePropertyChanged(DestinationIndexPropertyName);
				}
			}
		}
		#endregion DestinationIndex

		private void RaisePropertyChanged(string propertyName)
		{
			OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}
	}
}
