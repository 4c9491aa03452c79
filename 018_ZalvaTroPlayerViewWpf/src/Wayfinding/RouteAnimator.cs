/*
 * Drives the cycle states of a route animation and describes its timing. RouteAnimationManager
 * goes from Stopped through BeforeFirstCycle or BetweenCycles, waiting CyclePauseDuration, to
 * Running, and raises StateChanged on each change. The owner calls CompleteCycle when a cycle
 * ends, which starts the next cycle or ends in Completed once RequestedCycleCount is reached.
 * RouteAnimationTiming holds either a fixed duration or a fixed speed, and compares and hashes
 * only the value its basis uses.
 */
using System;
using System.Threading.Tasks;
using ContentManager.DataModel.Wayfinding;

using RouteLegSectionCollection = System.Windows.Media.GeometryCollection;

namespace ZalvaTro.PlayerViewWpf.Wayfinding;

using Base;
using static Logging;

internal class RouteAnimationManager
{
    /// <summary>
    /// Cycles finished since Start; only Start resets it to zero.
    /// </summary>
    private int _currentCycleCount;

    // Track internal start/stop state.
    public RouteAnimationState State { get; private set; } = RouteAnimationState.Stopped;

    /// <summary>
    /// Zero or less repeats cycles until Stop.
    /// </summary>
    public int RequestedCycleCount { get; set; }
    public TimeSpan CyclePauseDuration { get; set; }

    public RouteAnimationTiming Timing { get; }

    // Applies to each breadcrumb
    public TimeSpan BreadcrumbDelay { get; set; }

    public RouteAnimationManager(RouteAnimationTiming timing)
    {
        Timing = timing;
    }

    private void SetStateAndNotify(RouteAnimationState value)
    {
        State = value;
        OnStateChanged(EventArgs.Empty);
    }

    public void Start()
    {
        // Only a stopped manager can start; any other state, Completed included, is logged and
        // ignored.
        if(State == RouteAnimationState.Stopped)
        {
            _currentCycleCount = 0;
            StartCycle();
        }
        else
        {
            Logger.Error("RouteAnimationManager.Start: " +
                "Cannot start. State == " + State);
        }
    }

    /// <summary>
    /// Not awaited by callers, so Start and CompleteCycle return while the pause is pending, and
    /// Running arrives later through StateChanged.
    /// </summary>
    private async void StartCycle()
    {
        if(await BeforeStartCycle())
        {
            SetStateAndNotify(RouteAnimationState.Running);
        }
    }

    private async Task<bool> BeforeStartCycle()
    {
        // Start calls this while Stopped, CompleteCycle while Running, which picks the matching
        // waiting state.
        var beforeState = State == RouteAnimationState.Stopped 
            ? RouteAnimationState.BeforeFirstCycle 
            : RouteAnimationState.BetweenCycles;
        SetStateAndNotify(beforeState);

        if(CyclePauseDuration > TimeSpan.Zero)
        {
            await Task.Delay(CyclePauseDuration);
        }

        // If Stop ran during the pause, the state no longer matches and the cycle is dropped
        // instead of switching to Running.
        return State == beforeState;
    }

    public event EventHandler StateChanged;
    protected virtual void OnStateChanged(EventArgs e)
    {
        StateChanged?.Invoke(this, e);
    }

    public void CompleteCycle()
    {
        _currentCycleCount++;
        // With RequestedCycleCount 2, the first call makes the count 1 and starts another cycle;
        // the second makes it 2 and completes.
        if(RequestedCycleCount > 0
            && _currentCycleCount >= RequestedCycleCount)
        {
            SetStateAndNotify(RouteAnimationState.Completed);
        }
        else
        {
            StartCycle();
        }
    }

    public void Stop()
    {
        // Accepted from every active state; from Stopped or Completed it is only logged.
        switch(State)
        {
        case RouteAnimationState.BeforeFirstCycle:
        case RouteAnimationState.Running:
        case RouteAnimationState.BetweenCycles:
            SetStateAndNotify(RouteAnimationState.Stopped);
            break;

        default:
            Logger.Error("RouteAnimationManager.Stop: "
                + "Cannot stop. State == " + State);
            break;
        }
    }
}

internal class RouteAnimationTiming
{
    public RouteAnimationTimingBasis Basis { get; }
    public TimeSpan Duration { get; }
    public double Speed { get; }

    public RouteAnimationTiming(TimeSpan duration)
    {
        Basis = RouteAnimationTimingBasis.FixedTime;
        Duration = duration;
    }

    public RouteAnimationTiming(double speed)
    {
        Basis = RouteAnimationTimingBasis.FixedSpeed;
        // Speeds below one pixel per second are replaced by 96.
        if(speed < 1.0)
        {
            Logger.Error("RouteAnimationTiming: given animation speed was "
                + "less than one px/sec. Overriding with 96 px/sec.");
            speed = 96;
        }
        Speed = speed;
    }

    /// <summary>
    /// Equal when the basis matches and the value for that basis matches; the unused field is
    /// ignored, and GetHashCode hashes the same pair to agree with this.
    /// </summary>
    public override bool Equals(object obj)
    {
        var other = obj as RouteAnimationTiming;
        if(other == null)
        {
            return false;
        }

        if(Basis != other.Basis)
        {
            return false;
        }
        else if(Basis == RouteAnimationTimingBasis.FixedTime)
        {            
            return Duration == other.Duration;
        }
        else
        {
            return Speed == other.Speed;
        }
    }

    public override int GetHashCode()
    {
        return Basis == RouteAnimationTimingBasis.FixedTime
            ? HashHelper.GetHashCode(Basis, Duration)
            : HashHelper.GetHashCode(Basis, Speed);
    }
}
