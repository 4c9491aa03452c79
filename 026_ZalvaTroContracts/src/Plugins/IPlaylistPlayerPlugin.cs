/*
 * Plugin contract: it is set up with a playlist view and a logger, and it runs script invocations
 * with nullable arguments.
 */
using ZalvaTro.Base;
using ZalvaTro.Contracts.PlayerViews;

namespace ZalvaTro.Contracts.Plugins
{
    public interface IPlaylistPlayerPlugin
    {
        bool ExecuteScript(string invocation, string?[]? args);

        void Initialize(IPlaylistPlayerView playlistPlayerView, ILog logger);
    }
}
