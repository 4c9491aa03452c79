using System;

namespace ZalvaTro.Download.Cache
{
    /// <summary>
    /// Listener for cached documents.
    /// </summary>
    public interface ICachedDocumentListener
    {
        /// <summary>
        /// The document is updating. If result is set to CachedDocumentChangingResult.Failure, the change is rolled back.
        /// </summary>
        /// <param name="doc">The cached document that is updating.</param>
        /// <param name="currentContent">The current content the document is using.</param>
        /// <param name="proposedContent">The content to be used.</param>
        /// <param name="result">If the listener returns CachedDocumentChangingResult.Failure, the update is rolled back.</param>
        void CachedDocumentChanging(CachedDocument doc, object currentContent, object proposedContent, ref CachedDocumentChangingResult result);

        /// <summary>
        /// The document has updated.
        /// </summary>
        /// <param name="doc">The cached document that has been updated.</param>
        /// <param name="content">The new content.</param>
        void CachedDocumentChanged(CachedDocument doc, object content);

        /// <summary>
        /// Something went wrong with the cached document.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="error">The exception that describes the situation.</param>
        void CachedDocumentError(CachedDocument doc, Exception error);
    }
}
