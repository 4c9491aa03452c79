/*
 * Schedule data for an item: effective condition, recurrences, interruptions, variables and an
 * optional absolute schedule reported by HasAbsoluteSchedule. TryGetVariableValue can include
 * context values when asked.
 */
using System;
using System.Collections.Generic;

namespace ContentManager.DataModel {
	public interface IScheduled {
		BooleanValue EffectiveCondition {
			get;
		}
		bool TryGetVariableValue(string name, bool includeContext, out string value);
		bool HasContent {
			get;
		}
		ScheduledFormatTemplate FindParentTemplate();
		IEnumerable<Recurrence> Recurrences {
			get;
		}
		IEnumerable<Interruption> Interruptions {
			get;
		}
		IDictionary<string, string> Variables {
			get;
		}
		Guid UniqueId {
			get;
		}
		ScheduledInterval AbsoluteSchedule {
			get;
		}
		bool HasAbsoluteSchedule {
			get;
		}
	}
}
