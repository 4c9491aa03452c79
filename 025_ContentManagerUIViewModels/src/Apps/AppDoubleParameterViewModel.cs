/*
 * Edits an app parameter as a double, bounded by the control's minimum and maximum and stepped by
 * its delta. Parsing and printing use invariant culture, so "1.5" is always read the same way. The
 * constructor copies the bounds and starts at Minimum, then replaces that with the current value
 * or, failing that, the markup-evaluated fallback.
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

public class AppDoubleParameterViewModel : AppNumberParameterViewModel<double>
{
    private double _doubleValue;

    public AppDoubleParameterViewModel(SignAppMetaParameter metaParameter, IPlayerContext context, Translations translations,
        AppConfigValueInfo valueInfo, ParameterControlInfo controlInfo) :
        base(metaParameter, context, translations, valueInfo, controlInfo)
    {
        Maximum = ControlInfo.Maximum;
        Minimum = ControlInfo.Minimum;
        Increment = ControlInfo.Delta;
        // Starting at Minimum means that if neither the current value nor the fallback parses, the
        // editor sits at the lower bound.
        DoubleValue = Minimum;

        if (TryParseValue(valueInfo.CurrentValue, out double dblVal) ||
            TryParseValue(MarkupValue(valueInfo.FallbackValue), out dblVal))
        {
            DoubleValue = dblVal;
        }
    }

    public double DoubleValue
    {
        get => _doubleValue;
        set
        {
            if (_doubleValue != value)
            {
                _doubleValue = value;
                OnPropertyChanged(nameof(DoubleValue));
                OnParameterValueChanged();
            }
        }
    }

    public override string StringResultValue
    {
        get
        {
            string strD = null;
            if (IsInEditMode)
            {
                // Invariant culture keeps "." as the decimal separator in the output.
                strD = DoubleValue.ToString(I18n.InvariantCulture);
            }
            return strD;
        }
    }

    protected override void ClearValue()
    {
        // Unlike construction, clearing falls back to 0, not Minimum, when the fallback does not
        // parse.
        DoubleValue = TryParseValue(MarkupValue(FallbackValue), out double fallbackValue) ? fallbackValue : 0;
        IsInEditMode = false;
    }

    private bool TryParseValue(string stringValue, out double doubleValue)
    {
        // NumberStyles.Float accepts surrounding spaces, a sign, a decimal point and an exponent
        // such as "2e3", but no thousands separator, so "1,000" fails.
        return double.TryParse(stringValue, NumberStyles.Float, I18n.InvariantCulture, out doubleValue);
    }
}
