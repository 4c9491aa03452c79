/*
 * Radio-button editor that inherits all of DropdownParameterEditorViewModel's behaviour unchanged.
 */
namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors;

public class RadioButtonParameterEditorViewModel : DropdownParameterEditorViewModel
{
    public RadioButtonParameterEditorViewModel(ParameterViewModel viewModel) : base(viewModel)
    {
    }
}
