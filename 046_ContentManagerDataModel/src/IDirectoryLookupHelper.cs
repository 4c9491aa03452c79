/*
 * Looks up an email address string for a given User.
 */
namespace ContentManager.DataModel {
	public interface IDirectoryLookupHelper {

		string GetEmailAddress(User user);
	}
}
