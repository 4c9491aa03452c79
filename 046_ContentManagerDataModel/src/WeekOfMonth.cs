/*
 * Week within a month; Last is zero, and First to Fourth match 1 to 4.
 */
namespace ContentManager.DataModel {
	public enum WeekOfMonth {
		First = 1,
		Second = 2,
		Third = 3,
		Fourth = 4,
		Last = 0,
	}
}
