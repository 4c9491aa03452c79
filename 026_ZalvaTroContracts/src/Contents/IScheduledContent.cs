/*
 * Scheduled item that also exposes an IContent instance.
 */
namespace ZalvaTro.Contracts.Contents
{
    public interface IScheduledContent : IScheduledAny
    {
        IContent Content { get; }

    }
}
