/*
 * Edits the filter rules for one condition variable. The constructor takes any existing rules and
 * derives from them the operator, the free-text value and a list of value view models, then builds
 * its own rule list. After that, user actions keep the list in step: toggling a value's
 * IsSelected, picking an operator through a menu item, editing VariableValue, or running
 * IsSelectedCommand. A variable with candidate values produces one rule per selected value, and
 * one without them produces a single rule from the typed text. The owner reads Rules back to
 * assemble the overall condition.
 */
using ContentManager.DataModel;
using ZalvaTro.UtilWpf.ViewModels;
using ZALVATRO.ContentManagerShared.Conditions;

namespace ContentManager.UI.ViewModels.Conditions;

/// <summary>
/// Represents a variable in a condition.
/// </summary>
public class ConditionVariableViewModel : MvvmViewModelBase
{
	/// <summary>
	/// Represents the group of a variable.
	/// </summary>
	public enum GroupType
	{
		Labels,
		Variables,
		ResourceSets
	}

	private readonly List<ConditionVariableValueViewModel> _possibleValues = [];

	/// <summary>
	/// Display label for each operator. CreateMenuViewModel and the constructor index this table
	/// directly, so an operator missing from it would throw KeyNotFoundException.
	/// </summary>
	private static readonly Dictionary<EventListFilterOperator, string> OperatorLabels = new()
	{
		[EventListFilterOperator.ExactlyMatches] = "is",
		[EventListFilterOperator.Contains] = "contains",
		[EventListFilterOperator.StartsWith] = "starts with",
		[EventListFilterOperator.EndsWith] = "ends with",
		[EventListFilterOperator.DoesNotMatch] = "is not",
		[EventListFilterOperator.LessThan] = "<",
		[EventListFilterOperator.LessThanOrEqualTo] = "≤",
		[EventListFilterOperator.Equals] = "=",
		[EventListFilterOperator.GreaterThanOrEqualTo] = "≥",
		[EventListFilterOperator.GreaterThan] = ">",
		[EventListFilterOperator.NotEqualTo] = "≠",
		[EventListFilterOperator.OnSameDayAs] = "on same day as",
		[EventListFilterOperator.Before] = "before",
		[EventListFilterOperator.OnOrBefore] = "on or before",
		[EventListFilterOperator.After] = "after",
		[EventListFilterOperator.OnOrAfter] = "on or after",
		[EventListFilterOperator.OnSameDayOfWeekAs] = "on same day of week as",
		[EventListFilterOperator.BeforeOrAfter] = "before or after"
	};

	/// <summary>
	/// Rules this variable currently produces. The Create methods rebuild the list wholesale, and
	/// it is cleared when the variable is deselected.
	/// </summary>
	private readonly List<EventListFilterRule> _rules = [];

	private bool _isSelected;

	private string _variableValue;

	private EventListFilterOperator _operator;

	private string _selectedMenu;

	public bool IsEnabled { get; }

	/// <summary>
	/// Set only for the extra entry of a name that also exists in another group. When it is
	/// present, the entry is disabled and shows neither the list nor the text box.
	/// </summary>
	private GroupType? OverrideGroup { get; }

	public bool LabelOverrideInUse => OverrideGroup == GroupType.Labels;

	/// <summary>
	/// Builds an entry with no candidate values and no rules, so it starts unselected with an empty
	/// rule list.
	/// </summary>
	public ConditionVariableViewModel(string variableName, GroupType groupType, GroupType? overrideGroup)
		: this(variableName, groupType, null, false, null, false, overrideGroup)
	{
	}

	public ConditionVariableViewModel(string variableName, GroupType groupType, ISet<string> possibleValues, bool isMultiSelect, IEnumerable<EventListFilterRule> rules, bool isMissing)
		: this(variableName, groupType, possibleValues, isMultiSelect, rules, isMissing, null)
	{
	}

