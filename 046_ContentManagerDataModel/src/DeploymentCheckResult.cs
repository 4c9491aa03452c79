/*
 * Result of a deployment check: no changes, download succeeded, download failed.
 */
namespace ContentManager.DataModel {
	public enum DeploymentCheckResult {
		NoChanges,
		DownloadedSuccess,
		DownloadedError,
	}
}
