/*
 * Stores the most recent deployment error or progress event and forwards it to subscribers. Each
 * Raise method records the event under a lock before raising it, so CurrentEvent can be read from
 * any thread.
 */
using ZalvaTro.ContentPlayerShared.DeploymentManagement;
using System;

namespace ZALVATRO.ContentPlayerTasks
{
    internal class DeploymentStatusManager
    {
        private EventArgs _currentEvent;
        private readonly object _lock = new object();

        public DeploymentStatusManager() { }

        public EventArgs CurrentEvent
        {
            get
            {
                lock (_lock)
                {
                    return _currentEvent;
                }
            }
        }

        public event EventHandler<DeploymentErrorEventArgs> Error;

        protected virtual void OnError(DeploymentErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        internal void RaiseError(DeploymentErrorEventArgs e)
        {
            lock (_lock)
            {
                _currentEvent = e;
            }
            // The handler runs outside the lock, so a slow subscriber doesn't block readers of
            // CurrentEvent.
            OnError(e);
        }

        public event EventHandler<DeploymentProgressEventArgs> Progress;

        protected virtual void OnProgress(DeploymentProgressEventArgs e)
        {
            Progress?.Invoke(this, e);
        }

        internal void RaiseProgress(DeploymentProgressEventArgs e)
        {
            lock (_lock)
            {
                _currentEvent = e;
            }
            OnProgress(e);
        }
    }
}
