using ContentManager.DataModel;
using System.Collections.Generic;
using Signage.Contents;

namespace Signage.ContentSets
{
    /// <summary>
    /// Encapsulates arguments sent along with a <see cref="E:ContentSetPlayerStop"/> event.
    /// </summary>
    public class ContentSetPlayerUnableToPlayEventArgs : System.EventArgs
    {
        /// <exclude/>
        public readonly UnableToPlayEventArgs ContentPlayerArgs;

        /// <summary>
        /// Determines whether to play an alternate scheduled content.
        /// </summary>
        public Content AlternateContent;

        /// <summary>
        /// Determines whether to play an alternate scheduled content.
        /// </summary>
        public ScheduledContent AlternateScheduledContent;

        /// <summary>
        /// Determines whether to play an alternate scheduled content.
        /// </summary>
        public IEnumerable<InteractiveClickBehavior> AlternatePlayBehaviors;

        /// <exclude/>
        public ContentSetPlayerUnableToPlayEventArgs(UnableToPlayEventArgs contentPlayerArgs)
        {
            // Stored without a null check. The Alternate fields stay null unless a handler assigns
            // them.
            ContentPlayerArgs = contentPlayerArgs;
        }
    }
}
