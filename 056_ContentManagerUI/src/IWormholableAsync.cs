/*
 * Task-returning form of the property editor, keyed by WormholePropertyType.
 */
using System.Threading.Tasks;

namespace ContentManager.UI
{
    internal interface IWormholableAsync
    {
        Task<bool> EditPropertiesAsync(WormholePropertyType type);
    }
}
