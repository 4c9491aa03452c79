/*
 * Transport used to deploy to a machine; Custom is zero.
 */
namespace ContentManager.DataModel {
	public enum MachineDeploymentType {
		Custom,
		Local,
		Lan,
		Sftp,
		Web,
		Cloud,
		CloudApp,
		Wifi,
		CloudWifi,
	}
}