	private ConditionVariableViewModel(string variableName, GroupType groupType, ISet<string> possibleValues, bool isMultiSelect, IEnumerable<EventListFilterRule> rules, bool isMissing, GroupType? overrideGroup)
	{
		VariableName = variableName;
		VariableGroup = groupType;
		IsSelectedCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(SetSelected);
		SelectedMenu = (IsResourceSet ? NumberMenuItems.First().Header : TextMenuItems.First().Header);
		IsMissing = isMissing;
		OverrideGroup = overrideGroup;
		IsEnabled = !overrideGroup.HasValue;
		// Null rules count as none, so the later Any and First calls need no null checks.
		IEnumerable<EventListFilterRule> enumerable = rules ?? new List<EventListFilterRule>();
		if (possibleValues == null || !possibleValues.Any())
		{
			// Free text is taken from the first rule only when there are no candidate values.
			// _rules is still empty at this point, so the VariableValue setter changes no rule.
			VariableValue = GetRuleValue(enumerable);
		}

		// Existing rules mean the variable is already in use, so it starts selected with the first
		// rule's operator. Otherwise resource sets default to LessThan and everything else to
		// ExactlyMatches.
		if (enumerable.Any())
		{
			IsSelected = true;
			Operator = enumerable.First().Operator;
		}
		else
		{
			Operator = ((groupType == GroupType.ResourceSets) ? EventListFilterOperator.LessThan : EventListFilterOperator.ExactlyMatches);
		}

		// Replaces the provisional header chosen earlier, so the menu shows the label of the
		// operator actually in effect.
		SelectedMenu = OperatorLabels[Operator];
		foreach (ConditionVariableValueViewModel possibleValue in GetPossibleValuesData(possibleValues, enumerable))
		{
			_possibleValues.Add(possibleValue);
			// Each value's IsSelected changes are observed, so the rules follow checkbox edits.
			possibleValue.PropertyChanged += Vm_PropertyChanged;
		}

		// Must run after the values are added, because HasPossibleValues decides between text
		// rules and multi-value rules.
		SetSelected();
		// Read after SetSelected, so more than one rebuilt rule turns multi-select on even when
		// the definition did not ask for it.
		IsMultiSelect = isMultiSelect || _rules.Count() > 1;
	}

