/*
 * Edits an app parameter as an optional date, emitting it as yyyy-MM-dd text in invariant culture,
 * and only while in edit mode. The value is loaded from the current value and then from the
 * markup-evaluated fallback. Each is tried first in that exact format and then in any layout the
 * current culture accepts, and the first success wins. Subclasses reuse this loading through
 * InitializeDateTime and override the output.
 */
using System;
using System.Globalization;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZALVATRO.Import.Apps;

namespace ContentManager.UI.ViewModels.Apps;

public class AppDateParameterViewModel : AppParameterViewModel
{
    private const string outputFormat = "yyyy-MM-dd";

    private DateTime? _dateTimeValue;

    public AppDateParameterViewModel(SignAppMetaParameter metaParameter, IPlayerContext context, Translations translations,
        AppConfigValueInfo valueInfo, ParameterControlInfo controlInfo) :
        base(metaParameter, context, translations, valueInfo, controlInfo)
    {
        InitializeDateTime(valueInfo);
    }

    public DateTime? DateTimeValue
    {
        get => _dateTimeValue;
        set
        {
            // The comparison works on nullable values, so setting null over null, or setting the
            // same date again, raises nothing.
            if (_dateTimeValue != value)
            {
                _dateTimeValue = value;
                OnPropertyChanged(nameof(DateTimeValue));
                OnParameterValueChanged();
            }
        }
    }

    public override string StringResultValue
    {
        get
        {
            string strD = null;
            // Returns null in every other case, which lets StringResultValueWithFallback use the
            // fallback instead.
            if (IsInEditMode && DateTimeValue != null)
            {
                strD = DateTimeValue.Value.ToString(outputFormat, I18n.InvariantCulture);
            }
            return strD;
        }
    }

    protected override void ClearValue()
    {
        // If the fallback is missing or does not parse, the value becomes null rather than keeping
        // the old date.
        if (DateTime.TryParseExact(MarkupValue(FallbackValue), outputFormat, I18n.InvariantCulture, DateTimeStyles.None, out DateTime fallbackValue) ||
            DateTime.TryParse(MarkupValue(FallbackValue), out fallbackValue))
        {
            DateTimeValue = fallbackValue;
        }
        else
        {
            DateTimeValue = null;
        }
        IsInEditMode = false;
    }

    protected void InitializeDateTime(AppConfigValueInfo valueInfo)
    {
        // Four attempts run in order, and if all fail the value stays null. The culture-dependent
        // TryParse steps accept layouts that the exact format rejects.
        if (DateTime.TryParseExact(valueInfo.CurrentValue, outputFormat, I18n.InvariantCulture, DateTimeStyles.None, out DateTime value) ||
            DateTime.TryParse(valueInfo.CurrentValue, out value) ||
            DateTime.TryParseExact(MarkupValue(valueInfo.FallbackValue), outputFormat, I18n.InvariantCulture, DateTimeStyles.None, out value) ||
            DateTime.TryParse(MarkupValue(valueInfo.FallbackValue), out value))
        {
            DateTimeValue = value;
        }
    }
}
