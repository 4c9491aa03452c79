/*
 * Fixed set of inputs for playing one content item: content, schedule entry, arguments, any paused
 * state, extra click behaviours, a required failure callback with its argument, a rewind flag and
 * a duration.
 */
using ContentManager.DataModel;
using Signage.ContentSets;
using System;
using System.Collections.Generic;
namespace Signage.Contents
{
    public class PlayRequest
    {
        public readonly Content Content;
        public readonly ScheduledContent ScheduledContent;
        public readonly QueryContainer Arguments;
        public readonly IDictionary<object, object> PausedState;
        public readonly IEnumerable<InteractiveClickBehavior> AdditionalPlayBehaviors;
        public readonly Action<object> FailureCallback;
        public readonly object FailureCallbackArg;
        public readonly bool Rewind;
        public readonly TimeSpan Duration;

        public PlayRequest(Content content, ScheduledContent scheduledContent, QueryContainer arguments, IDictionary<object, object> pausedState, IEnumerable<InteractiveClickBehavior> additionalPlayBehaviors, Action<object> failureCallback, object failureCallbackArg, bool rewind, TimeSpan duration)
        {
            // Given first so the id stays Empty unless the callback argument is
            // ContentSetPlayerUnableToPlayEventArgs; readonly fields may be reassigned inside the
            // constructor.
            FailedScheduledContentId = Guid.Empty;// sensible default

            this.Content = content;
            this.ScheduledContent = scheduledContent;
            this.Arguments = arguments;
            this.PausedState = pausedState;
            this.AdditionalPlayBehaviors = additionalPlayBehaviors;
            // A null callback throws ArgumentNullException, so InvokeFailureCallback never needs a
            // null check.
            FailureCallback = failureCallback ?? throw new ArgumentNullException(nameof(failureCallback));
            FailureCallbackArg = failureCallbackArg;
            this.Rewind = rewind;
            this.Duration = duration;

            if (failureCallbackArg is ContentSetPlayerUnableToPlayEventArgs failureCallbackArg1)
            {
                // Falls back to Empty when the player arguments or their scheduled content are
                // null.
                FailedScheduledContentId = failureCallbackArg1.ContentPlayerArgs?.ScheduledContent?.UniqueId ?? Guid.Empty;
            }
        }

        public readonly Guid FailedScheduledContentId;

        /// <summary>
        /// Passes back the same argument given at construction.
        /// </summary>
        public void InvokeFailureCallback() => FailureCallback(FailureCallbackArg);
    }
}
