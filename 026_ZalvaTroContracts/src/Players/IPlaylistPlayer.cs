/*
 * Playlist player contract for variable lookup, path resolution limited to files and/or
 * directories, and a preview state.
 */
namespace ZalvaTro.Contracts.Players
{
    public interface IPlaylistPlayer : IAnyPlayer
    {
        bool TryGetVariableValue(string name, out string value);

        string FindFileOrDirectory(string path, bool canFindFile, bool canFindDirectory);

        bool IsPreviewing { get; }
    }
}
