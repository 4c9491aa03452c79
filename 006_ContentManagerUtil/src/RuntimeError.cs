using System;

namespace ContentManager.Util;

/// <summary>
/// An error met while content plays or its data is retrieved. A fatal error makes the player
/// show the fallback content; a non-fatal one the alternate content.
/// </summary>
public class RuntimeError
{
    public RuntimeError(string message)
        : this(message, null)
    {
    }

    public RuntimeError(Exception exception)
        : this(exception?.Message, exception)
    {
    }

    public RuntimeError(string message, Exception exception)
    {
        Message = message;
        Exception = exception;
        When = DateTime.UtcNow;
    }

    public string Message { get; set; }

    /// <summary>
    /// Null when the error did not come from an exception.
    /// </summary>
    public Exception Exception { get; }

    /// <summary>
    /// When the error was created, in UTC.
    /// </summary>
    public DateTime When { get; }

    /// <summary>
    /// True unless the error is known to leave the content playable with other data.
    /// </summary>
    public bool IsFatal { get; set; } = true;

    public override string ToString()
    {
        return Exception == null || Exception.Message == Message ? Message : Message + " " + Exception.Message;
    }
}
