/*
 * Metadata read from a plugin export, set by ExportNetworkTreePluginAttribute.
 */
namespace ZalvaTro.ManagerContracts.Plugins
{
	public interface INetworkTreePluginMetadata
	{
		string Name { get; }
		string Version { get; }
	}
}
