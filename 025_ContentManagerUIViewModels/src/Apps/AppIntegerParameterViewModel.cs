/*
 * Edits an app parameter as an integer, in the same way as the double editor. Bounds and step come
 * from the control info, the value starts at Minimum and is then replaced by the current value or
 * the markup-evaluated fallback, and output is produced only in edit mode.
 */
using System.Globalization;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZALVATRO.Import.Apps;

namespace ContentManager.UI.ViewModels.Apps;

public class AppIntegerParameterViewModel : AppNumberParameterViewModel<int>
{
    private int _intValue;

    public AppIntegerParameterViewModel(SignAppMetaParameter metaParameter, IPlayerContext context, Translations translations,
        AppConfigValueInfo valueInfo, ParameterControlInfo controlInfo) :
        base(metaParameter, context, translations, valueInfo, controlInfo)
    {
        // The casts drop any fractional part of the control's limits and step; a limit of 9.9
        // would become 9.
        Maximum = (int)ControlInfo.Maximum;
        Minimum = (int)ControlInfo.Minimum;
        Increment = (int)ControlInfo.Delta;
        IntValue = Minimum;

        if (TryParseValue(valueInfo.CurrentValue, out int intValue) ||
            TryParseValue(MarkupValue(valueInfo.FallbackValue), out intValue))
        {
            IntValue = intValue;
        }
    }

    public int IntValue
    {
        get => _intValue;
        set
        {
            if (_intValue != value)
            {
                _intValue = value;
                OnPropertyChanged(nameof(IntValue));
                OnParameterValueChanged();
            }
        }
    }

    public override string StringResultValue
    {
        get
        {
            string strL = null;
            if (IsInEditMode)
            {
                strL = IntValue.ToString(I18n.InvariantCulture);
            }
            return strL;
        }
    }

    protected override void ClearValue()
    {
        // Clearing falls back to 0, not Minimum, when the fallback value is missing or is not an
        // integer.
        IntValue = TryParseValue(MarkupValue(FallbackValue), out int fallbackValue) ? fallbackValue : 0;
        IsInEditMode = false;
    }

    private bool TryParseValue(string stringValue, out int intValue)
    {
        // NumberStyles.Integer allows surrounding spaces and a leading sign only, so "1.0" and
        // "1,000" both fail to parse.
        return int.TryParse(stringValue, NumberStyles.Integer, I18n.InvariantCulture, out intValue);
    }
}
