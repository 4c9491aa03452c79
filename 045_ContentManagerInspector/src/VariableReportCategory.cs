/*
 * Lists variables by name, each as a component with the places that declare or use it. Scan runs
 * in a fixed order. It collects declarations from the root and its ancestors, then from scheduled
 * content under the root and under playlists outside it. Next come database setting values, and
 * then names found in click and play scripts. The first place that registers a name sets that
 * component's hierarchy and description, and later sources only add references. After every name
 * is known, a VariableInspector searches the whole tree again once per name, so that usage
 * references are attached.
 */
using ContentManager.DataModel;
using System.Text.RegularExpressions;
using ContentManager.Services;

namespace ContentManager.Inspector;

[Serializable]
public class VariableReportCategory : ReportCategory
{
	private ILevel _rootNode;
	private List<Playlist> _playlists;
	private Dictionary<string, Component> _variablesByName;
	private VariableInspector _inspector;
	private IDataProviderService _dataProvider;

	public VariableReportCategory() {}

	public VariableReportCategory(ILevel rootNode, List<Playlist> playlists, IDataProviderService dataProvider)
	{
		_rootNode = rootNode;
		_playlists = playlists;
		_dataProvider = dataProvider;
		Scan();
	}

	[System.Xml.Serialization.XmlIgnore]
	public override bool IncludeEmptyComponents => true;
	[System.Xml.Serialization.XmlIgnore]
	public override string DisplayName => "Variables";

	public void Scan()
	{
		// Starts a fresh set on each Scan. The dictionary is case-sensitive, so "Mode" and "mode"
		// become two separate components.
		_variablesByName = new Dictionary<string, Component>();
		GetInheritedVariables(_rootNode);
		GetVariables(_rootNode.Nodes);
		// A root location's own playlists are among its nodes, walked just above.
		foreach (Playlist p in _playlists.Except(_rootNode.Nodes.OfType<Playlist>()))
		{
			GetVariables(p.Nodes);
		}
		// Database values come after node declarations, so a name already declared on a node keeps
		// that node's hierarchy and value as its description.
		GetDatabaseVariables();
		// Must run last, because it searches for every name gathered so far.
		GetVariableReferences();

		var newComponents = new List<Component>();
		newComponents.AddRange(_variablesByName.Values);
		newComponents.Sort(new Component.ComponentSortComparer());
		Components = newComponents;
	}

	private void GetDatabaseVariables()
	{
		foreach (KeyValuePair<string, string> kvp in _dataProvider.Settings.Variables)
		{
			Component component;
			if (!_variablesByName.ContainsKey(kvp.Key))
			{
				component = new Component(kvp.Key) { Hierarchy = new Hierarchy("DatabaseSettings"), Description = "Value:  " + kvp.Value };
				_variablesByName.Add(kvp.Key, component);
			}
			// Taken from the dictionary in both cases, so a name seen again gains one more
			// reference instead of a second component.
			component = _variablesByName[kvp.Key];
			var r = new ComponentReference
			{
				ParentComponent = component,
				Hierarchy = new Hierarchy("DatabaseSettings"),
				ReferenceContext = "DatabaseSettings",
				PrimaryLocationContext = ContextType.Variables,
				ContextDetails = "Value:  " + kvp.Value
			};
			component.References.Add(r);
		}
	}

	/// <summary>
	/// Walks from the given node up through each Parent and records variables that a Location or a
	/// Machine declares.
	/// </summary>
	private void GetInheritedVariables(ILevel node)
	{
		if (node is Location loc)
		{
			GetDeclaredVariables(loc, loc.Variables);
		}
		else if (node is Machine mach)
		{
			GetDeclaredVariables(mach, mach.Variables);
		}
		if (node.Parent != null)
		{
			GetInheritedVariables(node.Parent);
		}
	}

