/*
 * Backs an export dialog in which the user picks floors and attributes. Assigning Attributes or
 * Floors moves the PropertyChanged subscription from the old items to the new ones. Any IsSelected
 * change on a subscribed item then reruns UpdateIsValid, which rebuilds ErrorMessages and sets
 * IsValid. A change of IsValid refreshes SubmitCommand, so the command is enabled only while no
 * error is listed. Submit and Cancel close the dialog by sending a CloseDialogMessage carrying
 * true or false.
 */
using ContentManager.UI.ViewModels.Messages;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace ContentManager.UI.ViewModels.Wayfinding
{
    public class ExportLocationsViewModel : MvvmViewModelBase
    {
        public const string IsFloorListVisiblePropertyName = nameof(IsFloorListVisible);

        /// <summary>
        /// Starts false and stays false until a setter or an IsSelected change runs UpdateIsValid,
        /// so SubmitCommand is disabled before the lists are assigned.
        /// </summary>
        private bool _isValid;
        private readonly RelayCommand _submitCommand;
        private IEnumerable<LocationExporterAttribute> _attributes = Enumerable.Empty<LocationExporterAttribute>();
        private IEnumerable<LocationExporterFloor> _floors = Enumerable.Empty<LocationExporterFloor>();
        private readonly ObservableCollection<string> _errorMessages = new ObservableCollection<string>();

        public ExportLocationsViewModel()
        {
            // CanSubmit reads IsValid, and the IsValid setter calls NotifyCanExecuteChanged so
            // bound controls pick up each new state.
            _submitCommand = new RelayCommand(Submit, CanSubmit);
        }

        public IEnumerable<LocationExporterAttribute> Attributes
        {
            get => _attributes;
            set
            {
                // A null assignment becomes an empty sequence, so the hook loops and the LINQ
                // checks in UpdateIsValid never enumerate null.
                if (value == null)
                {
                    value = Enumerable.Empty<LocationExporterAttribute>();
                }

                // This is a reference comparison: assigning the same instance again does nothing,
                // while a different instance with equal items is still rehooked and revalidated.
                // Unhooking before the swap stops items of the old list from triggering validation
                // of the new one.
                if (_attributes != value)
                {
                    UnhookAttributes();
                    _attributes = value;
                    HookAttributes();

                    OnPropertyChanged(nameof(Attributes));

                    UpdateIsValid();
                }
            }
        }

        private void HookAttributes()
        {
            foreach (var item in Attributes)
            {
                item.PropertyChanged += Attribute_PropertyChanged;
            }
        }

        private void Attribute_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LocationExporterAttribute.IsSelected))
            {
                UpdateIsValid();
            }
        }

        private void UnhookAttributes()
        {
            foreach (var item in Attributes)
            {
                item.PropertyChanged -= Attribute_PropertyChanged;
            }
        }

        public IEnumerable<LocationExporterFloor> Floors
        {
            get => _floors;
            set
            {
                if (value == null)
                {
                    value = Enumerable.Empty<LocationExporterFloor>();
                }

                if (_floors != value)
                {
                    UnhookFloors();
                    _floors = value;
                    HookFloors();

                    OnPropertyChanged(nameof(Floors));
                    // IsFloorListVisible is derived from the floor count, so it must be
                    // re-announced whenever the list is replaced.
                    OnPropertyChanged(IsFloorListVisiblePropertyName);

                    UpdateIsValid();
                }
            }
        }

        private void HookFloors()
        {
            foreach (var item in Floors)
            {
                item.PropertyChanged += Floor_PropertyChanged;
            }
        }

        private void UnhookFloors()
        {
            foreach (var item in Floors)
            {
                item.PropertyChanged -= Floor_PropertyChanged;
            }
        }

        private void Floor_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(LocationExporterFloor.IsSelected))
            {
                UpdateIsValid();
            }
        }

        /// <summary>
        /// The floor list is shown only for two or more floors; with zero or one floor
        /// UpdateIsValid also skips the floor rule.
        /// </summary>
        public bool IsFloorListVisible => _floors.Count() > 1;

        private void UpdateIsValid()
        {
            // Messages are rebuilt from scratch on each call. Example: three floors with none
            // selected and two attributes with one selected yield only the floor message, so
            // IsValid becomes false; with a single floor the same attributes yield no message and
            // IsValid becomes true.
            _errorMessages.Clear();

            if (IsFloorListVisible && !Floors.Any(floor => floor.IsSelected))
            {
                _errorMessages.Add("At least one floor must be selected.");
            }

            if (!Attributes.Any(attribute => attribute.IsSelected))
            {
                _errorMessages.Add("At least one attribute must be selected.");
            }

            IsValid = !_errorMessages.Any();
        }

        public bool IsValid
        {
            get => _isValid;
            private set
            {
                if (SetProperty(ref _isValid, value))
                {
                    _submitCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public void SelectAllFloors()
        {
            foreach (var floor in Floors)
            {
                floor.IsSelected = true;
            }
        }

        public void SelectAllAttributes()
        {
            foreach (var item in Attributes)
            {
                item.IsSelected = true;
            }
        }

        public void Cancel()
        {
            Close(false);
        }

        public void Submit()
        {
            Close(true);
        }

        /// <summary>
        /// Submit passes true and Cancel passes false; the CloseDialogMessage is sent through
        /// Messenger together with MessengerId.
        /// </summary>
        private void Close(bool? dialogResult)
        {
            Messenger.Send(new CloseDialogMessage(dialogResult), MessengerId);
        }

        public RelayCommand SubmitCommand => _submitCommand;

        private bool CanSubmit()
        {
            return IsValid;
        }

        public ObservableCollection<string> ErrorMessages => _errorMessages;
    }
}
