/*
 * Holds the switches that pick which triggers, interactivity, deployment behaviors, conditions,
 * expressions and joins a report covers, plus a list of variable names, in a form that
 * XmlSerializer can round-trip.
 */
namespace ContentManager.Inspector;

[Serializable]
public class ReportOptions
{
	/// <summary>
	/// Variables starts as an empty list rather than null, because the SerializableVariables getter
	/// copies it with the List constructor, which throws on null.
	/// </summary>
	public ReportOptions()
	{
		Variables = new List<string>();
	}

	/// <summary>
	/// Turns on every Include flag and leaves LimitBehaviorsToScriptsOnly false, with no variable
	/// names selected.
	/// </summary>
	public static ReportOptions DefaultOptions()
	{
		return new ReportOptions
		{
			IncludeTriggers = true,
			IncludeInteractivity = true,
			IncludeRowInteractivity = true,
			IncludeAskDeploymentBehaviors = true,
			IncludeCopyDeploymentBehaviors = true,
			IncludeNetworkDeploymentBehaviors = true,
			IncludeNetworkNoCacheDeploymentBehaviors = true,
			IncludeDownloadDeploymentBehaviors = true,
			IncludeConditions = true,
			IncludeExpressions = true,
			IncludeJoins = true,
			Variables = new List<string>()
		};
	}

	public bool IncludeTriggers { get; set; }
	public bool IncludeInteractivity { get; set; }
	public bool IncludeRowInteractivity { get; set; }
	public bool LimitBehaviorsToScriptsOnly { get; set; }
	public bool IncludeAskDeploymentBehaviors { get; set; }
	public bool IncludeCopyDeploymentBehaviors { get; set; }
	public bool IncludeNetworkDeploymentBehaviors { get; set; }
	public bool IncludeNetworkNoCacheDeploymentBehaviors { get; set; }
	public bool IncludeDownloadDeploymentBehaviors { get; set; }
	public bool IncludeConditions { get; set; }
	public bool IncludeExpressions { get; set; }
	public bool IncludeJoins { get; set; }
	/// <summary>
	/// XmlSerializer skips the list itself and writes SerializableVariables in its place, under the
	/// element name "Variables".
	/// </summary>
	[System.Xml.Serialization.XmlIgnore]
	public List<string> Variables { get; set; }
	[System.Xml.Serialization.XmlArray("Variables")]
	public virtual string[] SerializableVariables
	{
		get
		{
			// Returns a fresh array, so changing the serialized array never changes the Variables
			// list.
			return (new List<string>(Variables)).ToArray();
		}
		set
		{
			// Replaces the list with a copy of the deserialized array; a null array makes the List
			// constructor throw.
			Variables = new List<string>(value);
		}
	}

	/// <summary>
	/// Every flag is copied by value, and Variables is a copy of the list, so adding a name on the
	/// clone leaves the source unchanged.
	/// </summary>
	public ReportOptions Clone()
	{
		return new ReportOptions
		{
			IncludeTriggers = IncludeTriggers,
			IncludeInteractivity = IncludeInteractivity,
			IncludeRowInteractivity = IncludeRowInteractivity,
			LimitBehaviorsToScriptsOnly = LimitBehaviorsToScriptsOnly,
			IncludeAskDeploymentBehaviors = IncludeAskDeploymentBehaviors,
			IncludeCopyDeploymentBehaviors = IncludeCopyDeploymentBehaviors,
			IncludeNetworkDeploymentBehaviors = IncludeNetworkDeploymentBehaviors,
			IncludeNetworkNoCacheDeploymentBehaviors = IncludeNetworkNoCacheDeploymentBehaviors,
			IncludeDownloadDeploymentBehaviors = IncludeDownloadDeploymentBehaviors,
			IncludeConditions = IncludeConditions,
			IncludeExpressions = IncludeExpressions,
			IncludeJoins = IncludeJoins,
			Variables = new List<string>(Variables)
		};
	}
}
