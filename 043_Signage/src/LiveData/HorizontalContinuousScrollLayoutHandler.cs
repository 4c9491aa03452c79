using ContentManager.DataModel;

namespace Signage.LiveData;

public class HorizontalContinuousScrollLayoutHandler(LiveDataPlayer player, IElement pageContainer, ILiveDataMeasurer measurer) : ContinuousScrollLayoutHandler(player, pageContainer, measurer, BandLayoutOrientation.Horizontal)
{
    protected override void GetNextBandPositionForward(BandRequest request, out double left, out double top, out bool didCreateNewColumn)
    {
        var layout = Layout;

        var prevBounds = request.PrevBounds;

        // In the wrapping modes, bands go down a column until the next band's bottom would pass
        // the container height, and then start a new column to the right at TopMargin.
        if (layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTile || layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTileHorizontal)
        {
            double nextTop = prevBounds.Top + Player.BandHeightIncludingMargin(request.BandViewModel.BandType);
            // The fit test uses the height without margin, so the last band in a column may have
            // its bottom margin hang past the edge.
            double bandBottom = nextTop + Player.BandHeight(request.BandViewModel.BandType);

            didCreateNewColumn = bandBottom > PageContainer.ActualHeight;
            if (didCreateNewColumn)
            {
                left = prevBounds.Right;
                top = TopMargin;
            }
            else
            {
                left = prevBounds.Left;
                top = nextTop;
            }
            return;
        }


        //this needs to WRAP, it will be checked later in HandleSpaceExceeded
        left = prevBounds.Right;
        top = prevBounds.Top; 

        didCreateNewColumn = true;
    }


    protected override void GetNextBandPositionReverse(BandRequest request, out double left, out double top, out bool didCreateNewColumn)
    {
        var layout = Layout;

        var prevBounds = request.PrevBounds;
        double newLeft; // new primary dimension position of band

        if(layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTile || layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTileHorizontal)
        {
            double nextTop = prevBounds.Top - Player.BandHeightIncludingMargin(request.BandViewModel.BandType);

            // Scrolling backward fills columns bottom-up. Moving above TopMargin starts a new
            // column on the left, beginning at the lowest slot that fits.
            didCreateNewColumn = nextTop < TopMargin;
            if (didCreateNewColumn)
            {
                newLeft = prevBounds.Left;
                top = MultiColumnBottomMostBandTop;
            }
            else
            {
                // Staying in the same column uses Right, so that subtracting the band width and
                // RightMargin below gives back the same left.
                newLeft = prevBounds.Right;
                top = nextTop;
            }
        }
        else
        {
            newLeft = prevBounds.Left; 
            top = prevBounds.Top;
            didCreateNewColumn = true;
        }
        // The left is derived from a right edge. Example: a reference of 500, a width of 200 and a
        // margin of 10 give 290.
        left = newLeft - Player.BandWidth - layout.RightMargin;
    }

    #region Multi-column: compute bottom-most band in a column
    /// <summary>
    /// Lazily-computed value of bottom-most band's top value, in multi-column layout. This is the value that new columns of bands,
    /// inserted at the top of a column, get set to as they are inserted.
    /// </summary>
    private double? _multiColumnBottomMostBandTop;
    
    /// <summary>
    /// Returns top value for bottom-most band in a multi-column layout. Only computed once, then cached.
    /// </summary>
    private double MultiColumnBottomMostBandTop
    {
        get
        {
            // The cached value uses item band heights and the container height at first use. It is
            // not recomputed if the container size changes later.
            if (!_multiColumnBottomMostBandTop.HasValue)
            {
                double bandTop = TopMargin;
                while (true)
                {
                    var nextBandTop = bandTop + Player.BandHeightIncludingMargin(BandType.Item);
                    var bottom = nextBandTop + Player.BandHeight(BandType.Item);
                    // The first band at TopMargin is always kept, even if it does not fit, so the
                    // result is never above TopMargin.
                    if (bottom > PageContainer.ActualHeight) // bottom doesn't fit, so current value of bandTop is final
                    {
                        break;
                    }

                    bandTop = nextBandTop;
                }
                _multiColumnBottomMostBandTop = bandTop;
            }

            return _multiColumnBottomMostBandTop.Value;
        }
    }
    #endregion Multi-column: compute bottom-most band in a column
}
