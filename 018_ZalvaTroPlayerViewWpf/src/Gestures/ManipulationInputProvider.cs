/*
 * Adapts WPF manipulation events on one element into the drag and complete events of an input
 * provider. The constructor subscribes. Each delta reports the first manipulator's screen
 * position, the manipulator count, the origin, and the incremental and cumulative deltas.
 * Completion converts the final velocities from per-millisecond to per-second, unhooks the
 * handlers and raises the complete event. Inertia starting is only marked handled.
 */
#region

using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ZalvaTro.Contracts.Gestures;
using IInputDelta = ZalvaTro.Contracts.Gestures.IInputDelta;
using InputCompleteEventArgs = ZalvaTro.Contracts.Gestures.InputCompleteEventArgs;
using InputDragEventArgs = ZalvaTro.Contracts.Gestures.InputDragEventArgs;

#endregion

namespace ZalvaTro.PlayerViewWpf.Gestures;

internal class ManipulationInputProvider : BaseInputProvider
{
    #region Public Methods

    /// <summary>
    /// Only logs when manipulation is disabled, because WPF raises manipulation events only for
    /// elements with IsManipulationEnabled set.
    /// </summary>
    public ManipulationInputProvider(UIElement element) : base(element)
    {
        if (!_element.IsManipulationEnabled)
        {
            Logging.Logger.Error("Element " + _element + " does not have manipulation enabled. Appropriate touch behavior is not guaranteed.");
        }

        _element.ManipulationDelta += Element_ManipulationDelta;
        _element.ManipulationInertiaStarting += Element_ManipulationInertiaStarting;
        _element.ManipulationCompleted += Element_ManipulationCompleted;
    }

    private void Element_ManipulationDelta(object sender, ManipulationDeltaEventArgs e)
    {
        if (PresentationSource.FromVisual(_element) is null)
        {
            return;
        }

        // Without a manipulator there is no position to report, so the delta is dropped.
        if (e.Manipulators.Count() == 0)
        {
            Logging.Logger.Error("ManipulationInputProvider: ManipulationDelta returned zero manipulators.");
            return;
        }

        // Only the first manipulator's position is reported; other contacts show up only in the
        // count and the deltas.
        IManipulator m1 = e.Manipulators.First();
        Point lp = m1.GetPosition(_element);
        Point p = _element.PointToScreen(lp);
        InputDragEventArgs args = new(p.X, p.Y, e.Timestamp, e.Manipulators.Count(), e.ManipulationOrigin.X, e.ManipulationOrigin.Y,
            new InputDelta(e.DeltaManipulation), new InputDelta(e.CumulativeManipulation));
        OnInputDrag(args);

        e.Handled = true;
    }

    private void Element_ManipulationInertiaStarting(object sender, ManipulationInertiaStartingEventArgs e)
    {
        e.Handled = true;
    }

    private void Element_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
    {
        if (PresentationSource.FromVisual(_element) is null)
        {
            return;
        }

        // WPF reports velocities per millisecond, so 0.5 DIP/ms becomes 500 DIP/s, the unit
        // GestureProvider compares with its swipe threshold.
        Vector vel = e.FinalVelocities.LinearVelocity;
        vel *= 1000; // MS to SEC conversion.
        double angularVel = e.FinalVelocities.AngularVelocity;
        angularVel *= 1000; // MS to SEC conversion.
        Vector expansionVel = e.FinalVelocities.ExpansionVelocity;
        expansionVel *= 1000; // MS to SEC conversion.

        if (Logging.IsDebugEnabled)
        {
            Logging.Logger.Debug("Manipulation completed.");
            Logging.Logger.Debug("\tLinear velocity = " + vel / 96 + " in/sec");
            Logging.Logger.Debug("\tAngular velocity = " + angularVel + " deg/sec");
            Logging.Logger.Debug("\tExpansion velocity = " + expansionVel / 96 + " in/sec");
        }

        // Unhooked before raising, so no further manipulation events reach this provider. A later
        // Dispose repeats the removal, which has no effect on handlers that are already removed.
        UnhookHandlers();

        InputCompleteEventArgs args = new();
        args.SetLinearVelocity(vel.X, vel.Y);
        args.SetExpansionVelocity(expansionVel.X, expansionVel.Y);
        args.SetAngularVelocity(angularVel);
        OnInputComplete(args);

        e.Handled = true;
    }
    #endregion

    #region Private Methods

    private void UnhookHandlers()
    {
        _element.ManipulationDelta -= Element_ManipulationDelta;
        _element.ManipulationInertiaStarting -= Element_ManipulationInertiaStarting;
        _element.ManipulationCompleted -= Element_ManipulationCompleted;
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            UnhookHandlers();
        }

        base.Dispose(disposing);
    }
    #endregion

    #region IInputDelta Implementation

    /// <summary>
    /// Read-only view over a WPF ManipulationDelta that exposes its translation, rotation, scale
    /// and expansion components.
    /// </summary>
    public class InputDelta : IInputDelta
    {
        public readonly ManipulationDelta Source;

        public InputDelta(ManipulationDelta source)
        {
            Source = source;
        }

        public double TranslationX => Source.Translation.X;
        public double TranslationY => Source.Translation.Y;
        public double Rotation => Source.Rotation;
        public double ScaleX => Source.Scale.X;
        public double ScaleY => Source.Scale.Y;
        public double ExpansionX => Source.Expansion.X;
        public double ExpansionY => Source.Expansion.Y;
    }
    #endregion
}
