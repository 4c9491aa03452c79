/*
 * Abstract base for start notifications that carries the content player, a numeric transaction id
 * and a transaction GUID in readonly fields. It rejects a null player.
 */
using System;

namespace Signage.Contents;

public abstract class StartEventArgs : EventArgs
{
    public readonly ContentPlayer ContentPlayer;
    public readonly long TransactionId;
    public readonly Guid TransactionGuid;

    public StartEventArgs(ContentPlayer contentPlayer, long transactionId, Guid transactionGuid)
    {
        if (contentPlayer is null)
        {
            throw new ArgumentNullException(nameof(contentPlayer));
        }

        this.ContentPlayer = contentPlayer;
        this.TransactionId = transactionId;
        this.TransactionGuid = transactionGuid;
    }
}
