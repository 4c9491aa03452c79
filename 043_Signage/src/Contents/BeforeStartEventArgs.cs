using ZalvaTro.Download.LiveData;
using Signage.Contents;
using System;

namespace Signage.Contents
{
    /// <summary>
    /// Signals that a start operation is about to begin.
    /// </summary>
    /// <see cref="ContentPlayer.Starting"/>
    public class BeforeStartEventArgs : StartEventArgs
    {
        public StartOperation Operation { get; }

        /// <summary>
        /// Note that operation.Player is read before the null check below, so a null operation
        /// fails there rather than with ArgumentNullException.
        /// </summary>
        public BeforeStartEventArgs(StartOperation operation, long transactionId,Guid transactionGuid)
            : base(operation.Player, transactionId, transactionGuid)
        {
            Operation = operation ?? throw new ArgumentNullException(nameof(operation));
        }
    }
}
