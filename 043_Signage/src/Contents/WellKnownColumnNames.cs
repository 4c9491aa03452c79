namespace Signage.Contents
{
    /// <summary>
    /// The column names a Content Feed row is read by; the same names as the keys in
    /// <see cref="ContentFeedUtil"/>.
    /// </summary>
    internal static class WellKnownColumnNames
    {
        public const string Cache = ContentFeedUtil.CacheKey;
        public const string ContentName = "ContentName";
        public const string Duration = ContentFeedUtil.DurationKey;
        public const string MimeType = ContentFeedUtil.MimeTypeKey;
        public const string PageDuration = ContentFeedUtil.PageDurationKey;
        public const string ScalingBehavior = ContentFeedUtil.ScalingBehaviorKey;
        public const string UpdateInterval = ContentFeedUtil.UpdateIntervalKey;
        public const string URL = ContentFeedUtil.UrlKey;
    }
}
