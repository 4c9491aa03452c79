/*
 * Map provider choice; the first member is zero, the default.
 */
namespace ContentManager.DataModel {
	public enum MapType {
		Bing,
		Google,
	}
}
