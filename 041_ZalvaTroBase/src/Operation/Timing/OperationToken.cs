namespace ZalvaTro.Base.Operation.Timing;

/// <summary>
/// The token a timed wait hands out: whoever asked to wait keeps it and gives it back to signal
/// that the awaited party is ready. The operation that issued it derives its own token type, with
/// the timer and expiry, from this class and recognises only its own tokens; holders just store
/// it, test it for null and pass it back.
/// </summary>
public abstract class OperationToken {
}
