/*
 * Publish as a minor or major version; Minor is zero.
 */
namespace ContentManager.DataModel {
	public enum PublishType {
		Minor,
		Major,
	}
}
