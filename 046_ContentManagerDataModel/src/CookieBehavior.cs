/*
 * Cookie handling with explicit values 0 to 2; Off is zero.
 */
namespace ContentManager.DataModel {
	public enum CookieBehavior {
		Off = 0,
		OnNotPersisted = 1,
		OnPersisted = 2
	}
}
