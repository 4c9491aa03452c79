/*
 * Base for page managers that lay pages out inside one scroll panel on the page container and move
 * that panel along the scroll axis. The panel starts at canvas 0,0, and subclasses add and remove
 * page panels in it. A WpfDimensionComputer built from the player's scroll orientation supplies
 * the boundary property and the extents, so one code path serves both horizontal and vertical
 * scrolling.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Signage.LiveData;

using ZalvaTro.Contracts.Base.Controls;

using static Logging;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    internal abstract class ScrollingPageManager : BasePageManager
    {
        #region Fields
        private readonly Panel _scrollPanel;
        private readonly WpfDimensionComputer _dimensions;
        #endregion

        #region Properties
        protected Panel ScrollPanel
        {
            get { return _scrollPanel; }
        }

        protected WpfDimensionComputer Dimensions
        {
            get { return _dimensions; }
        }
        #endregion
        
        #region Construction
        /// <summary>
        /// Throws when scrollPanel is null; the panel is placed at the origin before it joins the
        /// page container.
        /// </summary>
        public ScrollingPageManager(LiveDataPlayerView playerView, Canvas pageContainer, Panel scrollPanel)
            : base(playerView, pageContainer)
        {
            if(scrollPanel == null)
            {
                throw new ArgumentNullException(nameof(scrollPanel));
            }

            _scrollPanel = scrollPanel;

            _dimensions = new WpfDimensionComputer(playerView.PlayerScrollOrientation);

            ResetScrollPanelLocation();
            AddElementToPageContainer(_scrollPanel);
        }
        #endregion

        #region PageContainer Manipulation
        protected void ResetScrollPanelLocation()
        {
            Canvas.SetLeft(_scrollPanel, 0);
            Canvas.SetTop(_scrollPanel, 0);
        }

        /// <summary>
        /// A panel that is not a child of the scroll panel is left alone.
        /// </summary>
        protected void RemovePagePanelFromScrollPanel(Panel panel)
        {
            if (_scrollPanel.Children.Contains(panel))
            {
                _scrollPanel.Children.Remove(panel);
            }
        }

        protected void AddLayoutToScrollPanel(FreeFormLayoutHandler layout)
        {
            Panel pagePanel = PagePanelFromLayout(layout);
            _scrollPanel.Children.Add(pagePanel);
        }
        #endregion
        
        #region Gesture Handling
        /// <summary>
        /// The running animation is dropped first because an active animation overrides a local
        /// value; then the panel snaps back to the current page.
        /// </summary>
        protected override void OnPageGestureCanceled(EventArgs e)
        {
            RemovePageAnimation();
            ScrollToCurrentPage();

            base.OnPageGestureCanceled(e);
        }

        protected void RemovePageAnimation()
        {
            _scrollPanel.BeginAnimation(_dimensions.BoundaryProperty, null);
        }

        /// <summary>
        /// Setting the boundary to the negated page offset lines the current page's start up with
        /// the container origin; with the base value of 0 the panel returns to 0.
        /// </summary>
        protected void ScrollToCurrentPage()
        {
            _scrollPanel.SetValue(_dimensions.BoundaryProperty, -1*CurrentPageBoundaryValue);
        }
        
        /// <summary>
        /// Subclasses can override this with the current page's offset on the scroll axis.
        /// </summary>
        protected virtual double CurrentPageBoundaryValue
        {
            get { return 0; }
        }
        #endregion

        #region Miscellaneous
        /// <summary>
        /// Both extents are measured on the scroll axis chosen by Dimensions.
        /// </summary>
        protected double PageExtent(FreeFormLayoutHandler layoutHandler)
        {
            return layoutHandler.PageExtent(_dimensions);
        }

        protected double PageActualExtent(FreeFormLayoutHandler layoutHandler)
        {
            return layoutHandler.PageActualExtent(_dimensions);
        }
        #endregion
    }
}
