using System;

namespace ContentManager.UI.ViewModels
{
    /// <summary>
    /// Indicates the property is ignored for undo purposes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class UndoIgnorePropertyAttribute : Attribute
    {
        /// <summary>
        /// Mark a public settable property with this to keep its changes out of the undo history.
        /// </summary>
        public UndoIgnorePropertyAttribute()
        {
        }
    }
}
