/*
 * Read-only event data for a template player's outgoing transition: the player, the region's
 * transition data, a UTC start time and a strictly positive duration.
 */
using System;
using Signage.Regions;

namespace Signage.Templates
{
    public class TemplatePlayerTransitionOutEventArgs : EventArgs
    {
        public readonly TemplatePlayer TemplatePlayer;

        public readonly RegionPlayerTransitionOutEventArgs RegionArgs;

        public readonly DateTime StartTimeUtc;

        public readonly TimeSpan Duration;

        public TemplatePlayerTransitionOutEventArgs(TemplatePlayer templatePlayer, DateTime startTimeUtc, TimeSpan duration, RegionPlayerTransitionOutEventArgs regionArgs)
        {
            if (templatePlayer == null) throw new ArgumentNullException(nameof(templatePlayer));
            // A zero or negative duration throws, e.g. TimeSpan.Zero is rejected while one tick is
            // accepted; the start time is stored as given.
            if (duration <= TimeSpan.Zero) throw new ArgumentException("Duration must be positive.", nameof(duration));
            if (regionArgs == null) throw new ArgumentNullException(nameof(regionArgs));

            this.TemplatePlayer = templatePlayer;
            this.RegionArgs = regionArgs;
            StartTimeUtc = startTimeUtc;
            Duration = duration;
        }
    }
}
