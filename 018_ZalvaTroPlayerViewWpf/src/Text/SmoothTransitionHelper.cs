using System;
using System.Diagnostics;

namespace ZalvaTro.PlayerViewWpf.Text;

/// <summary>
/// Computes a value that moves linearly from a start value to an end value over a duration, based on the elapsed time.
/// Used on each CompositionTarget.Rendering to compute the next X coordinate of a scrolling text element.
/// </summary>
public class SmoothTransitionHelper : Stopwatch
{
    private double _startValue;
    private double _endValue;
    private TimeSpan _duration;
    private double _stepValue;

    public SmoothTransitionHelper()
    {
    }

    /// <summary>
    /// This constructor computes the step from the given values, so CurrentValue moves at once.
    /// </summary>
    public SmoothTransitionHelper(double startValue, double endValue, TimeSpan duration)
    {
        _startValue = startValue;
        _endValue = endValue;
        _duration = duration;
        RecalculateStepValue();
    }

    public double StartValue
    {
        get => _startValue;
        set
        {
            _startValue = value;
            RecalculateStepValue();
        }
    }

    public double EndValue
    {
        get => _endValue;
        set
        {
            _endValue = value;
            RecalculateStepValue();
        }
    }

    public TimeSpan Duration
    {
        get => _duration;
        set
        {
            _duration = value;
            RecalculateStepValue();
        }
    }

    private void RecalculateStepValue()
    {
        if (_duration > TimeSpan.Zero)
        {
            // The step is change per millisecond; e.g. from -200 to 800 over 10 seconds gives 0.1
            // per ms.
            _stepValue = (_endValue - _startValue) / _duration.TotalMilliseconds;
        }
        else
        {
            // A zero or negative duration gives no movement, and DurationHasElapsed is true at
            // once.
            _stepValue = 0.0;
        }
    }

    public bool DurationHasElapsed => ElapsedMilliseconds >= _duration.TotalMilliseconds;

    public double CurrentValue
    {
        get
        {
            // Clamps to the end value so overshoot from a late frame never moves past the target.
            if (ElapsedMilliseconds > _duration.TotalMilliseconds)
            {
                return _endValue;
            }

            return _startValue + _stepValue * ElapsedMilliseconds;
        }
    }
}
