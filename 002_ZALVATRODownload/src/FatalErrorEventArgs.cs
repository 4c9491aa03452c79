using System;

namespace ZalvaTro.Download
{
    /// <summary>
    /// Reports an error that ends a layer or deployment operation: a message, the exception behind
    /// it, or both. Built from an exception alone, the message is the exception's message.
    /// </summary>
    public class FatalErrorEventArgs : EventArgs
    {
        public FatalErrorEventArgs(Exception exception)
            : this(exception?.Message, exception)
        {
        }

        public FatalErrorEventArgs(string message)
            : this(message, null)
        {
        }

        public FatalErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; }

        public Exception Exception { get; }
    }
}
