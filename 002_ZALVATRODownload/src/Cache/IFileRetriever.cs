/*
 * Declares an asynchronous fetch of a location, resolved against a player context, with an update
 * interval.
 */
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Wayfinding;

namespace ZalvaTro.Download.Cache
{
    public interface IFileRetriever
    {
        Task<string> GetFileAsync(DynamicUrl location, IPlayerContext context, System.TimeSpan updateInterval);
    }
}
