/*
 * Collects the row click behaviors of scheduled content whose content is an event list, converting
 * each with the RowInteractivity context so the gesture is appended; the scheduled content is
 * passed as owner, so references carry its UniqueId.
 */
using System.Collections.Generic;
using ContentManager.DataModel;

namespace ContentManager.Inspector
{
	public class RowInteractivityInspector : BehaviorInspector, IInspector
	{
		public RowInteractivityInspector(ContentLookup contentLookup, bool scriptsOnly)
			: base(contentLookup, scriptsOnly)
		{
		}

		public List<ComponentReference> Inspect(ILevel node)
		{
			var references = new List<ComponentReference>();

			if(node is ScheduledContent schedule)
			{
				if(schedule.Content is EventListContent ev)
				{
					foreach (var behavior in ev.ClickBehaviors)
					{
						ComponentReference compRef = GetBehavior(behavior, schedule, ContextType.RowInteractivity);
						if (compRef != null)
							references.Add(compRef);
					}
				}
			}
			return references;
		}
	}
}
