/*
 * Event data for a template player that stops, pairing the player with its region's stop data and
 * a settable AtLastCandidate flag.
 */
using System;
using Signage.Regions;

namespace Signage.Templates
{
    public class TemplatePlayerStopEventArgs : EventArgs
    {
        public readonly TemplatePlayer TemplatePlayer;

        /// <summary>
        /// Not set by the constructor, so it starts false and may be set later.
        /// </summary>
        public bool AtLastCandidate;

        public readonly RegionPlayerStopEventArgs RegionArgs;

        public TemplatePlayerStopEventArgs(TemplatePlayer templatePlayer, RegionPlayerStopEventArgs regionArgs)
        {
            // Both references are required; a null throws before any field is assigned.
            if (templatePlayer == null) throw new ArgumentNullException(nameof(templatePlayer));
            if (regionArgs == null) throw new ArgumentNullException(nameof(regionArgs));

            this.TemplatePlayer = templatePlayer;
            this.RegionArgs = regionArgs;
        }
    }
}
