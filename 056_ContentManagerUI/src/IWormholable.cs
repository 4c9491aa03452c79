/*
 * Pairs a property editor keyed by WormholePropertyType with that enum's three values: None,
 * Layout or Wayfinding.
 */
namespace ContentManager.UI
{
    internal interface IWormholable
    {
        bool EditProperties(WormholePropertyType type);
    }

    public enum WormholePropertyType
    {
        None,
        Layout,
        Wayfinding
    }
}
