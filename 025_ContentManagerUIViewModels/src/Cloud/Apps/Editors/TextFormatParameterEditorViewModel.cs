/*
 * Text-format editor that keeps the base class's behaviour: no custom definition and no state
 * syncing.
 */
namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors;

public class TextFormatParameterEditorViewModel : ParameterEditorViewModelBase
{
    public TextFormatParameterEditorViewModel(ParameterViewModel viewModel) : base(viewModel)
    {
    }
}
