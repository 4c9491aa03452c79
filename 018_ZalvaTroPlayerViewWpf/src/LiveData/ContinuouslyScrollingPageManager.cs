/*
 * Page manager for one continuously scrolling page. The first prepare request creates a layout
 * handler, sizes it to the page container and adds it to a StackPanel oriented along the player's
 * scroll orientation. Later requests reset the scroll position and refill the same page. Drag
 * progress and, after a swipe, an inertial animator both feed deltas to ChangeScrollValue, which
 * scrolls the layout from the panel's stored boundary. The animator's Stopped event releases the
 * gesture and resets the running total.
 */
using System;
using System.Windows.Controls;

using ZalvaTro.PlayerViewWpf.Gestures;
using Signage.LiveData;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
  internal class ContinuouslyScrollingPageManager : ScrollingPageManager
  {
    public ContinuouslyScrollingPageManager(LiveDataPlayerView playerView, Canvas scrollContainer)
      : base(playerView, scrollContainer, new StackPanel()
      {
        CanHorizontallyScroll = false,
        CanVerticallyScroll   = false,
        Orientation = playerView.PlayerScrollOrientation is BandLayoutOrientation.Horizontal
          ? System.Windows.Controls.Orientation.Horizontal
          : System.Windows.Controls.Orientation.Vertical,
      }) { }

    #region ScrollingPageManager

    protected override void HandlePreparePageRequest()
    {
      // A page is built only once; later requests reuse it after clearing its dimensions and
      // contents.
      if(CurrentPageLayout == null)
      {
        CurrentPageLayout = CreateLayoutHandler();
        BindLayoutToPageContainer(CurrentPageLayout);
        AddLayoutToScrollPanel(CurrentPageLayout);
      }
      else
      {
        ResetScrollPanelLocation();
        ClearPageDimensions(CurrentPageLayout);
        CurrentPageLayout.ClearPage();
      }

      PopulateCurrentPage();
      OnCurrentPageReady(EventArgs.Empty);
    }

    protected override void HandleGestureProgress(GestureProgressEventArgs e)
    {
      if(e.IsMultiInput)
      { return; }

      // Example: a drag started at Y=200 now at Y=260 with 40 already applied passes a delta of
      // 20, raising the total to 60.
      switch(Dimensions.ScrollOrientation)
      {
        case BandLayoutOrientation.Horizontal:
          {
            double currX  = e.SourceArgs.X - e.StartPosition.X;
            ChangeScrollValue(currX - _currScrollValue);
          }
          break;
        case BandLayoutOrientation.Vertical:
          {
            double currY  = e.SourceArgs.Y - e.StartPosition.Y;
            ChangeScrollValue(currY - _currScrollValue);
          }
          break;
      }
    }

    #endregion ScrollingPageManager

    #region Gesture Handling

    ContinuousScrollLayoutHandler TypedLayoutHandler
    { get { return (ContinuousScrollLayoutHandler)CurrentPageLayout; } }

    private void ChangeScrollValue(Double delta)
    {
      // The total grows even when scrolling is skipped below, so the next delta stays relative to
      // the drag start.
      _currScrollValue += delta;

      if (IsDisposed || !IsPageGestureCaptured || !HasCurrentPage)
        return;

      var boundaryProp      = Dimensions.BoundaryProperty;
      var lastBoundary      = (double)ScrollPanel.GetValue(boundaryProp);

      // An unset boundary reads as NaN and is treated as 0.
      if (Double.IsNaN(lastBoundary))
      { lastBoundary = 0.0; }

      var opr               = TypedLayoutHandler.PerformScroll(lastBoundary, delta);
      ScrollPanel.SetValue(boundaryProp, opr.ResultingBoundary);

      // Reaching a scroll limit ends any inertial motion.
      if (opr.DidReachScrollLimit && _animator != null)
        StopInertialAnimation();
    }

    private void Animator_Progress(Object sender, ContentManager.Util.FieldEventArgs<Double> e)
    {
      ChangeScrollValue(e.Value);
    }

    protected override void HandleGestureStarted(ZalvaTro.Contracts.Gestures.IGestureStartInfo info)
    {
      if(IsBusy)
      {
        info.Complete();

        // A real touch, as opposed to a hit test, stops an inertial scroll already running.
        if(!info.IsHitTest && _animator != null)
        { StopInertialAnimation(); }
      }
    }

    protected override bool HandleGestureCompleted(GestureCompletedEventArgs e)
    {
      switch(e.GestureType)
      {
        case ContentManager.DataModel.GestureType.Swipe:
          PlayerView.TakeOwnershipOfInteractivityEvent(e);
          // A swipe is taken over by this view and marked as continuous pagination before inertia
          // starts.
          e.Interaction.IsContinuousPagination = true;
          StartInertialAnimation(e);
          return true;

        default:
          return false;
      }
    }

    private void StartInertialAnimation(GestureCompletedEventArgs e)
    {
      _animator = new ContinuouslyScrollingVelocityAnimator();
      _animator.Progress += Animator_Progress;
      _animator.Stopped += Animator_Stopped;

      // Only the velocity along the scroll axis drives the animation.
      double vel = Dimensions.ScrollOrientation == BandLayoutOrientation.Horizontal
        ? e.LinearVelocityX
        : e.LinearVelocityY;

      _animator.Start(vel);
    }

    private void Animator_Stopped(Object sender, ContentManager.Util.FieldEventArgs<bool> e)
    {
      if(IsDisposed)
      { return; }

      ReleasePageGesture();
      // The total is reset so the next drag starts again from zero.
      _currScrollValue = 0.0;

      var animator = (ContinuouslyScrollingVelocityAnimator)sender;
      animator.Progress -= Animator_Progress;
      animator.Stopped  -= Animator_Stopped;

      if(e.Value) // Ended normally, not canceled
      { OnPageGestureCompleted(EventArgs.Empty); }
    }

    private void StopInertialAnimation()
    {
      if (_animator != null)
      {
        _animator.Stop();
        _animator = null;
      }
    }

    #endregion Gesture Handling
    #region Dispose

    protected override void Dispose(bool disposing)
    {
      if(IsDisposed)
      { return; }

      // Inertia is stopped before base disposal tears down the page.
      if (disposing)
        StopInertialAnimation();

      base.Dispose(disposing);
    }

    #endregion Dispose

    #region Fields

    ContinuouslyScrollingVelocityAnimator _animator;
    Double _currScrollValue;

    #endregion Fields
  }
}
