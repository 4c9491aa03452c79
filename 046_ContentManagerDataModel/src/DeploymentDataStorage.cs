/*
 * Where deployment data is kept: database, cloud or local.
 */
namespace ContentManager.DataModel {
	public enum DeploymentDataStorage {
		Database,
		Cloud,
		Local
	}
}
