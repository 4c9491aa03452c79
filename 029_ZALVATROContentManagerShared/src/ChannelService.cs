/*
 * Runs one status batch against a remote deploy server: it either downloads deployment attributes
 * for a list of channels or uploads one attributes object per channel. GetStatus or SetStatus
 * stores the operation and the lists, then ConnectToServer builds a RemoteDeployServer, wires its
 * events and connects. The server's Ready event sends the request for index 0, and each completion
 * event advances _currentDeploymentIndex and sends the next request until the last channel is
 * done, then OperationEnded fires. Shared fields are guarded by _lock, and the Sync variants block
 * on that same lock until a completion handler pulses it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ContentManager.DataModel;
using ZalvaTro.Download;
using static Logging;
using ZalvaTro.Download.Layers;

namespace ZALVATRO.ContentManagerShared
{
    /// <summary>
    /// To be constructed per operation, as this is a sync service. This simplifies thread-issues.
    /// </summary>
    public class ChannelService : IDisposable
    {
        private readonly ILayerFactory LayerFactory;
        /// <summary>
        /// Guards the mutable fields below and doubles as the monitor that the Sync methods wait on
        /// and the completion handlers pulse.
        /// </summary>
        private readonly object _lock = new object();
        private Operation _operation;
        private RemoteDeployServer _server;
        /// <summary>
        /// Set by the OperationEnded, FatalError and Canceled handlers that the Sync methods
        /// attach. The server handlers also read it, so after Dispose they raise Canceled only
        /// while the batch is unfinished.
        /// </summary>
        private bool _done;
        /// <summary>
        /// Non-null only when the batch ended through FatalError; CheckSyncResult turns it into the
        /// exception thrown to the Sync caller.
        /// </summary>
        private FatalErrorEventArgs _errorEventArgs;
        /// <summary>
        /// For SetStatus this holds the attributes to upload, paired by index with _channelIds; for
        /// GetStatus it starts empty and collects downloaded attributes in channel order.
        /// </summary>
        private List<DeploymentAttributes> _attributesList;
        private List<string> _channelIds;
        private bool _wasSuccessful;
        private object _userState;
        private readonly SftpConnectionProperties _connectionProperties;
        /// <summary>
        /// Index in _channelIds of the request in flight; ConnectToServer resets it to 0 and each
        /// completion handler advances it.
        /// </summary>
        private int _currentDeploymentIndex;
        private bool _isDisposed;

        // Constructors

        public ChannelService(SftpConnectionProperties connProps, ILayerFactory layerFactory)
        {
            // Keeps the object returned by Clone rather than the caller's instance;
            // ConnectionProperties exposes it and ConnectToServer hands it to the server.
            _connectionProperties = (SftpConnectionProperties) connProps.Clone();
            LayerFactory = layerFactory;
        }

        // Methods

        public ReadOnlyCollection<DeploymentAttributes> AttributesList
        {
            get
            {
                lock (_lock)
                {
                    // AsReadOnly wraps the live list instead of copying it, so during GetStatus
                    // the view grows as downloads arrive. The field stays null until GetStatus or
                    // SetStatus has run.
                    return _attributesList.AsReadOnly();
                }
            }
        }

        public ReadOnlyCollection<string> ChannelIds
        {
            get
            {
                lock (_lock)
                {
                    return _channelIds.AsReadOnly();
                }
            }
        }

        public object UserState
        {
            get { return _userState; }
            set { _userState = value; }
        }


        public SftpConnectionProperties ConnectionProperties
        {
            get { return _connectionProperties; }
        }

        public bool WasSuccessful
        {
            get
            {
                lock (_lock)
                {
                    // Becomes true only in a completion handler, after the last channel's request
                    // has finished.
                    return _wasSuccessful;
                }
            }
        }

        public void GetStatus(string channelId)
        {
            List<string> channelIds = new List<string> { channelId };
            GetStatus(channelIds);
        }

        public void GetStatus(List<string> channelIds)
        {
            // Returns once Connect has been called, and results arrive through the events. The ids
            // are copied so later changes to the caller's list do not alter the batch.
            _operation = Operation.GetStatus;
            _attributesList = new List<DeploymentAttributes>();
            _channelIds = new List<string>(channelIds);

            ConnectToServer();
        }

        public bool GetStatusSync(string channelId, TimeSpan timeout)
        {
            List<string> channelIds = new List<string> { channelId };
            return GetStatusSync(channelIds, timeout);
        }

        public bool GetStatusSync(List<string> channelIds, TimeSpan timeout)
        {
            // The lock is held while the batch starts, so no handler can set _done and pulse
            // before Wait is reached. Monitor.Wait releases the lock while sleeping, which lets
            // the handlers take it.
            lock (_lock)
            {
                _done = false;
                _errorEventArgs = null;
                this.Canceled += new EventHandler(ChannelService_Canceled);
                this.FatalError += new EventHandler<FatalErrorEventArgs>(ChannelService_FatalError);
                this.OperationEnded += new EventHandler(ChannelService_OperationEnded);

                GetStatus(channelIds);

                while (!_done)
                {
                    // Whether Wait ends by a pulse or by timeout, CheckSyncResult decides what
                    // happens next. For example, with a 5-second timeout and no event, the wake
                    // after 5 seconds finds _done false and throws TimeoutException.
                    System.Threading.Monitor.Wait(_lock, timeout);
                    CheckSyncResult();
                }

                // After Canceled, this returns whatever _wasSuccessful holds, because the Canceled
                // path does not set it.
                return _wasSuccessful;
            }
        }

        private void ChannelService_OperationEnded(object sender, EventArgs e)
        {
            lock (_lock)
            {
                _done = true;
                _errorEventArgs = null;
                System.Threading.Monitor.Pulse(_lock);
            }
        }

        private void ChannelService_FatalError(object sender, FatalErrorEventArgs e)
        {
            lock (_lock)
            {
                _done = true;
                // Keeps the args so the waiting thread can rethrow the error after it wakes.
                _errorEventArgs = e;
                System.Threading.Monitor.Pulse(_lock);
            }
        }

        private void ChannelService_Canceled(object sender, EventArgs e)
        {
            lock (_lock)
            {
                _done = true;
                _errorEventArgs = null;
                System.Threading.Monitor.Pulse(_lock);
            }
        }

        /// <summary>
        /// Runs on the waiting thread after each wake. A finished batch with stored args rethrows
        /// their Exception, or a new Exception carrying their Message if none was attached. A
        /// finished batch without error returns normally, and an unfinished one is treated as a
        /// timeout.
        /// </summary>
        private void CheckSyncResult()
        {
            if (_done)
            {
                if (_errorEventArgs != null)
                {
                    throw _errorEventArgs.Exception ?? new Exception(_errorEventArgs.Message);
                }
            }
            else
            {
                throw new TimeoutException();
            }
        }

        public void SetStatus(DeploymentAttributes attributes, string channelId)
        {
            List<DeploymentAttributes> attributesList = new List<DeploymentAttributes> { attributes };
            List<string> channelIds = new List<string> { channelId };
            SetStatus(attributesList, channelIds);
        }

        public void SetStatus(IList<DeploymentAttributes> attributesList, IList<string> channelIds)
        {
            _operation = Operation.SetStatus;
            // Items are uploaded in pairs, attributesList[i] to channelIds[i], and the number of
            // steps follows channelIds.Count.
            _attributesList = new List<DeploymentAttributes>(attributesList);
            _channelIds = new List<string>(channelIds);

            ConnectToServer();
        }

        public bool SetStatusSync(DeploymentAttributes attributes, string channelId, TimeSpan timeout)
        {
            List<DeploymentAttributes> attributesList = new List<DeploymentAttributes> { attributes };
            List<string> channelIds = new List<string> { channelId };

            return SetStatusSync(attributesList, channelIds, timeout);
        }

        public bool SetStatusSync(List<DeploymentAttributes> attributesList, List<string> channelIds, TimeSpan timeout)
        {
            lock (_lock)
            {
                _done = false;
                _errorEventArgs = null;
                this.Canceled += new EventHandler(ChannelService_Canceled);
                this.FatalError += new EventHandler<FatalErrorEventArgs>(ChannelService_FatalError);
                this.OperationEnded += new EventHandler(ChannelService_OperationEnded);

                SetStatus(attributesList, channelIds);

                while (!_done)
                {
                    System.Threading.Monitor.Wait(_lock, timeout);
                    CheckSyncResult();
                }

                return _wasSuccessful;
            }
        }

        private void ConnectToServer()
        {
            // Resets the index and builds a new server for each batch, attaching every handler
            // before Connect. The Sync methods call this while already holding _lock, which works
            // because Monitor locks are reentrant on the same thread.
            lock (_lock)
            {
                _currentDeploymentIndex = 0;
                _server = new RemoteDeployServer(LayerFactory);
                _server.ConnectionProperties = _connectionProperties;

                _server.ConnectionClosed += new EventHandler(Server_ConnectionClosed);
                _server.ConnectionOpened += new EventHandler(Server_ConnectionOpened);
                _server.FatalError += new EventHandler<FatalErrorEventArgs>(Server_FatalError);
                _server.DeploymentAttributesOnlyDownloaded += new EventHandler<DeploymentAttributesEventArgs>(Server_DeploymentAttributesOnlyDownloaded);
                _server.AttributesUploaded += new EventHandler(Server_AttributesUploaded);
                _server.Ready += new EventHandler(Server_Ready);

                _server.Connect();
            }
        }

        private void Server_ConnectionOpened(object sender, EventArgs e)
        {
            bool isDisposed, isDone;
            lock (_lock)
            {
                isDisposed = _isDisposed;
                isDone = _done;
            }

            // After Dispose the normal event is suppressed and Canceled is raised instead, but
            // only if the batch had not already finished; the other server handlers follow the
            // same rule.
            if (isDisposed)
            {
                if (!isDone)
                {
                    OnCanceled(EventArgs.Empty);
                }
            }
            else
            {
                OnConnected(EventArgs.Empty);
            }
        }

        public event EventHandler Connected;

        protected virtual void OnConnected(EventArgs e)
        {
            Connected?.Invoke(this, e);
        }

        private void Server_ConnectionClosed(object sender, EventArgs e)
        {
            bool isDisposed, isDone;
            lock (_lock)
            {
                isDisposed = _isDisposed;
                isDone = _done;
            }

            if (isDisposed)
            {
                if (!isDone)
                {
                    OnCanceled(EventArgs.Empty);
                }
            }
            else
            {
                OnDisconnected(EventArgs.Empty);
            }
        }

        public event EventHandler Disconnected;

        protected virtual void OnDisconnected(EventArgs e)
        {
            EventHandler handler = Disconnected;
            if (handler != null) { handler(this, e); }
        }

        /// <summary>
        /// Example with channelIds ["a","b"]: Ready requests "a" at index 0. Its result is appended
        /// and the index becomes 1, so "b" is requested. After "b" the index is 2, equal to Count,
        /// so the batch is marked successful and OperationEnded fires.
        /// </summary>
        private void Server_DeploymentAttributesOnlyDownloaded(object sender, DeploymentAttributesEventArgs e)
        {
            bool isDisposed, isDone;
            bool isOperationEnded = false;

            lock (_lock)
            {
                isDisposed = _isDisposed;
                isDone = _done;
                if (!isDisposed)
                {
                    // Requests go out one at a time in index order, so appending keeps
                    // AttributesList[i] matched to ChannelIds[i].
                    _attributesList.Add(e.Attributes);

                    _currentDeploymentIndex++;
                    if (_currentDeploymentIndex < _channelIds.Count)
                    {
                        // The next server request is sent while _lock is held; only this class's
                        // own events wait until the lock is released.
                        DownloadCurrentAttributes();
                    }
                    else
                    {
                        _wasSuccessful = true;
                        isOperationEnded = true;
                    }
                }
            }

            if (isDisposed)
            {
                if (!isDone)
                {
                    OnCanceled(EventArgs.Empty);
                }
            }
            else if (isOperationEnded)
            {
                // Raised outside the lock, so subscribers, including the Sync handlers that take
                // _lock, run without this thread holding it.
                OnOperationEnded(EventArgs.Empty);
            }
        }

        private void Server_AttributesUploaded(object sender, EventArgs e)
        {
            bool isDisposed, isDone;
            bool isOperationEnded = false;
            lock (_lock)
            {
                isDone = _done;
                isDisposed = _isDisposed;
                if (!isDisposed)
                {
                    // Uses the same chaining as the download path but collects nothing; each
                    // upload takes its attributes from _attributesList at the current index.
                    _currentDeploymentIndex++;
                    if (_currentDeploymentIndex < _channelIds.Count)
                    {
                        UploadCurrentAttributes();
                    }
                    else
                    {
                        _wasSuccessful = true;
                        isOperationEnded = true;
                    }
                }
            }

            if (isDisposed)
            {
                if (!isDone)
                {
                    OnCanceled(EventArgs.Empty);
                }
            }
            else if (isOperationEnded)
            {
                OnOperationEnded(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sends the first request of the batch once the server reports that it is ready; the index
        /// is still 0 from ConnectToServer.
        /// </summary>
        private void Server_Ready(object sender, EventArgs e)
        {
            Operation operation;
            bool isDisposed, isDone;
            bool isFatalError = false;
            lock (_lock)
            {
                isDisposed = _isDisposed;
                isDone = _done;
                // Copied so the error message can be built after the lock is released.
                operation = _operation;
                if (!isDisposed)
                {
                    switch (_operation)
                    {
                        case Operation.GetStatus:
                            {
                                DownloadCurrentAttributes();
                                break;
                            }
                        case Operation.SetStatus:
                            {
                                UploadCurrentAttributes();
                                break;
                            }
                        // Any value other than the two known operations ends the batch through
                        // FatalError instead of sending a request.
                        default:
                            {
                                isFatalError = true;
                                break;
                            }
                    }
                }
            }

            if (isDisposed)
            {
                if (!isDone)
                {
                    OnCanceled(EventArgs.Empty);
                }
            }
            else if (isFatalError)
            {
                OnFatalError(new FatalErrorEventArgs("Unknown operation: " + operation.ToString()));
            }
            else
            {
                // Fires after the first request has already been sent.
                OnOperationBeginning(EventArgs.Empty);
            }
        }

        public event EventHandler OperationBeginning;

        protected virtual void OnOperationBeginning(EventArgs e)
        {
            EventHandler handler = OperationBeginning;
            if (handler != null) { handler(this, e); }
        }

        private void DownloadCurrentAttributes()
        {
            // Expects _currentDeploymentIndex to be below _channelIds.Count; callers run this
            // while holding _lock.
            var channelId = _channelIds[_currentDeploymentIndex];
            _server.DownloadAttributesOnly(channelId);
        }

        private void UploadCurrentAttributes()
        {
            DeploymentAttributes attributes = _attributesList[_currentDeploymentIndex];
            var channelId = _channelIds[_currentDeploymentIndex];
            _server.UploadAttributes(attributes, channelId);
        }

        public event EventHandler OperationEnded;

        protected virtual void OnOperationEnded(EventArgs e)
        {
            EventHandler handler = OperationEnded;
            if (handler != null) { handler(this, e); }
        }

        public event EventHandler<FatalErrorEventArgs> FatalError;

        protected virtual void OnFatalError(FatalErrorEventArgs e)
        {
            EventHandler<FatalErrorEventArgs> handler = FatalError;
            if (handler != null) { handler(this, e); }
        }

        public event EventHandler Canceled;

        protected virtual void OnCanceled(EventArgs e)
        {
            EventHandler handler = Canceled;
            if (handler != null) { handler(this, e); }
        }

        private void Server_FatalError(object sender, FatalErrorEventArgs e)
        {
            bool isDisposed, isDone;
            lock (_lock)
            {
                isDone = _done;
                isDisposed = _isDisposed;
            }

            if (isDisposed)
            {
                if (!isDone)
                {
                    OnCanceled(EventArgs.Empty);
                }
            }
            else
            {
                // The server's args are forwarded unchanged, so a Sync caller rethrows
                // e.Exception.
                Logging.Logger.Error("ChannelService: Fatal error.", e.Exception);
                OnFatalError(e);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only once because of _isDisposed: the server is disposed and dropped, and server
        /// events that still arrive become Canceled or are dropped by the handlers above.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            lock (_lock)
            {
                if (_isDisposed) return;
                if (_server != null)
                {
                    _server.Dispose();
                    _server = null;
                }
                _isDisposed = true;
            }
        }

        ~ChannelService()
        {
            Dispose(false);
        }

        #endregion

        // Nested enum

        private enum Operation
        {
            GetStatus,
            SetStatus
        }
    }
}
