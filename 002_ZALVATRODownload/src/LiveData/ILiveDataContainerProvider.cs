/*
 * Gives access to a live data container.
 */
namespace ZalvaTro.Download.LiveData
{
    public interface ILiveDataContainerProvider
    {
        LiveDataContainer Container { get; }
    }
}
