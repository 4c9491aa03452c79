/*
 * Turns the drag, complete and cancel events of an input provider into touch, pan, swipe, progress
 * and cancel notifications. Start must run first. It validates the element, asks the start info
 * for an input provider, subscribes to that provider's events and records the start sample in
 * screen coordinates. Each drag updates latched flags for multi-touch, drag distance and elapsed
 * time, plus a flick flag that tracks only the latest position; once these show progress, drags
 * are forwarded as GestureProgress. On completion the flags and the final velocity choose the
 * gesture kind. Cancel or Dispose unhooks and disposes the provider.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using ContentManager.DataModel;
using ZalvaTro.Base;
using ZalvaTro.Contracts.Gestures;
using InputCompleteEventArgs = ZalvaTro.Contracts.Gestures.InputCompleteEventArgs;
using InputDragEventArgs = ZalvaTro.Contracts.Gestures.InputDragEventArgs;

#endregion

namespace ZalvaTro.PlayerViewWpf.Gestures;

public class GestureProvider : IGestureProvider
{
    #region Private Fields

    /// <summary>
    /// Filled only while debug logging is on, so that completion can dump each drag step.
    /// </summary>
    private readonly List<Sample> _progressInputs = new();
    private IInputProvider _inputProvider;
    /// <summary>
    /// Origin for every distance and time check, and the source of FirstPoint in all outgoing event
    /// args.
    /// </summary>
    private Sample _startInput;

    /// <summary>
    /// Once set by CollectDragInput, these are never cleared again, except _exceededFlickThreshold,
    /// which is recomputed on each drag.
    /// </summary>
    private bool _hadMultiInput;
    private bool _exceededDragThreshold;
    private bool _exceededTimeThreshold;
    private bool _exceededFlickThreshold;

    /// <summary>
    /// Displacement on either axis that lets a fast release count as a swipe even without
    /// established progress.
    /// </summary>
    private const double FlickThresholdDips = 50;
    /// <summary>
    /// Compared against timestamp differences, e.g. start 1000 and drag 1061 gives 61 &gt; 60, so
    /// the time flag is set.
    /// </summary>
    private const int TimeThresholdMillis = 60;

    #endregion

    #region Public Properties

    /// <summary>
    /// Per-axis thresholds. A component of 1.0 or less means any nonzero movement on that axis
    /// counts.
    /// </summary>
    public PointD DragThresholDips { get; set; } = new(0, 0);

    /// <summary>
    /// Compared with the absolute velocity on each axis at completion. With the default of 0, every
    /// completion counts as fast.
    /// </summary>
    public double SwipeSpeedThresholdDipsPerSec { get; set; }

    #endregion

    #region Private Properties

    private Point FirstPoint => new(_startInput.X, _startInput.Y);

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so progress means multi-touch was seen, or both drag
    /// distance and the 60 ms time were exceeded, possibly on different drag events.
    /// </summary>
    private bool HasProgress => _hadMultiInput ||
                                _exceededDragThreshold && _exceededTimeThreshold;

    #endregion

    #region Private Methods

    private bool IsDebugLogging => Logging.IsDebugEnabled;

    private static void LogDebug(object message)
    {
        Logging.Logger.Debug(message);
    }

    #endregion

    #region IGestureProvider Implementation

    /// <summary>
    /// Throws when either argument is null, when element is not a UIElement, or when no provider is
    /// created. Handlers are attached before the start sample is taken, and the info is marked
    /// handled.
    /// </summary>
    public void Start(IGestureStartInfo info, object element)
    {
        if (info is null)
        {
            throw new ArgumentNullException(nameof(info));
        }

        if (element is null)
        {
            throw new ArgumentNullException(nameof(element));
        }

        if (element is not UIElement uie)
        {
            throw new ArgumentException("Expected UIElement, but element was of type \"" + element.GetType() + "\".");
        }

        _inputProvider = info.CreateInputProvider(element);
        if (_inputProvider is null)
        {
            throw new ArgumentException("Gesture start info did not create an input provider.");
        }

        _inputProvider.InputComplete += InputProvider_InputComplete;
        _inputProvider.InputCancel += InputProvider_InputCancel;
        _inputProvider.InputDrag += InputProvider_InputDrag;

        info.GetPosition(uie, out double startX, out double startY);
        Point p = uie.PointToScreen(new Point(startX, startY));
        _startInput = new Sample { X = p.X, Y = p.Y, TimeStamp = info.Timestamp };
        info.Handled = true;
    }

    /// <summary>
    /// Rejects events when no provider is held or when the sender is not the current provider; it
    /// logs the case and returns false.
    /// </summary>
    private bool CheckSanity(object sender, string methodName)
    {
        if (_inputProvider is null)
        {
            Logging.Logger.ErrorFormat("GestureProvider.{0}: current provider is null.", methodName);
            return false;
        }

        if (!ReferenceEquals(_inputProvider, sender))
        {
            Logging.Logger.ErrorFormat("GestureProvider.{0}: sender did not match current provider.", methodName);
            return false;
        }

        return true;
    }

    private void InputProvider_InputCancel(object sender, EventArgs e)
    {
        if (!CheckSanity(sender, nameof(InputProvider_InputCancel)))
        {
            return;
        }

        // Released before raising, so GestureCanceled handlers see the provider already detached
        // and disposed.
        ReleaseInputProvider();
        OnGestureCanceled(new GestureCanceledEventArgs(FirstPoint));
    }

    /// <summary>
    /// Does nothing when no provider is held, so calling Dispose after a cancel is harmless.
    /// </summary>
    private void ReleaseInputProvider()
    {
        if (_inputProvider != null)
        {
            _inputProvider.InputComplete -= InputProvider_InputComplete;
            _inputProvider.InputCancel -= InputProvider_InputCancel;
            _inputProvider.InputDrag -= InputProvider_InputDrag;
            _inputProvider.Dispose();
            _inputProvider = null;
        }
    }

    private void InputProvider_InputComplete(object sender, InputCompleteEventArgs e)
    {
        if (!CheckSanity(sender, nameof(InputProvider_InputComplete)))
        {
            return;
        }

        if (IsDebugLogging)
        {
            LogInputCompleteDebugInfo(e);
        }

        GestureCompletedEventArgs args = CreateGestureArgs(e);
        OnGestureCompleted(args);
    }

    #endregion

    #region Debug Logging

    private void LogInputCompleteDebugInfo(InputCompleteEventArgs e)
    {
        LogDebug("Gesture started at " + _startInput.TimeStamp);

        if (e.HasLinearVelocity)
        {
            Vector v = new(e.LinearVelocityX, e.LinearVelocityY);
            // A DIP is 1/96 inch, so dividing DIPs per second by 96 gives inches per second.
            v /= 96.0;
            LogDebug("Gesture complete: velocity = " + v + " in/s.");
        }
        else
        {
            LogDebug("Gesture complete: no velocity.");
        }

        // Each recorded drag is logged as a delta from the previous sample, beginning with the
        // start sample.
        Sample prev = _startInput;
        foreach (Sample t in _progressInputs)
        {
            Sample sample = t;
            long tDelta = sample.TimeStamp - prev.TimeStamp;
            double xDelta = sample.X - prev.X;
            double yDelta = sample.Y - prev.Y;
            LogDebug("\tprogress: dx=" + xDelta + " dy=" + yDelta +
                     " dt=" + tDelta + " t=" + sample
                         .TimeStamp);
            prev = sample;
        }
    }

    #endregion

    #region Create Gestures

    /// <summary>
    /// With progress, a fast release gives a swipe and a slow one a pan. Without progress, a fast
    /// release is still a swipe when 60 ms had not passed and the last drag was at least 50 DIPs
    /// out; otherwise it is a touch. Example: with thresholds of 10, a 70 DIP drag at 40 ms sets
    /// drag and flick but not time, so there is no progress and a fast release is a swipe.
    /// </summary>
    private GestureCompletedEventArgs CreateGestureArgs(InputCompleteEventArgs e)
    {
        bool exceedsSpeed = ExceedsSpeedThreshold(e);
        if (HasProgress)
        {
            return exceedsSpeed ? CreateSwipeArgs(e) : CreatePanArgs(e);
        }

        if (exceedsSpeed && !_exceededTimeThreshold && _exceededFlickThreshold)
        {
            return CreateSwipeArgs(e);
        }

        return CreateTouchArgs();
    }

    /// <summary>
    /// Either axis alone qualifies, e.g. a threshold of 500 with velocity (-600, 20) passes because
    /// |-600| &gt;= 500.
    /// </summary>
    private bool ExceedsSpeedThreshold(InputCompleteEventArgs e)
    {
        return Math.Abs(e.LinearVelocityX) >= SwipeSpeedThresholdDipsPerSec ||
               Math.Abs(e.LinearVelocityY) >= SwipeSpeedThresholdDipsPerSec;
    }

    private GestureCompletedEventArgs CreateTouchArgs()
    {
        if (IsDebugLogging)
        {
            LogDebug("GestureProvider.CreateGestureArgs: Did not exceed drag and time thresholds. Creating touch.");
        }

        return GestureCompletedEventArgs.CreateTouch(FirstPoint);
    }

    private GestureCompletedEventArgs CreateSwipeArgs(InputCompleteEventArgs e)
    {
        double speedX = Math.Abs(e.LinearVelocityX);
        double speedY = Math.Abs(e.LinearVelocityY);

        GestureDirection direction;
        // The dominant axis decides, and ties go horizontal. Only positive velocity yields Right
        // or Down, so (-600, 20) gives Left and zero on the dominant axis gives Left or Up.
        if (speedX >= speedY)
        {
            if (IsDebugLogging)
            {
                LogDebug("GestureProvider.CreateSwipe: speedX = " + speedX + " dips/sec = " +
                         speedX / 96.0 + " in/sec");
            }

            direction = e.LinearVelocityX > 0
                ? GestureDirection.Right
                : GestureDirection.Left;
        }
        else
        {
            if (IsDebugLogging)
            {
                LogDebug("GestureProvider.CreateSwipe: speedY = " + speedY + " dips/sec = " +
                         speedY / 96.0 + " in/sec");
            }

            direction = e.LinearVelocityY > 0
                ? GestureDirection.Down
                : GestureDirection.Up;
        }

        if (IsDebugLogging)
        {
            LogDebug("GestureProvider.CreateSwipe: direction = " + direction);
        }

        return GestureCompletedEventArgs.CreateSwipe(FirstPoint, e, direction);
    }

    private GestureCompletedEventArgs CreatePanArgs(InputCompleteEventArgs e)
    {
        return GestureCompletedEventArgs.CreatePan(FirstPoint, e);
    }

    #endregion

    #region Input Handlers

    /// <summary>
    /// The sample is stored before the flags update. Once HasProgress holds, every later drag
    /// raises progress, and the multi-touch value passed on comes from this event's count, not the
    /// latched flag.
    /// </summary>
    private void InputProvider_InputDrag(object sender, InputDragEventArgs e)
    {
        if (IsDebugLogging)
        {
            _progressInputs.Add(SampleFromDragEvent(e));
        }

        CollectDragInput(e);
        if (HasProgress)
        {
            OnGestureProgress(new GestureProgressEventArgs(FirstPoint, e.InputCount > 1, e));
        }
    }

    private Sample SampleFromDragEvent(InputDragEventArgs e)
    {
        return new Sample { X = e.X, Y = e.Y, TimeStamp = e.Timestamp };
    }

    private void CollectDragInput(InputDragEventArgs e)
    {
        if (!_hadMultiInput && e.InputCount > 1)
        {
            _hadMultiInput = true;
        }

        if (!_exceededDragThreshold && ExceedsDragThreshold(e))
        {
            _exceededDragThreshold = true;
        }

        if (!_exceededTimeThreshold && ExceedsTimeThreshold(e))
        {
            _exceededTimeThreshold = true;
        }

        // Reflects only the latest drag: moving 60 DIPs out and then back to 10 DIPs clears it.
        _exceededFlickThreshold = ExceedsFlickThreshold(e);
    }

    private bool ExceedsTimeThreshold(InputDragEventArgs e)
    {
        return e.Timestamp - _startInput.TimeStamp > TimeThresholdMillis;
    }

    private bool ExceedsDragThreshold(InputDragEventArgs e)
    {
        double dx = e.X - _startInput.X;
        double dy = e.Y - _startInput.Y;
        return ComponentExceedsDragThreshold(dx, DragThresholDips.X) ||
               ComponentExceedsDragThreshold(dy, DragThresholDips.Y);
    }

    /// <summary>
    /// At a threshold of 10, dx = -12 exceeds it and dx = 9.5 does not. At 1.0 or below, any delta
    /// that DoubleUtil.IsZero does not treat as zero counts.
    /// </summary>
    private bool ComponentExceedsDragThreshold(double delta, double dragThreshold)
    {
        if (dragThreshold <= 1.0)
        {
            return !DoubleUtil.IsZero(delta);
        }

        return Math.Abs(delta) >= dragThreshold;
    }

    private bool ExceedsFlickThreshold(InputDragEventArgs e)
    {
        double dx = e.X - _startInput.X;
        double dy = e.Y - _startInput.Y;
        return Math.Abs(dx) >= FlickThresholdDips || Math.Abs(dy) >= FlickThresholdDips;
    }

    #endregion

    #region IGestureProvider implementation

    public event EventHandler<GestureProgressEventArgs> GestureProgress;

    protected virtual void OnGestureProgress(GestureProgressEventArgs e)
    {
        GestureProgress?.Invoke(this, e);
    }

    public event EventHandler<GestureCompletedEventArgs> GestureCompleted;

    protected virtual void OnGestureCompleted(GestureCompletedEventArgs e)
    {
        GestureCompleted?.Invoke(this, e);
    }

    public event EventHandler<GestureCanceledEventArgs> GestureCanceled;

    protected virtual void OnGestureCanceled(GestureCanceledEventArgs e)
    {
        GestureCanceled?.Invoke(this, e);
    }
    #endregion

    #region IDisposable Pattern

    /// <summary>
    /// Dispose(false) releases nothing, so only an explicit Dispose unhooks the provider.
    /// </summary>
    ~GestureProvider()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            ReleaseInputProvider();
        }
    }

    #endregion
}
