using System;
using System.Windows;
using ZalvaTro.Contracts.Base.Controls;
using ZalvaTro.PlayerViewWpf.Transitions;
using System.Windows.Media;
using ContentManager.DataModel;
using ContentManager.Util;

namespace ZalvaTro.PlayerViewWpf.Controls;

/// <summary>A <see cref="ZalvaTro.Contracts.Base.Controls.PilePanel"/> that can transition its children.</summary>
public class TransitionPanel : PilePanel
{
    /// <summary>Creates a new <see cref="ZalvaTro.PlayerViewWpf.Controls.TransitionPanel"/>.</summary>
    public TransitionPanel()
    {
    }

    // This panel only transitions between two children.  If a transition already exists, we won't perform any more
    // transitions.  This is because, if IsTransitioning, there will be two elements in the panel, and we haven't
    // designed this panel to deal with three elements or more.
    private PanelTransitioner? _currentTransitioner;
    /// <returns>A <see cref="System.Boolean"/> indicating whether this <see cref="ZalvaTro.PlayerViewWpf.Controls.TransitionPanel"/> is currently performing a transition animation.</returns>
    public Boolean IsTransitioning => _currentTransitioner is not null;

    /// <summary>Transitions from the first <see cref="System.Windows.FrameworkElement"/> in this panel to the provided <paramref name="newElement"/>.</summary>
    /// <param name="transitionData">A <see cref="ContentManager.DataModel.TransitionData"/> that defines the transition effect.</param>
    /// <param name="newElement">The new <see cref="System.Windows.FrameworkElement"/> to use as a child.</param>
    /// <param name="oldBrushNeeded">A <see cref="System.Func{TResult}"/> that retrieves the <see cref="System.Windows.Media.Brush"/> for the first element in this panel, in case it's needed for the transition. May return <see langword="null"/> if no <see cref="System.Windows.Media.Brush"/> is available.</param>
    /// <param name="oldElementNeeded">A <see cref="System.Func{TResult}"/> that retrieves the first <see cref="System.Windows.FrameworkElement"/> in this panel, in case it's needed for the transition.</param>
    /// <param name="isInTransition">A <see cref="System.Boolean"/> value indicating if the new object is in transition overlay.</param>
    /// <returns><see langword="true"/> if a transition could be performed; otherwise, <see langword="false"/>.</returns>
    public Boolean TryPerformTransition(TransitionData transitionData, FrameworkElement newElement, Func<Brush?> oldBrushNeeded, Func<FrameworkElement?> oldElementNeeded, Boolean isInTransition)
    {
        // On failure no state changes and the caller keeps the current child.
        if (IsTransitioning)
        {
            return false;
        }
        Boolean didPerform = PanelTransitioner.TryCreate(this, transitionData, newElement, oldBrushNeeded, oldElementNeeded, out PanelTransitioner? transitioner);
        if (didPerform)
        {
            // The new transitioner is tracked until it completes; no other transition starts
            // while it is running.
            _currentTransitioner = transitioner;
            _currentTransitioner!.IsInTransition = isInTransition;
            _currentTransitioner.TransitionCompleted += Transitioner_TransitionCompleted;
            // Perform is called last, after the handler is attached, so a transition that
            // completes at once is still observed.
            _currentTransitioner.Perform();
        }
        return didPerform;
    }

    private void Transitioner_TransitionCompleted(Object? sender, FieldEventArgs<DependencyObject?> e)
    {
        PanelTransitioner transitioner = (PanelTransitioner)sender!;
        // The handler is detached first so that a transitioner completing again does not raise a
        // second event.
        transitioner.TransitionCompleted -= Transitioner_TransitionCompleted;
        // The field is cleared only when it is the current transitioner, so a stale completion
        // cannot mark a newer transition as done.
        if (transitioner == _currentTransitioner)
        {
            _currentTransitioner = null;
        }
        OnTransitionCompleted(new TransitionPanelTransitionEventArgs(transitioner, e.Value!, transitioner.IsInTransition));
    }

    /// <summary>Occurs when this <see cref="ZalvaTro.PlayerViewWpf.Controls.TransitionPanel"/> has completed a transition.</summary>
    public event EventHandler<TransitionPanelTransitionEventArgs>? TransitionCompleted;

    /// <summary>Raises the <see cref="TransitionCompleted"/> event.</summary>
    /// <param name="e">A <see cref="ZalvaTro.PlayerViewWpf.Controls.TransitionPanelTransitionEventArgs"/> containing information about the event.</param>
    protected virtual void OnTransitionCompleted(TransitionPanelTransitionEventArgs e)
    {
        TransitionCompleted?.Invoke(this, e);
    }
}

/// <summary>Contains information about a transition completion event.</summary>
public class TransitionPanelTransitionEventArgs : EventArgs
{
    /// <summary>Gets the transitioner.</summary>
    public readonly PanelTransitioner Transitioner;

    /// <summary>Gets the `old` object.</summary>
    public readonly DependencyObject OldObject;

    /// <summary>Gets a boolean indicating if the new object is in transition overlay.</summary>
    public readonly Boolean IsInTransition;

    /// <summary>Creates a new <see cref="TransitionPanelTransitionEventArgs"/>.</summary>
    /// <param name="transitioner">The transitioner to use.</param>
    /// <param name="oldObject">The object being transitioned out.</param>
    /// <param name="isInTransition">A <see cref="System.Boolean"/> value indicating if the new object is in transition overlay.</param>
    public TransitionPanelTransitionEventArgs(PanelTransitioner transitioner, DependencyObject oldObject, Boolean isInTransition)
    {
        this.Transitioner = transitioner;
        this.OldObject = oldObject;
        this.IsInTransition = isInTransition;
    }
}
