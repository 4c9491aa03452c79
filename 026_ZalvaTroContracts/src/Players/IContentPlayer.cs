/*
 * Player contract that also exposes its item typed as scheduled content.
 */
using ZalvaTro.Contracts.Contents;

namespace ZalvaTro.Contracts.Players
{
    public interface IContentPlayer : IAnyPlayer
    {
        IScheduledContent ScheduledContent { get; }

    }
}
