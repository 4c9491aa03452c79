using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ContentManager.UI.Wpf.Controls;

/// <summary>
/// A thumb that is used for resizing elements in a mutable canvas.
/// </summary>
/// <remarks>
/// This thumb assumes "X" is increasing towards the right and "Y" is increasing downwards
/// </remarks>
public class ResizeThumb : MoveResizeThumb
{
    /// <summary>
    /// Initializes a new <see cref="ResizeThumb"/>.
    /// </summary>
    public ResizeThumb()
    {
        this.DragStarted += This_DragStarted;
        this.DragDelta += This_DragDelta;
        this.DragCompleted += This_DragCompleted;
    }

    /// <summary>
    /// The minimum size of a control. Set to a small number rather than zero so selection rectangle is possible.
    /// </summary>
    private static readonly Size MinimumControlSize = new Size(1, 1);

    #region Callbacks

    private void This_DragStarted(object sender, DragStartedEventArgs e)
    {
        StartDrag();
    }

    private void This_DragDelta(object sender, DragDeltaEventArgs e)
    {
        // The edges start from the current bounds, so an edge whose handle is not being dragged
        // keeps its value.
        double top      = AbsoluteBounds.Top;
        double left     = AbsoluteBounds.Left;
        double right    = AbsoluteBounds.Right;
        double bottom   = AbsoluteBounds.Bottom;
            
        double dx       = e.HorizontalChange; // this is the mouse delta in the canvas from last cursor location to the current one
        double dy       = e.VerticalChange; // this is the mouse delta in the canvas from last cursor location to the current one

        // The thumb's own alignment says which edge it sits on; a centred thumb leaves that axis
        // unchanged.
        switch (VerticalAlignment)
        {
            case VerticalAlignment.Top:
                ResizeTop(dy, bottom, ref top);
                break;

            case VerticalAlignment.Bottom:
                ResizeBottom(dy, ref bottom);
                break;
        }

        switch (HorizontalAlignment)
        {
            case HorizontalAlignment.Left:
                ResizeLeft(dx, right, ref left);
                break;
            
            case HorizontalAlignment.Right:
                ResizeRight(dx, ref right);
                break;
        }

        // Before and after are both taken in the source container's relative space, so the delta
        // handed to the peers matches their coordinates rather than the canvas pixels.
        Rect beforeResize = TransferInfo.Source.TranslateToRelative(AbsoluteBounds);

        AbsoluteBounds = new Rect(new Point(left, top), new Point(right, bottom));

        Rect afterResize = TransferInfo.Source.TranslateToRelative(AbsoluteBounds);

        AdjustBounds(beforeResize, afterResize);
    }

    private void This_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        StopDrag();
    }

    #endregion Callbacks

    /// <summary>
    /// Applies the handle's change in position and size to every selected item. Example: moving the
    /// left edge 5 left gives deltaX -5 and deltaWidth +5 for each peer.
    /// </summary>
    private void AdjustBounds(Rect previousBounds, Rect updatedBounds)
    {
        double deltaX         = (updatedBounds.Left  - previousBounds.Left);
        double deltaY         = (updatedBounds.Top   - previousBounds.Top);
        double deltaWidth     = (updatedBounds.Width - previousBounds.Width);
        double deltaHeight    = (updatedBounds.Height - previousBounds.Height);

        foreach (IDragElement peer in SelectedItems)
        {
            Rect peerBounds = peer.Bounds;

            peerBounds.X += deltaX;
            peerBounds.Y += deltaY;

            // A peer never shrinks below the minimum size. If width 3 gets deltaWidth -4, then 3 -
            // 1 - 4 is not above zero, so the width is set to 1.
            if ((peerBounds.Width - MinimumControlSize.Width + deltaWidth) > 0)
            {
                peerBounds.Width += deltaWidth;
            }
            else
            {
                peerBounds.Width = MinimumControlSize.Width;
            }

            if ((peerBounds.Height - MinimumControlSize.Height + deltaHeight) > 0)
            {
                peerBounds.Height += deltaHeight;
            }
            else
            {
                peerBounds.Height = MinimumControlSize.Height;
            }

            peer.Bounds = peerBounds;
        }
    }

    /// <summary>
    /// Sets the top of a control
    /// </summary>
    /// <param name="dy">
    /// Amount of change vertically. Negative or positive.
    /// </param>
    /// <param name="newBottom">
    /// When changing the top, we need to know what the current bottom is.
    /// </param>
    /// <param name="newTop">
    /// The new value of the top.
    /// </param>
    private void ResizeTop(double dy, double newBottom, ref double newTop)
    {
        // CheckEdgeBounds may return an offset that pulls the proposed edge onto a limit, and it
        // is applied before the size check.
        double proposedTop  = AbsoluteBounds.Top + dy;
        double adjustment   = CheckEdgeBounds(proposedTop, AbsoluteBounds.Bottom, false);
        proposedTop         = proposedTop + adjustment;

        // If the move would make the height smaller than the minimum, the top keeps its old value
        // and this step changes nothing vertically.
        if ((newBottom - proposedTop) >= MinimumControlSize.Height)
        {
            newTop = proposedTop;
        }
    }

    /// <summary>
    /// Sets the left of a control
    /// </summary>
    /// <param name="dx">
    /// Amount of change horizontally. Negative or positive.
    /// </param>
    /// <param name="newRight">
    /// When changing the left, we need to know what the current right is.
    /// </param>
    /// <param name="newLeft">
    /// The new value of the left.
    /// </param>
    private void ResizeLeft(double dx, double newRight, ref double newLeft)
    {
        double proposedLeft = AbsoluteBounds.Left + dx;
        double adjustment   = CheckEdgeBounds(proposedLeft, AbsoluteBounds.Right, true);
        proposedLeft        = proposedLeft + adjustment;

        // A left edge that would come within one unit of the right edge is ignored, so width never
        // goes below the minimum.
        if ((newRight - proposedLeft) >= MinimumControlSize.Width)
        {
            newLeft = proposedLeft;
        }
    }

    /// <summary>
    /// Sets the right of a control
    /// </summary>
    /// <param name="dx">
    /// Amount of change horizontally. Negative or positive.
    /// </param>
    /// <param name="newRight">
    /// The new value of the right.
    /// </param>
    private void ResizeRight(double dx, ref double newRight)
    {
        double proposedRight    = AbsoluteBounds.Right + dx;
        double adjustment       = CheckEdgeBounds(AbsoluteBounds.Left, proposedRight, true);
        proposedRight           = proposedRight + adjustment;

        // The right edge is checked against the current left, which stays fixed while the right
        // handle is dragged.
        if ((proposedRight - AbsoluteBounds.Left) >= MinimumControlSize.Width)
        {
            newRight = proposedRight;
        }
    }

    /// <summary>
    /// Sets the bottom of a control
    /// </summary>
    /// <param name="dy">
    /// Amount of change vertically. Negative or positive.
    /// </param>
    /// <param name="newBottom">
    /// The new value of the bottom.
    /// </param>
    private void ResizeBottom(double dy, ref double newBottom)
    {
        double proposedBottom   = AbsoluteBounds.Bottom + dy;
        double adjustment       = CheckEdgeBounds(AbsoluteBounds.Top, proposedBottom, false);
        proposedBottom          = proposedBottom + adjustment;

        // As with the right edge, the top stays fixed and the bottom is only accepted if the
        // minimum height still holds.
        if ((proposedBottom - AbsoluteBounds.Top) >= MinimumControlSize.Height)
        {
            newBottom = proposedBottom;
        }
    }
}
