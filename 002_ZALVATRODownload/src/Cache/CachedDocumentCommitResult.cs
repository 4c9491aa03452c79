/*
 * Immutable result of committing a cached document, holding the local path, whether it is
 * temporary, and a shortcut path.
 */
namespace ZalvaTro.Download.Cache
{
    public record CachedDocumentCommitResult(string LocalPath, bool IsTemp, string ShortcutPath)
    {
    }
}
