/*
 * Lets an object report whether it is valid and raise an event when that changes.
 */
using System;

namespace ContentManager.UI
{
    internal interface IValidatable
    {
        bool IsValid { get; }
        event EventHandler IsValidChanged;
    }
}
