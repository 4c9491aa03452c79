/*
 * Keeps a movie COM server told that this process is alive. Start registers a manual-reset event
 * handle with the server, together with the process id. A long-running task then sets that event
 * every 200 ms until Dispose signals the exit event. Kick has no effect once the instance is
 * disposed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ZalvatroMoviePlayerLib;

namespace ZalvaTro.PlayerViewWpf.Video
{
    internal class Watchdog : IDisposable
    {
        public Watchdog(IPlayback movieComServer)
        {
            _movieComServer = movieComServer;
        }

        public void Start()
        {
            EnableOnComServer();
            Task.Factory.StartNew(WatchdogKickerThread, TaskCreationOptions.LongRunning);
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// DangerousAddRef keeps the handle from being released while its raw value is passed to
        /// the server. turnOff reports whether the reference was added.
        /// </summary>
        bool EnableOnComServer()
        {
            bool turnOff = false;
            try
            {
                _watchdogEvent.SafeWaitHandle.DangerousAddRef(ref turnOff);

                if (_movieComServer != null)
                {
                    _movieComServer.SetKeepAliveEvent(
                        (UInt32)Process.GetCurrentProcess().Id,
				        (UInt64)_watchdogEvent.SafeWaitHandle.DangerousGetHandle());
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("ExternalVideoPlayerView: Error enabling the watchdog on movie COM server.", ex);
            }
            finally
            {
                _watchdogEvent.SafeWaitHandle.DangerousRelease();
            }

            return turnOff;
        }

        /// <summary>
        /// Registers a zero handle for this process id. Any exception is swallowed.
        /// </summary>
        void DisableOnComServer()
        {
            try
            {
                if (_movieComServer != null)
                {
                    _movieComServer.SetKeepAliveEvent(
                        (UInt32)Process.GetCurrentProcess().Id, 0);
                }
            }
            catch (Exception)
            {

            }
        }

        void WatchdogKickerThread()
        {
            try
            {
                // WaitOne(200) returns false on timeout, which triggers a kick. It returns true
                // once the exit event is set, which ends the loop.
                while (!_watchdogThreadExitEvent.WaitOne(200))
                {
                    Kick();
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("ExternalVideoPlayerView: watchdog kicker thread error.", ex);
            }
        }

        public void Kick()
        {
            if (IsDisposed)
                return;

            // Set on a manual-reset event leaves it signaled until something resets it.
            _watchdogEvent.Set();
        }

        ~Watchdog()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose sets the exit event that stops the kicker. A finalizer call
        /// only marks the instance disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                _watchdogThreadExitEvent.Set();
            }

            IsDisposed = true;
        }

        #region Fields

        readonly IPlayback _movieComServer;
        readonly ManualResetEvent _watchdogEvent = new ManualResetEvent(true);
        readonly ManualResetEvent _watchdogThreadExitEvent = new ManualResetEvent(false);

        #endregion
    }
}
