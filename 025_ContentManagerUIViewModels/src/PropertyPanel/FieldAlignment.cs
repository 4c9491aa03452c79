/*
 * Holds horizontal values Left, Center and Right alongside vertical values Top, Middle and Bottom
 * in one enum.
 */
namespace ContentManager.UI.ViewModels.PropertyPanel
{
    public enum FieldAlignment
    {
        Left,
        Center,
        Right,
        Top,
        Middle,
        Bottom
    }
}
