/*
 * Adds the StartOperation to the start arguments and passes the operation's Player to the base
 * class as the content player.
 */
using System;

namespace Signage.Contents;

public class StartingEventArgs : StartEventArgs
{
    public StartOperation Operation { get => _operation; }
    private readonly StartOperation _operation;

    public StartingEventArgs(StartOperation operation, long transactionId, Guid transactionGuid) : base(operation.Player, transactionId, transactionGuid)
    {
        _operation = operation;
    }
}
