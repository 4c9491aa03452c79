/*
 * Scroll axis: horizontal or vertical; horizontal is zero.
 */
namespace ContentManager.DataModel
{
    public enum ScrollOrientation
    {   
        HorizontalScroll,
        VerticalScroll,
    }
}
