/*
 * Backs a location import dialog in which the user maps source file columns and floors to
 * destination columns and floor indexes. The view model subscribes to PropertyChanged on every
 * column and floor it is given. Any relevant change reruns UpdateIsValid, which rebuilds
 * ErrorMessages and sets IsValid. IsValid in turn enables SubmitCommand, and Submit or Cancel
 * closes the dialog by sending a CloseDialogMessage. Floors should be assigned before
 * AvailableDestinationFloors, since only that setter seeds each floor's DestinationIndex.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using ContentManager.UI.ViewModels.Messages;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Wayfinding
{
	public class ImportLocationsViewModel : MvvmViewModelBase
	{
		public ImportLocationsViewModel()
		{
			_submitCommand = new RelayCommand(Submit, CanSubmit);
		}


		#region Columns

		public IEnumerable<LocationImporterColumn> Columns
		{
			get { return _columns; }
			set
			{
				// Null is stored as an empty sequence, so later enumeration never meets null.
				if (value == null)
					value = Enumerable.Empty<LocationImporterColumn>();

				if (!ReferenceEquals(_columns, value))
				{
					// Handlers move from the old columns to the new ones, so edits to discarded
					// columns no longer trigger validation. The new set is validated at once.
					UnhookColumns();
					_columns = value;
					HookColumns();
					OnPropertyChanged("Columns");
					UpdateIsValid();
				}
			}
		}
		private IEnumerable<LocationImporterColumn> _columns = Enumerable.Empty<LocationImporterColumn>();

		private void HookColumns()
		{
			foreach (var column in Columns)
				column.PropertyChanged += Column_PropertyChanged;
		}
		private void Column_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Only these two properties affect column validation; other changes are ignored.
				case "DestinationName":
				case "IsSelected":
					UpdateIsValid();
					break;

				default:
					break;
			}
		}

		private void UnhookColumns()
		{
			foreach (var column in Columns)
				column.PropertyChanged -= Column_PropertyChanged;
		}

		#endregion Columns


		#region Floors

		public IEnumerable<LocationImporterFloor> Floors
		{
			get { return _floors; }
			set
			{
				if (value == null)
					value = Enumerable.Empty<LocationImporterFloor>();

				if (!ReferenceEquals(_floors, value))
				{
					UnhookFloors();
					_floors = value;
                    HookFloors();

                    OnPropertyChanged("Floors");
                    UpdateIsValid();
                }
            }
        }
        private IEnumerable<LocationImporterFloor> _floors = Enumerable.Empty<LocationImporterFloor>();

		private void HookFloors()
		{
			foreach (var floor in Floors)
				floor.PropertyChanged += Floor_PropertyChanged;
		}

		private void UnhookFloors()
		{
			foreach (var floor in Floors)
				floor.PropertyChanged -= Floor_PropertyChanged;
		}

		private void Floor_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// A floor's target index and whether it is ignored are the only inputs to floor
				// validation.
				case "DestinationIndex":
				case "ImportAction":
					UpdateIsValid();
					break;

				default:
					break;
			}
		}

		#endregion Floors


		#region AvailableDestinationFloors

		public IEnumerable<int> AvailableDestinationFloors
		{
			get { return _availableDestinationFloors; }
			set
			{
				if (value == null)
					value = Enumerable.Empty<int>();

				if (!ReferenceEquals(_availableDestinationFloors, value))
				{
					_availableDestinationFloors = value;
					OnPropertyChanged("AvailableDestinationFloors");

					// Seeding runs only here, so floors assigned later keep their own
					// DestinationIndex.
					SetInitialDestinationFloors();
				}
			}
		}
		private IEnumerable<int> _availableDestinationFloors = Enumerable.Empty<int>();

		private void SetInitialDestinationFloors()
		{
			// An empty list leaves every floor's index as it is.
			if (!AvailableDestinationFloors.Any())
				return;

			foreach (LocationImporterFloor floor in Floors)
			{
				// Each assignment raises DestinationIndex and so reruns validation. Example: with
				// available floors 0, 1, 2 and source floors 0, 1, 3, the destinations become 0,
				// 1, 0, which is reported as a duplicate.
				floor.DestinationIndex = AvailableDestinationFloors.Contains(floor.SourceIndex) ?
					floor.SourceIndex : 0;
			}
		}

		#endregion AvailableDestinationFloors


		#region AvailableDestinationColumns

		public IEnumerable<string> AvailableDestinationColumns
		{
			get { return _availableDestinationColumns; }
			set
			{
				if (value == null)
					value = Enumerable.Empty<string>();

				// These names are only offered as choices; changing them does not rerun
				// validation.
				SetProperty(ref _availableDestinationColumns, value, "AvailableDestinationColumns");
			}
		}
		private IEnumerable<string> _availableDestinationColumns = Enumerable.Empty<string>();

		#endregion AvailableDestinationColumns


		private void UpdateIsValid()
		{
			// Messages are rebuilt from scratch on each run, floor errors first, then column
			// errors.
			_errorMessages.Clear();
			ValidateFloors();
			ValidateColumns();

			// IsValid starts false and is only recomputed when Columns, Floors or one of their
			// watched properties changes.
			IsValid = !_errorMessages.Any();
		}

		private void ValidateFloors()
		{
			// Any floor whose action is not Ignore takes part. With none, a single error is added
			// and the duplicate check is skipped.
			IEnumerable<LocationImporterFloor> selectedFloors = Floors.Where
			(
				floor => floor.ImportAction != FloorImportAction.Ignore
			);

			if (selectedFloors.Any())
			{
				ValidateDuplicateFloors(selectedFloors);
			}
			else
			{
				_errorMessages.Add("At least one floor must be selected");
			}
		}

		private void ValidateDuplicateFloors(IEnumerable<LocationImporterFloor> floors)
		{
			// One message is added for each shared destination index, shown one-based: two floors
			// going to index 2 are reported as floor index 3.
			IEnumerable<int> duplicateDestinationIndexes = floors
				.GroupBy(floor => floor.DestinationIndex)
				.Where(g => g.Count() > 1)
				.Select(g => g.Key);

			foreach (int duplicateDestinationIndex in duplicateDestinationIndexes)
			{
				string errorMessage = String.Format
				(
					"More than one floor imports into the destination floor index {0}. Each floor must import into a distinct floor.",
					duplicateDestinationIndex + 1
				);
				_errorMessages.Add(errorMessage);
			}
		}

		private void ValidateColumns()
		{
			// Unselected columns are left out of both checks.
			IEnumerable<LocationImporterColumn> selectedColumns = Columns.Where
			(
				column => column.IsSelected
			);

			if (selectedColumns.Any())
			{
				ValidateDuplicateDestinationColumns(selectedColumns);
			}
			else
			{
				_errorMessages.Add("At least one column must be selected");
			}
		}

		private void ValidateDuplicateDestinationColumns(IEnumerable<LocationImporterColumn> columns)
		{
			// Grouping ignores case in the invariant culture, so "Room" and "room" clash. The
			// message shows the group key, which is the first of those spellings.
			IEnumerable<string> duplicateDestinationNames = columns
				.GroupBy(column => DestinationName(column), StringComparer.InvariantCultureIgnoreCase)
				.Where(g => g.Count() > 1)
				.Select(g => g.Key);

			foreach (string duplicateDestinationName in duplicateDestinationNames)
			{
				string errorMessage = String.Format
				(
					"More than one column imports into the destination column \"{0}\". Each column must import into a distinct column.",
					duplicateDestinationName
				);
				_errorMessages.Add(errorMessage);
			}
		}

		private string DestinationName(LocationImporterColumn column)
		{
			// A column that cannot supply a destination is checked under its source name.
			return column.CanProvideDestination ? column.DestinationName : column.SourceName;
		}


		public bool IsValid
		{
			get { return _isValid; }
			private set
			{
				// Only an actual change re-queries SubmitCommand, which keeps the submit action in
				// step with ErrorMessages.
				if (SetProperty(ref _isValid, value, "IsValid"))
					_submitCommand.NotifyCanExecuteChanged();
			}
		}
		private bool _isValid;


		public void Cancel()
		{
			Close(false);
		}

		public void Submit()
		{
			Close(true);
		}

		/// <summary>
		/// The message carries true, false or null and is sent under this view model's MessengerId
		/// token.
		/// </summary>
		private void Close(bool? dialogResult)
		{
			Messenger.Send(new CloseDialogMessage(dialogResult), MessengerId);
		}


		public RelayCommand SubmitCommand
		{
			get { return _submitCommand; }
		}
		private readonly RelayCommand _submitCommand;

		private bool CanSubmit()
		{
			return IsValid;
		}


		public ObservableCollection<string> ErrorMessages
		{
			get { return _errorMessages; }
		}
		private readonly ObservableCollection<string> _errorMessages = new ObservableCollection<string>();
	}
}
