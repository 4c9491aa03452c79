/*
 * Immutable bundle of what a content player starts with: host player, scheduled content,
 * arguments, preview flag, context, paused state, duration override, failed scheduled content id
 * and extra click behaviors. The PlayRequest constructor copies these from the request. The
 * scheduled-content constructor leaves arguments, paused state and extra behaviors null, the
 * override duration zero and the failed id empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalvaTro.Download.Context;

using ContentManager.DataModel;

namespace Signage.Contents
{
    public class InitialState
    {
        public IPlayer HostPlayer { get; }
        public ScheduledContent? ScheduledContent { get; }
        public QueryContainer? Arguments { get; }
        public bool IsPreviewing { get; }
        public IPlayerContext Context { get; }
        public IDictionary<object, object>? PausedState { get; }
        public TimeSpan OverrideDuration { get; }
        public Guid FailedScheduledContentId { get; }
        public IEnumerable<InteractiveClickBehavior>? AdditionalPlayBehaviors { get; }

        public InitialState(PlayRequest request, IPlayer hostPlayer, bool isPreviewing, IPlayerContext context) :
            this(hostPlayer, request.ScheduledContent, request.Arguments, isPreviewing, request.PausedState, request.AdditionalPlayBehaviors, context, request.Duration, request.FailedScheduledContentId)
        {
            //empty
        }

        public InitialState(IPlayer hostPlayer, ScheduledContent scheduledContent,  bool isPreviewing, IPlayerContext context) :
            this(hostPlayer, scheduledContent, null, isPreviewing, null, null, context, TimeSpan.Zero, Guid.Empty)
        {
            //empty
        }

        /// <summary>
        /// Both public constructors funnel into this one. ScheduledContent is nullable because a
        /// PlayRequest may carry none.
        /// </summary>
        private InitialState(
            IPlayer hostPlayer,
            ScheduledContent? scheduledContent,
            QueryContainer? arguments,
            bool isPreviewing,
            IDictionary<object, object>? pausedState,
            IEnumerable<InteractiveClickBehavior>? additionalPlayBehaviors,
            IPlayerContext context,
            TimeSpan overrideDuration,
            Guid failedScheduledContentId
            )
        {
            HostPlayer = hostPlayer;
            ScheduledContent = scheduledContent;
            Arguments = arguments;
            IsPreviewing = isPreviewing;
            PausedState = pausedState;
            // ToList takes a snapshot once, so later changes to the request's sequence, or a lazy
            // query, are not re-enumerated.
            AdditionalPlayBehaviors = additionalPlayBehaviors?.ToList();
            Context = context;
            OverrideDuration = overrideDuration;
            FailedScheduledContentId = failedScheduledContentId;
        }
    }
}
