using System;

namespace ContentManager.UI.Shared.ComponentModel;

/// <summary>
/// Provides additional data uses in situations <see cref="ValueRequested"/> and <see cref="ValueChanged"/> are raised.
/// </summary>
public class PropertyValueEventArgs : EventArgs
{
    public string PropertyName { get; }

    /// <summary>
    /// Settable so ValueRequested handlers can supply the value.
    /// </summary>
    public object? Value { get; set; }

    public PropertyValueEventArgs(string propertyName, object? value)
    {
        PropertyName = propertyName;
        Value = value;
    }
};
