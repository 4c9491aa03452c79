using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Signage.ContentSets
{
    /// <summary>
    /// Arguments for events sent after the player has been started.
    /// </summary>
    internal class ContentSetPlayerAfterStartEventArgs :
        EventArgs

    {
        /// <summary>
        /// Gets the behaviors that should be played, if any.
        /// </summary>
        public IEnumerable<InteractiveClickBehavior> PlayBehaviors { get; }

        /// <summary>
        /// Gets the event causing this request, if any.
        /// </summary>
        public Event SourceEvent { get; }

        /// <summary>
        /// Null behaviors become an empty sequence, so handlers can enumerate PlayBehaviors without
        /// a null check; sourceEvent is kept as given and may be null.
        /// </summary>
        public ContentSetPlayerAfterStartEventArgs(IEnumerable<InteractiveClickBehavior> playBehaviors, Event sourceEvent)
        {
            PlayBehaviors = playBehaviors ?? Enumerable.Empty<InteractiveClickBehavior>();
            SourceEvent = sourceEvent;
        }
    }
}