	/// <summary>
	/// Any change to a value's IsSelected rebuilds the rules from the values that are now selected.
	/// </summary>
	private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		if (e.PropertyName == "IsSelected")
		{
			CreateRulesForMultiValueControl();
		}
	}

	/// <summary>
	/// Reports missing values only for a variable that is not itself missing; in that case it is
	/// true if any candidate lies outside the defined set.
	/// </summary>
	public bool HasMissingItems
	{
		get
		{
			if (!IsMissing)
			{
				return _possibleValues.Any((ConditionVariableValueViewModel x) => x.IsMissingValue);
			}

			return false;
		}
	}

	/// <summary>
	/// Comma-joined text of those missing values, for example "x,y".
	/// </summary>
	public string MissingValues => string.Join(",", _possibleValues.Where((ConditionVariableValueViewModel x) => x.IsMissingValue).Select((ConditionVariableValueViewModel y) => y.ValueString));

	public bool IsMissing { get; }

	public bool IsSelected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			// Also notifies ShowListBox and ShowTextBox, because both are computed from
			// IsSelected.
			if (value != _isSelected)
			{
				_isSelected = value;
				OnPropertyChanged("IsSelected");
				OnPropertyChanged("ShowListBox");
				OnPropertyChanged("ShowTextBox");
			}
		}
	}

	public string VariableName { get; }

	public string VariableValue
	{
		get
		{
			return _variableValue;
		}
		set
		{
			if (_variableValue != value)
			{
				_variableValue = value;
				OnPropertyChanged("VariableValue");
				// Only the first rule follows the typed text. With no rules, the text is kept and
				// used the next time CreateRulesForTextControl runs.
				if (Rules.Any())
				{
					_rules[0].Value = new FilterRuleLiteralValue(value);
				}
			}
		}
	}

	public GroupType VariableGroup { get; }

	public string GroupName => VariableGroup switch
	{
		GroupType.ResourceSets => "Resource Sets",
		_ => VariableGroup.ToString(),
	};

	private bool HasPossibleValues => PossibleValues.Any();

	/// <summary>
	/// When the entry is selected and not overridden, candidates show the list and no candidates
	/// show the text box, so at most one of the two is visible; otherwise both are hidden.
	/// </summary>
	public bool ShowListBox
	{
		get
		{
			if (!OverrideGroup.HasValue && IsSelected)
			{
				return HasPossibleValues;
			}

			return false;
		}
	}

	public bool ShowTextBox
	{
		get
		{
			if (!OverrideGroup.HasValue && IsSelected)
			{
				return !HasPossibleValues;
			}

			return false;
		}
	}

	public bool IsMultiSelect { get; }

	public IEnumerable<ConditionVariableValueViewModel> PossibleValues => _possibleValues;

	public bool IsResourceSet => VariableGroup == GroupType.ResourceSets;

	public CommunityToolkit.Mvvm.Input.IRelayCommand IsSelectedCommand { get; }

	public EventListFilterOperator Operator
	{
		get
		{
			return _operator;
		}
		set
		{
			SetProperty(ref _operator, value, "Operator");
		}
	}

	public string SelectedMenu
	{
		get
		{
			return _selectedMenu;
		}
		set
		{
			SetProperty(ref _selectedMenu, value, "SelectedMenu");
		}
	}

	/// <summary>
	/// Each read creates new menu items bound to this instance; the constructor uses only the first
	/// header.
	/// </summary>
	public IEnumerable<ConditionVariableMenuViewModel> TextMenuItems => new List<ConditionVariableMenuViewModel>
	{
		CreateMenuViewModel(EventListFilterOperator.ExactlyMatches),
		CreateMenuViewModel(EventListFilterOperator.Contains),
		CreateMenuViewModel(EventListFilterOperator.StartsWith),
		CreateMenuViewModel(EventListFilterOperator.EndsWith),
		CreateMenuViewModel(EventListFilterOperator.DoesNotMatch)
	};

	public IEnumerable<ConditionVariableMenuViewModel> NumberMenuItems => new List<ConditionVariableMenuViewModel>
	{
		CreateMenuViewModel(EventListFilterOperator.LessThan),
		CreateMenuViewModel(EventListFilterOperator.LessThanOrEqualTo),
		CreateMenuViewModel(EventListFilterOperator.Equals),
		CreateMenuViewModel(EventListFilterOperator.GreaterThanOrEqualTo),
		CreateMenuViewModel(EventListFilterOperator.GreaterThan),
		CreateMenuViewModel(EventListFilterOperator.NotEqualTo)
	};

	public IEnumerable<ConditionVariableMenuViewModel> DateMenuItems => new List<ConditionVariableMenuViewModel>
	{
		CreateMenuViewModel(EventListFilterOperator.OnSameDayAs),
		CreateMenuViewModel(EventListFilterOperator.Before),
		CreateMenuViewModel(EventListFilterOperator.OnOrBefore),
		CreateMenuViewModel(EventListFilterOperator.After),
		CreateMenuViewModel(EventListFilterOperator.OnOrAfter),
		CreateMenuViewModel(EventListFilterOperator.OnSameDayOfWeekAs),
		CreateMenuViewModel(EventListFilterOperator.BeforeOrAfter)
	};

	private ConditionVariableMenuViewModel CreateMenuViewModel(EventListFilterOperator op)
	{
		return new ConditionVariableMenuViewModel(OperatorLabels[op], op, this);
	}

	/// <summary>
	/// Applies the current IsSelected state. A selected variable gets text or multi-value rules
	/// depending on whether it has candidates, and a deselected one loses all its rules.
	/// </summary>
	private void SetSelected()
	{
		if (IsSelected)
		{
			if (!HasPossibleValues)
			{
				CreateRulesForTextControl();
			}
			else
			{
				CreateRulesForMultiValueControl();
			}
		}
		else
		{
			_rules.Clear();
		}
	}

	/// <summary>
	/// Called by a menu item. It records the operator and its label and rewrites the operator on
	/// existing rules; rules built later pick up Operator as well.
	/// </summary>
	public void ExecuteMenuCommand(EventListFilterOperator op, string selectedMenu)
	{
		Operator = op;
		SelectedMenu = selectedMenu;
		foreach (EventListFilterRule rule in Rules)
		{
			rule.Operator = op;
		}
	}

	/// <summary>
	/// Replaces all rules with one rule that compares the variable's markup text against
	/// VariableValue using the current operator.
	/// </summary>
	private void CreateRulesForTextControl()
	{
		EventListFilterOperator op = Operator;
		EventListFilterRule item = new EventListFilterRule
		{
			MarkupData = new FreeFormMarkupData(),
			Operator = op,
			Value = new FilterRuleLiteralValue(VariableValue)
		};
		item.MarkupData.Text = ConditionVariablesParser.VariableMarkupText(VariableName);
		_rules.Clear();
		_rules.Add(item);
	}

	/// <summary>
	/// Builds one rule per selected value, all using the current operator. For example, values a
	/// and c selected with Contains yield two rules. If nothing is selected, the list is cleared.
	/// </summary>
	private void CreateRulesForMultiValueControl()
	{
		IEnumerable<ConditionVariableValueViewModel> source = PossibleValues.Where((ConditionVariableValueViewModel x) => x.IsSelected);
		if (source.Any())
		{
			EventListFilterOperator op = Operator;
			List<EventListFilterRule> list = new List<EventListFilterRule>(source.Count());
			foreach (ConditionVariableValueViewModel selectedValue in source)
			{
				EventListFilterRule item = new EventListFilterRule
				{
					MarkupData = new FreeFormMarkupData(),
					Operator = op,
					Value = new FilterRuleLiteralValue(selectedValue.ValueString)
				};
				item.MarkupData.Text = ConditionVariablesParser.VariableMarkupText(VariableName);
				list.Add(item);
			}

			_rules.Clear();
			_rules.AddRange(list);
		}
		else
		{
			_rules.Clear();
		}
	}

	/// <summary>
	/// Returns an empty list unless there are candidate values or more than one rule. Otherwise it
	/// merges the candidates with each rule's value text and marks values used by a rule as
	/// selected. A value outside possibleValuesSet is marked missing. Example: candidates {b,c} and
	/// one rule with value d give d, b, c; d is selected and missing, while b and c are unselected.
	/// </summary>
	private static IEnumerable<ConditionVariableValueViewModel> GetPossibleValuesData(ISet<string> possibleValuesSet, IEnumerable<EventListFilterRule> rules)
	{
		List<ConditionVariableValueViewModel> list = new List<ConditionVariableValueViewModel>();
		bool hasMultipleRules = rules != null && rules.Count() > 1;
		if ((possibleValuesSet?.Any() ?? false) || hasMultipleRules)
		{
			HashSet<string> hashSet = ((possibleValuesSet == null) ? new HashSet<string>() : new HashSet<string>(possibleValuesSet));
			List<string> ruleValues = new List<string>((rules == null) ? 0 : rules.Count());
			if (rules != null)
			{
				foreach (EventListFilterRule rule in rules)
				{
					string text = ((rule.Value is FilterRuleLiteralValue filterRuleLiteralValue) ? filterRuleLiteralValue.LiteralValue.ToString() : rule.Value.ToString());
					ruleValues.Add(text);
					hashSet.Add(text);
				}
			}

			HashSet<string> currentValuesSet = new HashSet<string>(ruleValues);
			List<string> result = new List<string>(hashSet);
			// Values used by rules sort before all other values, and string.Compare orders them
			// within each group.
			result.Sort((string value1, string value2) => !currentValuesSet.Contains(value1) ? (!currentValuesSet.Contains(value2) ? string.Compare(value1, value2) : 1) : (!currentValuesSet.Contains(value2) ? (-1) : string.Compare(value1, value2)));
			foreach (string valueString in result)
			{
				bool isMissingValue = possibleValuesSet == null || !possibleValuesSet.Contains(valueString);
				list.Add(new ConditionVariableValueViewModel(valueString, currentValuesSet.Contains(valueString), isMissingValue));
			}
		}

		return list;
	}

	/// <summary>
	/// No rules yields an empty string. A literal value is cast to string, and any other value uses
	/// its ToString.
	/// </summary>
	private static string GetRuleValue(IEnumerable<EventListFilterRule> rules)
	{
		FilterRuleValue filterRuleValue = ((rules == null || rules.Count() == 0) ? new FilterRuleLiteralValue(string.Empty) : rules.First().Value);
		string text;
		if (!(filterRuleValue is FilterRuleLiteralValue filterRuleLiteralValue))
		{
			text = filterRuleValue.ToString();
		}
		else
		{
			text = filterRuleLiteralValue.LiteralValue as string;
		}

		return text;
	}

	public IEnumerable<EventListFilterRule> Rules => _rules;
}
