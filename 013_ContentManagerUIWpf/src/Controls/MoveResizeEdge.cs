/*
 * Lists the horizontal and vertical edge or center positions for moving and resizing.
 */
namespace ContentManager.UI.Wpf.Controls
{
    public enum MoveResizeEdge : int
    {
        Left,
        Center,
        Right,

        Top,
        Middle,
        Bottom
    }
}
