using System;
using System.Windows.Controls;

using Signage.Playlists;

using ZalvaTro.UtilWpf;
using ZalvaTro.PlayerViewWpf;

using ContentManager.Util;

namespace ZALVATRO.WpfPlayerPreview
{
	/// <summary>
	/// Places the player view either inside a Viewbox (fit to window) or a ScrollViewer (actual
	/// size). Subclasses decide which host control receives these wrappers.
	/// </summary>
	abstract public class PlayerViewContainer : IPlayerViewContainer, IDisposable
	{
		private Viewbox _viewBox;

		// Contains fixed sized content if it is shown in actual size.
		private ScrollViewer _scrollViewer;

		// Warning: disposable PlaylistPlayerView may be disposed with _playlistPlayerView = null, PlayerViewContainer has to be disposed manually!
		private PlaylistPlayerView _playlistPlayerView;

		private bool _isActualSize;
		private bool _isDisposed;

		/// <summary>
		/// Applied as LayoutTransform, so zoom changes the measured size and the ScrollViewer
		/// scroll range follows it.
		/// </summary>
		readonly System.Windows.Media.ScaleTransform _zoomTransform = new System.Windows.Media.ScaleTransform(1.0, 1.0);

		protected PlayerViewContainer(PlaylistPlayer playlistPlayer)
		{
			// The view is created once here and then moved between the Viewbox and the
			// ScrollViewer; it is never recreated.
			_playlistPlayerView = new PlaylistPlayerView(playlistPlayer)
			{
				HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
				VerticalAlignment = System.Windows.VerticalAlignment.Top,
				LayoutTransform = _zoomTransform
			};
		}

		/// <summary>
		/// ScaleX and ScaleY always share one value, so zoom keeps the aspect ratio. A value of 1.5
		/// gives 150 % in both directions.
		/// </summary>
		public decimal Zoom
		{
			get
			{
				return (decimal)_zoomTransform.ScaleX;
			}
			set
			{
				double d = (double)value;
				_zoomTransform.ScaleX = d;
				_zoomTransform.ScaleY = d;
			}
		}

		/// <summary>
		/// Safe to call repeatedly because the wrappers are created only on the first call. The
		/// view is detached from its old parent before it is attached to the new one, since a WPF
		/// element may only have one logical parent.
		/// </summary>
		protected void SetUpControls()
		{
			if (_viewBox == null)
			{
				_viewBox = new Viewbox();
			}

			if (_scrollViewer == null)
			{
				_scrollViewer = new ScrollViewer();
			}

			if (_isActualSize)
			{
				// Release child from viewbox.
				_viewBox.Child = null;

				_scrollViewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
				_scrollViewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

				// Attach scrollviewer...
				SetScrollViewerChild(_scrollViewer);

				// ... to the panel.
				_scrollViewer.Content = _playlistPlayerView;
			}
			else
			{
				// Remove scrollviewer from panel.
				_scrollViewer.Content = null;

				_viewBox.Stretch = System.Windows.Media.Stretch.Uniform;
				_viewBox.StretchDirection = StretchDirection.Both;

				// attach viewbox...
				SetViewboxChild(_viewBox);

				// ... to its container
				_viewBox.Child = _playlistPlayerView;
			}
		}

		abstract protected void HandleIsActualSizeChanged();

		abstract protected void SetViewboxChild(System.Windows.Controls.Viewbox viewBox);
		abstract protected void SetScrollViewerChild(System.Windows.Controls.ScrollViewer scrollViewer);

		/// <summary>
		/// Only a real change triggers a relayout, so repeated calls with the same value do
		/// nothing.
		/// </summary>
		public void SetIsActualSize(bool isActualSize)
		{
			if (isActualSize != _isActualSize)
			{
				_isActualSize = isActualSize;

                HandleIsActualSizeChanged();
            }
		}

        public void InitializePlugins(PlaylistPlayer player, System.Collections.Generic.IEnumerable<string> catalogDirectories, string dllDirectory)
		{
			// Reads the field into a local because Dispose may set it to null. The directory
			// arguments are ignored and the plugins path is always used.
			var view = _playlistPlayerView;
			if (view != null)
			{
				player.InitializePlugins(view, new string[] { Paths.ContentManagerPluginsPath }, Paths.ContentManagerPluginsPath);
			}
		}

		/// <summary>
		/// Throws a NullReferenceException after Dispose, because the view is null then.
		/// </summary>
		protected PlaylistPlayer Player
		{
			get { return _playlistPlayerView.PlaylistPlayer; }
		}

		protected PlaylistPlayerView View
		{
			get { return _playlistPlayerView; }
		}

		#region IDispose
		~PlayerViewContainer()
		{
			// Finalizer in case Dispose is not called.
			Dispose(false);
		}

		/// <summary>
		/// Dispose - NOT virtual!
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Virtual dispose method. 
		/// Override this method in child classes to dispose additional objects.
		/// </summary>
		/// <param name="disposing">true to dispose managed resources</param>
		protected virtual void Dispose(bool disposing)
		{
			// Makes Dispose idempotent. The finalizer and an explicit call cannot dispose the view
			// twice.
			if (_isDisposed)
				return;

			if (_playlistPlayerView != null)
			{
				// The field is cleared before Dispose so that reentrant calls see null.
				var playerView = _playlistPlayerView;
				_playlistPlayerView = null;
				playerView.Dispose();
			}

			_isDisposed = true;
		}
		#endregion
	}
}
