using System;

namespace Signage.Contents
{
	/// <summary>
	/// Provides additional information about the <see cref="ContentPlayer.Stop"/> event.
	/// </summary>
	public class StopEventArgs : EventArgs
	{
		/// <summary>
		/// The content player which is stopping.
		/// </summary>
		public readonly ContentPlayer ContentPlayer;

		/// <summary>
		/// The reason the player is being asked to stop.
		/// </summary>
		public readonly ContentPlayerStopReason Reason;

		/// <summary>
		/// The current time at stop request.
		/// </summary>
		public readonly DateTime EndTime;

		/// <summary>
		/// The outcome of handling the stop request.
		/// </summary>
		public readonly StopResult Result = new StopResult();

		public readonly long TransactionId;
		public readonly Guid TransactionGuid;

		/// <summary>
		/// Initializes a new instance of the <see cref="StopEventArgs"/> class.
		/// </summary>
		public StopEventArgs(ContentPlayer contentPlayer, DateTime endTime, ContentPlayerStopReason reason, long transactionId, Guid transactionGuid)
		{
			// The only argument validated; Result starts as a fresh StopResult that handlers fill
			// in.
			if (contentPlayer == null) {
				throw new ArgumentNullException(nameof(contentPlayer));
			}

			ContentPlayer = contentPlayer;
			EndTime = endTime;
			Reason = reason;
			TransactionId = transactionId;
			TransactionGuid = transactionGuid;
		}
	}

	/// <summary>
	/// Mutable outcome flags set by whoever handles the stop; all start false.
	/// </summary>
	public class StopResult
	{
		public bool PlayerDisposed
		{
			get;
			set;
		}

		public bool DuplicateCall
		{
			get;
			set;
		}

		public bool PlaylistInterrupted
		{
			get;
			set;
		}

		public bool DidSequenceRegionEnd
		{
			get;
			set;
		}

		public bool NextItemPlayed
		{
			get;
			set;
		}

		public bool AbsoluteScheduledContentFeedPlayed
		{
			get;
			set;
		}

		public StopResult()
		{
		}
	}
}
