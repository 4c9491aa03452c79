using ContentManager.DataModel;
using System;

namespace ContentManager.UI.Shared.Triggers;

/// <summary>
/// Represents a base interface for controls used to bind <see cref="InteractiveTrigger"/> behavior.
/// </summary>
public interface IBehaviorControl
{
    /// <summary>
    /// Gets/sets any <see cref="InteractiveClickBehavior"/> object bound to the customized user control.
    /// </summary>
    InteractiveClickBehavior Behavior { get; set; }

    /// <summary>
    /// Gives a new behavior with the default values for this control type.
    /// </summary>
    InteractiveClickBehavior CreateDefaultBehavior();

    /// <summary>
    /// Gets whether the current behavior type is in a valid state.
    /// </summary>
    bool IsValid { get; }

    /// <summary>
    /// Triggers when the state of the object implementing this interface has changed.
    /// </summary>
    event EventHandler? Changed;

    /// <summary>
    /// Gets the type of the behavior user control.
    /// </summary>
    Type GetType();
};
