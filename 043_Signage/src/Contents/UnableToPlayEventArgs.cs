using System;
using System.Collections.Generic;
using System.Linq;

using ContentManager.DataModel;

namespace Signage.Contents
{
	/// <summary>
	/// Provides data for the <see cref="ContentPlayer.UnableToPlay"/> event.
	/// </summary>
	public class UnableToPlayEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="UnableToPlayEventArgs"/> class.
		/// </summary>
		public UnableToPlayEventArgs(Content content, ScheduledContent scheduledContent, IEnumerable<InteractiveClickBehavior> playBehaviors, string message, string dynamicUrlPath, bool didListenerReadyTimeout,
			bool isFatal)
		{
			// Content is the only required argument; every other value may be null.
			Content = content ?? throw new ArgumentNullException(nameof(content));
			ScheduledContent = scheduledContent;
			// The behaviors are copied with ToList so later changes to the caller's sequence do
			// not show here, and null becomes an empty sequence.
			PlayBehaviors = playBehaviors != null ? playBehaviors.ToList() : Enumerable.Empty<InteractiveClickBehavior>();
			Message = message;
			DynamicUrlPath = dynamicUrlPath;
			DidListenerTimeout = didListenerReadyTimeout;
			IsFatal = isFatal;
		}

		/// <summary>
		/// The <see cref="Content"/> used to constuct the content player that generated the error.
		/// </summary>
		public Content Content { get; }

		/// <summary>
		/// The <see cref="ScheduledContent"/> instance with the same <see cref="ScheduledContent.Content"/> as the
		/// <see cref="Content"/> property or <i>null</i> if not applicable to this content player or simply not provided.
		/// </summary>
		public ScheduledContent ScheduledContent { get; }

		/// <summary>
		/// Gets a collection of the <see cref="InteractiveClickBehavior"/> instances that describe the behavior of a play
		/// action that may be available to the content player that generated the error.
		/// <br/><br/>
		/// If the content player does not support the feature then this collection will be empty - not <c>null</c>.
		/// </summary>
		public IEnumerable<InteractiveClickBehavior> PlayBehaviors { get; }

		/// <summary>
		/// A message describing why the content could not be played.
		/// </summary>
		public string Message { get; }

		/// <summary>
		/// Whether waiting for a listener to become ready timed out.
		/// </summary>
		public bool DidListenerTimeout { get; }

		public bool IsFatal { get; }

		/// <summary>
		/// Used by <c>scrapbookcontentplayer</c> to retain dynamic parameterUrl name to identity if any of the interactive
		/// screens, handled by this player, failed to open.
		/// </summary>
		public string DynamicUrlPath { get; }
	}
}
