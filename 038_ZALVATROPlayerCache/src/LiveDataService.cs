/*
 * Creates live data retrievers and their items. Each item gets its own file retriever over the
 * cached document requester, so data files come through the document cache. The ignoreErrors flag
 * given at construction is copied onto every item.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;

namespace ZALVATRO.PlayerCache
{
    internal class LiveDataService : ILiveDataService
    {
        private readonly ICachedDocumentRequester _requester;
        private readonly ILiveDataEvaluatorProvider _evaluatorProvider;
        private readonly bool _ignoreErrors;

        public LiveDataService(ICachedDocumentRequester requester, ILiveDataEvaluatorProvider evaluatorProvider,
            bool ignoreErrors)
        {
            _requester = requester ?? throw new ArgumentNullException("requester");
            _evaluatorProvider = evaluatorProvider ?? throw new ArgumentNullException("evaluatorProvider");
            _ignoreErrors = ignoreErrors;
        }

        /// <summary>
        /// Read through the provider on each access, so the provider may set its evaluator after
        /// this service is built.
        /// </summary>
        public LiveDataEvaluator LiveDataEvaluator { get { return _evaluatorProvider.LiveDataEvaluator; } }

        /// <summary>
        /// Virtual so a subclass can build items differently. IgnoreErrors is set by the object
        /// initializer after the constructor runs.
        /// </summary>
        public virtual LiveDataRetrieverItem CreateLiveDataRetrieverItem(LiveDataRetriever retriever,
                                                                         DynamicUrl dynamicUrl, DataFormat dataFormat,
                                                                         TimeSpan updateInterval, Join detailJoin)
        {
            return new LiveDataRetrieverItem(retriever, dynamicUrl, dataFormat, updateInterval, detailJoin, new ContentCacheFileRetriever(_requester))
            {
                IgnoreErrors = _ignoreErrors
            };
        }

        /// <summary>
        /// A join item gets its own file retriever, separate from those of the detail items.
        /// </summary>
        public virtual LiveDataRetrieverJoinItem CreateLiveDataRetrieverJoinItem(LiveDataRetriever retriever, 
            JoinedDataSet join, TimeSpan updateInterval)
        {
            return new LiveDataRetrieverJoinItem(retriever, join, updateInterval, new ContentCacheFileRetriever(_requester))
            {
                IgnoreErrors = _ignoreErrors
            };
        }

        public LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties content, IPlayerContext context,
                                                         Event sourceEvent)
        {
            // Passes this service and the requester on; this overload sends a null data hash code.
            return new LiveDataRetriever(this, _requester, content, context, sourceEvent, null);
        }

        public LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties content, IPlayerContext context, Event sourceEvent,
            int? dataHashCode)
        {
            return new LiveDataRetriever(this, _requester, content, context, sourceEvent, dataHashCode);
        }
    }
}
