/*
 * Edits an app parameter as free text. It starts from the current value or, when that is null, the
 * markup-evaluated fallback. The result string is the text only while in edit mode, and clearing
 * restores the evaluated fallback and leaves edit mode.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZALVATRO.Import.Apps;

namespace ContentManager.UI.ViewModels.Apps;

public class AppStringParameterViewModel : AppParameterViewModel
{
    private string _stringValue;

    public AppStringParameterViewModel(SignAppMetaParameter metaParameter, IPlayerContext context, Translations translations,
        AppConfigValueInfo valueInfo, ParameterControlInfo controlInfo) :
        base(metaParameter, context, translations, valueInfo, controlInfo)
    {
        // Only null triggers the fallback; an empty current value is kept as empty text.
        StringValue = valueInfo.CurrentValue ?? MarkupValue(valueInfo.FallbackValue);
    }

    public string StringValue
    {
        get => _stringValue;
        set
        {
            if (_stringValue != value)
            {
                _stringValue = value;
                OnPropertyChanged(nameof(StringValue));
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
            // An empty StringValue in edit mode is returned as empty, not null, so
            // StringResultValueWithFallback does not fall back.
            return StringValue;
        }
    }

    protected override void ClearValue()
    {
        StringValue = MarkupValue(FallbackValue);
        IsInEditMode = false;
    }
}
