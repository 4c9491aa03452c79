/*
 * Describes a draggable element with bounds, a selection state and edge checks.
 */
using System;
using System.Windows;

namespace ContentManager.UI.Wpf.Controls
{
    public interface IDragElement
    {
        Rect Bounds { get; set; }
        Boolean IsSelected { get; set; }
        Boolean IsAbsolutePosition { get; }
        Boolean IsValidEdge(MoveResizeEdge edgeToCheck, MoveResizeEdge edgeToShow);
    }
}
