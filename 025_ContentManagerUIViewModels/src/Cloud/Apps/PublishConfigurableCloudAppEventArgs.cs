/*
 * Carries a required ConfigurableCloudAppViewModel to the handler that shows the configurable-app
 * publish dialog.
 */
using System;

namespace ContentManager.UI.ViewModels.Cloud.Apps;

public class PublishConfigurableCloudAppEventArgs : DialogEventArgs
{
    public PublishConfigurableCloudAppEventArgs( ConfigurableCloudAppViewModel viewModel )
    {
        ViewModel = viewModel ?? throw new ArgumentNullException( nameof( viewModel ) );
    }

    public ConfigurableCloudAppViewModel ViewModel { get; }
}
