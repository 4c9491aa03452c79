/*
 * View model for the export-locations dialog. It holds the attributes and floors the user picks
 * from and subscribes to each item's PropertyChanged event. Any change to a selection rebuilds
 * ErrorMessages and recomputes IsValid. SubmitCommand can run only while IsValid is true. Cancel
 * and Submit broadcast a CloseDialogMessage carrying the result, which the dialog turns into its
 * DialogResult.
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
    internal class ExportLocationsViewModel : ViewModelBase
    {
        #region Attributes

        public const string AttributesPropertyName = "Attributes";
        /// <summary>
        /// Starts empty rather than null, so the hook, validation and select-all loops can always
        /// enumerate it.
        /// </summary>
        private IEnumerable<LocationExporterAttribute> _attributes = Enumerable.Empty<LocationExporterAttribute>();

        public IEnumerable<LocationExporterAttribute> Attributes
        {
            get => _attributes;
            set
            {
                // Null becomes an empty sequence. The check that follows compares references, so
                // assigning the same instance again does nothing, but a new sequence with the same
                // items is rehooked.
                value = value ?? Enumerable.Empty<LocationExporterAttribute>();
                if (_attributes != value)
                {
                    // Must run while Attributes still returns the old items, so that they stop
                    // triggering validation.
                    UnhookAttributes();

                    _attributes = value;

                    HookAttributes();

                    RaisePropertyChanged(AttributesPropertyName);
                    UpdateIsValid();
                }
            }
        }

        private void HookAttributes()
        {
            foreach (LocationExporterAttribute attribute in Attributes)
            {
                attribute.PropertyChanged += Attribute_PropertyChanged;
            }
        }

        private void Attribute_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to the selection affect validation.
            if (e.PropertyName == LocationExporterAttribute.IsSelectedPropertyName)
            {
                UpdateIsValid();
            }
        }

        private void UnhookAttributes()
        {
            foreach (LocationExporterAttribute attribute in Attributes)
            {
                attribute.PropertyChanged -= Attribute_PropertyChanged;
            }
        }

        #endregion Attributes

        #region Floors

        private IEnumerable<LocationExporterFloor> _floors = Enumerable.Empty<LocationExporterFloor>();
        public const string FloorsPropertyName = "Floors";
        public const string IsFloorListVisiblePropertyName = "IsFloorListVisible";

        public IEnumerable<LocationExporterFloor> Floors
        {
            get => _floors;
            set
            {
                value = value ?? Enumerable.Empty<LocationExporterFloor>();
                if (_floors != value)
                {
                    UnhookFloors();

                    _floors = value;

                    HookFloors();

                    RaisePropertyChanged(FloorsPropertyName);
                    RaisePropertyChanged(IsFloorListVisiblePropertyName);
                    UpdateIsValid();
                }
            }
        }

        private void HookFloors()
        {
            foreach (LocationExporterFloor floor in Floors)
            {
                floor.PropertyChanged += Floor_PropertyChanged;
            }
        }

        private void UnhookFloors()
        {
            foreach (LocationExporterFloor floor in Floors)
            {
                floor.PropertyChanged -= Floor_PropertyChanged;
            }
        }

        private void Floor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Compared against a literal string, not a constant.
            if (e.PropertyName == "IsSelected")
            {
                UpdateIsValid();
            }
        }

        /// <summary>
        /// Enumerates the floors on every call. With zero or one floor the list is hidden, and
        /// floor selection is not validated at all.
        /// </summary>
        public bool IsFloorListVisible => _floors.Count() > 1;

        #endregion Floors

        #region Validation

        private readonly ObservableCollection<string> _errorMessages = new ObservableCollection<string>();

        public ObservableCollection<string> ErrorMessages => _errorMessages;

        /// <summary>
        /// Rebuilds every message from scratch. Example: three floors with none selected and no
        /// attribute selected give two messages and IsValid false. A single floor with one
        /// attribute selected gives no messages.
        /// </summary>
        private void UpdateIsValid()
        {
            _errorMessages.Clear();

            if (IsFloorListVisible)
            {
                if (!Floors.Any(floor => floor.IsSelected))
                {
                    _errorMessages.Add("At least one floor must be selected.");
                }
            }

            if (!Attributes.Any(attribute => attribute.IsSelected))
            {
                _errorMessages.Add("At least one attribute must be selected.");
            }

            IsValid = !_errorMessages.Any();
        }

        private bool _isValid;

        public const string IsValidPropertyName = "IsValid";

        public bool IsValid
        {
            get => _isValid;
            private set
            {
                // Raises PropertyChanged only on a real change.
                if (_isValid != value)
                {
                    _isValid = value;
                    RaisePropertyChanged(IsValidPropertyName);
                }
            }
        }

        #endregion

        #region Command Handlers

        /// <summary>
        /// Each floor raises its own change, so UpdateIsValid runs once per floor that flips.
        /// </summary>
        public void SelectAllFloors()
        {
            foreach (LocationExporterFloor floor in Floors)
            {
                floor.IsSelected = true;
            }
        }

        public void SelectAllAttributes()
        {
            foreach (LocationExporterAttribute attribute in Attributes)
            {
                attribute.IsSelected = true;
            }
        }

        public void Cancel()
        {
            Close(dialogResult: false);
        }

        public void Submit()
        {
            Close(dialogResult: true);
        }

        /// <summary>
        /// Broadcast to every CloseDialogMessage listener on the default Messenger. The dialog is
        /// closed by its handler, not here.
        /// </summary>
        private void Close(bool? dialogResult)
        {
            Messenger.Default.Send(new CloseDialogMessage(dialogResult));
        }

        #endregion Command Handlers

        #region Command

        public ExportLocationsViewModel()
        {
            // CanSubmit reads the cached IsValid, so validation must have run for the command to
            // become enabled.
            _submitCommand = new RelayCommand(Submit, CanSubmit);
        }

        private readonly ICommand _submitCommand;

        public ICommand SubmitCommand => _submitCommand;

        private bool CanSubmit() => IsValid;

        #endregion Command
    }
}
