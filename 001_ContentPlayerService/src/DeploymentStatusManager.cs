/*
 * Keeps the most recent deployment error or progress event and passes it on to subscribers.
 * RaiseError and RaiseProgress first store their argument under the lock and then raise the
 * matching event outside it. CurrentEvent therefore returns whichever of the two kinds was raised
 * last.
 */
using System;
using ZalvaTro.ContentPlayerShared.DeploymentManagement;

namespace ContentPlayerService
{
    internal class DeploymentStatusManager
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Null until the first Raise call.
        /// </summary>
        private EventArgs _currentEvent;


        public DeploymentStatusManager()
        {
        }

        public EventArgs CurrentEvent
        {
            get { lock (_lock) return _currentEvent; }
        }

        public event EventHandler<DeploymentErrorEventArgs> Error;

        protected virtual void OnError(DeploymentErrorEventArgs e)
        {
            if (Error != null) Error(this, e);
        }

        internal void RaiseError(DeploymentErrorEventArgs e)
        {
            lock (_lock) _currentEvent = e;
            OnError(e);
        }

        public event EventHandler<DeploymentProgressEventArgs> Progress;

        protected virtual void OnProgress(DeploymentProgressEventArgs e)
        {
            if (Progress != null) Progress(this, e);
        }

        internal void RaiseProgress(DeploymentProgressEventArgs e)
        {
            lock (_lock) _currentEvent = e;
            OnProgress(e);
        }
    }
}
