/*
 * Boolean parameter editor whose only change to the base editor is allowing a custom default
 * value.
 */
namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors
{
	public class BooleanParameterEditorViewModel : ParameterEditorViewModelBase
	{
		public BooleanParameterEditorViewModel(ParameterViewModel viewModel)
			: base(viewModel)
		{
		}

		protected override bool CanHaveCustomDefaultValue => true;
	}
}
