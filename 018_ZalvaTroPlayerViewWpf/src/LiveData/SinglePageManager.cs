/*
 * Keeps a single page layout and reuses it. The first request creates the layout, binds it to the
 * page container and adds it; later requests only clear it. In both cases the page is then filled
 * and the page-ready event is raised.
 */
using System;
using System.Windows.Controls;

using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
    internal class SinglePageManager : BasePageManager
    {
        #region Construction
        public SinglePageManager(LiveDataPlayerView playerView, Canvas pageContainer)
            : base(playerView, pageContainer)
        {

        }
        #endregion

        #region Page Preparation
        protected override void HandlePreparePageRequest()
        {
            if(CurrentPageLayout == null)
            {
                CurrentPageLayout = CreateLayoutHandler();
                BindLayoutToPageContainer(CurrentPageLayout);
                AddLayoutToPageContainer(CurrentPageLayout);
            }
            else
            {
                // NB: we can skip the panel visibility toggle because there is only one page
                CurrentPageLayout.ClearPage();
            }

            PopulateCurrentPage();
            OnCurrentPageReady(EventArgs.Empty);
        }
        #endregion
    }
}
