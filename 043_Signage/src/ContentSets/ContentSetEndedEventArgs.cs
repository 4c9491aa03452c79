using System;

namespace Signage.ContentSets
{
	/// <summary>
	/// Provides data for the <see cref="ContentSetPlayer.SetEnded" /> event.
	/// </summary>
	public class ContentSetEndedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ContentSetEndedEventArgs"/> class for when the playback of a
		/// <see cref="ContentSetPlayer">set</see> has ended.
		/// </summary>
		/// <param name="endReason">
		/// The reason that the player has ended.
		/// </param>
		/// <param name="goForward">
		/// An optional value that provides caller data about how to handle this instance to the event handler.  The value
		/// is irrelevant to the raising of the event.
		/// </param>
		public ContentSetEndedEventArgs(ContentSetPlayerSetEndReason endReason, bool goForward)
		{
			EndReason = endReason;
			// GoForward is carried for the handler only; it does not affect raising the event.
			GoForward = goForward;
		}

		/// <summary>
		/// The <see cref="ContentSetPlayerSetEndReason">reason</see> our ContentSetPlayer has stopped.
		/// </summary>
		public ContentSetPlayerSetEndReason EndReason
		{
			get;
		}

		/// <summary>
		/// Gets whether play was in the forward or reverse direction when the event happened.<br />
		/// NOTE: This is purely informational - especially with <see cref="ContentSetPlayerSetEndReason.NoContent"/>
		/// as the <see cref="EndReason"/> since it can occur with
		/// <see cref="ContentSetPlayer.HandleNoContentFound">HandleNoContentFound</see> when not in a reverse mode of
		/// operation.
		/// </summary>
		public bool GoForward
		{
			get;
		}
	}
}
