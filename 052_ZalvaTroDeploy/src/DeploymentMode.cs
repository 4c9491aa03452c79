/*
 * Deployment modes with fixed integer values, where Default is zero.
 */
namespace ZalvaTro.Deploy
{
	public enum DeploymentMode
	{
		Default = 0,
		SignPublish = 1,
		Export = 2,
		ExportApp = 3,
		ExportCloudApp = 4,
		ExportConfigurableCloudApp = 5
	}
}
