/*
 * Adapts the shared player window logic in PlayerMainFormHelper to a WPF Window. The constructor
 * replaces the window's content with a Viewbox that later hosts the playlist player view.
 * Initialize sets transparency and saved bounds, subscribes to window events, queues idle
 * handling, and then calls the base Initialize. Window events, and the raw messages seen by an
 * HwndSource hook added at Loaded, are passed to the base Handle* methods. Bounds messages are
 * also raised on the window when it implements IWindowBoundsListener. The overrides give the base
 * class the window handle, bounds, state, chrome, dispatcher access and the factories it needs.
 */
namespace ZalvaTro.WpfBridge {

	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Interop;
	using System.Windows.Media;
	using System.Windows.Threading;
	using ContentManager.Util;
	using ZalvaTro.ContentPlayerShared;
	using ZalvaTro.Contracts.Gestures;
	using ZalvaTro.Contracts.PlayerViews;
	using ZalvaTro.Download.Cache;
	using ZalvaTro.PlayerViewChrome;
	using ZalvaTro.PlayerViewWpf;
	using ZalvaTro.PlayerViewWpf.Fonts;
	using ZalvaTro.PlayerViewWpf.Performers;
	using ZalvaTro.UtilWpf;
	using ZalvaTro.UtilWpf.ViewModels;
	using ZalvaTro.UtilWpf.ViewModels.Fonts;
	using ZALVATRO.Scripting.Antlr;
	using ZALVATRO.Scripting.NCalc;
	using static Logging;
	using PInvoke;
	using Signage.Playlists;
	using User32 = PInvoke.User32;

	#region Public classes

	public class MainWindowHelper
		: PlayerMainFormHelper {

		#region Construction

		public MainWindowHelper ( ContentPlayerCore core, Window mainWindow )
			: base(core)
		{
			this._mainWindow = mainWindow;
			this._playerSynchronizer = new WpfPlayerSynchronizer(this._mainWindow);

			// Uniform stretch scales the hosted player view to fit the window while keeping its
			// aspect ratio; StretchDirection.Both lets it grow as well as shrink.
			this._mainWindow.Content = this._hostViewbox = new()
			{
				Stretch = Stretch.Uniform,
				StretchDirection = StretchDirection.Both,
			};

			FontUtil.RegisterDownloader(new FontDownloader());
		}

		#endregion

		#region Public methods

		public override void Initialize ( )
		{
			// With Manual sizing, the window size comes from Width and Height (set below or
			// through SetWindowSize) rather than from the content.
			this._mainWindow.SizeToContent = SizeToContent.Manual;
			this.RefreshPlayerContext();

			// WPF accepts AllowsTransparency only before the window is first shown, so the choice
			// must be made here, before showing.
			if (this.ShouldSupportTransparentBackground) {
				this._mainWindow.AllowsTransparency = true;
				this._mainWindow.Background = Brushes.Transparent;
			}
			else {
				this._mainWindow.Background = Brushes.Black;
				this._mainWindow.AllowsTransparency = false;
			}

			if (this.ShowChrome)
			{
				var playerBounds = this._core.ProfileSettings.PlayerBounds;

				// The saved position is applied only when both coordinates are strictly positive,
				// so a saved position of (0, 200) leaves the window where it is; size follows the
				// same rule.
				if (playerBounds.X > 0 && playerBounds.Y > 0)
				{
					_mainWindow.Left = playerBounds.X;
					_mainWindow.Top = playerBounds.Y;
				}
				if (playerBounds.Width > 0 && playerBounds.Height > 0)
				{
					_mainWindow.Width = playerBounds.Width;
					_mainWindow.Height = playerBounds.Height;
				}
			}

			this._mainWindow.Activated += this.MainWindow_Activated;
			this._mainWindow.Loaded += this.MainWindow_Loaded;
			this._mainWindow.MouseLeftButtonDown += this.MainWindow_MouseLeftButtonDown;
			this._mainWindow.Closing += this.MainWindow_Closing;
			this._mainWindow.Closed += this.MainWindow_Closed;

			// ApplicationIdle is the lowest useful priority, so HandleApplicationIdle runs only
			// after the dispatcher has finished all pending startup work.
			this._mainWindow.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(this.HandleApplicationIdle));

			base.Initialize();
		}

		#endregion

		#region Private properties

