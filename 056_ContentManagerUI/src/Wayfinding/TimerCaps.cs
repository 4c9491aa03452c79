/*
 * Holds a minimum and a maximum timer interval as a pair of ints.
 */
namespace ContentManager.UI.Wayfinding
{
    public struct TimerCaps
    {
        public int intervalMin;
        public int intervalMax;
    }
}
