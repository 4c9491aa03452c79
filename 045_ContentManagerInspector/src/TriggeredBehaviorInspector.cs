/*
 * Collects triggered behaviors from any provider node, with no legacy-click check. Each is
 * converted with ContextType.Unknown and a label built from its event, so a null event gives
 * "Behavior: Trigger".
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
	public class TriggeredBehaviorInspector : BehaviorInspector, IInspector
	{
		public TriggeredBehaviorInspector(ContentLookup contentLookup, bool scriptsOnly)
			: base(contentLookup, scriptsOnly)
		{
		}

		public List<ComponentReference> Inspect(ILevel node)
		{
			var references = new List<ComponentReference>();

			if (node is ITriggeredBehaviorProvider display)
			{
				foreach (var triggeredBehavior in display.TriggeredBehaviors)
				{
					var name = triggeredBehavior.Event?.ToString() + "Trigger";
					var behavior = triggeredBehavior.Behavior;
					var compRef = GetBehavior(behavior, display, ContextType.Unknown, name);
					if (compRef != null)
						references.Add(compRef);
				}
			}

			return references;
		}
	}
}
