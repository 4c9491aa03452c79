/*
 * Carries one marker request: the marker's orientation, its position in unscaled units and whether
 * it is a hover preview.
 */
using System;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.Controls.Ruler;

public class RulerMarkerEventArgs : EventArgs
{
    public RulerMarkerEventArgs(Orientation orientation, double position, bool isTemporary)
    {
        Orientation = orientation;
        Position = position;
        IsTemporary = isTemporary;
    }

    public Orientation Orientation { get; }
    
    public double Position { get; }

    public bool IsTemporary { get; }
}
