/*
 * Plays live TV from a capture card inside a WPF region view. On start it builds one of two
 * renderers: a windowed one, when not previewing and the scheduled region plays as a separate
 * process, or else a shared-texture one. It then wraps that renderer's COM server in a
 * HauppaugeVideoAdapter that shares _comServerLock, and starts capture. The start operation then
 * waits up to 30 seconds for the renderer's first frame, which releases the stored wait token
 * through ListenerReady, while renderer errors are reported as unable to play. Stopping stops the
 * adapter, and disposing stops the COM server, unhooks region events and either disposes the
 * renderer under the adapter's render lock or only hides the separate-process window.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewTv;
using ZalvaTro.PlayerViewWpf.Video;
using ZalvaTro.UtilWpf;
using ZalvaTroTvCapLib;
using Signage.Contents;
using Signage.TV;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using ICapture = ZalvaTroTvCapLib.ICapture;

namespace ZalvaTro.PlayerViewWpf.TV
{
	public class HauppaugePlayerView : TypedContentPlayerView<TvPlayer>
	{
		public const string DEFAULT_FORMAT = "HD720p 59.94 fps (US)";

		public HauppaugePlayerView(TvPlayer player, RegionPlayerView regionView, bool isPreviewing) : base(player, regionView)
		{
			// required for mouse events to work in video region.
			Background = Brushes.Transparent;
			// True only when not previewing and the region is flagged to play as a separate
			// process; _playAsSeparateProcess gets the same value, so Dispose chooses its cleanup
			// path on the same condition that chose the renderer.
			_useWindowedRenderer = !isPreviewing && regionView.Player.ScheduledRegion.Region.PlayAsSeparateProcess;
			_playAsSeparateProcess = _useWindowedRenderer;

			_Content = player.TypedContent;
			player.AfterStart += player_AfterStart;
			RegionView.ContentPlayerViewTransferred += regionView_ContentPlayerViewTransferred;
			RegionView.UpdateLayout();
			// Read after UpdateLayout so the screen point reflects the region's current layout
			// rather than a stale one.
			_screenPos = RegionView.PointToScreen(new Point(0, 0));

			RenderSize = new Size(RegionView.Width, RegionView.Height);
			_watchdogEvent = new ManualResetEvent(true);
		}

		protected readonly ManualResetEvent _watchdogThreadExitEvent = new ManualResetEvent(false);
		protected System.Windows.Point _screenPos;
		protected bool _playAsSeparateProcess;
		protected ManualResetEvent _watchdogEvent;
		protected TvContent _Content;
		private readonly object _comServerLock = new object();
		private HauppaugeVideoAdapter _captureAdapter;
		private object _waitToken;
		private ComServerRenderer _comServerRenderer;
		private bool _renderErrorLogged;
		private readonly bool _useWindowedRenderer;

		/// <summary>
		/// The renderer must exist before the adapter, because the adapter is built on the
		/// renderer's TvComServer. Any exception from creating the renderer or starting capture
		/// cancels the start operation with that exception and returns before a wait token is
		/// taken, so no listener wait is left pending.
		/// </summary>
		protected override Task HandlePlayerStarting(StartingEventArgs e)
		{
			try
			{
				CreateComServerRenderer();
				
				Logging.Logger.InfoFormat("About to play Live TV");

				UpdateRendererVolume();

				RegionView.ContentPlayerViewTransferred += RegionView_ContentPlayerViewTransferred;
				_captureAdapter.Start();
			}
			catch (Exception ex)
			{
				e.Operation.Cancel(ex);
				return Task.CompletedTask;
			}

			// Start does not complete until ComServerRenderer_FirstFrameLoaded hands this token
			// back, or the 30-second limit passes.
			_waitToken = e.Operation.WaitForListener(TimeSpan.FromSeconds(30));

			return Task.CompletedTask;
		}

		private void ComServerRenderer_FirstFrameLoaded(object sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			// The field is cleared before ListenerReady is called, so a second FirstFrameLoaded
			// event finds null and reports nothing more.
			if (_waitToken != null)
			{
				var token = _waitToken;
				_waitToken = null;

				Player.ListenerReady(token);
			}
		}

		private void UpdateRendererVolume()
		{
			// The level is fixed at 100 here. A failing SetVolume is only logged, so start-up
			// continues without volume control.
			int volumeLevel = 100;

			try
			{
				_comServerRenderer.SetVolume((uint)volumeLevel);
			}
			catch (Exception ex)
			{
				Logging.Logger.Error("ExternalVideoPlayerView: Error calling SetVolume on movie COM server.", ex);
			}
		}

		/// <summary>
		/// Order matters: renderer first, then the adapter over its COM server, then the format
		/// trigger. BeginFrameListen is wired last so the adapter can later tell the renderer to
		/// start listening for frames.
		/// </summary>
		private void CreateComServerRenderer()
		{
			if (_useWindowedRenderer)
				CreateWindowedCaptureRenderer();
			else
				CreateSharedTextureComServerRenderer();
			
			_captureAdapter = new HauppaugeVideoAdapter(
				TypedPlayer.TypedContent,
				"Hauppauge Preview",
				_comServerRenderer.TvComServer,
				_comServerLock);

			// Trigger video scale to be sent to TvCapLib preview window
			_comServerRenderer.TriggerFormatChange();

			_captureAdapter.BeginFrameListen += _comServerRenderer.LateStartListenForFrames;
		}

		private void CreateWindowedCaptureRenderer()
		{
			// Both handles are the main window's, so the windowed renderer is hosted by and
			// positioned relative to the main window.
			IntPtr hwndMainWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
			IntPtr hwndHostHandle = hwndMainWindowHandle;
			
			_comServerRenderer = new WindowedTvRenderer(this, hwndHostHandle, hwndMainWindowHandle);
			_comServerRenderer.ScaleMode = ConvertVideoSizeModeToScaleMode(TypedPlayer.TypedContent.VideoWindowSizeMode);
			_comServerRenderer.Initialize();
			_comServerRenderer.FirstFrameLoaded += ComServerRenderer_FirstFrameLoaded;
			_comServerRenderer.Error += ComServerRenderer_Error;
		}

		private void CreateSharedTextureComServerRenderer()
		{
			// Creates nothing if a renderer already exists, so a repeated call keeps the first
			// renderer and its event subscriptions.
			if (_comServerRenderer == null)
			{
				_comServerRenderer = new ZalvaTro.PlayerViewWpf.Video.SharedTextureTvRenderer(this);
				_comServerRenderer.ScaleMode = ConvertVideoSizeModeToScaleMode(TypedPlayer.TypedContent.VideoWindowSizeMode);
				_comServerRenderer.Initialize();
				_comServerRenderer.FirstFrameLoaded += ComServerRenderer_FirstFrameLoaded;
				_comServerRenderer.Error += ComServerRenderer_Error;
			}
		}

		private static object _globalComServerCreationLock = new object();

		/// <summary>
		/// Crop maps to ToFill; Normal, Stretch and any other value map to ToFit.
		/// </summary>
		private ImageScaleMode ConvertVideoSizeModeToScaleMode(TvContent.SizeMode typedContentVideoWindowSizeMode)
		{
			switch (typedContentVideoWindowSizeMode)
			{
				case TvContent.SizeMode.Normal:
					return ImageScaleMode.ToFit;
				case TvContent.SizeMode.Crop:
					return ImageScaleMode.ToFill;
				case TvContent.SizeMode.Stretch:
					return ImageScaleMode.ToFit;
				default:
					return ImageScaleMode.ToFit;
			}
		}

		protected override void OnRender(DrawingContext dc)
		{
			try
			{
				// Nothing is drawn until the adapter exists and reports its graph constructed,
				// which avoids touching the renderer during start-up.
				if (_captureAdapter == null || !_captureAdapter.GraphConstructed)
				{
					return;
				}

				if (_comServerRenderer == null)
					base.OnRender(dc);
				else
					_comServerRenderer.Render(dc);
			}
			catch (Exception ex)
			{
				// Catch exception to allow rendering to continue other frames.
				if (!_renderErrorLogged)
				{
					// Logged once per view, because OnRender runs every frame and a repeating
					// failure would otherwise flood the log.
					_renderErrorLogged = true;
					Logging.Logger.Warn("Unexpected exception while rendering video frame.", ex);
				}
			}
		}

		private void ComServerRenderer_Error(object sender, FieldEventArgs<Exception> e)
		{
			if (IsDisposed)
				return;
			
			// Ignored after disposal so a late COM error does not report on a view that is already
			// torn down.
			Player.InvokeUnableToPlay(e.Value);
		}

		private void regionView_ContentPlayerViewTransferred(object sender, ContentPlayerViewTransferEventArgs e)
		{
			// Removing before adding keeps exactly one subscription per handler however many times
			// a transfer event fires.
			RegionView.ContentPlayerViewTransferred -= RegionView_ContentPlayerViewTransferred;
			RegionView.ContentPlayerViewTransferred += RegionView_ContentPlayerViewTransferred;
			RegionView.SizeChanged -= RegionView_SizeChanged;
			RegionView.SizeChanged += RegionView_SizeChanged;
		}
		
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Null before playback starts, in which case only the base arrangement runs.
			_comServerRenderer?.Arrange(finalSize);
			
			return base.ArrangeOverride(finalSize);
		}

		private void player_AfterStart(object obj, AfterStartEventArgs args)
		{
			if (TypedPlayer.TypedContent.AudioMuted)
			{
				_captureAdapter.Mute = true;
			}
			else
			{
				_captureAdapter.Mute = false;
			}
		}

		protected override Task HandlePlayerStopping(StopEventArgs e)
		{
			if (_captureAdapter != null)
			{
				_captureAdapter.Stop();
			}

			return base.HandlePlayerStopping(e);
		}

		private void Tuner_AfterBeginInit(object sender, EventArgs e)
		{
		}

		private void Tuner_BeforeEndInit(object sender, EventArgs e)
		{
		}

		private void TypedPlayer_ChannelChanged(object sender, EventArgs e)
		{
			if (IsDisposed)
				return;

			SetChannel();
		}

		private void SetChannel()
		{
			_captureAdapter.SetChannel(TypedPlayer.Channel, TypedPlayer.SubChannel);
		}

		private void RegionView_ContentPlayerViewTransferred(object sender, ContentPlayerViewTransferEventArgs e)
		{
			RegionView.ContentPlayerViewTransferred -= RegionView_ContentPlayerViewTransferred;
			RegionView.ContentPlayerViewTransferred += RegionView_ContentPlayerViewTransferred;
			RegionView.SizeChanged -= RegionView_SizeChanged;
			RegionView.SizeChanged += RegionView_SizeChanged;
		}

		private void RegionView_SizeChanged(object sender, SizeChangedEventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (IsDisposed)
				return;

			try
			{
				// Runs on both the Dispose and finalizer paths, so the capture server is asked to
				// stop even without an explicit Dispose; failures are logged at Info level and
				// disposal continues.
				var tunerOut = _comServerRenderer?.TvComServer;

				if (tunerOut is not null)
				{
					tunerOut.Stop();
				}
			}
			catch(Exception ex)
			{
				Logging.Logger.Info("Exception while trying to call Stop() on ZalvaTroTvCap COM server.", ex);
			}

			if (disposing)
			{
				RegionView.ContentPlayerViewTransferred -= regionView_ContentPlayerViewTransferred;
				RegionView.ContentPlayerViewTransferred -= RegionView_ContentPlayerViewTransferred;
				RegionView.SizeChanged -= RegionView_SizeChanged;
				Effect = null;

				if (_captureAdapter != null)
				{
					// In-process renderer: disposed while holding the adapter's RenderLock, so
					// disposal cannot overlap other code that takes that lock.
					if (!_playAsSeparateProcess)
					{
						lock (_captureAdapter.RenderLock)
						{
							_comServerRenderer.Dispose();
						}
					}
					else
					{
						//TvComServer is a separate process, so we need to play nice with other programs that are using capture cards
						try
						{
							// Separate-process renderer: it is not disposed here; its COM server's
							// window is only hidden.
							var tunerOut = _comServerRenderer?.TvComServer;

							if (tunerOut is not null)
							{
								tunerOut.ShowWindow(false);
							}
						}
						catch (Exception ex)
						{
							// Ignore exceptions from calling the COM server.
							Logging.Logger.Info(
								"Catching unhandled exception while trying to hide ZalvatroTvCap COM server window.",
								ex);
						}
					}
				}
			}
			
			base.Dispose(disposing);
		}
	}
}