		/// <summary>
		/// True when any scheduled format template asks for a background that is not fully opaque;
		/// with no machine the window stays opaque.
		/// </summary>
		private bool ShouldSupportTransparentBackground {
			get {
				ContentManager.DataModel.Machine? machine = this.PlayerMachine;
				if (machine==null)
					return false;
				return machine.Playlist.ScheduledFormatTemplates.Any(sft => this.ShouldBeTransparentForTemplate(sft.Template));
			}
		}

		private bool ShouldBeTransparentForTemplate ( ContentManager.DataModel.FormatTemplate template )
		{
			var backColor = ColorUtil.Convert(template.PlayerBackColor);
			// Alpha 255 is fully opaque, so for example an alpha of 128 makes this template
			// require a transparent window.
			return backColor.A < 255;
		}

		#endregion

		#region Event handling

		#region Main window Activated

		private void MainWindow_Activated ( object? sender, EventArgs e )
		{
			// The handler removes itself, so it acts only on the first activation; a
			// SetForegroundWindow failure is logged and nothing more.
			this._mainWindow.Activated -= this.MainWindow_Activated;

			if (this._core.InvokedWithHighPriority) {
				if (!User32.SetForegroundWindow(this.MainWindowHandle))
					Logger.Error("SetForegroundWindow failed. GetLastError returned " + Marshal.GetLastWin32Error() + ".");
			}
		}

		#endregion

		#region Main window Loaded

		private void MainWindow_Loaded ( object? sender, RoutedEventArgs e )
		{
			// The hook needs an HWND, and by Loaded the window has one; the hook feeds raw
			// messages into MainWindowWndProc.
			var hwndSource = HwndSource.FromHwnd(this.MainWindowHandle);
			hwndSource.AddHook(MainWindowWndProc);

			this.HandleWindowLoad();
		}

		#endregion

		#region Main window MouseLeftButtonDown

		private void MainWindow_MouseLeftButtonDown ( object? sender, MouseButtonEventArgs e )
		{
			// HandleWindowClick takes screen coordinates, so the window-relative position is
			// converted; setting Handled to its result stops routing only when the click was
			// consumed.
			Point location = this._mainWindow.PointToScreen(e.GetPosition(this._mainWindow));
			e.Handled = this.HandleWindowClick(location.X, location.Y);
		}

		#endregion

		#region PlaylistPlayerView PreviewGestureStarted

		private void PlaylistPlayerView_PreviewGestureStarted ( object? sender, FieldEventArgs<IGestureStartInfo> e )
		{
			// A gesture can arrive after DisposePlaylistPlayer has cleared the view; in that case
			// it is ignored.
			if (this._playlistPlayerView == null)
				return;

			var gestureInfo = e.Value;

			if (gestureInfo.IsHitTest)
				return;

			double viewX, viewY;
			gestureInfo.GetPosition(this._playlistPlayerView, out viewX, out viewY);

			// The position is converted to screen coordinates so gestures reach HandleWindowClick
			// in the same space as mouse clicks.
			var windowLocation = this._playlistPlayerView.PointToScreen(new System.Windows.Point(viewX, viewY));

			gestureInfo.Handled = this.HandleWindowClick(windowLocation.X, windowLocation.Y);
		}

		#endregion

		#region MainWindow Closing / Closed

		private void MainWindow_Closing ( object? sender, System.ComponentModel.CancelEventArgs e )
		{
			HandleWindowClosing(e);
		}

		private void MainWindow_Closed ( object? sender, EventArgs e )
		{
			HandleWindowClosed();
		}

		#endregion

		#endregion

		#region Overrides

		/// <summary>
		/// When called on the UI thread, the method runs synchronously through DynamicInvoke, which
		/// wraps any exception in TargetInvocationException. From other threads it is queued
		/// asynchronously. With no dispatcher, the call is dropped.
		/// </summary>
		protected override void BeginInvoke(Delegate method, params object?[] args)
		{
			var dispatcher = this._mainWindow.Dispatcher;
			if (dispatcher == null)
				return;

			if (dispatcher.CheckAccess()) {
				// We're already on the UI thread.  Execute the method synchronously.
				method.DynamicInvoke(args);
				return;
			}

			dispatcher.BeginInvoke(method, args);
		}

