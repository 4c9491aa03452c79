/*
 * Region player contract that plays scheduled content chosen by a predicate and reports success.
 */
using ZalvaTro.Contracts.Contents;
using System;

namespace ZalvaTro.Contracts.Players
{
    public interface IRegionPlayer : IAnyPlayer
    {
        bool PlayScheduledContent(Predicate<IScheduledContent> predicate);
    }
}
