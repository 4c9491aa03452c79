/*
 * View model for the import-locations dialog. It maps source columns to destination names and
 * source floors to destination floor indices. It subscribes to each column and floor, so that
 * changes to a destination, selection or import action revalidate. Validation requires at least
 * one selected column and at least one floor that is not ignored. No two of these may share a
 * destination: columns are compared by name ignoring case, floors by index. IsValid gates
 * SubmitCommand and asks WPF to requery commands. Setting AvailableDestinationFloors assigns
 * initial destinations to the current Floors, so Floors must be set first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

using ContentManager.UI.Controls;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;

namespace ContentManager.UI.Wayfinding
{
    internal class ImportLocationsViewModel : ViewModelBase
    {
        #region Columns

        /// <summary>
        /// Kept non-null so that hooking and validation can always enumerate it.
        /// </summary>
        private IEnumerable<LocationImporterColumn> _columns = Enumerable.Empty<LocationImporterColumn>();
        public const string ColumnsPropertyName = "Columns";

        public IEnumerable<LocationImporterColumn> Columns
        {
            get => _columns;
            set
            {
                // Null becomes empty. The check that follows compares references, not contents.
                value = value ?? Enumerable.Empty<LocationImporterColumn>();
                if (_columns != value)
                {
                    // Detaches the old columns before the field changes, while Columns still
                    // returns them.
                    UnhookColumns();

                    _columns = value;

                    HookColumns();

                    RaisePropertyChanged(ColumnsPropertyName);
                    UpdateIsValid();
                }
            }
        }

        private void HookColumns()
        {
            foreach (LocationImporterColumn column in Columns)
            {
                column.PropertyChanged += Column_PropertyChanged;
            }
        }

        /// <summary>
        /// Only the destination name and the selection affect column validation.
        /// </summary>
        private void Column_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DestinationName":
                case "IsSelected":
                    UpdateIsValid();
                    break;
            }
        }

        private void UnhookColumns()
        {
            foreach (LocationImporterColumn floor in Columns)
            {
                floor.PropertyChanged -= Column_PropertyChanged;
            }
        }

        #endregion Columns

        #region Floors

        /// <summary>
        /// Starts empty, so SetInitialDestinationFloors has nothing to update until floors are
        /// assigned.
        /// </summary>
        private IEnumerable<LocationImporterFloor> _floors = Enumerable.Empty<LocationImporterFloor>();
        public string FloorsPropertyName = "Floors";

        public IEnumerable<LocationImporterFloor> Floors
        {
            get => _floors;
            set
            {
                value = value ?? Enumerable.Empty<LocationImporterFloor>();
                if (_floors != value)
                {
                    UnhookFloors();

                    _floors = value;

                    HookFloors();

                    RaisePropertyChanged(FloorsPropertyName);
                    UpdateIsValid();
                }
            }
        }

        private void HookFloors()
        {
            foreach (LocationImporterFloor floor in Floors)
            {
                floor.PropertyChanged += Floor_PropertyChanged;
            }
        }

        private void UnhookFloors()
        {
            foreach (LocationImporterFloor floor in Floors)
            {
                floor.PropertyChanged -= Floor_PropertyChanged;
            }
        }

        /// <summary>
        /// Only a change of target index or of import action affects floor validation.
        /// </summary>
        private void Floor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "DestinationIndex":
                case "ImportAction":
                    UpdateIsValid();
                    break;
            }
        }

        private IEnumerable<int> _availableDestinationFloors = Enumerable.Empty<int>();
        public const string AvailableDestinationFloorsPropertyName = "AvailableDestinationFloors";

        public IEnumerable<int> AvailableDestinationFloors
        {
            get => _availableDestinationFloors;
            set
            {
                value = value ?? Enumerable.Empty<int>();
                if (_availableDestinationFloors != value)
                {
                    _availableDestinationFloors = value;
                    RaisePropertyChanged(AvailableDestinationFloorsPropertyName);
                    // Runs after the change notification and updates the floors assigned at that
                    // moment. Floors assigned later keep their own destination index.
                    SetInitialDestinationFloors();
                }
            }
        }

        /// <summary>
        /// An empty set leaves every floor as it is. Otherwise, example: with available {0,1,2}, a
        /// floor with SourceIndex 1 gets 1, and one with SourceIndex 3 falls back to 0. Several
        /// unmatched floors therefore all land on 0, which ValidateDuplicateFloors reports unless
        /// all but one are set to Ignore.
        /// </summary>
        private void SetInitialDestinationFloors()
        {
            if (!AvailableDestinationFloors.Any())
            {
                return;
            }

            foreach (LocationImporterFloor floor in Floors)
            {
                floor.DestinationIndex = AvailableDestinationFloors.Contains(floor.SourceIndex) ? floor.SourceIndex : 0;
            }
        }

        #endregion Floors

        #region AvailableDestinationColumns

        private IEnumerable<string> _availableDestinationColumns = Enumerable.Empty<string>();

        public IEnumerable<string> AvailableDestinationColumns
        {
            get => _availableDestinationColumns;
            set
            {
                value = value ?? Enumerable.Empty<string>();
                if (_availableDestinationColumns != value)
                {
                    _availableDestinationColumns = value;
                    RaisePropertyChanged(AvailableDestinationColumnsPropertyName);
                }
            }
        }

        public const string AvailableDestinationColumnsPropertyName = "AvailableDestinationColumns";

        #endregion AvailableDestinationColumns

        #region Validation

        private readonly ObservableCollection<string> _errorMessages = new ObservableCollection<string>();

        /// <summary>
        /// Clears the messages and then runs both checks, so floor and column errors appear
        /// together and in that order.
        /// </summary>
        private void UpdateIsValid()
        {
            _errorMessages.Clear();

            ValidateFloors();
            ValidateColumns();

            IsValid = !_errorMessages.Any();
        }

        private void ValidateFloors()
        {
            // Floors set to Ignore are left out of both the "at least one" check and the duplicate
            // check.
            IEnumerable<LocationImporterFloor> selectedFloors =
                Floors.Where(floor => floor.ImportAction != FloorImportAction.Ignore);

            if (selectedFloors.Any())
            {
                ValidateDuplicateFloors(selectedFloors);
            }
            else
            {
                _errorMessages.Add("At least one floor must be selected");
            }
        }

        /// <summary>
        /// Groups by DestinationIndex and reports each shared index once, however many floors share
        /// it. Example: three floors targeting index 0 give a single message that names index 1.
        /// </summary>
        private void ValidateDuplicateFloors(IEnumerable<LocationImporterFloor> floors)
        {
            IEnumerable<int> duplicates = floors
                .GroupBy(floor => floor.DestinationIndex)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key);

            foreach (int duplicate in duplicates)
            {
                _errorMessages.Add(
                    string.Format(
                        "More than one floor imports into the destination floor index {0}. Each floor must import into a distinct floor.",
                        duplicate + 1)); // + 1, since the display order is 1-indexed
            }
        }

        /// <summary>
        /// Only selected columns count, so unselected columns may share a destination.
        /// </summary>
        private void ValidateColumns()
        {
            IEnumerable<LocationImporterColumn> selectedColumns = Columns.Where(column => column.IsSelected);

            if (selectedColumns.Any())
            {
                ValidateDuplicateDestinationColumns(selectedColumns);
            }
            else
            {
                _errorMessages.Add("At least one column must be selected");
            }
        }

        /// <summary>
        /// Grouping uses the invariant culture and ignores case, so "Name" and "name" collide. The
        /// key reported is the spelling of the first column in that group.
        /// </summary>
        private void ValidateDuplicateDestinationColumns(IEnumerable<LocationImporterColumn> columns)
        {
            IEnumerable<string> duplicates = columns
                .GroupBy(column => DestinationName(column), StringComparer.InvariantCultureIgnoreCase)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key);

            foreach (string duplicate in duplicates)
            {
                _errorMessages.Add(
                    string.Format(
                        "More than one column imports into the destination column \"{0}\". Each column must import into a distinct column.",
                        duplicate));
            }
        }

        /// <summary>
        /// A column that cannot provide a destination is compared by its SourceName, so it can
        /// still collide with another column's destination name.
        /// </summary>
        private string DestinationName(LocationImporterColumn column)
        {
            return column.CanProvideDestination
                ? column.DestinationName
                : column.SourceName;
        }

        private bool _isValid;

        public const string IsValidPropertyName = "IsValid";

        public bool IsValid
        {
            get => _isValid;
            private set
            {
                if (_isValid != value)
                {
                    _isValid = value;
                    // Makes WPF re-evaluate CanExecute at once, so the Submit button follows a
                    // validity change without waiting for other input.
                    CommandManager.InvalidateRequerySuggested();
                    RaisePropertyChanged(IsValidPropertyName);
                }
            }
        }

        #endregion

        #region Commands

        public void Cancel()
        {
            Close(dialogResult: false);
        }

        public void Submit()
        {
            Close(dialogResult: true);
        }

        private void Close(bool? dialogResult)
        {
            Messenger.Default.Send(new CloseDialogMessage(dialogResult));
        }

        #endregion Commands

        #region Command

        public ImportLocationsViewModel()
        {
            // Submit runs only while CanSubmit, and so IsValid, is true.
            _submitCommand = new RelayCommand(Submit, CanSubmit);
        }

        private readonly ICommand _submitCommand;

        public ICommand SubmitCommand => _submitCommand;

        private bool CanSubmit() => IsValid;

        /// <summary>
        /// Rebuilt on every validation pass. Bindings see the Clear and each Add as collection
        /// changes.
        /// </summary>
        public ObservableCollection<string> ErrorMessages => _errorMessages;

        #endregion Command
    }
}
