/*
 * Collects the play behaviors of nodes that provide triggered behaviors and support legacy clicks,
 * converting each with the PlayTrigger context so no gesture is appended; null results from the
 * scripts-only filter are dropped.
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
	public class PlayTriggerInspector : BehaviorInspector, IInspector
	{
		public PlayTriggerInspector(ContentLookup contentLookup, bool scriptsOnly)
			: base(contentLookup, scriptsOnly)
		{
		}
		public List<ComponentReference> Inspect(ILevel node)
		{
			var references = new List<ComponentReference>();

			if(node is ITriggeredBehaviorProvider display && display.SupportsLegacyClickBehaviors)
			{
				foreach (var behavior in display.PlayBehaviors)
				{
					ComponentReference reference = GetBehavior(behavior, display, ContextType.PlayTrigger);
					if (reference != null)
						references.Add(reference);
				}
			}

			return references;
		}
	}
}
