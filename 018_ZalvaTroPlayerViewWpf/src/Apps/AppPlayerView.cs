/*
 * Hosts an app player's playlist view inside a uniformly scaling Viewbox that stays collapsed
 * until the app reports it has loaded. On start it takes a listener wait token from the start
 * operation, with a 300-second limit, and builds a fresh PlaylistPlayerView. AppLoaded then shows
 * the box and hands the token back through ListenerReady once. Reset requests rebuild the playlist
 * view, disposing the previous one first, and the player fetches the current view through
 * NeedPlaylistPlayerView. When the player is disposed, this view disposes itself, unhooks its
 * player events and disposes the playlist view.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using ContentManager.Util;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Download.Context;
using ZalvaTro.PlayerViewCommon;
using ZalvaTro.PlayerViewWpf.Controls;
using ZalvaTro.UtilWpf;
using Signage.Apps;
using Signage.Contents;


namespace ZalvaTro.PlayerViewWpf.Apps
{
  public class AppPlayerView : TypedContentPlayerView<AppPlayer>
  {
    /// <summary>
    /// Attached property through which any FrameworkElement can carry a reference to an
    /// AppPlayerView; it defaults to null.
    /// </summary>
    public static readonly DependencyProperty AppPlayerViewProperty =
      DependencyProperty.RegisterAttached("AppPlayerView", typeof(AppPlayerView), typeof(FrameworkElement),
        new UIPropertyMetadata(null));

    [AttachedPropertyBrowsableForType(typeof(FrameworkElement))]
    public static AppPlayerView GetAppPlayerView(FrameworkElement obj)
    {
      return (AppPlayerView)obj.GetValue(AppPlayerViewProperty);
    }

    public static void SetAppPlayerView(FrameworkElement obj, AppPlayerView value)
    {
      obj.SetValue(AppPlayerViewProperty, value);
    }

    private PlaylistPlayerView _playlistPlayerView;

    private readonly Viewbox _viewBox;

    /// <summary>
    /// Kept as a plain DispatcherObject: the base class receives it only when it is a
    /// RegionPlayerView (otherwise null through the as cast), and size syncing uses it only when it
    /// is a PlaylistPlayerView.
    /// </summary>
    private readonly DispatcherObject _hostView;

    /// <summary>
    /// Pending listener wait from HandlePlayerStarting; null means nothing is waiting for
    /// AppLoaded.
    /// </summary>
    private ZalvaTro.Base.Operation.Timing.OperationToken _waitToken;

    public AppPlayerView(AppPlayer appPlayer, DispatcherObject hostView)
      : base(appPlayer, hostView as RegionPlayerView)
    {
      _hostView = hostView;

      _viewBox = new Viewbox
      {
        Stretch = Stretch.Uniform,
        StretchDirection = StretchDirection.Both,
        Visibility = Visibility.Collapsed
      };

      // The Viewbox is added once; only its Child is swapped when the playlist view is rebuilt.
      Children.Add(_viewBox);
      TypedPlayer.ResetRequested += AppPlayer_ResetRequested;
      TypedPlayer.NeedPlaylistPlayerView += AppPlayer_NeedPlaylistPlayerView;
      TypedPlayer.AppLoaded += AppPlayer_AppLoaded;
      TypedPlayer.FontsNeeded += AppPlayer_FontsNeeded;
      Player.Disposed += AppPlayer_Disposed;

    }

    private void AppPlayer_FontsNeeded(object sender, EventArgs e)
    {
      // Unsubscribing first makes fonts load at most once for this view.
      TypedPlayer.FontsNeeded -= AppPlayer_FontsNeeded;

      // The cast throws InvalidCastException if the playlist player's context is not a
      // ScheduledAppContext.
      var context = (ScheduledAppContext)TypedPlayer.PlaylistPlayer.Context;
      FontsLoader.LoadFonts(context.Player, context);
    }

    private void AppPlayer_NeedPlaylistPlayerView(object sender, FieldEventArgs<IPlaylistPlayerView> e)
    {
      // This can be null before the player starts or after the view is disposed.
      e.Value = _playlistPlayerView;
    }

    private void AppPlayer_ResetRequested(object sender, EventArgs e)
    {
      if (IsDisposed)
        return;
      OnReset();
    }

    private void AppPlayer_AppLoaded(object sender, EventArgs e)
    {
      _viewBox.Visibility = Visibility.Visible;
      // The field is cleared before ListenerReady so that a repeated AppLoaded does not report the
      // same token twice.
      if (_waitToken is not null)
      {
        ZalvaTro.Base.Operation.Timing.OperationToken listenToken = _waitToken;
        _waitToken = null;
        Player.ListenerReady(listenToken);
      }
    }

    private void OnReset()
    {
      CreatePlaylistPlayerView();
    }

    private void CreatePlaylistPlayerView()
    {
      // The old view is disposed first so that its SizeChanged handler is removed before it is
      // replaced.
      if (_playlistPlayerView is not null)
        DisposePlaylistPlayerView();
      _playlistPlayerView = new PlaylistPlayerView(TypedPlayer.PlaylistPlayer);
      _playlistPlayerView.SizeChanged += PlaylistPlayerView_SizeChanged;
      _viewBox.Child = _playlistPlayerView;
    }

    private void PlaylistPlayerView_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // When this app sits inside another playlist view, that host is resized to match the inner
      // view, so that the outer layout follows the app's content size.
      if (_hostView is PlaylistPlayerView playlistPlayerView)
      {
        playlistPlayerView.Width = e.NewSize.Width;
        playlistPlayerView.Height = e.NewSize.Height;
        // Note: if Width or Height ever were specified then DesiredSize won't match ActualWidth/Height, which
        // are the evaluated size (updated only after a layout pass).
        if (playlistPlayerView.ActualHeight != playlistPlayerView.Height || playlistPlayerView.ActualWidth != playlistPlayerView.Width)
          playlistPlayerView.InvalidateVisual();
      }
    }

    protected override Task HandlePlayerStarting(StartingEventArgs e)
    {
      // The token is stored before the view is built so that it is already in place when AppLoaded
      // arrives.
      _waitToken = e.Operation.WaitForListener(TimeSpan.FromSeconds(300));
      CreatePlaylistPlayerView();
      return Task.CompletedTask;
    }

    private void AppPlayer_Disposed(object sender, EventArgs e)
    {
      Dispose();
    }

    protected override void Dispose(bool disposing)
    {
      // Repeat calls return at once, so base disposal and event removal run only once.
      if (IsDisposed)
        return;
      base.Dispose(disposing);

      if (disposing)
      {
        // TypedPlayer may already be null here, in which case there is nothing to unhook.
        if (TypedPlayer is { } player)
        {
          player.ResetRequested -= AppPlayer_ResetRequested;
          player.NeedPlaylistPlayerView -= AppPlayer_NeedPlaylistPlayerView;
          player.Disposed -= AppPlayer_Disposed;
          player.AppLoaded -= AppPlayer_AppLoaded;
        }
      }

      // This runs whether or not disposing is true.
      DisposePlaylistPlayerView();
    }

    private void DisposePlaylistPlayerView()
    {
      // The field is taken and cleared first, so a re-entrant call finds null and does nothing.
      PlaylistPlayerView playlistPlayerView = _playlistPlayerView;
      _playlistPlayerView = null;
      if (playlistPlayerView is not null)
      {
        playlistPlayerView.SizeChanged -= PlaylistPlayerView_SizeChanged;
        playlistPlayerView.Dispose();
      }
    }
  }
}
