/*
 * Collects the legacy click behaviors of nodes that provide triggered behaviors and support legacy
 * clicks, converting each with the Interactivity context so the gesture is appended; null results
 * from the scripts-only filter are dropped.
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
	public class InteractivityInspector : BehaviorInspector, IInspector
	{
		public InteractivityInspector(ContentLookup contentLookup, bool scriptsOnly)
			: base(contentLookup, scriptsOnly)
		{
		}

		public List<ComponentReference> Inspect(ILevel node)
		{
			var references = new List<ComponentReference>();

			if(node is ITriggeredBehaviorProvider display && display.SupportsLegacyClickBehaviors)
			{
				foreach (var behavior in display.ClickBehaviors)
				{
					var compRef = GetBehavior(behavior, display, ContextType.Interactivity);
					if (compRef != null)
						references.Add(compRef);
				}
			}

			return references;
		}
	}
}
