/*
 * Base player contract that exposes the scheduled item it handles.
 */
using ZalvaTro.Contracts.Contents;

namespace ZalvaTro.Contracts.Players
{
    public interface IAnyPlayer
    {
        IScheduledAny ScheduledItem { get; }
    }
}
