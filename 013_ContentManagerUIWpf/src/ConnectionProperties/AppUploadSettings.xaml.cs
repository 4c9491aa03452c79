/*
 * Builds an upload-settings view model around the view model of the embedded remote connection
 * properties panel and makes it this control's data context. The view model is created after
 * InitializeComponent because that call is what creates the embedded panel field.
 */
using System.ComponentModel;
using System.Windows;
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.ConnectionProperties;

namespace ContentManager.UI.Wpf.ConnectionProperties
{
    public partial class AppUploadSettings
    {
        private AppUploadSettingsViewModel _viewModel;

        public AppUploadSettings()
        {
            InitializeComponent();
            ViewModel = new AppUploadSettingsViewModel(_remoteConnectionPropertiesControl.ViewModel);
        }

        public AppUploadSettingsViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                // Assigning the same instance again does nothing, so there is no rebinding and no
                // change notification.
                if (_viewModel != value)
                {
                    _viewModel = value;
                    this.DataContext = _viewModel;
                    this.RaisePropertyChanged("ViewModel");
                }
            }
        }

        /// <summary>
        /// This is the embedded panel's current view model, which is the one handed to
        /// AppUploadSettingsViewModel at construction unless that panel's view model is replaced
        /// later.
        /// </summary>
        public InheritedConnectionPropertiesViewModel ConnectionViewModel
        {
            get { return _remoteConnectionPropertiesControl.ViewModel; }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
