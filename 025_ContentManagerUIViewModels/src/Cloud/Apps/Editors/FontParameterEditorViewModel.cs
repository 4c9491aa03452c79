/*
 * Font parameter editor whose only change to the base editor is allowing a custom default value.
 */
namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors
{
	public class FontParameterEditorViewModel : ParameterEditorViewModelBase
	{
		public FontParameterEditorViewModel(ParameterViewModel viewModel)
		   : base(viewModel)
		{
		}

		protected override bool CanHaveCustomDefaultValue => true;
	}
}
