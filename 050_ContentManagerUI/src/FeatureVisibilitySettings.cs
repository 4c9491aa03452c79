/*
 * Immutable set of flags, fixed at construction, telling whether the network monitor and the full
 * connection, content storage and deployment option lists are shown.
 */
namespace ContentManager.UI
{
    public class FeatureVisibilitySettings
    {
        public FeatureVisibilitySettings(bool showNetworkMonitor, bool showConnectionOptions,
            bool showContentStorageOptions,bool showDeploymentOptions)
        {
            ShowNetworkMonitor = showNetworkMonitor;
            // The constructor's showConnectionOptions, showContentStorageOptions and
            // showDeploymentOptions arguments feed the ShowAll properties one to one.
            ShowAllConnectionOptions = showConnectionOptions;
            ShowAllContentStorageOptions = showContentStorageOptions;
            ShowAllDeploymentOptions = showDeploymentOptions;
        }

        public bool ShowNetworkMonitor { get; }
        public bool ShowAllConnectionOptions { get; }
        public bool ShowAllContentStorageOptions { get; }
        public bool ShowAllDeploymentOptions { get; }
    }
}