		protected override void HandleErrorMessageBox(ContentPlayerCore.ErrorMessageBoxEventArgs e)
		{
			MessageBox.Show(e.Message, e.Caption, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		protected override IntPtr MainWindowHandle {
			get {
				// WindowInteropHelper returns IntPtr.Zero until the window's HWND exists;
				// CheckCloseButton relies on this to skip the system menu early.
				return new WindowInteropHelper(this._mainWindow).Handle;
			}
		}

		protected override System.Drawing.Rectangle NormalWindowStateBounds {
			get {
				// The casts truncate fractional DIP values; for example, a width of 100.7 becomes
				// 100.
				var bounds = Presentation.NormalWindowStateBounds(this._mainWindow);
				return new System.Drawing.Rectangle(
					(int) bounds.X,
					(int) bounds.Y,
					(int) bounds.Width,
					(int) bounds.Height
				);
			}
		}

		protected override void SetWindowLocation ( Point windowLocationDips )
		{
			this._mainWindow.Left = windowLocationDips.X;
			this._mainWindow.Top = windowLocationDips.Y;
		}

		protected override void SetWindowSize ( Size windowSizeDips )
		{
			this._mainWindow.Width = windowSizeDips.Width;
			this._mainWindow.Height = windowSizeDips.Height;
		}

		protected override void SetWindowClientSize ( Size clientSizeDips, ContentManager.DataModel.ScalingBehavior contentScalingBehavior )
		{
			// The Viewbox gets a fixed size when the scaling behavior differs from the previous
			// call, or when the behavior is not FitToScreen and no chrome is shown. For example, a
			// first call with FitToScreen leaves the Viewbox unsized, so it fills the window.
			if ((this._lastScalingBehavior != null && this._lastScalingBehavior.Value != contentScalingBehavior) || (contentScalingBehavior != ContentManager.DataModel.ScalingBehavior.FitToScreen && !this.ShowChrome))
			{
				this._hostViewbox.Width = clientSizeDips.Width;
				this._hostViewbox.Height = clientSizeDips.Height;
			}

			this._lastScalingBehavior = contentScalingBehavior;
		}

		protected override bool IsTopMost {
			get {
				// This can be read before the window exists; in that case it reports false, and
				// the setter does nothing.
				return this._mainWindow != null && this._mainWindow.Topmost;
			}
			set {
				if (this._mainWindow != null)
					this._mainWindow.Topmost = value;
			}
		}

		protected override void PointToClient ( double screenX, double screenY, out double clientX, out double clientY )
		{
			Point result = this._mainWindow.PointFromScreen(new(screenX, screenY));
			clientX = result.X;
			clientY = result.Y;
		}

		protected override ContentManager.DataModel.WindowState ActualWindowState {
			get {
				// Any other WPF state, including Normal, maps to Normal.
				switch (this._mainWindow.WindowState) {
					case System.Windows.WindowState.Maximized:
						return ContentManager.DataModel.WindowState.Maximized;
					case System.Windows.WindowState.Minimized:
						return ContentManager.DataModel.WindowState.Minimized;
				}

				return ContentManager.DataModel.WindowState.Normal;
			}
		}

		protected override void RequestWindowState ( ContentManager.DataModel.WindowState value )
		{
			switch (value) {
				case ContentManager.DataModel.WindowState.Maximized:
					this._mainWindow.WindowState = System.Windows.WindowState.Maximized;
					break;
				case ContentManager.DataModel.WindowState.Minimized:
					this._mainWindow.WindowState = System.Windows.WindowState.Minimized;
					break;
				default:
					this._mainWindow.WindowState = System.Windows.WindowState.Normal;
					break;
			}
		}

		protected override bool CanResize {
			get {
				return this._mainWindow.ResizeMode == ResizeMode.CanResize || this._mainWindow.ResizeMode == ResizeMode.CanResizeWithGrip;
			}
		}

		protected override IPlayerSynchronizer PlayerSynchronizer {
			get {
				return this._playerSynchronizer;
			}
		}

		protected override void CheckChrome ( ContentManager.DataModel.WindowState requestedWindowState )
		{
			// Maximized windows become borderless and fixed. A visible chrome on an opaque window
			// gets a resizable border. All other cases are borderless and minimize-only. WPF
			// requires WindowStyle None while AllowsTransparency is true, which is why transparent
			// windows never get a border here.
			if (requestedWindowState == ContentManager.DataModel.WindowState.Maximized) {
				this._mainWindow.WindowStyle = WindowStyle.None;
				this._mainWindow.ResizeMode = ResizeMode.NoResize;
			}
			else if (this.ShowChrome && !this._mainWindow.AllowsTransparency) {
				this._mainWindow.WindowStyle = WindowStyle.SingleBorderWindow;
				this._mainWindow.ResizeMode = ResizeMode.CanResize;
			}
			else {
				this._mainWindow.WindowStyle = WindowStyle.None;
				this._mainWindow.ResizeMode = ResizeMode.CanMinimize;
			}

			CheckCloseButton();
		}

		protected override ContentPlayerCore.ConfigurationDialogResult ShowConfigurationDialogAsPlayerDialog ( )
		{
			var dialog = new ConfigurationDialog(this._core)
			{
				ShowInTaskbar = false,
				Owner = this._mainWindow,
				Topmost = true,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				ViewModel = {
					IsStandalone = false,
					CanExitPlayer = true
				},
			};

			// The override cursor is cleared so the modal dialog shows the normal cursor; the
			// previous cursor is restored after ShowDialog returns.
			var cursor = Mouse.OverrideCursor;
			Mouse.OverrideCursor = null;
			dialog.ShowDialog();
			Mouse.OverrideCursor = cursor;

			return dialog.ViewModel.DialogResult;
		}

		protected override void CustomizeSystemMenu()
		{
			base.CustomizeSystemMenu();
			// The base class may rebuild the system menu, so the Close item's enabled state is set
			// again afterwards.
			CheckCloseButton();
		}

		protected override void InitializePlaylistPlayer(PlaylistPlayer playlistPlayer)
		{
			base.InitializePlaylistPlayer(playlistPlayer);

			// The new view replaces any previous Viewbox child and is scaled by the Viewbox set up
			// in the constructor.
			this._hostViewbox.Child = this._playlistPlayerView = new PlaylistPlayerView(playlistPlayer);
			FontsLoader.LoadFonts(playlistPlayer.Context.Channel, playlistPlayer.Context);

			string? interactionLoggingEnabledStr;
			// If the variable is missing or its text is not a boolean, logging is off;
			// bool.TryParse ignores case, so "True" works but "yes" gives false.
			this.PlayerContext.TryGetVariableValue("_interactionLoggingEnabled", out interactionLoggingEnabledStr);
			if (!bool.TryParse(interactionLoggingEnabledStr, out bool interactionLoggingEnabled))
				interactionLoggingEnabled = false;

			this._playlistPlayerView.InteractionLoggingEnabled = interactionLoggingEnabled;
			// This subscription is removed in DisposePlaylistPlayer before the view is disposed.
			this._playlistPlayerView.PreviewGestureStarted += this.PlaylistPlayerView_PreviewGestureStarted;
			playlistPlayer.InitializePlugins(this._playlistPlayerView, new string[] { Paths.LocalPluginsPath }, Paths.LocalPluginsPath);
		}

		protected override bool IsPlaylistPlayerDisposing { get; set; }

		protected override void DisposePlaylistPlayer ( )
		{
			// The flag stays true while the view and the base player are torn down, and is cleared
			// only after base.DisposePlaylistPlayer returns.
			this.IsPlaylistPlayerDisposing = true;
			if (this._playlistPlayerView != null)
			{
				// The child is detached only if it is still this view, so a replacement child is
				// left in place.
				if (this._hostViewbox.Child == this._playlistPlayerView)
					this._hostViewbox.Child = null;
				this._playlistPlayerView.PreviewGestureStarted -= this.PlaylistPlayerView_PreviewGestureStarted;
				this._playlistPlayerView.Dispose();
				this._playlistPlayerView = null;
			}

			base.DisposePlaylistPlayer();
			this.IsPlaylistPlayerDisposing = false;
		}

		protected override void HandleWindowClosed()
		{
			base.HandleWindowClosed();

			// Chrome shutdown runs after the base close handling.
			ChromeLifecycle.ShutDown();
		}

		private IntPtr MainWindowWndProc ( IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled )
		{
			// The base handler runs first, and its return value and handled flag pass through
			// unchanged; the switch below only adds notifications.
			IntPtr retVal = this.HandleWndProc(hwnd, msg, wParam, lParam, ref handled);

			switch (msg) {
				case (int) User32.WindowMessage.WM_ACTIVATE:
					// Window was activated.
					(this._mainWindow as IWindowBoundsListener)?.RaiseWindowActivated();
					break;

				case (int) User32.WindowMessage.WM_SIZE:
					// Window was resized.
					(this._mainWindow as IWindowBoundsListener)?.RaiseWindowSizeChanged();
					break;

				case (int) User32.WindowMessage.WM_MOVE:
					// Window was moved.
					(this._mainWindow as IWindowBoundsListener)?.RaiseWindowLocationChanged();
					break;

				case (int) User32.WindowMessage.WM_SYSCOMMAND:
					// System menu command.
					HandleWmSysCommand(wParam);
					break;
			}

			return retVal;
		}

		private void HandleWmSysCommand ( IntPtr wParam )
		{
			// The system uses the low four bits of an SC_ command, so they are masked off before
			// comparing.
			switch (wParam.ToInt32() & 0xfff0) {
				case (int) User32.SysCommands.SC_MINIMIZE:
					// User selected Minimize from the system menu.
					(this._mainWindow as IWindowBoundsListener)?.RaiseWindowMinimized();
					break;

				case (int) User32.SysCommands.SC_RESTORE:
					// User selected Restore from the system menu.
					(this._mainWindow as IWindowBoundsListener)?.RaiseWindowRestored();
					break;

				case (int) User32.SysCommands.SC_MAXIMIZE:
					(this._mainWindow as IWindowBoundsListener)?.RaiseWindowMaximized();
					break;
			}
		}

		protected override ICachedImageConverterFactory GetConverterFactory()
		{
			return new WpfImageConverterFactory();
		}

		protected override ZalvaTro.Download.Markup.IMarkupParserFactory GetMarkupParserFactory()
		{
			return new MarkupParserFactory();
		}

		protected override ZalvaTro.Download.Markup.INCalcEvaluatorFactory GetNCalcEvaluatorFactory()
		{
			return new ZALVATRO.Scripting.NCalc.OrigNCalcEvaluatorFactory();
		}

		protected override Signage.Performers.IKeyboardHandler GetKeyboardHandler()
		{
			return new KeyboardHandler();
		}

		/// <summary>
		/// The system menu's Close item (and with it the caption's close button) is enabled only
		/// when the profile shows a close button. Before the window has a handle there is no menu.
		/// </summary>
		private void CheckCloseButton ( )
		{
			// Passing false returns the current menu without resetting it; before the HWND exists
			// the handle is zero and the menu returns zero.
			IntPtr systemMenu = User32.GetSystemMenu(this.MainWindowHandle, false);
			if (systemMenu == IntPtr.Zero)
				return;

			// MF_BYCOMMAND identifies the item by the SC_CLOSE command rather than by its
			// position.
			EnableMenuItem(systemMenu, User32.SysCommands.SC_CLOSE, User32.MenuItemFlags.MF_BYCOMMAND
				| (this._core.ShowChromeCloseButton ? User32.MenuItemFlags.MF_ENABLED : User32.MenuItemFlags.MF_GRAYED));
		}

        #endregion

        #region Private variables

        private readonly Window _mainWindow;
		private readonly IPlayerSynchronizer _playerSynchronizer;
		private readonly Viewbox _hostViewbox;
		/// <summary>
		/// Null until the first SetWindowClientSize call, so the first call counts as unchanged.
		/// </summary>
		private ContentManager.DataModel.ScalingBehavior? _lastScalingBehavior;
		/// <summary>
		/// Null before InitializePlaylistPlayer and again after DisposePlaylistPlayer.
		/// </summary>
		private PlaylistPlayerView? _playlistPlayerView;

		#endregion

		#region P/Invoke methods

		/// <summary>
		/// CSharp declaration for Win32 EnableMenuItem.
		/// </summary>
		/// <param name="hMenu">[in] Handle to the menu to be changed. </param>
		/// <param name="wIDEnableItem">[in] Specifies the menu item to be enabled, as determined by the <b>wItem</b> and <b>wFlags</b> parameters.</param>
		/// <param name="wEnable">[in] Flags that control the interpretation of the <b>wItem</b> and <b>wEnable</b> parameters.</param>
		/// <returns>The previous state of the menu item, or -1 if the menu item does not exist.</returns>
		[DllImport("user32.dll")]
		private static extern int EnableMenuItem ( IntPtr hMenu, User32.SysCommands wIDEnableItem, User32.MenuItemFlags wEnable );

		#endregion

	} // end class

	#endregion

} // end namespace
