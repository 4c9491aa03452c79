/*
 * Wraps a remote connection properties panel, binds to its view model and passes CloudSettings
 * straight through, so setting CloudSettings here configures the inner panel's cloud browsing.
 */
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.ConnectionProperties;

namespace ContentManager.UI.Wpf.ConnectionProperties
{
    public partial class RemoteConnectionTestControl
    {
        public RemoteConnectionTestControl()
        {
            InitializeComponent();
            // Bound once at construction, so a view model swapped into the inner panel later is
            // not picked up here.
            this.DataContext = _remoteConnectionPropertiesControl.ViewModel;
        }

        public InheritedConnectionPropertiesViewModel ViewModel
        {
            get { return _remoteConnectionPropertiesControl.ViewModel; }
        }

        public CloudAccessSettings? CloudSettings
        {
            get { return _remoteConnectionPropertiesControl.CloudSettings; }
            set { _remoteConnectionPropertiesControl.CloudSettings = value; }
        }
    }
}
