using ZalvaTro.Download.Context;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ContentManager.UI.Shared.ComponentModel;

/// <summary>
/// Represents a proxy for an object that is used
/// to provide custom property descriptions when
/// that object is being browsed (as in a grid control).
/// </summary>
public abstract class CustomDescriptor : IPropertySpecCollection, IValueDelegator, IPlayerContextual
{
    /// <summary>
    /// Creates an instance of <see cref="CustomDescriptor" /> and associates
    /// the instance with the specified <see cref="IPlayerContext" />.
    /// </summary>
    protected CustomDescriptor(IPlayerContext context)
    {
        // Context is required; every descriptor must be able to reach its player context.
        PlayerContext = context ?? throw new ArgumentNullException(nameof(context));
    }

    /// <summary>
    /// Allows implementor to define the set of <see cref="PropertySpec"/> instances
    /// to use when providing properties to <see cref="TypeDescriptionProvider"/> that
    /// will, in turn, use information in each <see cref="PropertySpec"/> to describe
    /// implemented class.
    /// </summary>
    public abstract IEnumerable<PropertySpec> PropertySpecs { get; }

    /// <summary>
    /// Returns the first instance of a particular <see cref="PropertySpec"/>
    /// whose <see cref="PropertySpec.Name"/> value matches the specified <paramref name="name" />
    /// argument.
    /// </summary>
    /// <param name="name">The name to match.</param>
    /// <returns>First instance of <see cref="PropertySpec"/> or <c>null</c> if no instances match the given PropertyName.</returns>
    public PropertySpec? PropertySpecByName(string name)
    {
        // Ordinal, case-sensitive match; returns null when no spec has the name.
        return PropertySpecs
            .FirstOrDefault(spec => string.Equals(spec.Name, name));
    }

    /// <summary>
    /// Gets the <see cref="IPlayerContext" /> to use for this <see cref="CustomDescriptor"/>.
    /// </summary>
    public IPlayerContext PlayerContext { get; }

    /// <summary>
    /// Occurs when a descriptor property value is being requested.
    /// </summary>
    /// <seealso cref="PropertyValueEventArgs"/>
    public event EventHandler<PropertyValueEventArgs>? ValueRequested;

    /// <summary>
    /// Raises the <see cref="ValueRequested"/> event.
    /// </summary>
    protected virtual void OnValueRequested(PropertyValueEventArgs e)
    {
        ValueRequested?.Invoke(this, e);
    }

    /// <summary>
    /// Occurs when a descriptor property value has changed.
    /// </summary>
    /// <seealso cref="PropertyValueEventArgs"/>
    public event EventHandler<PropertyValueEventArgs>? ValueChanged;

    /// <summary>
    /// Raises the <see cref="ValueChanged"/> event.
    /// </summary>
    protected virtual void OnValueChanged(PropertyValueEventArgs e)
    {
        ValueChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Returns a <see cref="PropertyValueEventArgs"/> by its <see cref="PropertyValueEventArgs.PropertyName"/>
    /// value.
    /// </summary>
    /// <param name="propertyName">Target </param>
    /// <returns>Value for the associated <paramref name="propertyName" /> value.</returns>
    public virtual object? GetValue(string propertyName)
    {
        // Value starts as null; a ValueRequested handler must fill it, otherwise null is returned.
        var evt = new PropertyValueEventArgs(propertyName, null);
        OnValueRequested(evt);
        return evt.Value;
    }

    /// <summary>
    /// Sets the <paramref name="value"/> for a <see cref="PropertySpec"/> instance by its
    /// <see cref="PropertySpec.Name"/> value.
    /// </summary>
    /// <param name="propertyName">Value to use for finding intended </param>
    /// <param name="value">The value to assign to a property.</param>
    public virtual void SetValue(string propertyName, object? value)
    {
        // Setting only raises ValueChanged; the descriptor keeps no value itself, so a change
        // without a subscriber is lost.
        var evt = new PropertyValueEventArgs(propertyName, value);
        OnValueChanged(evt);
    }
}
