/*
 * Computes where the next band goes in a vertical continuous scroll, both forward and in reverse.
 * In the two tiled behaviors, bands flow across a row and wrap when the next one would pass the
 * container's width. Otherwise they stack in a single column. Reverse placement computes a
 * reference top and then shifts it up by the new band's height. The left edge of the rightmost
 * tiled column is worked out once and cached.
 */
using ContentManager.DataModel;

namespace Signage.LiveData
{
    public class VerticalContinuousScrollLayoutHandler : ContinuousScrollLayoutHandler
    {
        public VerticalContinuousScrollLayoutHandler(LiveDataPlayer player, IElement pageContainer, ILiveDataMeasurer measurer) :
            base(player, pageContainer, measurer, BandLayoutOrientation.Vertical)
        {
        }

        protected override void GetNextBandPositionForward(BandRequest request, out double left, out double top, out bool didCreateNewRow)
        {
            var layout = Layout;
            var prevBandBounds = request.PrevBounds;
            if (layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTileHorizontal ||
                layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTile)
            {
                // RightMargin serves as the gap between tiles: with prev left 10, BandWidth 100
                // and RightMargin 5, the next tile spans 115 to 215, and a container 200 wide
                // forces a new row at LeftMargin.
                double availWidthLeft = prevBandBounds.Left + Player.BandWidth + layout.RightMargin;
                double availWidthRight = availWidthLeft + Player.BandWidth;
                didCreateNewRow = (availWidthRight > PageContainer.ActualWidth);
                if (didCreateNewRow)
                {
                    // Create a new row.
                    left = layout.LeftMargin;
                    top = prevBandBounds.Bottom;
                }
                else
                {
                    // Next band to right in current row.
                    left = availWidthLeft;
                    top = prevBandBounds.Top;
                }
            }
            else
            {
                // Next band below prior band in the same column.
                left = prevBandBounds.Left;
                top = prevBandBounds.Bottom;
                // In single-column mode, every band counts as a new row.
                didCreateNewRow = true;
            }
        }

        protected override void GetNextBandPositionReverse(BandRequest request, out double left, out double top, out bool didCreateNewRow)
        {
            var layout = Layout;
            var prevBandBounds = request.PrevBounds;
            if (layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTileHorizontal ||
                layout.BandTransverseLayoutBehavior == LiveDataBandTransverseLayoutBehavior.DesignedSizeTile)
            {
                // Steps one tile left: prev left 115 gives 10, which stays in the row unless it is
                // below LeftMargin; if it is, the band goes into the rightmost column of the row
                // above.
                double availWidthLeft = prevBandBounds.Left - Player.BandWidth - layout.RightMargin;
                didCreateNewRow = (availWidthLeft < layout.LeftMargin);
                if (didCreateNewRow)
                {
                    // Create a new row.
                    left = MultiColumnRightmostBandLeft;
                    top = prevBandBounds.Top;
                }
                else
                {
                    // Next band to left in current row.
                    left = availWidthLeft;
                    // Uses the previous bottom so that subtracting this band's height at the end
                    // aligns equal-height tiles to the same top.
                    top = prevBandBounds.Bottom;
                }
            }
            else
            {
                // Next band above prior band in same column.
                left = prevBandBounds.Left;
                top = prevBandBounds.Top;
                didCreateNewRow = true;
            }
            // Every reverse position is moved up by the new band's height, which places it above
            // its reference edge.
            top -= request.BandViewModel.Height;
        }

        private double? _multiColumnRightmostBandLeft;

        private double MultiColumnRightmostBandLeft
        {
            get
            {
                // The value is computed on first use and then read from the field on every later
                // call.
                if (!_multiColumnRightmostBandLeft.HasValue)
                {
                    var layout = Layout;
                    double rightmostBandLeft = layout.LeftMargin;
                    // Advances one column at a time from LeftMargin: with LeftMargin 10, BandWidth
                    // 100, RightMargin 5 and width 330, 115 and 220 fit, while 325 would end at
                    // 425, so the result is 220.
                    while (true)
                    {
                        var candidate = rightmostBandLeft + Player.BandWidth + layout.RightMargin;
                        var candidateRight = candidate + Player.BandWidth;
                        if (candidateRight > PageContainer.ActualWidth)
                        {
                            break;
                        }

                        rightmostBandLeft = candidate;
                    }
                    _multiColumnRightmostBandLeft = rightmostBandLeft;
                }
                return _multiColumnRightmostBandLeft.Value;
            }
        }
    }
}
