/*
 * Keeps a list of ThumbnailItemViewModel rows in sync with the thumbnail parameter's options JSON.
 * Every change rebuilds the JSON from all items in list order, and reloading the definition
 * replaces every item.
 */
using System.Collections.Generic;
using System.Linq;
using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors;

public class ThumbnailParameterEditorViewModel : ItemsParameterEditorViewModelBase<ThumbnailItemViewModel>
{
    public ThumbnailParameterEditorViewModel(ParameterViewModel viewModel) : base(viewModel)
    {
    }

    protected override void Add()
    {
        Items.Add(new ThumbnailItemViewModel());
    }

    protected override void SetDefinitionFromState()
    {
        // Items are converted in list order, so the options JSON follows the on-screen order.
        ViewModel.Definition.Value = ThumbnailParameter.CreateJson(
            Items.Select(i => i.ToOption()).ToList());
    }

    protected override void SetStateFromDefinition()
    {
        // Items are cleared before the type check, so a parameter that is not a thumbnail
        // parameter leaves the list empty.
        Items.Clear();

        if (ViewModel.AppParameter is not ThumbnailParameter parameter)
        {
            return;
        }

        Items.AddRange(parameter.Options.Select(ThumbnailItemViewModel.FromOption));

        // The base logic runs after the new items are in place.
        base.SetStateFromDefinition();
    }
}
