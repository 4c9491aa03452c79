/*
 * Carries a service message's type, text, optional exception and error flag as a read-only event
 * payload, all four fixed in the constructor.
 */
using System;

namespace ZALVATRO.ContentPlayerTasks
{
    class ServiceMessageEventArgs : EventArgs
    {
        public ServiceMessageEventArgs(string messageType, string message, Exception error, bool isError)
        {
            MessageType = messageType;
            Message = message;
            Error = error;
            IsError = isError;
        }

        public string MessageType { get; }
        public string Message { get; }
        public Exception Error { get; }
        public bool IsError { get; }
    }
}
