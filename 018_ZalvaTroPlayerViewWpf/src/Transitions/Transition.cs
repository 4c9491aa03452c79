/*
 * Base class for content transitions. Start records the incoming and outgoing elements, then runs
 * the subclass's HandleStart. If there is no new element, or its attached Transitionability
 * rejects this transition's name, it raises Completed at once instead. Subclasses report their own
 * end through RaiseCompleted. Create maps TransitionData to an instance, and static helpers supply
 * random directions, animation timing and unit slide vectors.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;
using ContentManager.DataModel;
namespace ZalvaTro.PlayerViewWpf.Transitions;

public abstract class Transition
{
    protected readonly TransitionData Data;

    protected Transition(TransitionData data)
    {
        Data = data;
    }

    protected FrameworkElement NewElement { get; private set; }
    protected FrameworkElement OldElement { get; private set; }
    protected bool IsInTransition { get; private set; }

    protected void RaiseCompleted()
    {
        OnCompleted(EventArgs.Empty);
    }

    public event EventHandler Completed;

    protected virtual void OnCompleted(EventArgs e)
    {
        Completed?.Invoke(this, e);
    }

    public void Start(FrameworkElement newElement, FrameworkElement oldElement, bool isInTransition)
    {
        NewElement = newElement;
        OldElement = oldElement;
        IsInTransition = isInTransition;

        // An element without the attached value yields null, which is not false, so such elements
        // allow every transition.
        if (newElement is not null && Transitionability.GetTransitionability(newElement)?.IsAllowed(TransitionName) != false)
        {
            HandleStart();
        }
        else
        {
            RaiseCompleted();
        }
    }

    protected abstract void HandleStart();

    public static Transition Create(TransitionData data)
    {
        // Null data or an empty name means no transition.
        if (data is null || string.IsNullOrEmpty(data.Name))
        {
            return null;
        }
        
        // Names match case-insensitively. A name absent from TransitionMetadata.All returns null
        // without logging, and only the Slide entry builds an instance, a MoveTransition.
        TransitionMetadata transition = TransitionMetadata.All.FirstOrDefault(x => x.Name.Equals(data.Name, StringComparison.CurrentCultureIgnoreCase));
        if (transition is null)
        {
            return null;
        }
        
        if (transition == TransitionMetadata.Slide)
        {
            return new MoveTransition(data);
        }
        
        // Reached by names listed in the metadata that have no class mapped here.
        Logging.Logger.Warn("Transition factory didn't understand name '" + data.Name + "'");
        return null;
    }

    protected virtual string TransitionName => Data.Name;

    internal static TransitionDirection RandomDirection
    {
        get
        {
            Array values = Enum.GetValues(typeof(TransitionDirection));

            // A min of 1 leaves out the enum value 0. The result is any integer from 1 through the
            // last value from Enum.GetValues, inclusive.
            const int min = 1;
            int max = (int)values.GetValue(values.GetUpperBound(0));  // last enum value
            return (TransitionDirection)ContentManager.Util.ThreadSafeRandom.Next(min, max + 1);  // note: upper bound is exclusive
        }
    }

    protected virtual void InitializeAnimation(DoubleAnimation anim)
    {
        InitializeAnimation(anim, Data);
    }

    internal static void InitializeAnimation(DoubleAnimation anim, TransitionData data)
    {
        // Acceleration ratio, deceleration ratio and duration all come from the transition data.
        data.GetAccelerationRatios(out double acc, out double dec);

        anim.AccelerationRatio = acc;
        anim.DecelerationRatio = dec;
        anim.Duration = data.Duration;
    }

    internal static Point SlideAmount(TransitionDirection direction)
    {
        // Each axis gets -1, 0 or 1. For example, UpperLeft gives (-1, 1) and Down gives (0, -1);
        // directions not listed for an axis leave it at 0.
        Point slide = new(0.0, 0.0);

        // Determine amount to slide along X
        switch (direction)
        {
            case TransitionDirection.UpperRight:
            case TransitionDirection.Right:
            case TransitionDirection.LowerRight:
                slide.X = 1.0;
                break;
            case TransitionDirection.UpperLeft:
            case TransitionDirection.Left:
            case TransitionDirection.LowerLeft:
                slide.X = -1.0;
                break;
        }
        // Determine amount to slide along Y
        switch (direction)
        {
            case TransitionDirection.Up:
            case TransitionDirection.UpperLeft:
            case TransitionDirection.UpperRight:
                slide.Y = 1.0;
                break;
            case TransitionDirection.Down:
            case TransitionDirection.LowerLeft:
            case TransitionDirection.LowerRight:
                slide.Y = -1.0;
                break;
        }

        return slide;
    }
}
