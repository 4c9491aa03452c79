using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Signage.Contents
{
    /// <summary>
    /// Keeps track of fatal errors that may have occured for content or its (dynamic) URL.
    /// </summary>
    public class ContentErrorRepository
    {
        /// <summary>How long to wait before retrying playback after a fatal error.</summary>
        public static readonly TimeSpan FatalErrorRetryInterval = TimeSpan.FromMinutes(1);
        
        /// <summary>Fatal errors for content, keyed by content ID.</summary>
        private ConcurrentDictionary<Guid, FatalErrorInfo> ContentFatalErrors { get; } = 
            new ConcurrentDictionary<Guid, FatalErrorInfo>();

        /// <summary>
        /// Fatal errors for content's resolved URL. 
        /// This is often used for content whose URL type is Live Data.
        /// </summary>
        private ConcurrentDictionary<string, FatalErrorInfo> UrlFatalErrors { get; } =
            new ConcurrentDictionary<string, FatalErrorInfo> ();

        /// <summary>
        /// All errors, keyed by content ID. Might not be empty even if <see cref="ContentFatalErrors"/> and <see cref="UrlFatalErrors"/> are.
        /// </summary>
        private ConcurrentDictionary<Guid, string> MostRecentErrors { get; } =
            new ConcurrentDictionary<Guid, string>();

        /// <summary>
        /// Guards reads in ErrorInfoFor; registration and Clear do not take it.
        /// </summary>
        private readonly object _lock = new object();


        /// <summary>
        /// Register a fatal error for content or the resolved URL (if passed).
        /// </summary>
        public bool RegisterFatalError(Content c, string message, string dynamicUrlPath)
        {
            if (c == null)
            {
                return false;
            }
            // DateTime.Now is the timeout start; with a one-minute interval, an error at 10:00:00
            // blocks play until 10:01:00.
            var info = new FatalErrorInfo(c.UniqueId, DateTime.Now, message, dynamicUrlPath);
            if (dynamicUrlPath != null)
            {
                Logging.Logger.Error($"Registered fatal error for URL \"{dynamicUrlPath}\" ({c.UniqueId}). It will not play for {FatalErrorRetryInterval}. Message: {message}");
                // A repeat error for the same URL keeps the first message and info, only
                // refreshing the timestamp.
                UrlFatalErrors.AddOrUpdate(dynamicUrlPath, info, (contentId, errorInfo) =>
                {
                    errorInfo.When = info.When;
                    return errorInfo;
                });
            }
            else
            {
                Logging.Logger.Error($"Registered fatal error for content \"{c.Name}\" ({c.UniqueId}). It will not play for {FatalErrorRetryInterval}. Message: {message}");
                ContentFatalErrors.AddOrUpdate(c.UniqueId, info, (contentId, errorInfo) =>
                {
                    errorInfo.When = info.When;
                    return errorInfo;
                });
            }
            // Recorded for both URL and content errors, and never removed except by Clear.
            MostRecentErrors[c.UniqueId] = info.Message;
            return true;
        }


        /// <summary>
        /// Determine whether a content is in a timeout due to a previous fatal error.
        /// </summary>
        /// <param name="urlFromArgs">The URL from transition or zone arguments. These take priority over <see cref="Content.DynamicUrl"/>.</param>
        public bool IsContentInTimeOut(Content c, IPlayerContext context = null, DynamicUrl urlFromArgs = null)
        {
            bool retval = false;
            // Skips lookup entirely when both fatal error maps are empty.
            if (c != null && HasFatalErrors)
            {
                // Without a context no URL path is resolved, so only content-keyed errors are
                // consulted.
                string path = context != null ? GetPathForContent(c, context, urlFromArgs) : null;
                var info = ErrorInfoFor(c.UniqueId, path);
                // No matching error yields DateTime.MinValue, whose elapsed time always exceeds
                // the interval, so the content is not in timeout.
                var errorOccurrence = info != null ? info.When : DateTime.MinValue;
                retval = DateTime.Now - errorOccurrence < FatalErrorRetryInterval;
            }
            return retval;
        }

        /// <summary>
        /// Forget about previous fatal errors.
        /// </summary>
        public void Clear()
        {
            ContentFatalErrors.Clear();
            UrlFatalErrors.Clear();
            MostRecentErrors.Clear();
        }

        /// <summary>
        /// The last fatal error message for <paramref name="c"/>, if any.
        /// </summary>
        public string LastFatalErrorMessage(Content c)
        {
            if (c != null)
            {
                return LastFatalErrorMessage(c.UniqueId);
            }
            return null;
        }

        private string LastFatalErrorMessage(Guid contentId)
        {
            MostRecentErrors.TryGetValue(contentId, out var message);
            return message;
        }

        private FatalErrorInfo ErrorInfoFor(Guid contentId, string dynamicUrlPath = null)
        {
            FatalErrorInfo retval = null;
            lock (_lock)
            {
                var fataErrors = ContentFatalErrors;
                // A URL-keyed error takes precedence; the content-keyed error is checked only if
                // no URL error exists.
                if (dynamicUrlPath != null && UrlFatalErrors.TryGetValue(dynamicUrlPath, out var errorInfo))
                {
                    retval = errorInfo;
                }
                else if (fataErrors.TryGetValue(contentId, out var info))
                {
                    retval = info;
                }
            }
            return retval;
        }

        /// <summary>
        /// Resolved URL for a Live Data or Direct URL. 
        /// Used as key for fatal errors for content types that can have those URLs (i.e. LiveData, Image, and presentation content).
        /// </summary>
        /// <param name="urlFromArgs">The URL from transition or zone arguments. Takes priority over <see cref="Content.DynamicUrl"/>.</param>
        private static string GetPathForContent(Content c, IPlayerContext context, DynamicUrl urlFromArgs)
        {
            string path = null;
            var url = urlFromArgs ?? c.DynamicUrl;
            // Only URL-based content with a non-empty GET URL gets a path key; other requests fall
            // back to content ID.
            if (c.IsUrlBased() && !DynamicUrl.IsNullOrEmpty(url) && url.Method == DynamicUrl.RequestMethod.Get)
            {
                path = DynamicUrlUtil.GetResolved(url, context)?.Path;
            }
            return path;
        }

        /// <summary>
        /// Are there any fatal errors?
        /// </summary>
        private bool HasFatalErrors => ContentFatalErrors.Any() || UrlFatalErrors.Any();

        /// <summary>
        /// Number of fatal errors logged. This might be fewer than there are contents 
        /// with fatal errors due to errors registered based on URLs.
        /// </summary>
        public int FatalErrorCount => ContentFatalErrors.Count;
    }
}
