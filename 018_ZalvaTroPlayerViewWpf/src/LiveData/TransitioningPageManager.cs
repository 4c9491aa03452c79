/*
 * Swaps pages through a TransitionPanel animation driven by the given TransitionData. On each page
 * request the current layout becomes the old page, and a new layout is built and filled inside the
 * transition panel; the panel is then asked to transition from old to new. If a transition
 * commences, cleanup of the old page and the page-ready event wait for TransitionCompleted;
 * otherwise both happen at once. The manager counts as busy while the panel is transitioning, and
 * _oldLayout carries the outgoing page from the request to the completion.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Signage.LiveData;

using ContentManager.DataModel;
using ZalvaTro.PlayerViewWpf.Controls;

using static Logging;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    internal class TransitioningPageManager : SinglePageManager
    {
        #region Fields
        private readonly TransitionData _transitionData;
        private readonly TransitionPanel _currentPageTransitionPanel;

        private FreeFormLayoutHandler _oldLayout;
        #endregion

        #region Properties
        public override bool IsBusy
        {
            get
            {
                return base.IsBusy
                    ||
                    _currentPageTransitionPanel.IsTransitioning;
            }
        }
        #endregion

        #region Construction
        /// <summary>
        /// Throws when transitionData is null. The completion handler attached here is detached in
        /// Dispose.
        /// </summary>
        public TransitioningPageManager(LiveDataPlayerView playerView, Canvas scrollContainer, TransitionData transitionData)
            : base(playerView, scrollContainer)
        {
            if(transitionData == null)
            {
                throw new ArgumentNullException(nameof(transitionData));
            }

            _transitionData = transitionData;
            _currentPageTransitionPanel = new TransitionPanel
                {
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch
                };
            _currentPageTransitionPanel.TransitionCompleted += PageManager_TransitionCompleted;

            BindElementSizeToPageContainer(_currentPageTransitionPanel);
            AddElementToPageContainer(_currentPageTransitionPanel);
        }
        #endregion

        #region Page Preparation
        protected override void HandlePreparePageRequest()
        {
            bool transitionCommenced;
            if(CurrentPageLayout != null)
            {
                // Any old page still pending from an earlier request is disposed before the
                // current page takes its place, so at most one old layout is held.
                DisposeOldPage();
                _oldLayout = CurrentPageLayout;
                Panel oldPagePanel = PagePanelFromLayout(_oldLayout);
                PlayerView.SetPageBackgroundBinding(oldPagePanel);

                CreateCurrentPageAndPopulate();
                Panel newPagePanel = PagePanelFromLayout(CurrentPageLayout);
                // The outgoing panel is supplied through a callback; the result says whether the
                // panel actually began a transition.
                transitionCommenced = _currentPageTransitionPanel.TryPerformTransition(_transitionData,
                    newPagePanel, null, () => oldPagePanel, true);
            }
            else
            {
                // The first page has nothing to transition from.
                transitionCommenced = false;
                CreateCurrentPageAndPopulate();
            }

            // Without a commenced transition, cleanup and the ready event happen here instead of
            // in the completion handler.
            if(!transitionCommenced)
            {
                DisposeOldPage();
                HandleCurrentPageReady();
            }
        }

        private void CreateCurrentPageAndPopulate()
        {
            CurrentPageLayout = CreateLayoutHandler();
            Panel panel = PagePanelFromLayout(CurrentPageLayout);
            _currentPageTransitionPanel.Children.Add(panel);
            PopulateCurrentPage();
        }
        #endregion

        #region Transition Completion
        /// <summary>
        /// Completions that arrive after disposal are ignored.
        /// </summary>
        private void PageManager_TransitionCompleted(object sender, TransitionPanelTransitionEventArgs e)
        {
            if(IsDisposed)
            {
                return;
            }

            // Whatever the panel reports as the old object is removed from its children, whether
            // or not it belongs to _oldLayout.
            UIElement oldObject = e.OldObject as UIElement;
            if(oldObject != null)
            {
                _currentPageTransitionPanel.Children.Remove(oldObject);
            }

            if(_oldLayout != null)
            {
                // NB: e.OldObject may be something else than our _oldLayout's panel if the instance of this control
                // is configured to cache transition sequences (GetSequence on a transition is not guaranteed to
                // return a new object.
                Panel panel = PagePanelFromLayout(_oldLayout);
                // The old layout is disposed only when the reported object is its panel; otherwise
                // _oldLayout stays set and is disposed on the next request or in Dispose.
                if(e.OldObject == panel)
                {
                    DisposeOldPage();
                }
            }

            HandleCurrentPageReady();
        }

        private void DisposeOldPage()
        {
            // The field is cleared before disposal so a layout is disposed at most once even if
            // this runs again.
            FreeFormLayoutHandler oldLayout = _oldLayout;
            _oldLayout = null;

            if(oldLayout != null)
            {
                DisposeLayoutHandler(oldLayout);
            }
        }

        /// <summary>
        /// Detaches the page panel from the transition panel before the base disposes the layout.
        /// </summary>
        protected override void DisposeLayoutHandler(FreeFormLayoutHandler layoutHandler)
        {
            Panel panel = PagePanelFromLayout(layoutHandler);
            if(_currentPageTransitionPanel.Children.Contains(panel))
            {
                _currentPageTransitionPanel.Children.Remove(panel);
            }
            base.DisposeLayoutHandler(layoutHandler);
        }

        private void HandleCurrentPageReady()
        {
            OnCurrentPageReady(EventArgs.Empty);
        }
        #endregion

        #region IDispose
        /// <summary>
        /// Unhooks the completion handler first so a late completion cannot act on this manager,
        /// then drops any pending old page before the base dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(IsDisposed)
            {
                return;
            }

            if(disposing)
            {
                _currentPageTransitionPanel.TransitionCompleted -= PageManager_TransitionCompleted;
                
                DisposeOldPage();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
