/*
 * Adapts a RemoteDeployClient for derived uploaders by subscribing to its Ready, FatalError and
 * ConnectionClosed events in the constructor. Ready leads to HandleClientReady, or to an Error
 * with "Canceled" if the client is already disposed. FatalError becomes an Error event.
 * ConnectionClosed and Dispose(true) both release the client through DisposeClient, which calls
 * HandleClientDisposing before disposing it. After that, UploadClient returns null.
 */
using System;
using ZalvaTro.Download;

namespace ZalvaTro.ContentPlayerShared.DeploymentManagement
{
    public abstract class BaseUploader : IDisposable
    {
        /// <summary>
        /// Guards reads and swaps of _uploadClient. It is protected so derived classes can
        /// synchronize with the same monitor.
        /// </summary>
        protected readonly object _lock = new object();
        private RemoteDeployClient _uploadClient;

        protected BaseUploader(RemoteDeployClient uploadClient)
        {
            _uploadClient = uploadClient;
            _uploadClient.ConnectionClosed += UploadClient_ConnectionClosed;
            _uploadClient.FatalError += UploadClient_FatalError;
            _uploadClient.Ready += UploadClient_Ready;
        }

        /// <summary>
        /// Returns null once DisposeClient has run.
        /// </summary>
        protected RemoteDeployClient UploadClient => _uploadClient;

        private void UploadClient_Ready(object sender, EventArgs e)
        {
            RemoteDeployClient client = (RemoteDeployClient)sender;
            
            lock (_lock)
            {
                // DisposeClient nulls the field, so a Ready event still in flight from a released
                // client fails this check and is dropped.
                if (client != UploadClient)
                {
                    Logging.Logger.Error("BaseUploader.UploadClient_Ready: client != UploadClient.");
                    return;
                }
            }

            // This is checked outside the lock, so HandleClientReady never runs while _lock is
            // held.
            if (client.IsDisposed)
            {
                Logging.Logger.Info("Upload canceled due to the fact that the object has been disposed.");
                OnError(new DeploymentErrorEventArgs("Canceled", null));
            }
            else
            {
                HandleClientReady();
            }
        }

        protected virtual void HandleClientReady()
        {
        }

        #region Completed event

        public event EventHandler Completed;

        /// <summary>
        /// Raises the Completed event.
        /// </summary>
        /// <param name="e"> Event emitted. </param>
        protected virtual void OnCompleted(EventArgs e)
        {
            Completed?.Invoke(this, e);
        }

        #endregion

        #region Error event

        public event EventHandler<DeploymentErrorEventArgs> Error;

        /// <summary>
        /// Raises the Error event.
        /// </summary>
        /// <param name="e"> Event emitted. </param>
        protected virtual void OnError(DeploymentErrorEventArgs e)
        {
            Error?.Invoke(this, e);
        }

        #endregion

        #region Progress event

        public event EventHandler<DeploymentProgressEventArgs> Progress;

        protected void OnProgress(string message)
        {
            OnProgress(new DeploymentProgressEventArgs(message, null));
        }

        /// <summary>
        /// Raises the Progress event.
        /// </summary>
        /// <param name="e"> Event emitted. </param>
        protected virtual void OnProgress(DeploymentProgressEventArgs e)
        {
            Progress?.Invoke(this, e);
        }

        #endregion

        private void UploadClient_ConnectionClosed(object sender, EventArgs e)
        {
            // A closed connection releases the client the same way Dispose(true) does.
            DisposeClient();
        }

        private void UploadClient_FatalError(object sender, FatalErrorEventArgs e)
        {
            OnError(new DeploymentErrorEventArgs(e.Message, e.Exception));
        }

        #region IDisposable

        /// <summary>
        /// Dispose managed class and resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BaseUploader()
        {
            // Passes false so the finalizer never touches the client, which may already have been
            // finalized.
            Dispose(false);
        }

        /// <summary>
        /// Dispose managed class and resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeClient();
            }
        }

        private void DisposeClient()
        {
            RemoteDeployClient client;

            // The swap happens under the lock, so a ConnectionClosed racing with Dispose leaves
            // only one caller holding a non-null client. The second call is then a no-op.
            lock (_lock)
            {
                client = _uploadClient;
                _uploadClient = null;
            }

            if (client != null)
            {
                // Handlers are detached before Dispose so that no event raised during disposal
                // re-enters this object.
                client.Ready -= UploadClient_Ready;
                client.ConnectionClosed -= UploadClient_ConnectionClosed;
                client.FatalError -= UploadClient_FatalError;

                // The derived-class hook sees the client while it is still undisposed.
                HandleClientDisposing(client);

                client.Dispose();
            }
        }

        protected virtual void HandleClientDisposing(RemoteDeployClient client)
        {
        }

        #endregion
    }
}
