/*
 * Runs one download of an already resolved DynamicUrl and packages the outcome for the cache. A
 * DynamicUrlDownloader built in the constructor does the transfer, and the conditional-request and
 * UDP properties pass straight through to it. Each Execute variant wraps the downloader's result
 * in a CachedDocumentDownloadResult, together with the local copy directory and the current
 * StrategyInfo. Callers get the URL to pass in from the static Resolve, and they must dispose the
 * instance so that the downloader is released.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Markup;

namespace ZalvaTro.Download.Cache
{
    public class CachedDocumentDownload : IDisposable
    {
        /// <summary>
        /// The URL is expected to be resolved already, normally by Resolve, because the downloader
        /// is created here from it as given.
        /// </summary>
        public CachedDocumentDownload(DynamicUrl resolvedUrl, IPlayerContext context, IDownloadService downloadService, string localCopyDirectory)
        {
            _downloader = new DynamicUrlDownloader(resolvedUrl, context, downloadService);
            _localCopyDirectory = localCopyDirectory;
        }

        /// <summary>
        /// Sets the downloader's If-Modified-Since value. Set this and IfNoneMatch before
        /// executing, so the server can answer with a not-modified result.
        /// </summary>
        public DateTime? IfModifiedSince
        {
            get => _downloader.IfModifiedSince;
            set => _downloader.IfModifiedSince = value;
        }

        public string IfNoneMatch
        {
            get => _downloader.IfNoneMatch;
            set => _downloader.IfNoneMatch = value;
        }

        public TimeSpan UdpTtl
        {
            get => _downloader.UdpTtl;
            set => _downloader.UdpTtl = value;
        }

        /// <summary>
        /// This is read at execution time rather than in the constructor, so a value assigned after
        /// construction still affects the file names the result computes.
        /// </summary>
        public StrategyInfo StrategyInfo { get; set; } = null;

        public Task<CachedDocumentDownloadResult> ExecuteAsync()
        {
            return ExecuteAsync(CancellationToken.None);
        }

        public async Task<CachedDocumentDownloadResult> ExecuteAsync(CancellationToken cancelToken)
        {
            // ConfigureAwait(false) keeps the continuation off the caller's synchronization
            // context. The result then only captures the directory and strategy; the file names
            // are computed later.
            return new CachedDocumentDownloadResult(await _downloader.ExecuteAsync(cancelToken).ConfigureAwait(false), _localCopyDirectory, StrategyInfo);
        }
        
        public CachedDocumentDownloadResult Execute()
        {
            return new CachedDocumentDownloadResult(_downloader.Execute(), _localCopyDirectory, StrategyInfo);
        }
        
        /// <summary>
        /// Resolves the URL against the player context. When the resolved URL sends upload data,
        /// that data is evaluated as an expression over a LiveDataContainer bound to the same
        /// context. The evaluated value replaces UploadData on the resolved URL, which is the
        /// object returned.
        /// </summary>
        public static DynamicUrl Resolve(DynamicUrl url, IPlayerContext context)
        {
            DynamicUrl resolvedUrl = DynamicUrlUtil.GetResolved(url, context);
            if (resolvedUrl.UseUploadData)
            {
                var evaluator = new Evaluator();
                var liveDataContainer = new LiveDataContainer { Context = context };
                resolvedUrl.UploadData = evaluator.Value(resolvedUrl.UploadData, liveDataContainer);
            }
            return resolvedUrl;
        }

        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
 
        protected virtual void Dispose(bool disposing)
        {
            // The IsDisposed guard makes repeated Dispose calls harmless. The downloader is
            // disposed only on the explicit path, not from a finalizer.
            if(!IsDisposed)
            {
                if (disposing)
                {
                    _downloader.Dispose();
                }
                IsDisposed = true;
            }
        }
        
        private readonly DynamicUrlDownloader _downloader;
        private readonly string _localCopyDirectory;
    }
}
