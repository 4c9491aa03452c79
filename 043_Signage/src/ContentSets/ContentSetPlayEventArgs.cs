using System;
using System.Collections.Generic;
using ContentManager.DataModel;

namespace Signage.ContentSets
{
    /// <summary>
    /// Encapsulates data regarding the intention to play a <see cref="Content"/>.
    /// </summary>
    internal abstract class ContentSetPlayEventArgs : EventArgs
    {

        /// <exclude/>
        public ContentSetPlayEventArgs(
            ScheduledContent scheduledContent,
            Content content,
            QueryContainer arguments,
            IEnumerable<InteractiveClickBehavior> additionalPlayBehaviors,
            bool rewind)
        {
            // All values are stored as given, with no null checks. AdditionalPlayBehaviors and
            // Arguments may be null, and Handled starts false.
            ScheduledContent = scheduledContent;
            Content = content;
            Arguments = arguments;
            AdditionalPlayBehaviors = additionalPlayBehaviors;
            Rewind = rewind;
        }

        /// <summary>
        /// Gets the scheduled content about to be played.
        /// </summary>
        public ScheduledContent ScheduledContent { get; }

        /// <summary>
        /// Gets the content about to be played.
        /// </summary>
        public Content Content { get; }

        /// <summary>
        /// Gets the explicit play arguments, if any.
        /// </summary>
        public QueryContainer Arguments { get; }

        /// <summary>
        /// Gets the behaviors to be inserted into the content play sequence.
        /// </summary>
        public IEnumerable<InteractiveClickBehavior> AdditionalPlayBehaviors { get; }

        /// <summary>
        /// Gets or sets a value indicating whether the request has been handled.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// Gets whether or not the content needs to be rewound.
        /// </summary>
        public bool Rewind { get; }
    }
}
