using System;

namespace Signage.ContentSets
{
	/// <summary>
	/// Encapsulates arguments sent along with a <see cref="E:ContentSetPlayerStop"/> event.
	/// </summary>
	public class ContentSetPlayerStopEventArgs : EventArgs
	{

		/// <exclude/>
		public readonly Contents.StopEventArgs PlayerArgs;

        /// <summary>
        /// Gets the reason for the player's ending.
        /// </summary>
		public readonly ContentSetPlayerSetEndReason? Reason;

		/// <exclude/>
		public ContentSetPlayerStopEventArgs(Contents.StopEventArgs playerArgs)
		{
			// This constructor always leaves Reason null, and a non-null PlayerArgs marks a normal
			// stop.
			if (playerArgs == null) throw new ArgumentNullException("playerArgs");
			PlayerArgs = playerArgs;
			Reason = null;
		}

        /// <summary>
        /// This constructor must only be used when the player recognizes 
        /// that it should stop before it has successfully started because
        /// it cannot satisfy it's play request.
        /// </summary>
        /// <param name="reason">The reason the player is ending.</param>
        public ContentSetPlayerStopEventArgs(ContentSetPlayerSetEndReason reason)
		{
		    // Here PlayerArgs is always null and Reason always set, so handlers must check
		    // PlayerArgs before using it.
		    PlayerArgs = null;
		    Reason = reason;
		}
	}
}
