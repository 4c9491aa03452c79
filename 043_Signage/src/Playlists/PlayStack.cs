/*
 * Remembers the last accepted play of each content item, keyed by UniqueId, and refuses a new play
 * that looks like a trigger loop. A play is refused when both it and the stored play come from
 * variable, map-route or progressive triggers and are less than 200 ms apart.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace Signage.Playlists
{
    internal class PlayStack
    {
        /// <summary>
        /// Holds one entry per content item; each accepted play overwrites the earlier entry.
        /// </summary>
        private readonly Dictionary<Guid, PlayRecord> _records = new Dictionary<Guid, PlayRecord>();

        public PlayStack()
        {
        }

        private TimeSpan RecursiveThreshold => TimeSpan.FromMilliseconds(200);

        /// <summary>
        /// Example: an accepted VariableTrigger at t, then a ProgressiveTrigger at t+150ms, gives
        /// false and keeps the t entry. A further ProgressiveTrigger at t+250ms is measured from t
        /// and is accepted.
        /// </summary>
        public bool TryRecord(ExternallyReferencedLevel content, PlayReason why, DateTime when)
        {
            var record = new PlayRecord(why, when);
            if (IsRecursive(content, record))
            {
                return false;
            }

            _records[content.UniqueId] = record;
            return true;
        }

        private bool IsRecursive(ExternallyReferencedLevel content, PlayRecord record)
        {
            PlayRecord otherRecord;
            if (!_records.TryGetValue(content.UniqueId, out otherRecord))
            {
                return false;
            }

            // If `when` is earlier than the stored time, the difference is negative, which is
            // below the threshold, so the play counts as recursive.
            return CanBeRecursive(record) && CanBeRecursive(otherRecord) &&
                   record.When - otherRecord.When < RecursiveThreshold;
        }

        private bool CanBeRecursive(PlayRecord record)
        {
            switch (record.Why.Source)
            {
                // All reasons originating from a user kick-off are excluded from recursion checks.
                case PlayReasonSource.VariableTrigger:
                case PlayReasonSource.MapRouteTrigger:
                case PlayReasonSource.ProgressiveTrigger:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Construction throws ArgumentNullException on a null reason.
        /// </summary>
        private class PlayRecord
        {
            public PlayReason Why { get; }

            public DateTime When { get; }

            public PlayRecord(PlayReason why, DateTime when)
            {
                Why = why ?? throw new ArgumentNullException(nameof(why));
                When = when;
            }
        }
    }
}
