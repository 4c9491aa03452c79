/*
 * Gives access to a live data evaluator.
 */
namespace ZalvaTro.Download.LiveData
{
    public interface ILiveDataEvaluatorProvider
    {
        LiveDataEvaluator LiveDataEvaluator { get; }
    }
}
