/*
 * Combines document requests, live data service, retriever creation and evaluator access, and adds
 * the download context and the data adapter manager.
 */
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;

namespace ZalvaTro.Download
{
    using ZalvaTro.Download.Layers;

    public interface IDownloadService : ICachedDocumentRequester, ILiveDataService, ILiveDataRetrieverFactory, ILiveDataEvaluatorProvider
    {
        ZalvaTro.Download.Cache.IDownloadContext DownloadContext { get; }
        DataAdapterManager DataAdapterManager { get; }
    }
}
