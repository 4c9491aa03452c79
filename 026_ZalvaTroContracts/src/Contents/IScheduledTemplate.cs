/*
 * Scheduled item that also exposes a sequence of scheduled regions.
 */
using System.Collections.Generic;

namespace ZalvaTro.Contracts.Contents
{
    public interface IScheduledTemplate : IScheduledAny
    {
        IEnumerable<IScheduledRegion> ScheduledRegions { get; }

    }
}