	private void GetVariables(IEnumerable<ILevel> nodes)
	{
		foreach (ILevel node in nodes)
		{
			// Variables declared on the scheduled item and on its Content are both credited to the
			// scheduled item.
			if (node is ScheduledContent sc)
			{
				GetVariables(sc, sc.Variables);
				if (sc.Content != null && sc.Content.Variables.Count > 0)
				{
					GetVariables(sc, sc.Content.Variables);
				}
			}
			// Recurses into the children of every node, not only scheduled content.
			if (node.Nodes.Count > 0)
			{
				GetVariables(node.Nodes);
			}
		}
	}

	private void GetVariables(ITriggeredBehaviorProvider content, IDictionary<string, string> variables)
	{
		GetDeclaredVariables(content, variables);
		foreach (InteractiveClickBehavior cb in content.ClickBehaviors)
		{
			GetScriptedVariables(cb, content);
		}
		foreach (InteractiveClickBehavior cb in content.PlayBehaviors)
		{
			GetScriptedVariables(cb, content);
		}
	}

	private void GetDeclaredVariables(ILevel node, IDictionary<string, string> variables)
	{
		foreach (KeyValuePair<string, string> kvp in variables)
		{
			Component component;
			if (!_variablesByName.ContainsKey(kvp.Key))
			{
				component = new Component(kvp.Key) { Hierarchy = Hierarchy.FromNode(node), Description = "Value:  " + kvp.Value };
				_variablesByName.Add(kvp.Key, component);
			}
			component = _variablesByName[kvp.Key];
			var r = new ComponentReference
			{
				ContentUniqueId = node.UniqueId,
				ParentComponent = component,
				Hierarchy = Hierarchy.FromNode(node),
				ReferenceContext = "Declaration",
				PrimaryLocationContext = ContextType.Variables,
				ContextDetails = "Value:  " + kvp.Value
			};
			component.References.Add(r);
		}
	}

	/// <summary>
	/// Registers names only and creates no references. In "{&amp;var:Temp-1}" the name is "Temp-1",
	/// and in "Player.SetVariable(Mode," it is "Mode". Distinct drops repeats within one script.
	/// The matches ignore case, but each name is stored exactly as written.
	/// </summary>
	private void GetScriptedVariables(InteractiveClickBehavior cb, ILevel content)
	{
		var varNames = new List<string>();
		var ebp = cb as ExecuteScriptBehavior;
		if (ebp != null)
		{
			foreach (Match m in Regex.Matches(ebp.Script, @"{&var:([A-Za-z0-9\-]+)}", RegexOptions.IgnoreCase))
			{
				varNames.Add((m.Groups[1].Value));
			}
			foreach (Match m in Regex.Matches(ebp.Script, @"Player.SetVariable\(([A-Za-z0-9\-]+),", RegexOptions.IgnoreCase))
			{
				varNames.Add((m.Groups[1].Value));
			}
			foreach (string name in varNames.Distinct())
			{
				if (!_variablesByName.ContainsKey(name))
				{
					Component newComponent = new Component(name) { Hierarchy = Hierarchy.FromNode(content) };
					_variablesByName.Add(name, newComponent);
				}
			}
		}
	}

	private void GetVariableReferences()
	{
		// One inspector is reused for every name. Its selection is cleared and set to the single
		// current name, so each pass collects references for that variable only.
		_inspector = new VariableInspector();
		foreach (Component component in _variablesByName.Values)
		{
			_inspector.SelectedVariables.Clear();
			_inspector.SelectedVariables.Add(component.Name);
			GetVariableReferences(_rootNode.Nodes, component);
			foreach (Playlist p in _playlists)
			{
				GetVariableReferences(p.Nodes, component);
			}
		}
	}

	/// <summary>
	/// Searches each node and then its children, depth first, and adds what it finds to the one
	/// variable component.
	/// </summary>
	private void GetVariableReferences(IEnumerable<ILevel> nodes, Component variableComponent)
	{
		foreach (ILevel node in nodes)
		{
			variableComponent.AttachReferences(_inspector.Inspect(node), false);
			if (node.Nodes.Count > 0)
			{
				GetVariableReferences(node.Nodes, variableComponent);
			}
		}
	}
}
