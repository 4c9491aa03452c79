/*
 * Read-only access to a DeploymentData instance.
 */
namespace ContentManager.DataModel {

	public interface IDeploymentDataContainer {
		DeploymentData Deployment { get; }
	}
}
