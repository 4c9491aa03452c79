/*
 * Dropdown parameter editor whose items round-trip through the parameter definition JSON. Items
 * become label and value pairs for the definition. Loading rebuilds the items from the parameter's
 * possible values, then lets the base build the display list.
 */
using ContentManager.UI.ViewModels.Cloud.Apps.Parameters;
using ContentManager.Util;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Editors
{
	public class DropdownParameterEditorViewModel : ItemsParameterEditorViewModelBase<ItemViewModel>
	{
		public DropdownParameterEditorViewModel(ParameterViewModel viewModel)
		   : base(viewModel)
		{
		}

		protected override void Add() => Items.Add(new ItemViewModel());

		protected override void SetDefinitionFromState()
		{
			ViewModel.Definition.Value = DropdownParameter.CreateJson(Items.Select(i => new PossibleValue { Label = i.Label, Value = i.Value }).ToList());
		}

		protected override void SetStateFromDefinition()
		{
			Items.Clear();
			// When the parameter exposes no possible values, the list stays empty and DisplayItems
			// is not rebuilt.
			if (ViewModel.AppParameter is not IPossibleValuesProvider provider)
			{
				return;
			}
			Items.AddRange(provider.PossibleValues.Select(pv => new ItemViewModel { Value = pv.Value, Label = pv.Label }));
			base.SetStateFromDefinition();
		}
	}
}
