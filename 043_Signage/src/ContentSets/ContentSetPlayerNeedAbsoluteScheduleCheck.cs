using ContentManager.DataModel;
using System;

namespace Signage.ContentSets
{
    /// <summary>
    /// Provides data for absolute schedule checks.
    /// </summary>
    public class ContentSetPlayerNeedAbsoluteScheduleCheck : EventArgs
    {
        /// <summary>
        /// Initializes new instance of the <see cref="ContentSetPlayerNeedAbsoluteScheduleCheck"/> class.
        /// </summary>
        /// <param name="activeScheduledContent">Reference to the scheduled content currently playing.</param>
        public ContentSetPlayerNeedAbsoluteScheduleCheck(ScheduledContent activeScheduledContent)
        {
            // Stored as given, with no null check. ScheduledContentToPlay and Duration start unset
            // (null and zero) until a handler fills them in.
            ActiveScheduledContent = activeScheduledContent;
        }

        /// <summary>
        /// Gets currently playing scheduled content.
        /// </summary>
        public ScheduledContent ActiveScheduledContent { get; }

        /// <summary>
        /// Gets and sets the content to be played.
        /// </summary>
        public ScheduledContent ScheduledContentToPlay { get; set; }

        /// <summary>
        /// Gets and sets the duration for play.
        /// </summary>
        public TimeSpan Duration { get; set; }
    }
}
