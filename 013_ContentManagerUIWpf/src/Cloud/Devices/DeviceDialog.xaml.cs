/*
 * Shows the device list in a modal window driven by a DeviceListViewModel. Loading starts when the
 * window is Loaded, and any exception it raises is logged. When the view model raises
 * CloseRequested, the window detaches its handler, asks the view model to clean up, and closes
 * with a true result.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using ContentManager.UI.ViewModels.Cloud.Devices;

namespace ContentManager.UI.Wpf.Cloud.Devices
{
    public partial class DeviceDialog : Window
    {
        public DeviceDialog(DeviceListViewModel viewModel)
            : this()
        {
            // A null view model throws ArgumentException, and because the parameterless
            // constructor is private, every dialog is built with a view model.
            DataContext = viewModel ?? throw new ArgumentException("A view model must be supplied.", nameof(viewModel));
            viewModel.CloseRequested += ViewModel_CloseRequested;
        }

        private DeviceDialog()
        {
            InitializeComponent();
        }

        // Event Handlers ////////////////////////////////////////////////////////

        private void ViewModel_CloseRequested(object sender, EventArgs e)
        {
            if (sender is DeviceListViewModel viewModel)
            {
                // The handler removes itself before Cleanup runs. Only events whose sender is a
                // DeviceListViewModel close the window.
                viewModel.CloseRequested -= ViewModel_CloseRequested;
                viewModel.Cleanup();

                DialogResult = true;
                Close();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The task is discarded rather than awaited; HandleWindowLoaded catches and logs its
            // own failures.
            _ = HandleWindowLoaded();
        }

        // Private ///////////////////////////////////////////////////////////////

        private async Task HandleWindowLoaded()
        {
            try
            {
                DeviceListViewModel viewModel = DataContext as DeviceListViewModel;
                if (viewModel != null)
                {
                    await viewModel.LoadAsync();
                }
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Unexpected error loading devices from ZALVATRO Cloud.", ex);
            }
        }
    }
}
