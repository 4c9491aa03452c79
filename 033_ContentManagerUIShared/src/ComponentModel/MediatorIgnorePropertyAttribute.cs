/*
 * Marks a property so the mediator skips its change notifications from the source.
 */
using System;

namespace ContentManager.UI.Shared.ComponentModel;

[AttributeUsage(AttributeTargets.Property)]
public sealed class MediatorIgnorePropertyAttribute : Attribute
{
}
