/*
 * Mutable bag of one content feed row's playback settings, tied to its owner by
 * ScheduledContentId. The nullable members can hold null, so an unset value is distinguishable
 * from zero, false or a default mode.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;

namespace Signage.Contents
{
    /// <summary>
    /// Everything but times for a ContentFeedRow.
    /// </summary>
    internal class ContentFeedContentInfo
    {
        public DynamicUrl DynamicUrl { get; set; }
        public TimeSpan? Duration { get; set; }
        public TimeSpan? PageDuration { get; set; }
        public ImageScaleMode? ImageScaleMode { get; set; }
        public TimeSpan? UpdateInterval { get; set; }
        public IEnumerable<Recurrence> Recurrences { get; set; }
        public Guid ScheduledContentId { get; set; }
        public BooleanValue Condition { get; set; }
        public bool? Mute { get; set; }
        public int? LoopCount { get; set; }
    }
}
