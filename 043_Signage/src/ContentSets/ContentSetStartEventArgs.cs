/*
 * Immutable data for a content set starting: the region player, the content, the transaction id
 * and guid, and the scheduled content id.
 */
using System;
using Signage.Regions;
using ContentManager.DataModel;

namespace Signage.ContentSets
{
	/// <summary>
	/// Encapsulates arguments sent along with a <see cref="E:ContentSetStart"/> event.
	/// </summary>
	public class ContentSetStartEventArgs : EventArgs
	{
        /// <exclude/>
		public ContentSetStartEventArgs(RegionPlayer regionPlayer, Content content, long transactionId, Guid transactionGuid, Guid scheduledContentId)
		{

			// Values are stored as given, with no null or empty checks.
			RegionPlayer = regionPlayer;
			Content = content;
			TransactionId = transactionId;
			TransactionGuid = transactionGuid;
			ScheduledContentId = scheduledContentId;

		}
        /// <exclude/>
		public RegionPlayer RegionPlayer { get; }
        /// <exclude/>
        public Content Content { get; }
        /// <exclude/>
        public long TransactionId { get; }
        /// <exclude/>
        public Guid TransactionGuid { get; }
        /// <exclude/>
        public Guid ScheduledContentId { get; }
	}
}
