/*
 * Declares creation of live data retrievers and of their items. One retriever overload takes an
 * optional data hash code. Items and join items are created for a given retriever, each with its
 * own update interval; a plain item also takes a URL, a data format and a detail join.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.LiveData
{
    /// <summary>
    /// Factory class for LiveDataRetriever.
    /// </summary>
    public interface ILiveDataRetrieverFactory
    {
        LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties content, IPlayerContext context, Event sourceEvent);
        LiveDataRetriever CreateLiveDataRetriever(IDataRetrieverProperties content, IPlayerContext context, Event sourceEvent, int? dataHashCode);
        LiveDataRetrieverItem CreateLiveDataRetrieverItem(LiveDataRetriever retriever, DynamicUrl dynamicUrl, DataFormat dataFormat, TimeSpan updateInterval, Join detailJoin);
        LiveDataRetrieverJoinItem CreateLiveDataRetrieverJoinItem(LiveDataRetriever retriever, JoinedDataSet join, TimeSpan updateInterval);
    }
}
