/*
 * Keeps a TV capture COM server's keep-alive event signalled from this process. Start gives the
 * server this process's id and the raw handle of a manual-reset event, then runs a long-running
 * task that sets that event every 200 ms. The task ends when Dispose(true) sets the exit event;
 * the finalizer path only marks the object disposed.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ZalvaTroTvCapLib;

namespace ZalvaTro.PlayerViewWpf.TV
{
	internal class TvWatchdog : IDisposable
	{
		public TvWatchdog(ZalvaTroTvCapLib.ICapture tvComServer)
		{
			_tvComServer = tvComServer;
		}

		public void Start()
		{
			EnableOnComServer();
			Task.Factory.StartNew(WatchdogKickerThread, TaskCreationOptions.LongRunning);
		}
		
		private bool EnableOnComServer()
		{
			bool watchdogEventAdded = false;

			try
			{
				// AddRef keeps the handle from being closed while its raw value is read and passed
				// to the server.
				_watchdogEvent.SafeWaitHandle.DangerousAddRef(ref watchdogEventAdded);

				if (_tvComServer != null)
				{
					_tvComServer.SetKeepAliveEvent((uint)Process.GetCurrentProcess().Id, (ulong)_watchdogEvent.SafeWaitHandle.DangerousGetHandle());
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

			// Reports whether the handle reference was taken; Start ignores this value.
			return watchdogEventAdded;
		}

		private void DisableOnComServer()
		{
			try
			{
				if (_tvComServer != null)
				{
					_tvComServer.SetKeepAliveEvent((uint)Process.GetCurrentProcess().Id, 0);
				}
			}
			catch (Exception)
			{
			}
		}

		private void WatchdogKickerThread()
		{
			try
			{
				// WaitOne returns false after each 200 ms timeout, which kicks; it returns true
				// once the exit event is set, ending the loop.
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

			// The manual-reset event is set but never reset in this class, so after the first kick
			// it stays signalled.
			_watchdogEvent.Set();
		}
		
		public bool IsDisposed { get; private set; }

		~TvWatchdog()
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
			if (IsDisposed)
				return;
		
			// Only an explicit Dispose stops the kicker task; the finalizer call skips this step.
			if (disposing)
			{
				_watchdogThreadExitEvent.Set();
			}
			IsDisposed = true;
		}


		private readonly ZalvaTroTvCapLib.ICapture _tvComServer;
		private readonly ManualResetEvent _watchdogEvent = new ManualResetEvent(true);
		private readonly ManualResetEvent _watchdogThreadExitEvent = new ManualResetEvent(false);
	}
}
