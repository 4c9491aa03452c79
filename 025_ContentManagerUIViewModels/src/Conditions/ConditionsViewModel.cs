/*
 * Loads the variables available at a level, shows them as editable ConditionVariableViewModel
 * entries and turns their rules back into a condition. Setting Condition splits a copy of the
 * incoming condition into rules per variable, or keeps the copy whole as a general condition when
 * ParseCondition returns false. FetchResources asks the collector for plain variables, resource
 * sets, cloud labels and value definitions, then builds the entries on the UI thread. Reading
 * Condition gathers the rules from each entry that has any and passes them, with the general
 * condition, to ConditionGenerator.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight.Threading;
using ZALVATRO.ContentManagerShared.Conditions;
using Signage;
using System.Collections.ObjectModel;
using System.Text.Json;

namespace ContentManager.UI.ViewModels.Conditions;

public class ConditionsViewModel : MvvmViewModelBase
{
	/// <summary>
	/// The name of the <see cref="StatusText" /> property.
	/// </summary>
	public const string StatusTextPropertyName = "StatusText";

	/// <summary>
	/// Value definition JSON keyed by name, looked up in PossibleValuesForVariable as "_" plus the
	/// variable name; keys compare case-insensitively.
	/// </summary>
	private readonly IDictionary<string, string> _valueDefinitions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Rules for each variable parsed from the incoming condition, keyed case-insensitively by
	/// name.
	/// </summary>
	private readonly IDictionary<string, IList<EventListFilterRule>> _variableValues = new Dictionary<string, IList<EventListFilterRule>>(StringComparer.OrdinalIgnoreCase);

	private BooleanValue _generalCondition;

	private string _statusText;

	private ISet<string> FoundVariables { get; } = new HashSet<string>();

	public ObservableCollection<ConditionVariableViewModel> VariableViewModels { get; } = [];

	public ConditionsViewModel(IDataLookupHelper dataHelper, BooleanValue condition, ExternallyReferencedLevel level, CloudLabelRetrievalSettings cloudSettings, IVariablesCollector collector = null)
	{
		Condition = condition;
		Level = level;
		// Without an injected collector, a VariablesCollector is built from the data helper, the
		// download service and the cloud settings.
		Collector = collector ?? new VariablesCollector(dataHelper, Signage.Settings.DownloadService, cloudSettings);
	}

	protected ExternallyReferencedLevel Level { get; }

	protected IVariablesCollector Collector { get; }

	public BooleanValue Condition
	{
		get
		{
			IDictionary<string, IList<EventListFilterRule>> dictionary = new Dictionary<string, IList<EventListFilterRule>>(StringComparer.OrdinalIgnoreCase);
			foreach (ConditionVariableViewModel item in from x in VariableViewModels
				where x.Rules.Any()
				select x)
			{
				// Entries without rules are skipped, and a later entry with the same name,
				// compared case-insensitively, replaces an earlier one. Each entry's rules are
				// copied into a new list.
				dictionary[item.VariableName] = new List<EventListFilterRule>(item.Rules);
			}

			return ConditionGenerator.Create(dictionary, _generalCondition);
		}
		private set
		{
			if (value != null)
			{
				// Parses a clone rather than the argument itself.
				BooleanValue booleanValue = (BooleanValue)value.Clone();
				if (!ConditionVariablesParser.ParseCondition(booleanValue, _variableValues))
				{
					// When parsing returns false, any entries it produced are discarded and the
					// whole clone becomes the general condition.
					_variableValues.Clear();
					_generalCondition = booleanValue;
				}
			}
		}
	}

	public bool HasStatus => !string.IsNullOrWhiteSpace(StatusText);

	public string StatusText
	{
		get
		{
			return _statusText;
		}
		set
		{
			if (!(value == _statusText))
			{
				_statusText = value;
				OnPropertyChanged("StatusText");
				OnPropertyChanged("HasStatus");
			}
		}
	}

	private FindVariablesResult VariablesResult { get; set; }

	private IEnumerable<string> AllVariables
	{
		get
		{
			// Union of the found variables and the variables named in the condition, compared
			// case-insensitively. Names already in the condition sort first, with each group in
			// alphabetical order. For example, found {b,a} and condition {c} give c, a, b.
			ICollection<string> collection = new HashSet<string>(FoundVariables, StringComparer.OrdinalIgnoreCase);
			foreach (string key in _variableValues.Keys)
			{
				collection.Add(key);
			}

			List<string> list = new List<string>(collection);
			list.Sort((string key1, string key2) => !_variableValues.ContainsKey(key1) ? (!_variableValues.ContainsKey(key2) ? string.Compare(key1, key2) : 1) : (!_variableValues.ContainsKey(key2) ? (-1) : string.Compare(key1, key2)));
			return list;
		}
	}

	public async Task FetchResources()
	{
		try
		{
			StatusText = "Fetching variables and resources.";
			ISet<string> set = await FindVariables();
			foreach (KeyValuePair<string, string> item in new List<KeyValuePair<string, string>>(_valueDefinitions))
			{
				if (!set.Contains(item.Key.Substring(1)))
				{
					set.Add(item.Key);
					_valueDefinitions.Remove(item.Key);
				}
			}

			// The status clears on success and shows a connection notice when the cloud labels
			// lookup reported an error. An exception anywhere in the try block replaces the status
			// with its message.
			StatusText = ((VariablesResult?.CloudLabelsError == null) ? string.Empty : "Currently unable to connect to ZALVATRO Cloud Labels.");
			AddVariablesToSet(FoundVariables, set);
			// The entries are added on the UI thread through the dispatcher helper.
			DispatcherHelper.CheckBeginInvokeOnUI(LoadVariableViewModels);
		}
		catch (Exception ex)
		{
			StatusText = ex.Message;
			Logging.Logger.Error("Unexpected error in FetchResources.", ex);
		}
	}

	/// <summary>
	/// Merges the plain variable, resource set and cloud label names into one set. VariablesResult
	/// is kept for grouping and for label lookup afterwards.
	/// </summary>
	private async Task<ISet<string>> FindVariables()
	{
		VariablesResult = await FindVariablesUsingCollector();
		HashSet<string> hashSet = new HashSet<string>(VariablesResult.Variables);
		hashSet.UnionWith(VariablesResult.ResourceSetVariables);
		hashSet.UnionWith(VariablesResult.CloudLabels.Keys);
		return hashSet;
	}

	/// <summary>
	/// Overridable. The base version fetches from the collector and then copies the collector's
	/// value definitions.
	/// </summary>
	protected virtual async Task<FindVariablesResult> FindVariablesUsingCollector()
	{
		IVariablesCollector collector = Collector;
		FindVariablesResult result = await collector.FindVariables(Level);
		SetValueDefinitions(collector);
		return result;
	}

	/// <summary>
	/// Replaces the set's contents; a null source leaves the set empty.
	/// </summary>
	private void AddVariablesToSet(ISet<string> variablesSet, IEnumerable<string> newVariablesSet)
	{
		variablesSet.Clear();
		if (newVariablesSet != null)
		{
			foreach (string item in newVariablesSet)
			{
				variablesSet.Add(item);
			}
		}
	}

	/// <summary>
	/// Groups by precedence: resource sets first, then cloud labels, otherwise plain variables. A
	/// name that is both a plain variable and a cloud label also gets a disabled Variables entry
	/// with no values or rules, added just before its Labels entry.
	/// </summary>
	private void LoadVariableViewModels()
	{
		foreach (string allVariable in AllVariables)
		{
			ConditionVariableViewModel.GroupType variableGroup = ConditionVariableViewModel.GroupType.Variables;
			if (VariablesResult.ResourceSetVariables.Contains(allVariable))
			{
				variableGroup = ConditionVariableViewModel.GroupType.ResourceSets;
			}
			else if (VariablesResult.CloudLabels.ContainsKey(allVariable))
			{
				variableGroup = ConditionVariableViewModel.GroupType.Labels;
			}

			ISet<string> possibleValues = PossibleValuesForVariable(allVariable, out var multiSelect);
			// Missing means the name appears in the condition but was not found by the collector.
			bool isMissing = !FoundVariables.Contains(allVariable);
			if (VariablesResult.Variables.Contains(allVariable) && variableGroup == ConditionVariableViewModel.GroupType.Labels)
			{
				VariableViewModels.Add(new ConditionVariableViewModel(allVariable, ConditionVariableViewModel.GroupType.Variables, ConditionVariableViewModel.GroupType.Labels));
			}

			ConditionVariableViewModel item = new ConditionVariableViewModel(allVariable, variableGroup, possibleValues, multiSelect, RulesForVariable(allVariable), isMissing);
			VariableViewModels.Add(item);
		}
	}

	protected void SetValueDefinitions(IVariablesCollector collector)
	{
		_valueDefinitions.Clear();
		foreach (KeyValuePair<string, string> valueDefinition in collector.ValueDefinitions)
		{
			_valueDefinitions[valueDefinition.Key] = valueDefinition.Value;
		}
	}

	/// <summary>
	/// A definition stored under "_" plus the name takes priority. In a JSON object, a
	/// possibleValues array adds its strings as they are and other items as JSON text, a non-array
	/// adds one entry, and multi counts only when it is a JSON true. For example,
	/// {"multi":true,"possibleValues":["a",1]} gives {a,1} with multi-select. Invalid or non-object
	/// JSON is logged. Without a definition set, cloud labels are used, with multi-select on when
	/// there is at least one label. Returns null when neither source applies.
	/// </summary>
	private ISet<string> PossibleValuesForVariable(string variable, out bool multiSelect)
	{
		HashSet<string> hashSet = null;
		multiSelect = false;
		if (_valueDefinitions.TryGetValue("_" + variable, out var value))
		{
			try
			{
				JsonElement jsonElement = JsonSerializer.Deserialize<JsonElement>(value, JsonUtil.SerializerOptions);
				if (jsonElement.ValueKind == JsonValueKind.Object)
				{
					multiSelect = jsonElement.TryGetProperty("multi", out var multi) && multi.ValueKind == JsonValueKind.True;
					if (jsonElement.TryGetProperty("possibleValues", out var possibleValues))
					{
						hashSet = new HashSet<string>();
						if (possibleValues.ValueKind == JsonValueKind.Array)
						{
							foreach (JsonElement possibleValue in possibleValues.EnumerateArray())
							{
								if (possibleValue.ValueKind == JsonValueKind.String)
								{
									hashSet.Add(possibleValue.GetString());
									continue;
								}

								hashSet.Add(possibleValue.ToString());
							}
						}
						else
						{
							hashSet.Add(possibleValues.ToString());
						}
					}
				}
				else
				{
					Logging.Logger.Error($"Invalid value definition encountered: \"{value}\".");
				}
			}
			catch (Exception exception)
			{
				Logging.Logger.Error($"Error parsing string \"{value}\" as JSON for value definition.", exception);
			}
		}

		if (hashSet == null && VariablesResult.CloudLabels.TryGetValue(variable, out var labels))
		{
			hashSet = new HashSet<string>(labels);
			multiSelect = hashSet.Any();
		}

		return hashSet;
	}

	/// <summary>
	/// Returns null for a variable absent from the parsed condition; the entry constructor treats
	/// null as no rules.
	/// </summary>
	private IEnumerable<EventListFilterRule> RulesForVariable(string variable)
	{
		_variableValues.TryGetValue(variable, out var value);
		return value;
	}
}
