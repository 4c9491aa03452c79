/*
 * Loads frame images on one dedicated background STA thread. EnqueueTask adds a frame to a locked
 * queue and signals an auto-reset event; the worker takes frames in order, calls Load on each, and
 * waits on the event when the queue is empty. Dispose queues a shared sentinel frame that ends the
 * loop, waits briefly for the thread, then cancels and closes the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZalvaTro.PlayerViewWpf.Controls
{
    internal class ImageSequenceFrameLoader : IDisposable
    {
        private readonly Thread _worker;

        /// <summary>
        /// Auto-reset, so each Set releases one wait; a Set that arrives while the worker is busy
        /// stays signalled, and the worker checks the queue again before blocking.
        /// </summary>
        private readonly EventWaitHandle _taskEnQueuedEvent = new AutoResetEvent(false);
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private readonly object _lock = new object();

        private readonly Queue<ImageSequenceFrame> _frames = new Queue<ImageSequenceFrame>();

        public ImageSequenceFrameLoader()
        {
            // As a background thread it does not keep the process alive.
            _worker = new Thread(Work) { IsBackground = true };
            _worker.SetApartmentState(ApartmentState.STA);
            _worker.Start();
        }

        public void EnqueueTask(ImageSequenceFrame frame)
        {
            if (frame == null)
                throw new ArgumentNullException(nameof(frame));
            lock (_lock) _frames.Enqueue(frame);
            _taskEnQueuedEvent.Set();
        }

        private void Work()
        {
            while (true)
            {
                if (!IsDisposed)
                {
                    // Cancellation is only checked before Dispose sets IsDisposed, and it ends the
                    // thread by leaving the loop.
                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        break;
                    }
                }

                ImageSequenceFrame frame;
                lock (_lock)
                {
                    if (_frames.Any())
                    {
                        frame = _frames.Dequeue();
                        // Reference comparison with the shared sentinel; every frame queued before
                        // it is loaded before the loop ends.
                        if (frame == EmptyFrame)
                        {
                            // break with the lock
                            break;
                        }
                    }
                    else
                    {
                        frame = null;
                    }
                }

                if (frame != null)
                {
                    // Load runs outside the lock, so EnqueueTask is not blocked while a file is
                    // decoded.
                    LoadImage(frame);
                }
                else
                {
                    _taskEnQueuedEvent.WaitOne();
                    continue;
                }
            }
        }

        /// <summary>
        /// Shared by all loaders as the stop marker and compared by reference; it is never loaded.
        /// </summary>
        private static readonly ImageSequenceFrame EmptyFrame = new ImageSequenceFrame(-1, -1);

        private static void LoadImage(ImageSequenceFrame frame)
        {
            try
            {
                // Exceptions are logged and swallowed, so one failing frame does not end the
                // worker thread.
                frame.Load();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("ImageSequencerFrameLoader.LoadImage: Error.", ex);
            }
        }

        #region IDisposable

        public bool IsDisposed { get; private set; }

        ~ImageSequenceFrameLoader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            if (disposing)
            {
                // The sentinel is queued behind any pending frames; Join waits at most 50 ms
                // before falling back to cancellation.
                EnqueueTask(EmptyFrame);

                if (!_worker.Join(50))
                {
                    _cancellationTokenSource.Cancel();
                }

                _taskEnQueuedEvent.Close();
                _cancellationTokenSource.Dispose();
            }

            IsDisposed = true;
        }

        #endregion IDisposable
    }
}
