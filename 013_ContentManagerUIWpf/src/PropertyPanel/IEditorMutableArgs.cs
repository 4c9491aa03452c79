/*
 * Exposes an array of editor arguments through a read-only property.
 */
using System;

namespace ContentManager.UI.Wpf.PropertyPanel
{
    public interface IEditorMutableArgs
    {
        Object[] EditorArgs { get; }
    }
}
