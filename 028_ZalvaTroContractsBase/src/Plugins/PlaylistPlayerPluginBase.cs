/*
 * A base class for playlist player plugins that tracks which template view is current and passes
 * its events to overridable hooks. Initialize stores the view and logger and subscribes to
 * template changes. Each template change detaches the handlers from the old template view,
 * attaches them to the new one and then calls HandleTemplatePlayerViewChanged. Helpers add
 * elements to the player view panel and remove them from it. Dispose undoes the subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ZalvaTro.Base;
using ZalvaTro.Contracts.PlayerViews;
using ZalvaTro.Contracts.Plugins;

namespace ZalvaTro.Contracts.Base.Plugins
{
    public abstract class PlaylistPlayerPluginBase : IPlaylistPlayerPlugin, IDisposable
    {
        #region Instance Variables

        /// <summary>
        /// This is the template view whose events are currently subscribed. It is kept so the
        /// handlers can be detached when the template is replaced or the plugin is disposed.
        /// </summary>
        private ITemplatePlayerView _templateView;

        #endregion
        #region Instance Methods (public)

        /// <summary>
        /// Must run before any other member is used, because the panel helpers and Dispose(true)
        /// all dereference PlaylistPlayerView.
        /// </summary>
        public virtual void Initialize(IPlaylistPlayerView playlistPlayerView, ILog logger)
        {
            PlaylistPlayerView = playlistPlayerView;
            Logger = logger;

            PlaylistPlayerView.TemplatePlayerViewChanged += PlaylistPlayerView_TemplatePlayerViewChanged;
        }

        public IPlaylistPlayerView PlaylistPlayerView { get; private set; }
        public ILog Logger { get; private set; }

        /// <summary>
        /// The cast throws InvalidCastException if the view object is not a WPF Panel.
        /// </summary>
        public Panel PlayerViewPanel => (Panel)PlaylistPlayerView;

        public void AddElementToPlayerViewPanel(UIElement element, bool useEntireArea)
        {
            PlayerViewPanel.Children.Add(element);
            // True stretches the element over the whole panel through PilePanel. False places it
            // by its Canvas coordinates at its desired size.
            Controls.PilePanel.SetPilable(element, useEntireArea);
        }

        public void RemoveElementFromPlayerViewPanel(UIElement element)
        {
            // Removing an element that is absent is a silent no-op.
            if (PlayerViewPanel.Children.Contains(element)) {
                PlayerViewPanel.Children.Remove(element);
            }
        }

        private void PlaylistPlayerView_TemplatePlayerViewChanged(object sender, EventArgs e)
        {
            // Unsubscribing from the previous template first stops events from a replaced template
            // from reaching the hooks.
            ClearTemplatePlayerView();

            _templateView = PlaylistPlayerView.TemplatePlayerView;

            // A null template leaves nothing subscribed, but the hook below still runs so
            // subclasses can react to the removal.
            if (_templateView is not null) {
                _templateView.RegionPlayerViewAdded += TemplateView_RegionPlayerViewAdded;
                _templateView.ContentPlayerViewChanged += TemplateView_ContentPlayerViewChanged;
            }

            HandleTemplatePlayerViewChanged();
        }

        private void TemplateView_RegionPlayerViewAdded(object sender, RegionPlayerViewEventArgs e)
        {
            HandleRegionPlayerViewAdded(e.RegionPlayerView);
        }

        protected virtual void HandleRegionPlayerViewAdded(IRegionPlayerView regionView)
        {
        }

        private void TemplateView_ContentPlayerViewChanged(object sender, RegionPlayerViewEventArgs e)
        {
            HandleContentPlayerViewChanged(e.RegionPlayerView);
        }

        protected virtual void HandleContentPlayerViewChanged(IRegionPlayerView regionView)
        {
        }

        private void ClearTemplatePlayerView()
        {
            if (_templateView is not null) {
                _templateView.RegionPlayerViewAdded -= TemplateView_RegionPlayerViewAdded;
                _templateView.ContentPlayerViewChanged -= TemplateView_ContentPlayerViewChanged;
                _templateView = null;
            }
        }

        protected virtual void HandleTemplatePlayerViewChanged()
        {
        }

        /// <summary>
        /// Subclasses override this to handle named script invocations. The base reports false for
        /// every invocation.
        /// </summary>
        public virtual bool ExecuteScript(string invocation, string[] args)
        {
            return false;
        }

        #endregion
        #region IDisposable

        public bool IsDisposed { get; private set; }

        ~PlaylistPlayerPluginBase()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The IsDisposed guard makes repeated calls harmless. Event handlers are detached only on
        /// explicit disposal, not from the finalizer, because other managed objects may already be
        /// finalized by then.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) {
                return;
            }

            IsDisposed = true;

            if (disposing) {
                PlaylistPlayerView.TemplatePlayerViewChanged -= PlaylistPlayerView_TemplatePlayerViewChanged;
                ClearTemplatePlayerView();
            }
        }

        #endregion
    }
}
