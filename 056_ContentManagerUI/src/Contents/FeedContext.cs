/*
 * Wraps the live data retrieval of one scheduled content item for one channel and turns its
 * outcomes into a single DataChanged event. The constructor builds a player context from the
 * channel and an asset object for the content. It then forwards the asset's data and error events
 * to OnDataChanged, which stores either the items or the exception under a lock before notifying
 * subscribers. RetrievalCompleted reports whether an outcome has arrived, and Dispose detaches the
 * forwarding handlers and disposes the assets.
 */
using ContentManager.DataModel;
using ContentManager.Services;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using Signage.Assets;
using System;
using System.Collections.Generic;

namespace ContentManager.UI.Contents
{
    public class FeedContext
       : IDisposable
    {
        #region Constructors

        public FeedContext(Channel channel, ScheduledContent schContent, IDataProviderHelper dataHelper)
        {
            ScheduledContent = schContent;

            PlayerContext = new BasicContext(new Machine(channel), dataHelper);
            Assets = new LiveDataPlayerAssets(schContent.Content, PlayerContext);
            Assets.DataUpdated += Assets_DataUpdated;
            Assets.Error += Assets_Error;
        }

        /// <summary>
        /// The finalizer takes the Dispose(false) path, which still disposes Assets but leaves its
        /// handlers attached.
        /// </summary>
        ~FeedContext()
        {
            Dispose(false);
        }

        #endregion

        #region Fields

        private IEnumerable<Event> _items;
        private Exception _exception;
        private bool _isDisposed = false;
        /// <summary>
        /// Guards the items, the exception and the disposed flag, which asset callbacks and outside
        /// callers both read and write.
        /// </summary>
        private object _lock = new object();

        #endregion

        #region Events

        public event EventHandler<DataChangedArgs> DataChanged;

        #endregion

        #region Properties

        public ScheduledContent ScheduledContent { get; private set; }
        public IPlayerContext PlayerContext { get; private set; }
        public LiveDataPlayerAssets Assets { get; private set; }
        public IEnumerable<Event> Items
        {
            get
            {
                lock (_lock)
                {
                    return _items;
                }
            }
            set
            {
                lock (_lock)
                {
                    _items = value;
                }
            }
        }

        public Exception Exception
        {
            get
            {
                lock (_lock)
                {
                    return _exception;
                }
            }
            // Only OnDataChanged sets this, and a data answer clears it.
            private set
            {
                lock (_lock)
                {
                    _exception = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Becomes true once any answer has arrived. An error answer counts even though Items is
        /// null, but a data answer carrying null data does not count.
        /// </summary>
        public bool RetrievalCompleted()
        {
            lock (_lock)
            {
                return _items != null || _exception != null;
            }
        }

        private void Assets_DataUpdated(object sender, LiveDataEventArgs e)
        {
            OnDataChanged(e.Data, null);
        }

        private void Assets_Error(object sender, AssetsErrorEventArgs e)
        {
            OnDataChanged(null, e.RuntimeError.Exception);
        }

        /// <summary>
        /// Both values are stored before subscribers run, so a handler that reads them or calls
        /// RetrievalCompleted sees this answer. Each call replaces both values, so data that
        /// arrives after an error clears the error.
        /// </summary>
        private void OnDataChanged(IEnumerable<Event> items, Exception exception)
        {
            Exception = exception;
            Items = items;

            var handler = DataChanged;
            if (handler != null)
            {
                handler(this, new DataChangedArgs(items, exception));
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // The flag is checked and set under the lock, so only the first Dispose call, from
            // either path, disposes Assets.
            lock (_lock)
            {
                if (_isDisposed)
                {
                    return;
                }

                _isDisposed = true;
            }

            if (disposing)
            {
                Assets.DataUpdated -= Assets_DataUpdated;
                Assets.Error -= Assets_Error;
            }

            Assets.Dispose();
        }
    }
}
