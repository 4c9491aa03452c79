/*
 * Scope of a logical version: company, channel or global.
 */
namespace ContentManager.DataModel {
	public enum LogicalVersionType {
		Company,
		Channel,
		Global
	}
}
