/*
 * Reuses the date editor's loading and clearing, but reports the value as a 24-hour HH:mm:ss time
 * in invariant culture. Output appears only in edit mode and with a value set, and the date part
 * of the stored DateTime is left out.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZALVATRO.Import.Apps;

namespace ContentManager.UI.ViewModels.Apps;

public class AppTimeParameterViewModel : AppDateParameterViewModel
{
    private const string outputFormat = "HH:mm:ss";

    public AppTimeParameterViewModel(SignAppMetaParameter metaParameter, IPlayerContext context, Translations translations,
        AppConfigValueInfo valueInfo, ParameterControlInfo controlInfo) :
        base(metaParameter, context, translations, valueInfo, controlInfo)
    {
        InitializeDateTime(valueInfo);
    }

    public override string StringResultValue
    {
        get
        {
            string strD = null;
            if (IsInEditMode && DateTimeValue != null)
            {
                // HH gives 24-hour time, so half past two in the afternoon prints as 14:30:00.
                strD = DateTimeValue.Value.ToString(outputFormat, I18n.InvariantCulture);
            }
            return strD;
        }
    }
}
