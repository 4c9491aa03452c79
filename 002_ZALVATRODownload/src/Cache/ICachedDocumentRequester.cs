/*
 * Declares two ways to request a cached document from a URL, player context and strategy; the
 * second overload also takes an update interval.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.Cache
{
    public interface ICachedDocumentRequester
    {
        CachedDocumentRequest RequestCachedDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo);
        CachedDocumentRequest RequestCachedDocument(DynamicUrl url, IPlayerContext context, StrategyInfo strategyInfo, TimeSpan updateInterval);
    }
}
