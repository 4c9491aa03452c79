/*
 * Event data carrying a live data page and a sequence of band and label view model pairs;
 * PageArranger reads the pairs to resize bands.
 */
using System;
using System.Collections.Generic;

namespace Signage.LiveData
{
    public class PageLabelEventArgs : EventArgs
    {
        public LiveDataPage Page;

        public readonly IEnumerable<Tuple<IBand, LabelViewModel>> BandsAndLabels;

        public PageLabelEventArgs(LiveDataPage page,
            IEnumerable<Tuple<IBand, LabelViewModel>> bandsAndLabels)
        {
            Page = page;
            BandsAndLabels = bandsAndLabels;
        }
    }
}
