using ContentManager.DataModel;

namespace ZalvaTro.Download.LiveData
{
    /// <summary>
    /// Creates live data retrievers and their items, and gives the evaluator they filter, join and
    /// test conditions with.
    /// </summary>
    public interface ILiveDataService : ILiveDataRetrieverFactory, ILiveDataEvaluatorProvider
    {
    }
}
