/*
 * Pairs a deployment connection panel with a ZALVATRO Services panel and keeps the second in step
 * with the first. The Services panel offers its use-deployment checkbox only while the deployment
 * protocol is ZalvaTroServices. While that checkbox is on, the Services panel takes the
 * deployment's ConnectionProperties, and each later change to the deployment host name, user name,
 * password, port or path is copied across. Turning the checkbox off brings back the Services
 * panel's inheritance and status display but keeps the values last copied.
 */
using ContentManager.DataModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace ContentManager.UI.Wpf.ConnectionProperties
{
    public partial class EntityConnectionPropertiesControl
    {
        public EntityConnectionPropertiesControl()
        {
            InitializeComponent();
            // Limits the Services panel to the ZalvaTroServices protocol.
            _zalvatroServicesControl.ViewModel.SetAvailableProtocols(Protocol.ZalvaTroServices);
            _zalvatroServicesControl.UseDeploymentChanged += _zalvatroServicesControl_UseDeploymentChanged;
            
            _deploymentControl.ViewModel.Title = "Deployment";
            _zalvatroServicesControl.ViewModel.Title = "ZALVATRO Services Status";

            // Only the deployment view model is watched, so edits made on the Services panel flow
            // nowhere.
            _deploymentControl.ViewModel.PropertyChanged += DeploymentViewModel_PropertyChanged;
            
        }

        private void DeploymentViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            var zalvatroViewModel = _zalvatroServicesControl.ViewModel;
            var depViewModel = _deploymentControl.ViewModel;
            // The protocol check comes first because leaving ZalvaTroServices disables the
            // checkbox, and EnabledCheckbox also clears UseDeploymentProperties, so the copy below
            // is then skipped.
            if (e.PropertyName == nameof(depViewModel.SelectedProtocol))
            {
                var enableDep = (depViewModel.SelectedProtocol == Protocol.ZalvaTroServices);
                _zalvatroServicesControl.EnabledCheckbox(enableDep);
            }
            // Only the one property named in the event is copied, and unlisted names such as
            // SelectedProtocol copy nothing; for example, changing the deployment Port to 8080
            // sets the Services Port to 8080.
            if (_zalvatroServicesControl.UseDeploymentProperties)
            {
                switch (e.PropertyName)
                {
                    case nameof(depViewModel.Hostname):
                        zalvatroViewModel.Hostname = depViewModel.Hostname;
                        break;
                    case nameof(depViewModel.Username):
                        zalvatroViewModel.Username = depViewModel.Username;
                        break;
                    case nameof(depViewModel.Password):
                        zalvatroViewModel.Password = depViewModel.Password;
                        break;
                    case nameof(depViewModel.Port):
                        zalvatroViewModel.Port = depViewModel.Port;
                        break;
                    case nameof(depViewModel.Path):
                        zalvatroViewModel.Path = depViewModel.Path;
                        break;
                }
            }
        }

        private void _zalvatroServicesControl_UseDeploymentChanged(object? sender, bool useDeployment)
        {
            if (useDeployment)
            {
                // Gives the Services view model the deployment's ConnectionProperties, and hiding
                // inheritance and status leaves that panel as a mirror, which the dropdown has
                // already made read-only.
                _zalvatroServicesControl.ViewModel.ConnectionProperties = _deploymentControl.ViewModel.ConnectionProperties;
                _zalvatroServicesControl.ViewModel.ShowInheritance = false;
                _zalvatroServicesControl.ViewModel.IsConnectionStatusVisible = false;
            }
            else
            {
                // The ConnectionProperties assigned when the checkbox was turned on stay in place;
                // only the inheritance and status display come back.
                _zalvatroServicesControl.ViewModel.ShowInheritance = true;
                _zalvatroServicesControl.ViewModel.IsConnectionStatusVisible = true;
            }
        }

        public RemoteConnectionTestControl DeploymentControl
        {
            get { return _deploymentControl; }
        }

        public RemoteConnectionDropDown ZalvatroServicesControl
        {
            get { return _zalvatroServicesControl; }
        }
    }
}
