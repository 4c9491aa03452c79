/*
 * A level carrying triggered, play and click behavior sequences, plus a read-only legacy click
 * support flag.
 */
using System.Collections.Generic;

namespace ContentManager.DataModel {

	public interface ITriggeredBehaviorProvider : ILevel {
		IEnumerable<TriggeredBehavior> TriggeredBehaviors {
			get; set;
		}
		IEnumerable<InteractiveClickBehavior> PlayBehaviors {
			get; set;
		}
		IEnumerable<InteractiveClickBehavior> ClickBehaviors {
			get; set;
		}
		bool SupportsLegacyClickBehaviors {
			get;
		}
	}
}
