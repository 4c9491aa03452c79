/*
 * Couples one operator with its display label and a command. Running the command hands both back
 * to the owning variable view model through ExecuteMenuCommand, so that variable takes this
 * operator and shows this Header as its selected menu text.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.ViewModels.Conditions;

/// <summary>
/// Represents a menu item for a ConditionVariableViewModel.
/// </summary>
public class ConditionVariableMenuViewModel
{
	public ConditionVariableMenuViewModel(string header, EventListFilterOperator op, ConditionVariableViewModel parentViewModel)
	{
		Header = header;
		Operator = op;
		ParentViewModel = parentViewModel;

		MenuCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(ExecuteMenuCommand);
	}

	public string Header { get; }

	public CommunityToolkit.Mvvm.Input.IRelayCommand MenuCommand { get; }

	private EventListFilterOperator Operator { get; }

	private ConditionVariableViewModel ParentViewModel { get; }

	private void ExecuteMenuCommand()
	{
		ParentViewModel.ExecuteMenuCommand(Operator, Header);
	}
}
