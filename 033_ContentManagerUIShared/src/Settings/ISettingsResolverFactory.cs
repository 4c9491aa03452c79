/*
 * Turns DatabaseSettings into an ISettingsResolver that exposes connection settings.
 */
using ContentManager.DataModel;

namespace ContentManager.UI.Shared.Settings
{
    public interface ISettingsResolverFactory
    {
        ISettingsResolver Create(DatabaseSettings settings);
    }
}
