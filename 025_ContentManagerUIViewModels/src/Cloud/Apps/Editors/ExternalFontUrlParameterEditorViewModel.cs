/*
 * Parameter editor that uses the base editor behavior with no overrides.
 */
namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors
{
	public class ExternalFontUrlParameterEditorViewModel : ParameterEditorViewModelBase
	{
		public ExternalFontUrlParameterEditorViewModel(ParameterViewModel viewModel)
		 : base(viewModel)
		{
		}
	}
}
