/*
 * Runs a dedicated highest-priority thread that blocks on a frame-complete event, a video-complete
 * event and its own exit event, and invokes the matching callback on that thread each time one is
 * signaled. Start may be called once and moves the state from Created to Started. Stop signals the
 * exit event, moves to Stopped and waits briefly for the thread. Dispose stops the worker and
 * frees the exit event.
 */
using System;
using System.Threading;

namespace ZalvaTro.PlayerViewWpf.Video
{
    internal class SharedTextureFrameWorker : IDisposable
    {
        /// <summary>
        /// A foreground thread, so it keeps the process alive until Stop or Dispose ends its loop.
        /// </summary>
        private readonly Thread _thread;
        private readonly WaitHandle _videoCompleteEvent;
        private readonly WaitHandle _frameCompleteEvent;
        private readonly AutoResetEvent _threadExitEvent = new AutoResetEvent(false);
        private Action _frameCompleteAction;
        private Action _videoCompleteAction;
        
        /// <summary>
        /// State only moves forward, Created to Started to Stopped, so a stopped worker cannot be
        /// restarted.
        /// </summary>
        private WorkerState _state = WorkerState.Created;

        private enum WorkerState { Created, Started, Stopped }

        public SharedTextureFrameWorker(WaitHandle frameCompleteEvent, WaitHandle videoCompleteEvent)
        {
            _frameCompleteEvent = frameCompleteEvent;
            _videoCompleteEvent = videoCompleteEvent;
            _thread = new Thread(WaitForFrameEvents) { Priority = ThreadPriority.Highest };
        }

        public void Start(Action frameCompleteAction, Action videoCompleteAction)
        {
            // A second Start throws.
            if (_state != WorkerState.Created)
            {
                throw new InvalidOperationException("SharedTextureFrameWorker.Start: _state == " + _state);
            }
            _state = WorkerState.Started;
            _frameCompleteAction = frameCompleteAction;
            _videoCompleteAction = videoCompleteAction;
            _thread.Start();
        }

        public void Stop()
        {
            // Stop before Start, or a second Stop, does nothing.
            if (_state != WorkerState.Started)
            {
                return;
            }
            _state = WorkerState.Stopped;
            _threadExitEvent.Set();
            // Waits at most 40 ms; a callback that is still running lets the thread outlive Stop.
            _thread.Join(40);
        }

        private void WaitForFrameEvents()
        {
            try
            {
                // Order matters: WaitAny returns the lowest index among signaled handles, so a
                // pending frame is handled before video completion and exit.
                var waitHandles = new[] { _frameCompleteEvent, _videoCompleteEvent, _threadExitEvent };
                while (true)
                {
                    var waitCode = WaitHandle.WaitAny(waitHandles, Timeout.Infinite);
                    switch (waitCode)
                    {
                        //_frameCompleteEvent.WaitOne == TRUE
                        case 0:
                            if (_frameCompleteAction != null) _frameCompleteAction();
                            break;
                        //_videoCompleteEvent.WaitOne == TRUE
                        case 1:
                            if (_videoCompleteAction != null) _videoCompleteAction();
                            break;
                        //WaitHandle.WaitTimeout == TRUE
                        case WaitHandle.WaitTimeout:
                            break;
                        //_threadExitEvent.WaitOne == TRUE
                        default:
                            // Index 2, the exit event, ends the loop and the thread.
                            return;
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Any other exception also ends the thread after logging, and no callbacks fire
                // afterwards.
                Logging.Logger.Error("SharedMemoryRenderView: Error in WaitForFrameEvents.", ex);
            }
        }

        #region IDisposable Members

        ~SharedTextureFrameWorker()
        {
            Dispose(false);
        }

        /// <summary>
        /// Dispose the SharedTextureFrameWorker instance
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Prevent finalizer from being called.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // From the finalizer nothing is done.
            if (!disposing) return;
            Stop();
            _threadExitEvent.Dispose();
        }

        #endregion
    }
}
