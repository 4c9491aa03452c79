/*
 * Lists the ExecuteScriptBehavior scripts on scheduled content: click behaviors, play behaviors
 * and, for event-list content, row click behaviors, each tagged with the matching ContextType.
 * Other behavior types produce nothing, and each script produces at most one reference. In
 * expressions-only mode a script counts only if its text contains "&exp:".
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
	// For reporting purposes, we're interested in Scripts and Expressions that exist in the system.
	// Reporting on them at the moment is more straightforward than figuring out "where they're used"
	public class ScriptInspector : IInspector
	{
		/// <summary>
		/// The parameterless constructor leaves this false; InspectorReportCategory passes true.
		/// </summary>
		private readonly bool _expressionsOnly;

		public ScriptInspector() : this(false)
		{
		}

		public ScriptInspector(bool expressionsOnly)
		{
			_expressionsOnly = expressionsOnly;
		}

		public List<ComponentReference> Inspect(ILevel node)
		{
			var references = new List<ComponentReference>();

			if(node is ScheduledContent content)
			{
				// References here use ContentUniqueId, while ConditionInspector and
				// DynamicUrlInspector use UniqueId.
				foreach (var behavior in content.ClickBehaviors)
					references.AddRange(GetScriptReferences(behavior, content.ContentUniqueId, ContextType.Interactivity));

				foreach (var behavior in content.PlayBehaviors)
					references.AddRange(GetScriptReferences(behavior, content.ContentUniqueId, ContextType.PlayTrigger));

				if(content.Content is EventListContent ev)
				{
					foreach (var behavior in ev.ClickBehaviors)
						references.AddRange(GetScriptReferences(behavior, content.ContentUniqueId, ContextType.RowInteractivity));
				}
			}

			return references;
		}

		private List<ComponentReference> GetScriptReferences(
			InteractiveClickBehavior behavior,
			System.Guid contentId,
			ContextType primaryContext)
		{
			var references = new List<ComponentReference>();

			if(behavior is ExecuteScriptBehavior esb)
			{
				if (_expressionsOnly)
				{
					// Contains is an ordinal, case-sensitive match. The details hold the raw
					// script without the header used below.
					if (esb.Script.Contains("&exp:"))
					{
						references.Add(CreateReference(contentId, "Expression", primaryContext, "Script", esb.Script));
					}
				}
				else
				{
					// The details start with "Execute Script" and a blank line, the same layout
					// BehaviorInspector uses.
					var description = $"Execute Script{System.Environment.NewLine}{System.Environment.NewLine}{esb.Script}";
					references.Add(CreateReference(contentId, "Script", primaryContext, "Script", description));
				}
			}

			return references;
		}

		private ComponentReference CreateReference(
			System.Guid contentId, 
			string referenceContext, 
			ContextType primaryContext, 
			string secondaryContext, 
			string details)
		{
			return new ComponentReference
			{
				ContentUniqueId = contentId,
				ReferenceContext = referenceContext,
				PrimaryLocationContext = primaryContext,
				SecondaryLocationContext = secondaryContext,
				ContextDetails = details
			};
		}
	}
}
