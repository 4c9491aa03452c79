using System.Windows.Controls;
using ZalvaTro.PlayerManagerLink;

namespace ZalvaTro.WpfBridge.Controls
{
    /// <summary>
    /// Shows a remote connection's settings (protocol, server, path, credentials): the view
    /// model is the control's data context.
    /// </summary>
    public class RemoteConnectionPropertiesControlWpf : UserControl
    {
        private RemoteConnectionPropertiesViewModel _viewModel;

        public RemoteConnectionPropertiesControlWpf()
        {
            ViewModel = new RemoteConnectionPropertiesViewModel();
        }

        public RemoteConnectionPropertiesViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                DataContext = value;
            }
        }
    }
}
