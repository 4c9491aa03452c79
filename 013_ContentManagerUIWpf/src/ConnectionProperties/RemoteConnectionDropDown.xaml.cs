/*
 * Wraps a remote connection properties panel with a use-deployment checkbox and tracks that choice
 * in one flag. The flag's setter updates the checkbox, the view model's read-only state, a
 * PropertyChanged notification and the UseDeploymentChanged event, so the flag can be driven from
 * code by a parent or from the checkbox by the user. A parent can also disable the checkbox, which
 * forces the flag off.
 */
using ContentManager.UI.ViewModels;
using ContentManager.UI.ViewModels.ConnectionProperties;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.ConnectionProperties
{
    public partial class RemoteConnectionDropDown
    {
        private bool _useDeploymentProperties = false;

        public RemoteConnectionDropDown()
        {
            InitializeComponent();
            // Binds to the inner panel's view model as it is at construction; assigning ViewModel
            // later does not update this data context.
            this.DataContext = _remoteConnectionPropertiesControl.ViewModel;
        }

        public event EventHandler<bool> UseDeploymentChanged;

        /// <summary>
        /// Passes the new flag value as the event argument, so handlers need not read it back.
        /// </summary>
        protected virtual void OnUseDeploymentChanged()
        {
            UseDeploymentChanged?.Invoke(this, _useDeploymentProperties);
        }

        public InheritedConnectionPropertiesViewModel ViewModel
        {
            set { _remoteConnectionPropertiesControl.ViewModel = value; }
            get { return _remoteConnectionPropertiesControl.ViewModel; }
        }

        public bool UseDeploymentProperties
        {
            set
            {
                // The equality guard also stops recursion: setting IsChecked fires
                // CheckBox_Checked or CheckBox_Unchecked, which call this setter again with the
                // value already stored.
                if (_useDeploymentProperties != value)
                {
                    _useDeploymentProperties = value;
                    _useDeploymentCheckbox.IsChecked = value;
                    // IsReadOnly and the notification are set before UseDeploymentChanged is
                    // raised, so handlers see the updated state.
                    ViewModel.IsReadOnly = value;
                    this.RaisePropertyChanged("UseDeploymentProperties");
                    OnUseDeploymentChanged();
                }
            }
            get { return _useDeploymentProperties; }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion INotifyPropertyChanged Members

        public void EnabledCheckbox(bool enable)
        {
            _useDeploymentCheckbox.IsEnabled = enable;
            _useDeploymentLabel.IsEnabled = enable;
            // Disabling also clears the flag, which unchecks the box and raises
            // UseDeploymentChanged with false; enabling leaves the flag as it was.
            if (!enable)
            {
                UseDeploymentProperties = false;
            }
        }


        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.UseDeploymentProperties = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.UseDeploymentProperties = false;
        }
    }
}
