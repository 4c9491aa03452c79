/*
 * Logical connectives And and Or for joining two conditions.
 */
namespace ContentManager.DataModel {
	public enum BinaryOperator {
		And,
		Or,
	}
}
