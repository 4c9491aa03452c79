/*
 * A single parameterless Create method supplies ISsoSettings without exposing its concrete type.
 */
using ContentManager.UI.Shared;
namespace ContentManager.UI
{
    public interface ISsoSettingFactory
    {
        ISsoSettings Create();
    }
}
