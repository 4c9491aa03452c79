using System;
using System.Windows.Forms;
using ContentManager.Services;
using ZALVATRO.BaseLicensing;
using ZALVATRO.DeviceManagement;

namespace ContentManager.UI.Opening
{
    public partial class AboutForm : Form
    {
        string _applicationName;

        public AboutForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the license state.
        /// </summary>
        public LicenseManagerLicenseState LicenseState
        {
            get => _aboutControl.ViewModel.LicenseState;
            set => _aboutControl.ViewModel.LicenseState = value;
        }

        /// <summary>
        /// Gets or sets the license activator.
        /// </summary>
        public ILicenseActivator LicenseActivator
        {
            get => _aboutControl.ViewModel.LicenseActivator;
            set => _aboutControl.ViewModel.LicenseActivator = value;
        }

        /// <summary>
        /// Sets the legacy license.
        /// </summary>
        public void SetLegacyLicense(
            LegacyLicenseState legacyState,
            int demoDaysRemaining)
        {
            _aboutControl.ViewModel.SetLicenseState(
                OverallLicenseState(legacyState), demoDaysRemaining);
        }

        /// <summary>
        /// Demo stays Demo and Valid is LegacyLicensed. Every other legacy state, Invalid included, is
        /// shown as Unlicensed.
        /// </summary>
        static LicenseManagerLicenseState OverallLicenseState(
            LegacyLicenseState legacyState)
        {
            switch (legacyState)
            {
                case LegacyLicenseState.Demo:
                    return LicenseManagerLicenseState.Demo;

                case LegacyLicenseState.Valid:
                    return LicenseManagerLicenseState.LegacyLicensed;

                default:
                    return LicenseManagerLicenseState.Unlicensed;
            }
        }

        /// <summary>
        /// Gets or sets the data provider.
        /// </summary>
        public IDataProviderService DataProvider
        {
            get => _aboutControl.DataProvider;
            set => _aboutControl.DataProvider = value;
        }

        /// <summary>
        /// Gets or sets the application name.
        /// </summary>
        public string ApplicationName
        {
            // Falls back to Application.ProductName while no name is set, so assigning null
            // restores the default.
            get => _applicationName ?? Application.ProductName;
            set => _applicationName = value;
        }

        /// <summary>
        /// The title and product name are applied here, not in the constructor, so an
        /// ApplicationName set after construction but before the form is shown still takes effect.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Text = "About " + ApplicationName;
            _aboutControl.ViewModel.ProductName = ApplicationName;
        }
    }
}
