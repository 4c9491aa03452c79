using ContentManager.DataModel;
using ContentManager.UI.Shared.Settings;

namespace ContentManager.UI.Settings
{
    /// <summary>
    /// Creates SettingsResolver objects.
    /// </summary>
    public class SettingsResolverFactory : ISettingsResolverFactory
    {
        /// <summary>
        /// Creates a new SettingsResolver from the user settings.
        /// </summary>
        /// <returns>SettingsResolver object.</returns>
        public ISettingsResolver Create(DatabaseSettings settings)
        {
            // Each call builds a fresh resolver, which reads the SSO settings again in its
            // constructor.
            return new SettingsResolver(settings);
        }
    }
}
