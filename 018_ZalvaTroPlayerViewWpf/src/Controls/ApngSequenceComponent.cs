/*
 * Shows an APNG as an image sequence, driven by per-frame rendering ticks. Loading builds an
 * APNGHelper and wraps it in an ApngSequenceFrameHandler, which counts plays and reports
 * completion. Each tick feeds the helper the time since the previous tick, invalidates the visual
 * when a new frame was composed, and lets the handler check for a finished pass. When the handler
 * reports completion, the component pauses on the last frame and raises Ended.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;

using ZalvaTro.PlayerViewCommon;
using ZalvaTro.UtilWpf;

using static Logging;

namespace ZalvaTro.PlayerViewWpf.Controls;

internal class ApngSequenceComponent : ImageSequenceComponent
{
    /// <summary>
    /// False until the helper has rendered its first frame; until then, ticks only try to get that
    /// frame and start the clock.
    /// </summary>
    private bool _firstFrameLoaded;
    private APNGHelper _apngHelper;
    private readonly Stopwatch _renderElapsedTime = new Stopwatch();

    #region Constructor / Destructor
    public ApngSequenceComponent(string path) : base(path)
    {
    }
    #endregion

    #region ImageComponent member overrides
    protected override void OnInitialize()
    {
        this.HandleApngSequenceLoaded();
    }

    private void HandleApngSequenceLoaded()
    {
        if (this.IsDisposed)
        {
            return;
        }

        try
        {
            // Any load failure becomes a Failed event instead of an exception.
            this._apngHelper = new APNGHelper(this.Path, 100000000);
            this.FrameHandler = new ApngSequenceFrameHandler(this._apngHelper);
            this.UpdateFrameHandlerMaxPlayCount();
            this.SetStateToStateOnLoad();

            // Ticks are started here only when the state on load is Play.
            if (this.State == ImageSequenceComponentState.Play)
            {
                StartRendering();
            }

            this.InvalidateMeasure();
            this.OnStarted(EventArgs.Empty);
        }
        catch (Exception ex)
        {
            this.RaiseFailed(ex);
        }
    }

    protected override void HandleCompositionTargetRendering()
    {
        if (this.IsDisposed)
        {
            return;
        }

        if (this.FrameHandler == null)
        {
            return;
        }

        if (this.State == ImageSequenceComponentState.Play && !this.FrameHandler.IsComplete)
        {
            if (!this._firstFrameLoaded)
            {
                this.InvalidateVisual();
                // Restarting just before Update passes about zero elapsed time, so the first frame
                // is drawn without using up any of its delay.
                this._renderElapsedTime.Restart();
                this._apngHelper?.Update(this._renderElapsedTime.Elapsed);

                // If the helper produced no frame, as with a bad image, the next tick tries again.
                if (this._apngHelper != null && this._apngHelper.CurrentFrameIndex > -1)
                {
                    this.InvalidateMeasure();
                    this._firstFrameLoaded = true;
                }
                else
                {
                    this._firstFrameLoaded = false;
                }
            }
            else
            {
                // Reading and then restarting makes each tick measure only the interval since the
                // previous one.
                var elapsed = this._renderElapsedTime.Elapsed;
                this._renderElapsedTime.Restart();
                var updated = false;
                if (this._apngHelper != null)
                {
                    updated = this._apngHelper.Update(elapsed);
                }
                if (updated)
                {
                    this.InvalidateVisual();
                }
            }

            // Lets the handler see the helper's new frame index and count a completed play.
            this.FrameHandler.AdvanceFrame();
        }
        else if (this.State == ImageSequenceComponentState.Play
                 && this.FrameHandler.IsComplete)
        {
            // Pausing also unsubscribes from the ticks, so Ended is not raised again and a later
            // Play subscribes once; the last frame stays drawn.
            this.Pause();
            this.RaiseEnded();
        }
    }

    public override void Play()
    {
        // Ticks stop while paused or stopped, so the clock restarts from zero on resume and the
        // time spent not playing is not passed to the animation.
        if (this.State != ImageSequenceComponentState.Play)
        {
            this._renderElapsedTime.Reset();
        }

        base.Play();
    }

    protected override bool HandleRender(DrawingContext dc)
    {
        if (this.IsDisposed)
        {
            return false;
        }

        if (this.FrameHandler == null)
        {
            return false;
        }

        var shouldRender = false;

        // Only Play and Pause draw; in any other state nothing is rendered.
        switch (this.State)
        {
            case ImageSequenceComponentState.Play:
            case ImageSequenceComponentState.Pause:
                if (this.FrameHandler.TryGetCurrentFrame(out var image))
                {
                    dc.DrawImage(image, new Rect(this.RenderSize));
                    shouldRender = true;
                }

                break;
        }

        return shouldRender;
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        return MeasureArrangeHelper(availableSize);
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        return MeasureArrangeHelper(finalSize);
    }

    /// <summary>
    /// For an animation, the helper's size is 0 x 0 until its first Update, so the control measures
    /// to nothing before the first frame.
    /// </summary>
    private Size MeasureArrangeHelper(Size inputSize)
    {
        Size baseSize = default(Size);

        if (this._apngHelper == null)
        {
            return baseSize;
        }

        try
        {
            baseSize = new Size(this._apngHelper.Width, this._apngHelper.Height);
        }
        catch (Exception ex)
        {
            this.RaiseFailed(ex);
        }

        Size fraction =
            Presentation.ComputeScaleFactor(inputSize, baseSize, this.Stretch,
                this.StretchDirection);
        return new Size(baseSize.Width * fraction.Width, baseSize.Height * fraction.Height);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The helper owns the frame bitmaps, so it is released with the control.
            this._apngHelper?.Dispose();
        }

        base.Dispose(disposing);
    }
    #endregion
}
