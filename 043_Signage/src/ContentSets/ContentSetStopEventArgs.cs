using System;
using ContentManager.DataModel;

namespace Signage.ContentSets
{
	/// <summary>
	/// Encapsulates arguments sent along with a <see cref="E:ContentSetStop"/> event.
	/// </summary>
	public class ContentSetStopEventArgs : EventArgs
	{

		/// <exclude/>
		public ContentSetStopEventArgs(ContentSetPlayerSetEndReason reason, ScheduledContent schContent, long transactionId, Guid transactionGuid)
		{

			// Stored as given. The private setters mean nothing outside this class changes these
			// values after construction.
			ScheduledContent = schContent;
			Reason = reason;
			TransactionId = transactionId;
			TransactionGuid = transactionGuid;

		}

		/// <exclude/>
		public ContentSetPlayerSetEndReason Reason { get; private set; }
		/// <exclude/>
		public ScheduledContent ScheduledContent { get; private set; }
		/// <exclude/>
		public long TransactionId { get; private set; }
		/// <exclude/>
		public Guid TransactionGuid { get; private set; }

	}
}
