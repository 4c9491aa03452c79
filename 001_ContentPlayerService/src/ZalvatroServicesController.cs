/*
 * Event argument types raised by the upload manager: one carries a service message with its type,
 * text, optional exception and error flag, and the other says whether a device clean should
 * notify.
 */
using ContentManager.DataModel;
using ZalvaTro.Base;
using System;

namespace ContentPlayerService
{
    public class ServiceMessageEventArgs : EventArgs
    {
        public ServiceMessageEventArgs(string messageType, string message, Exception error, bool isError)
        {
            MessageType = messageType;
            Message = message;
            Error = error;
            IsError = isError;
        }

        public string MessageType { get; private set; }
        public string Message { get; private set; }
        public Exception Error { get; private set; }
        public bool IsError { get; private set; }
    }

    public class CleanDeviceEventArgs : EventArgs
    {
        public CleanDeviceEventArgs(bool notify)
        {
            Notify = notify;
        }

        public bool Notify { get; private set; }
    }
}
