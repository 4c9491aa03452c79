/*
 * Generic base for numeric parameter editors that adds minimum, maximum and step properties of the
 * number type. They are plain properties without change notification, and the concrete editors set
 * them in their constructors.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;
using ZALVATRO.Import.Apps;

namespace ContentManager.UI.ViewModels.Apps;

public abstract class AppNumberParameterViewModel<T> : AppParameterViewModel
{
    protected AppNumberParameterViewModel(SignAppMetaParameter metaParameter, IPlayerContext context,
        Translations translations, AppConfigValueInfo valueInfo, ParameterControlInfo controlInfo) :
        base(metaParameter, context, translations, valueInfo, controlInfo)
    { }

    public T Maximum { get; set; }
    public T Minimum { get; set; }
    public T Increment { get; set; }
}
