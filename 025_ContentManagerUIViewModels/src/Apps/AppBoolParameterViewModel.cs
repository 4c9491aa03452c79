/*
 * Edits one app parameter as a boolean, reading and writing it either as true/false text or as an
 * integer, depending on the control's data type. The constructor seeds the value from the current
 * value, or else from the markup-evaluated fallback. Every real change to BoolValue raises its
 * property notification, hands the new value to the activation manager, and then raises
 * ParameterValueChanged.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZALVATRO.Import.Apps;

namespace ContentManager.UI.ViewModels.Apps;

public class AppBoolParameterViewModel : AppParameterViewModel, IAppActivationParameter
{
    private bool _boolValue;
    /// <summary>
    /// Receives the dependents registered through AddDependentParameter, and is told each new
    /// BoolValue.
    /// </summary>
    private readonly AppActivationParameterManager<bool> _activationParameterManager = new AppActivationParameterManager<bool>();

    public AppBoolParameterViewModel(SignAppMetaParameter metaParameter, IPlayerContext context, Translations translations,
        AppConfigValueInfo valueInfo, ParameterControlInfo controlInfo) :
        base(metaParameter, context, translations, valueInfo, controlInfo)
    {
        // If neither the current value nor the evaluated fallback value parses, the field stays
        // false and no change events fire.
        if (TryParseValue(valueInfo.CurrentValue, out bool boolValue) ||
            TryParseValue(MarkupValue(valueInfo.FallbackValue), out boolValue))
        {
            BoolValue = boolValue;
        }
    }

    public bool BoolValue
    {
        get => _boolValue;
        set
        {
            if (_boolValue != value)
            {
                _boolValue = value;
                OnPropertyChanged(nameof(BoolValue));
                _activationParameterManager.NotifyDependentParameters(value);
                OnParameterValueChanged();
            }
        }
    }

    public override string StringResultValue
    {
        get
        {
            if (!IsInEditMode)
            {
                return null;
            }

            var result = BoolValue;
            // Integer-typed controls get "1" or "0"; other controls get bool.ToString(), which
            // gives "True" or "False".
            return ControlInfo.DataType == ParameterControlInfo.ParameterDataType.Integer
                ? (result ? 1 : 0).ToString()
                : result.ToString();
        }
    }

    public void AddDependentParameter(AppParameterViewModel dependentViewModel)
    {
        // The dependent's activation value is parsed with this parameter's rules, so on an Integer
        // control "2" counts as true; an activation value that does not parse is not registered.
        if (TryParseValue(dependentViewModel.ActivationParameterStringValue, out bool dependentValue))
        {
            _activationParameterManager.AddDependentParameter(dependentViewModel, dependentValue, BoolValue);
        }
    }

    protected override void ClearValue()
    {
        BoolValue = TryParseValue(MarkupValue(FallbackValue), out bool fallbackValue) ? fallbackValue : false;
        IsInEditMode = false;
    }

    private bool TryParseValue(string stringValue, out bool boolValue)
    {
        bool result = false;
        boolValue = false;
        // Any nonzero integer is true: "-1" and "5" both give true, and "0" gives false. Other
        // data types use bool.TryParse, which ignores case, so "TRUE" parses but "1" does not.
        if (ControlInfo.DataType == ParameterControlInfo.ParameterDataType.Integer)
        {
            if (int.TryParse(stringValue, out int intVal))
            {
                boolValue = intVal != 0;
                result = true;
            }
        }
        else
        {
            if (bool.TryParse(stringValue, out bool bVal))
            {
                boolValue = bVal;
                result = true;
            }
        }
        return result;
    }
}
