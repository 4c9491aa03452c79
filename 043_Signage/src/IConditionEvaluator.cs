/*
 * Three overloads evaluate a condition in a player context, optionally taking an explicit
 * BooleanValue, a scheduled item, or both.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace Signage {
	public interface IConditionEvaluator {
		bool ConditionResult(IPlayerContext context, IScheduled schItem);
		bool ConditionResult(BooleanValue condition, IPlayerContext context, IScheduled schItem);
		bool ConditionResult(BooleanValue condition, IPlayerContext context);
	}
}
