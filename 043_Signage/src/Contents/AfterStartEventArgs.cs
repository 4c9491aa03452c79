using Signage.Contents;
using System;

namespace Signage.Contents
{
    /// <summary>
    /// Signals that a start operation ended.
    /// </summary>
    /// <see cref="ContentPlayer.Started"/>
    public class AfterStartEventArgs : StartEventArgs
    {
        /// <summary>
        /// Carries the same player and transaction identifiers as the matching start notification.
        /// </summary>
        public AfterStartEventArgs(ContentPlayer contentPlayer, long transactionId,Guid transactionGuid) : base(contentPlayer, transactionId, transactionGuid)
        {
        }
    }
}
