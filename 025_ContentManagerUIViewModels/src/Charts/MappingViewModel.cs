/*
 * Dialog view model for mapping data fields to chart roles. SetFields builds one field view model
 * per name and subscribes to its changes. Populate then marks the fields used by the given field
 * groups as selected in their category or value role, and clears the dirty flags. Any change to
 * selection, role or chart type re-runs validation. Validation flags extra categories, and extra
 * values on pie charts, as invalid and refreshes whether Accept is enabled. Accept and Cancel
 * close the dialog through a message carrying the result.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Messages;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Charts;

public class MappingViewModel : MvvmViewModelBase {
    private readonly RelayCommand _acceptCommand;

    private ChartType _type;

    public MappingViewModel() {
        FieldViewModels = new ObservableCollection<MappingFieldViewModel>();
        _acceptCommand = new RelayCommand(Accept, CanAccept);
        CancelCommand = new RelayCommand(Cancel);
    }

    public ChartType Type {
        get => _type;
        set {
            if (SetProperty(ref _type, value)) {
                ValidateFields();
            }
        }
    }

    public ObservableCollection<MappingFieldViewModel> FieldViewModels { get; }

    /// <summary>
    /// Reading reports whether any field is dirty, and the private setter writes the same flag to
    /// every field.
    /// </summary>
    public bool AreFieldsDirty {
        get => FieldViewModels.Any(f => f.IsDirty);
        private set {
            foreach (MappingFieldViewModel viewModel in FieldViewModels) {
                viewModel.IsDirty = value;
            }
        }
    }

    public ICommand AcceptCommand => _acceptCommand;

    public ICommand CancelCommand { get; }

    /// <summary>
    /// Exactly one selected category is required. Non-pie charts need at least one selected value
    /// and pie charts exactly one. For example, a pie chart with one category and two values gives
    /// valueCount 2, so Accept stays disabled.
    /// </summary>
    private bool CanAccept() {
        int valueCount = FieldViewModels.Count(f => f.IsSelected && f.IsValue);
        int categoryCount = FieldViewModels.Count(f => f.IsSelected && f.IsCategory);

        return categoryCount == 1 &&
               ((Type != ChartType.Pie && valueCount > 0) || valueCount == 1);
    }

    private void Accept() {
        Messenger.Send(new CloseDialogMessage(true), MessengerId);
    }

    private void Cancel() {
        Messenger.Send(new CloseDialogMessage(false), MessengerId);
    }

    internal void SetFields(IEnumerable<string> fieldNames) {
        // Old items are unsubscribed before the list is cleared, so removed fields no longer
        // trigger validation.
        lock (FieldViewModels) {
            foreach (MappingFieldViewModel viewModel in FieldViewModels) {
                viewModel.PropertyChanged -= Field_PropertyChanged;
            }
            FieldViewModels.Clear();

            foreach (string fieldName in fieldNames) {
                var viewModel = new MappingFieldViewModel { FieldName = fieldName };
                viewModel.PropertyChanged += Field_PropertyChanged;
                FieldViewModels.Add(viewModel);
            }
        }
    }

    /// <summary>
    /// Type is set first so validation uses the new chart type. Selections are then reset, so only
    /// fields named in the given groups end up selected.
    /// </summary>
    public void Populate(ChartType type, params FieldsViewModel[] fieldsList) {
        Type = type;
        lock (FieldViewModels) {
            foreach (MappingFieldViewModel viewModel in FieldViewModels) {
                viewModel.IsSelected = false;
            }

            foreach (FieldsViewModel fields in fieldsList) {
                Populate(fields);
            }

            // This clears the dirty flags raised by the changes made here, so only later user
            // edits count.
            AreFieldsDirty = false;
        }
    }

    private void Populate(FieldsViewModel fields) {
        foreach (FieldViewModel fieldViewModel in fields.FieldViewModels) {
            MappingFieldViewModel? targetViewModel = FindField(fieldViewModel.FieldName);
            if (targetViewModel is not null) {
                targetViewModel.IsSelected = true;
                // Setting IsCategory already flips IsValue, so the following assignment normally
                // finds the value unchanged.
                targetViewModel.IsCategory = fields.IsCategory;
                targetViewModel.IsValue = !fields.IsCategory;
            }
        }
    }

    private MappingFieldViewModel? FindField(string fieldName) {
        // Names are matched exactly, case included. A name with no matching field returns null,
        // and the caller skips it.
        return FieldViewModels.FirstOrDefault(f => string.Equals(f.FieldName, fieldName));
    }

    private void Field_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
        if (!new[] { nameof(MappingFieldViewModel.IsSelected), nameof(MappingFieldViewModel.IsCategory), nameof(MappingFieldViewModel.IsValue) }.Contains(e.PropertyName)) {
            return;
        }

        ValidateFields();
    }

    private void ValidateFields() {
        int categoryCount = 0;
        int valueCount = 0;

        foreach (MappingFieldViewModel field in FieldViewModels) {
            // The handler is detached while the validity flags are written, so changes to this
            // field during the pass do not start another validation.
            field.PropertyChanged -= Field_PropertyChanged;
            field.IsCategoryValid = true;
            field.IsValueValid = true;

            if (field.IsSelected) {
                if (field.IsCategory) {
                    categoryCount++;

                    // The first selected category in list order stays valid, and each later one is
                    // flagged invalid.
                    if (categoryCount > 1) {
                        field.IsCategoryValid = false;
                    }
                }

                // Values are counted only for pie charts, so other chart types never flag a value
                // as invalid.
                if (Type == ChartType.Pie && field.IsValue) {
                    valueCount++;

                    if (valueCount > 1) {
                        field.IsValueValid = false;
                    }
                }
            }

            field.PropertyChanged += Field_PropertyChanged;
        }

        // This re-queries CanAccept so the Accept command reflects the new selection.
        _acceptCommand.NotifyCanExecuteChanged();
    }
}
