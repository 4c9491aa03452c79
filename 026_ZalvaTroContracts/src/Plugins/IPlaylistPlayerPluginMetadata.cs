/*
 * Plugin metadata view of name and version, implemented by the export attribute.
 */
namespace ZalvaTro.Contracts.Plugins
{
    public interface IPlaylistPlayerPluginMetadata
    {
        string Name { get; }
        string Version { get; }
    }
}
