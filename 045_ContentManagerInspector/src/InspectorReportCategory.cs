/*
 * Builds the "Content" report category. It chooses inspectors from the ReportOptions, then walks
 * the machine node and each playlist as a tree of Component objects, attaching every inspector's
 * references to the matching component. The four-argument constructor stores its inputs and runs
 * Scan at once; Scan depends on those fields, which the parameterless constructor leaves unset.
 * The result is stored in the inherited Components property.
 */
using ContentManager.DataModel;
using ContentManager.Services;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.Inspector
{
	[Serializable]
	public class InspectorReportCategory : ReportCategory
	{
		// Parameters for operation of report
		private readonly List<IInspector> _inspectors = new List<IInspector>();
		private ILevel _rootNode;
		private List<Playlist> _playlists;
		private ReportOptions _reportOptions;
		private ContentLookup _contentLookup;

		// Constructor used in the serialization process
		public InspectorReportCategory() { }

		// Constructor used to perform scanning operations
		public InspectorReportCategory(
			ILevel rootNode, 
			List<Playlist> playlists, 
			ReportOptions reportOptions, 
			ContentLookup contentLookup)
		{
			_rootNode = rootNode;
			_playlists = playlists;
			_reportOptions = reportOptions;
			_contentLookup = contentLookup;

			Scan();
		}

		#region Properties
		/// <summary>
		/// These are fixed values, so they are left out of XML serialization.
		/// </summary>
		[XmlIgnore]
		public override string DisplayName
		{
			get { return "Content"; }
		}

		[XmlIgnore]
		public override bool ShowExpanded
		{
			get { return true; }
		}
		#endregion

		// The Scan() method drives the scanning -- each inspector is created and set up, then iterated
		// on to make the data for the report.
		public void Scan()
		{
			if (_reportOptions.Variables.Count > 0)
				_inspectors.Add(new VariableInspector(_reportOptions.Variables));

			bool scriptsOnly = _reportOptions.LimitBehaviorsToScriptsOnly;

			// IncludeTriggers adds two inspectors: one for play behaviors and one for triggered
			// behaviors.
			if (_reportOptions.IncludeTriggers)
				_inspectors.Add(new PlayTriggerInspector(_contentLookup, scriptsOnly));

			if (_reportOptions.IncludeTriggers)
				_inspectors.Add(new TriggeredBehaviorInspector(_contentLookup, scriptsOnly));

			if (_reportOptions.IncludeInteractivity)
				_inspectors.Add(new InteractivityInspector(_contentLookup, scriptsOnly));

			if (_reportOptions.IncludeRowInteractivity)
				_inspectors.Add(new RowInteractivityInspector(_contentLookup, scriptsOnly));

			// A single inspector covers all five deployment flags and is added when any of them is
			// set; the arguments follow the factory's order: ask, copy, network, no-cache network,
			// download.
			if (_reportOptions.IncludeAskDeploymentBehaviors ||
			    _reportOptions.IncludeCopyDeploymentBehaviors ||
			    _reportOptions.IncludeDownloadDeploymentBehaviors ||
			    _reportOptions.IncludeNetworkDeploymentBehaviors ||
			    _reportOptions.IncludeNetworkNoCacheDeploymentBehaviors)
				_inspectors.Add(DynamicUrlInspector.ForDeploymentBehaviors(
					_reportOptions.IncludeAskDeploymentBehaviors,
					_reportOptions.IncludeCopyDeploymentBehaviors,
					_reportOptions.IncludeNetworkDeploymentBehaviors,
					_reportOptions.IncludeNetworkNoCacheDeploymentBehaviors,
					_reportOptions.IncludeDownloadDeploymentBehaviors));

			if (_reportOptions.IncludeJoins)
				_inspectors.Add(DynamicUrlInspector.ForJoins());

			if (_reportOptions.IncludeConditions)
				_inspectors.Add(new ConditionInspector());

			// Built expressions-only, so it reports only scripts containing "&exp:".
			if (_reportOptions.IncludeExpressions)
				_inspectors.Add(new ScriptInspector(true));

			var componentsFound = new List<Component>();

			// The root node is inspected only when it is a Machine. Every playlist becomes its own
			// top-level component.
			if (_rootNode is Machine)
				componentsFound.AddRange(Inspect(_rootNode, null));

			foreach (var playlist in _playlists)
				componentsFound.AddRange(Inspect(playlist, null));

			Components = componentsFound;
		}

		private List<Component> Inspect(ILevel node, Component parentComponent)
		{
			var components = new List<Component>();
			// A root component goes into the returned list, while a child is attached to its
			// parent, so the recursive calls below return empty lists.
			var comp = new Component(node);

			if (parentComponent == null)
				components.Add(comp);
			else
				parentComponent.Components.Add(comp);

			// Each inspector's list is passed to AttachReferences in the order the inspectors were
			// added in Scan.
			foreach (var inspector in _inspectors)
			{
				var refs = inspector.Inspect(node);
				comp.AttachReferences(refs);
			}

			foreach (var child in node.Nodes)
				Inspect(child, comp);

			return components;
		}
	}
}
