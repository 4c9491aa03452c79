/*
 * Holds one candidate value for a condition variable: its text, a selection flag that raises
 * change notification through SetProperty, and a fixed flag set by the owner when the value is
 * outside the variable's defined set.
 */
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Conditions;

/// <summary>
/// Represents a possible value for a condition variable.
/// </summary>
public class ConditionVariableValueViewModel : MvvmViewModelBase
{
	private bool _isSelected;

	public ConditionVariableValueViewModel(string valueString, bool isSelected, bool isMissingValue)
	{
		ValueString = valueString;
		IsSelected = isSelected;
		IsMissingValue = isMissingValue;
	}

	public string ValueString { get; }

	public bool IsSelected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			SetProperty(ref _isSelected, value, "IsSelected");
		}
	}

	public bool IsMissingValue { get; }
}
