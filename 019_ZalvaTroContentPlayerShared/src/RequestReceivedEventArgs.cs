/*
 * Carries a request to event handlers, which can fill in Response; Request is fixed at
 * construction, while Callback and CallbackArg are only stored here and are never invoked by this
 * class.
 */
using System;

namespace ZalvaTro.ContentPlayerShared
{
    public class RequestReceivedEventArgs<TRequest, TResponse> : EventArgs
        where TResponse : class
        where TRequest : class
    {
        public readonly TRequest Request;
        public TResponse Response;

        private Action<object> _callback;
        public Action<object> Callback
        {
            get { return _callback; }
            set { _callback = value; }
        }

        private object _callbackArg;
        public object CallbackArg
        {
            get { return _callbackArg; }
            set { _callbackArg = value; }
        }

        public RequestReceivedEventArgs(TRequest request)
        {
            Request = request;
        }
    }
}
