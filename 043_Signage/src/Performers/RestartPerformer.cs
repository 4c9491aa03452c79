/*
 * Restarts the sequence of one region player in the host's template, picked by the behavior's
 * region id, where an empty id looks up Guid.Empty.
 */
using System;
using ContentManager.DataModel;
using Signage.Playlists;

namespace Signage.Performers
{
    class RestartPerformer : InteractionPerformer
    {
        public RestartPerformer(IPlayer hostPlayer, RestartClickBehavior behavior, PlayReason reason)
            : base(hostPlayer, behavior, reason)
        {
        }

        protected override void PerformLocal()
        {
            var beh = (RestartClickBehavior)Behavior;
            var regionId = string.IsNullOrEmpty(beh.Region) ? Guid.Empty : new Guid(beh.Region);
            // Nothing happens when the host is not a region player or when no region matches the
            // id.
            if (HostPlayer is Regions.RegionPlayer rp && 
                rp.TemplatePlayer.TryGetRegionPlayerByRegionId(regionId, out var regionPlayer))
            {
                    regionPlayer.RestartSequence();
            }
        }
    }
}
