/*
 * Declares the service that finds, commits and releases a cached document's local copies and
 * reports whether update completion, timer checks and change notification are allowed.
 */
namespace ZalvaTro.Download.Cache
{
    public interface ICachedDocumentService
    {
        string LocalCopyDirectory { get; }

        InitialLocalCopyInfo FindInitialPermanentLocalCopy(CachedDocument cachedDocument);
        void Release(CachedDocument cachedDocument);
        bool CompleteUpdate(bool success);
        bool CanCheckTimer { get; }
        bool CanNotifyChanged { get; }
        CachedDocumentCommitResult Commit(CachedDocument cachedDocument, PermanentLocalCopy permanentLocalCopy);
    }
}
