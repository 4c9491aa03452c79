namespace ContentManager.UI.Shared;

/// <summary>
/// Which edge or corner a resize handle drags; None when no handle is hit.
/// </summary>
public enum ResizeBorder
{
    TopLeft,
    BottomRight,
    TopRight,
    BottomLeft,
    Top,
    Bottom,
    Left,
    Right,
    None
};
