namespace ZalvaTro.Download.Cache
{
    /// <summary>
    /// A listener's answer to a proposed document change.
    /// </summary>
    public enum CachedDocumentChangingResult
    {
        /// <summary>
        ///     Success means that listeners will be informed that the document changed and the 
        ///     document will get a new version ID.
        /// </summary>
        Success,
        Failure,
        /// <summary>
        /// Pending means the decision is deferred instead of accepted or rejected now.
        /// </summary>
        Pending
    }
}
