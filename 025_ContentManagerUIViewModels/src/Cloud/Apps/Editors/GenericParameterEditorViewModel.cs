/*
 * Parameter editor that relies entirely on base behavior and overrides nothing.
 */
namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors
{
	public class GenericParameterEditorViewModel : ParameterEditorViewModelBase
	{
		public GenericParameterEditorViewModel(ParameterViewModel viewModel)
			: base(viewModel)
		{
		}
	}
}
