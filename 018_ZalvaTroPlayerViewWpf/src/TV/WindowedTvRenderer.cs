/*
 * Drives a TV capture COM server in windowed mode. The server draws video into its own window
 * placed over the owning WPF element, while this class keeps that window positioned and in front
 * and draws only the fader overlay. Initialize creates the server, starts a TvWatchdog, registers
 * the frame-complete event and enables windowed mode on the host handle. When frames start,
 * HandleStarted reads the natural video size, posts FirstFrameLoaded, positions and shows the
 * window and raises it. Disposal hides the window, stops listening, disposes the watchdog, fully
 * releases the COM object and disposes the events and DirectX9 helper.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewWpf.Video;
using ZalvaTro.UtilWpf;
using ZalvaTroTvCapLib;
using System;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using Application = System.Windows.Application;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;

namespace ZalvaTro.PlayerViewWpf.TV
{
	internal class WindowedTvRenderer : ComServerRenderer
	{
		private readonly IntPtr _hwndHost;
		private readonly IntPtr _hwndMainWindow;

		public WindowedTvRenderer(FrameworkElement owner, IntPtr hwndHost, IntPtr hwndMainWindow) : base(owner)
		{
			_hwndHost = hwndHost;
			_hwndMainWindow = hwndMainWindow;
		}

		/// <summary>
		/// UseImageSettings becomes ActualSize and Stretch becomes ToFit; every other mode passes
		/// through unchanged.
		/// </summary>
		protected override ImageScaleMode ScrubbedScaleMode(ImageScaleMode scaleMode)
		{
			switch (scaleMode)
			{
				case ImageScaleMode.UseImageSettings:
					return ImageScaleMode.ActualSize;
				case ImageScaleMode.Stretch:
					return ImageScaleMode.ToFit;
				default:
					return scaleMode;
			}
		}

		/// <summary>
		/// The watchdog and frame-complete event are set up on the new server before
		/// HandleInitialize switches it to windowed mode over the host window.
		/// </summary>
		public override void Initialize()
		{
			TvComServer = new CaptureClass();
			_tVWatchdog = new TvWatchdog(TvComServer);
			_tVWatchdog.Start();

			RegisterFrameCompleteEvent();
			HandleInitialize();
		}

		protected override void HandleInitialize()
		{
			base.HandleInitialize();

			InitRenderWindow();
		}

		private void InitRenderWindow()
		{
			try
			{
				TvComServer.EnableWindowedMode((ulong)(uint)_hwndHost);
				TvComServer.UnlockAspectRatio(true);
				BumpContentPlayerToForeground();
				SetWindowPositionOverOwner();
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("WindowedComServerRenderer.InitRenderWindow error.", ex);
			}
		}

		/// <summary>
		/// Returns an empty size while the natural video size is unknown (zero), otherwise the
		/// natural size multiplied per axis by the factor ComputeScaleFactor derives from the
		/// available size and the Stretch settings.
		/// </summary>
		private Size MeasureArrangeHelper(Size inputSize)
		{
			uint w = this.NaturalVideoWidth;
			uint h = this.NaturalVideoHeight;

			// check for divide by zero
			if (w == 0 || h == 0)
			{
				return new Size(0, 0);
			}

			Size result = new Size((double)w, (double)h);
			
			Size scaleFactor = UtilWpf.Presentation.ComputeScaleFactor(inputSize, result, Stretch, StretchDirection);
			result.Width *= scaleFactor.Width;
			result.Height *= scaleFactor.Height;
			
			return result;
		}

		protected override void RegisterFrameCompleteEvent()
		{
			bool frameCompleteEventAdded = false;

			try
			{
				// The handle reference is released only if AddRef succeeded; if
				// SetFrameCompleteEvent throws, the exception still propagates to Initialize.
				_frameCompleteEvent.SafeWaitHandle.DangerousAddRef(ref frameCompleteEventAdded);
				TvComServer.SetFrameCompleteEvent((uint)Process.GetCurrentProcess().Id, (ulong)_frameCompleteEvent.SafeWaitHandle.DangerousGetHandle());
			}
			finally
			{
				if (frameCompleteEventAdded)
					_frameCompleteEvent.SafeWaitHandle.DangerousRelease();
			}
		}

		public override void SetVolume(uint volume)
		{
			TvComServer.SetVolume(volume);
		}

		public override uint Volume()
		{
			uint result = 0;

			// Exception is thrown if HRESULT is an error
			Marshal.ThrowExceptionForHR(TvComServer.GetVolume(ref result));

			return result;
		}

		public override void Play()
		{
			TvComServer.Play();
			HandleStarted();
		}

		public override void Pause()
		{
			TvComServer.Pause();
		}

		public override void Stop()
		{
			TvComServer.Stop();
		}

		protected override void RenderFile(string path)
		{
			Logging.Logger.InfoFormat("ComServerRenderer: About to render file {0}.", path);

			// Setting topmost then clearing it lifts the playback window above the main window
			// without leaving it permanently topmost.
			BumpWindow(ZalvaTro.PlayerViewCommon.PInvoke.HWND_TOPMOST);
			BumpWindow(ZalvaTro.PlayerViewCommon.PInvoke.HWND_NOTOPMOST);
		}
		
		protected void BumpWindow(IntPtr specialWindowHandle)
		{
			// cause playback window to "move" above the main window
			// this makes the playback window always visible
			BumpWindow(_hwndMainWindow, specialWindowHandle);
		}

		protected override void HandleFileRendered()
		{
			uint naturalWidth, naturalHeight;
			uint ary;
			int vi;
			
			// Only the natural width and height are kept; the other two outputs are not used.
			TvComServer.GetRenderTargetInfo(out naturalWidth, out naturalHeight, out vi, out ary);

			NaturalVideoWidth = naturalWidth;
			NaturalVideoHeight = naturalHeight;

			InvalidateMeasure();

			InvalidateArrange();

			// Posted to the dispatcher so FirstFrameLoaded handlers run after the current call
			// returns, not inside it.
			Dispatcher.BeginInvoke(new Action(RaiseFirstFrameLoaded));
		}

		/// <summary>
		/// Reset the window position over the owner.
		/// </summary>
		protected override void HandleRenderSizeChanged()
		{
			base.HandleRenderSizeChanged();
			SetWindowPositionOverOwner();
		}
		
		private void BumpContentPlayerToForeground()
		{
			BumpWindow(ZalvaTro.PlayerViewCommon.PInvoke.HWND_TOPMOST);
			BumpWindow(ZalvaTro.PlayerViewCommon.PInvoke.HWND_NOTOPMOST);
			// The final HWND_TOP places the window at the top of the non-topmost z-order after the
			// topmost toggle.
			BumpWindow(ZalvaTro.PlayerViewCommon.PInvoke.HWND_TOP);
		}

	private void SetWindowPositionOverOwner()
	{
		// Returns while the owner's size is NaN so no NaN coordinates reach the COM server.
		if(Double.IsNaN(Owner.RenderSize.Width))
			return;
		if (Double.IsNaN(Owner.RenderSize.Height))
			return;
		// The renderer's rectangle is clipped to the owner's bounds, then its corners go to screen
		// coordinates and back into the host window's coordinates. Example: owner at (100,50)
		// inside the window, render location (0,0) and size 640x360 give (100,50)-(740,410).
		var region = new Rect(this.RenderLocation, this.RenderSize);
		region.Intersect(new Rect(new Point(0, 0), Owner.RenderSize));
		
		var topLeft = Owner.PointToScreen(region.TopLeft);
		var bottomRight = Owner.PointToScreen(region.BottomRight);

		var hostWindow = Window.GetWindow(Owner);

		var windowTopLeft = hostWindow.PointFromScreen(topLeft);
		var windowBottomRight = hostWindow.PointFromScreen(bottomRight);

		SetWindowPosition(new Rect(windowTopLeft, windowBottomRight));
	}
		
		private void SetWindowPosition(Rect screenBounds)
		{
			// Casts drop fractional pixels, so 100.7 becomes 100; the -1 is passed to the server
			// as given.
			int xPos = (int)screenBounds.X;
			int yPos = (int)screenBounds.Y;
			uint width = (uint)screenBounds.Width;
			uint height = (uint)screenBounds.Height;
			TvComServer.SetWindowPosition(xPos, yPos, width, height, -1);
		}

		public void ResetWindowPosition()
		{
			try
			{
				SetWindowPositionOverOwner();
				TvComServer.ShowWindow(true);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("WindowedComServerRenderer.ResetWindowPosition error.", ex);
			}
			// Runs even if positioning or showing failed, since errors above are only logged.
			BumpContentPlayerToForeground();
		}

		public override void LateStartListenForFrames()
		{
			// HandleStarted is queued on the owner's dispatcher and runs later, not during this
			// call.
			Owner.Dispatcher.BeginInvoke(new Action(HandleStarted));
		}

		/// <summary>
		/// Natural size is read first so the window is positioned with known video dimensions, and
		/// it is shown before it is raised.
		/// </summary>
		protected override void HandleStarted()
		{
			HandleFileRendered();
			RearrangeSize();
			TvComServer.ShowWindow(true);
			BumpContentPlayerToForeground();
		}

		private void RearrangeSize()
		{
			ResetWindowPosition();
		}

		protected override void HandleCompositionTargetRendering(bool wasFrameLoaded)
		{
			UpdateFaderState();

			// Only the first loaded frame raises FirstFrameLoaded here; later frames only update
			// the fader.
			if (!IsFirstFrameLoaded && wasFrameLoaded)
			{
				// this is the first time through and we just determined that a frame has been
				// loaded.
				IsFirstFrameLoaded = true;

				// With a brush fade-in the event is raised at once; otherwise
				// DelayAndRaiseFirstFrameLoaded waits 250 ms.
				if (Fader.IsUsingBrush && Fader.HasFadeIn)
				{
					Dispatcher.BeginInvoke(new Action(RaiseFirstFrameLoaded));
				}
				else
				{
					// Delay fixes issue where video present after loading but before the zoom is applied.
					Dispatcher.BeginInvoke(new Action(DelayAndRaiseFirstFrameLoaded));
				}
			}
		}

		protected override void OnMovieEnded(FieldEventArgs<bool> e)
		{
			UpdateFaderState();
			base.OnMovieEnded(e);
		}

		private async void DelayAndRaiseFirstFrameLoaded()
		{
			if (IsDisposed)
				return;

			// IsDisposed is checked both before and after the delay because disposal can happen
			// while waiting.
			await Task.Delay(250);

			if (IsDisposed)
				return;

			RaiseFirstFrameLoaded();
		}

		#region Fader

		public void UseFade(Color color)
		{
			Fader.UseBrush(color);
		}

		#endregion

		/// <summary>
		/// The server draws the video into its own window, so only the fader brush is drawn into
		/// WPF; the result is always true.
		/// </summary>
		public override bool Render(DrawingContext dc)
		{
			if (Fader.IsUsingBrush)
			{
				Fader.Render(dc);
			}

			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing)
			{
				try
				{
					// The window is hidden only on an explicit Dispose; any failure is ignored so
					// the teardown below still runs.
					TvComServer.ShowWindow(false);
				}
				catch
				{
				}
			}
			TunerDispose(disposing);
		}

		/// <summary>
		/// On the finalizer path nothing is released, but IsDisposed is still set so later calls
		/// stop early.
		/// </summary>
		protected void TunerDispose(bool disposing)
		{
			if (IsDisposed)
				return;

			if (disposing)
			{
				this.StopListeningForFrames();

				_tVWatchdog.Dispose();

				try
				{
					ICapture zalvatroTvCapComObject = TvComServer;
					// The field is nulled before the final release, so code running afterwards
					// sees null rather than a released COM object.
					TvComServer = null;

					if (zalvatroTvCapComObject != null)
						Marshal.FinalReleaseComObject(zalvatroTvCapComObject);
				}
				catch (Exception ex)
				{
					Logging.Logger.Error("ComServerRenderer: Error disposing of movie COM server.", ex);
				}

				try
				{
					// Each event is detached from its field before disposal, so later code sees
					// null instead of a disposed handle.
					AutoResetEvent movieCompleteEvent = _movieCompleteEvent;
					_movieCompleteEvent = null;
					movieCompleteEvent?.Dispose();

					AutoResetEvent frameCompleteEvent = _frameCompleteEvent;
					_frameCompleteEvent = null;
					frameCompleteEvent?.Dispose();
				}
				catch (Exception ex)
				{
					// Swallow SafeHandle not closed exceptions.
					Logging.Logger.Error("TvRenderer: Error disposing of events.", ex);
				}

				try
				{
					if (DirectX9Helper != null)
					{
						DirectX9Helper.ReleaseImageBackBuffers();
						DirectX9Helper.Dispose();
						DirectX9Helper = null;
					}
				}
				catch (Exception ex)
				{
					// Ignore exceptions since this is a cleanup procedure and things could be at a bad state.
					Logging.Logger.Error("TvRenderer: Error disposing of DirectX9Helper", ex);
				}
			}
			IsDisposed = true;
		}
	}



}
