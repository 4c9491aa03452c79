/*
 * Names two preservation choices: pixel values or actual values.
 */
namespace ContentManager.UI.Wayfinding
{
    internal enum CoordinateSystemPreserveBehavior
    {
        PreservePixels,
        PreserveActual
    }
}
