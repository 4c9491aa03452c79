/*
 * View model for one data field in the chart mapping dialog. It records whether the field is
 * selected and whether it serves as category or value, plus validity flags set by the dialog.
 * IsCategory and IsValue are kept as opposites, and changes to selection or role mark the field
 * dirty.
 */
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Charts;

public class MappingFieldViewModel : MvvmViewModelBase {
    private readonly string _fieldName = null!;
    private bool _isCategory = true;
    private bool _isCategoryValid = true;
    private bool _isSelected;
    private bool _isValue;
    private bool _isValueValid = true;

    public string FieldName {
        get => _fieldName;
        init => SetProperty(ref _fieldName, value);
    }

    public bool IsSelected {
        get => _isSelected;
        set {
            if (SetProperty(ref _isSelected, value)) {
                IsDirty = true;
            }
        }
    }

    public bool IsCategory {
        get => _isCategory;
        set {
            // Setting IsCategory sets IsValue to the opposite, and that setter tries to set
            // IsCategory back. SetProperty returns false for an unchanged value, so the loop stops
            // after one round.
            if (SetProperty(ref _isCategory, value)) {
                IsValue = !value;
                IsDirty = true;
            }
        }
    }

    public bool IsValue {
        get => _isValue;
        set {
            if (SetProperty(ref _isValue, value)) {
                IsCategory = !value;
                IsDirty = true;
            }
        }
    }

    public bool IsCategoryValid {
        get => _isCategoryValid;
        set => SetProperty(ref _isCategoryValid, value);
    }

    public bool IsValueValid {
        get => _isValueValid;
        set => SetProperty(ref _isValueValid, value);
    }

    /// <summary>
    /// The mapping dialog reads and clears this flag. Changes to the validity flags do not set it.
    /// </summary>
    internal bool IsDirty { get; set; }
}
