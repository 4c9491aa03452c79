/*
 * Cached document variant whose UpdateAsync does nothing. Callers such as
 * CachedDocumentRequest.Retrieve, which trigger background updates through UpdateAsync, start no
 * refresh on it.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.Cache
{
    public class CachedDocumentSync : CachedDocument
    {
        public CachedDocumentSync(ICachedDocumentService service, DynamicUrl url, TimeSpan updateInterval, 
            IPlayerContext context, IDownloadService downloadService, StrategyInfo strategyInfo)
            : base(service, url, updateInterval, context, downloadService, strategyInfo)
        {
        }

        public override void UpdateAsync()
        {
        }
    }
}
