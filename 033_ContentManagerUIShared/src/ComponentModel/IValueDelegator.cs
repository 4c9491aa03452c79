/*
 * Events that a custom descriptor raises when a value is requested or changed.
 */
using System;

namespace ContentManager.UI.Shared.ComponentModel;

public interface IValueDelegator
{
    event EventHandler<PropertyValueEventArgs>? ValueRequested;

    event EventHandler<PropertyValueEventArgs>? ValueChanged;
};
