/*
 * Filter operators: ordering comparisons, date tests such as OnSameDayAs and OnOrBefore, and text
 * tests such as Contains.
 */
namespace ContentManager.DataModel {
	public enum EventListFilterOperator {
		LessThan,
		LessThanOrEqualTo,
		Equals,
		GreaterThanOrEqualTo,
		GreaterThan,
		NotEqualTo,
		OnSameDayAs,
		Before,
		OnOrBefore,
		After,
		OnOrAfter,
		OnSameDayOfWeekAs,
		BeforeOrAfter,
		ExactlyMatches,
		Contains,
		StartsWith,
		EndsWith,
		DoesNotMatch,
	}
}
