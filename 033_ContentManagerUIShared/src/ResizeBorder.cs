namespace ContentManager.UI.Shared;

/// <summary>
/// Which edge or corner a resize handle drags, Middle for the body (a move); None when no handle is hit.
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
    Middle,
    None
};
