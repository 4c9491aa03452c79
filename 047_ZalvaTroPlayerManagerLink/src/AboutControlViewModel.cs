using ContentManager.Util;
using ZALVATRO.DeviceManagement;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using static Logging;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using LicenseManager = ZALVATRO.DeviceManagement.LicenseManager;

namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>
    /// The view model for the AboutControl.
    /// </summary>
    public class AboutControlViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        private readonly InviteCodeModel _inviteCodeModel = new InviteCodeModel();

        /// <summary>
        /// Initializes a new instance of the AboutControlViewModel class.
        /// </summary>
        /// <param name="productName">The product name.</param>
        public AboutControlViewModel(string productName)
        {
            // Subscribing first means any later change to the invite code model is re-raised on
            // this view model under its own property names.
            _inviteCodeModel.PropertyChanged += InviteCodeModel_PropertyChanged;

            ProductName = productName;
            Version = "Version " + Forms.ApplicationVersion;
            Copyright = AssemblyCopyright;
            CompanyName = "Contoso Signage";
            Description = LicenseText;
            // Each command is built with its can-execute predicate, but only
            // SubmitInviteCodeCommand is re-queried by CheckCanExecuteChanged; the others depend
            // on WPF's own requery for their enabled state.
            RenewLegacyLicenseCommand = new RelayCommand(RenewLegacyLicense, GetCanRenewLegacyLicenseRightNow);
            ShowInviteCodeUICommand = new RelayCommand(ShowInviteCodeUI, GetCanShowInviteCodeUI);
            SubmitInviteCodeCommand = new RelayCommand(SubmitInviteCode, GetCanSubmitInviteCode);
            CancelInviteCodeCommand = new RelayCommand(CancelInviteCode, GetCanCancelInviteCodeCommand);
        }

        /// <summary>
        /// The <see cref="ProductName" /> property's name.
        /// </summary>
        public const string ProductNamePropertyName = nameof(ProductName);

        private string _productName;

        /// <summary>
        /// Gets the product name.
        /// </summary>
        public string ProductName
        {
            get => _productName;
            set
            {
                if (_productName == value)
                    return;

                _productName = value;
                RaisePropertyChanged(ProductNamePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="Version" /> property's name.
        /// </summary>
        public const string VersionPropertyName = nameof(Version);

        private string _version;

        /// <summary>
        /// Gets the version.
        /// </summary>
        public string Version
        {
            get => _version;
            set
            {
                if (_version == value)
                    return;

                _version = value;
                RaisePropertyChanged(VersionPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="CompanyName" /> property's name.
        /// </summary>
        public const string CompanyNamePropertyName = nameof(CompanyName);

        private string _companyName;

        /// <summary>
        /// Gets the company name.
        /// </summary>
        public string CompanyName
        {
            get => _companyName;
            set
            {
                if (_companyName == value)
                    return;

                _companyName = value;
                RaisePropertyChanged(CompanyNamePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="Copyright" /> property's name.
        /// </summary>
        public const string CopyrightPropertyName = nameof(Copyright);

        private string _copyright;

        /// <summary>
        /// Gets the copyright.
        /// </summary>
        public string Copyright
        {
            get => _copyright;
            set
            {
                if (_copyright == value)
                    return;

                _copyright = value;
                RaisePropertyChanged(CopyrightPropertyName);
            }
        }

        /// <summary>
        /// The <see cref="Description" /> property's name.
        /// </summary>
        public const string DescriptionPropertyName = nameof(Description);

        private string _description;

        /// <summary>
        /// Sets and gets the Description property.
        /// Changes to that property's value raise the PropertyChanged event.
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                // Blank or whitespace text is normalised to null so that IsDescriptionVisible and
                // the equality check treat all empty forms as one value.
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }

                if (_description == value)
                    return;

                _description = value;
                RaisePropertyChanged(DescriptionPropertyName);
                // IsDescriptionVisible is computed from Description, so it has to be announced
                // whenever Description changes.
                RaisePropertyChanged(IsDescriptionVisiblePropertyName);
            }
        }

        /// <summary>
        /// The <see cref="IsDescriptionVisible" /> property's name.
        /// </summary>
        public const string IsDescriptionVisiblePropertyName = nameof(IsDescriptionVisible);

        private bool _isInviteCodeUIVisible;

        /// <summary>
        /// Sets and gets the IsDescriptionVisible property.
        /// </summary>
        public bool IsDescriptionVisible
        {
            // Computed on every read rather than stored; change notification comes from the
            // Description setter.
            get { return !string.IsNullOrWhiteSpace(Description); }
        }

        private string AssemblyCopyright
        {
            get
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly == null)
                {
                    return null;
                }

                object[] atts
                    = entryAssembly.GetCustomAttributes(
                        typeof(AssemblyCopyrightAttribute),
                        false);
                if (atts.Length == 0)
                {
                    return null;
                }

                var copyright = (AssemblyCopyrightAttribute)atts[0];
                return copyright.Copyright;
            }
        }

        /// <summary>
        /// Finds the first embedded resource whose name ends in "License.txt"; if none exists, or
        /// reading it throws, the result is null, which hides the description.
        /// </summary>
        private string LicenseText
        {
            get
            {
                var entryAssembly = Assembly.GetEntryAssembly();
                if (entryAssembly == null)
                {
                    return null;
                }

                string licenseResourceName
                    = entryAssembly
                    .GetManifestResourceNames()
                    .FirstOrDefault(name => name.EndsWith("License.txt"));
                if (licenseResourceName == null)
                {
                    return null;
                }

                try
                {
                    using (var strm
                        = entryAssembly.GetManifestResourceStream(licenseResourceName))
                    using (var rdr = new StreamReader(strm))
                    {
                        return rdr.ReadToEnd();
                    }
                }
                catch (Exception ex)
                {
                    // A failure is logged and swallowed so that a bad resource cannot prevent the
                    // about screen from opening.
                    Logger.Error("Error loading license text resource.", ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Command: The user wants to show the invite code UI.
        /// </summary>
        private void ShowInviteCodeUI() => IsInviteCodeUIVisible = true;

        /// <summary>
        /// Gets or sets a value indicating whether the invite code UI is visible.
        /// </summary>
        public bool IsInviteCodeUIVisible
        {
            get => _isInviteCodeUIVisible;
            set
            {
                if (_isInviteCodeUIVisible != value)
                {
                    _isInviteCodeUIVisible = value;
                    RaisePropertyChanged(nameof(IsInviteCodeUIVisible));
                    // CanSubmitInviteCode includes IsInviteCodeUIVisible, so it must be
                    // re-announced together with it.
                    RaisePropertyChanged(CanSubmitInviteCodePropertyName);
                    RaisePropertyChanged(nameof(IsLicenseStatusUIVisible));
                    // Hiding or showing the invite UI changes whether submit can run, so its
                    // command is re-queried.
                    CheckCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the license status UI (description) is visible.
        /// </summary>
        public bool IsLicenseStatusUIVisible => !IsInviteCodeUIVisible;

        /// <summary>
        /// Command: The user wants to show the invite code UI.
        /// </summary>
        /// <returns>True if the UI can and should be shown; otherwise false.</returns>
        private bool GetCanShowInviteCodeUI() => !IsCheckingLicense && IsCloudLicenseActivatable;

        /// <summary>
        /// Gets a command that shows the invite code UI.
        /// </summary>
        public ICommand ShowInviteCodeUICommand { get; }

        /// <summary>
        /// Gets a command that submits an invite code.
        /// </summary>
        public ICommand SubmitInviteCodeCommand { get; }

        /// <summary>
        /// Gets a command that cancels out of the invite code UI.
        /// </summary>
        public ICommand CancelInviteCodeCommand { get; }

        /// <summary>
        /// Gets a command that renews the legacy license.
        /// </summary>
        public ICommand RenewLegacyLicenseCommand { get; }

        /// <summary>
        /// The <see cref="IsLegacyLicenseRenewable" /> property's name.
        /// </summary>
        public const string IsLegacyLicenseRenewablePropertyName = nameof(IsLegacyLicenseRenewable);

        /// <summary>
        /// Gets a value indicating whether the current legacy license can be renewed.
        /// </summary>
        public bool IsLegacyLicenseRenewable
        {
            get
            {
                // Without an activator nothing can be activated, so renewal is offered only when
                // an activator has been assigned.
                if (LicenseActivator == null)
                {
                    return false;
                }

                var state = LicenseState;
                switch (state)
                {
                    // Renewal is offered only while unlicensed or in demo; every other state,
                    // including both licensed states, returns false.
                    case LicenseManagerLicenseState.Unlicensed:
                    case LicenseManagerLicenseState.Demo:
                        return true;

                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// The <see cref="CanRenewLegacyLicenseRightNow" /> property's name.
        /// </summary>
        public const string CanRenewLegacyLicenseRightNowPropertyName = nameof(CanRenewLegacyLicenseRightNow);

        /// <summary>
        /// Gets a value indicating whether the legacy license can be renewed right now.
        /// </summary>
        public bool CanRenewLegacyLicenseRightNow => !IsCheckingLicense && IsLegacyLicenseRenewable;

        /// <summary>
        /// Command: Renews the legacy license.
        /// </summary>
        public bool GetCanRenewLegacyLicenseRightNow() => CanRenewLegacyLicenseRightNow;

        /// <summary>
        /// async void because this is a command handler; any exception escaping after the await
        /// would go to the synchronisation context, but ActivateLicense catches its own errors.
        /// </summary>
        private async void RenewLegacyLicense()
        {
            // The previous result message is cleared before the key query so that a cancelled
            // renewal leaves no stale text on screen.
            LicenseActivationMessage = null;
            var query = new RenewLegacyLicenseMessage();
            // Send is synchronous; a recipient is expected to fill LicenseKey on the same message
            // object before Send returns.
            Messenger.Default.Send(query);

            // A null or empty key means no recipient answered or the user cancelled, so nothing is
            // activated.
            if (string.IsNullOrEmpty(query.LicenseKey))
            {
                return;
            }

            var op = LicenseActivationOperation.CreateLegacy(query.LicenseKey);

            if (await this.ActivateLicense(op))
            {
                // The state is set only after success; -1 marks that no demo days apply.
                SetLicenseState(LicenseManagerLicenseState.LegacyLicensed, -1);
            }
        }

        /// <summary>
        /// Re-raises model changes under this view model's names so that bindings to InviteCode and
        /// IsInviteCodeComplete update.
        /// </summary>
        private void InviteCodeModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(InviteCodeModel.InviteCode):
                    RaisePropertyChanged(nameof(InviteCode));
                    break;

                case nameof(InviteCodeModel.IsInviteCodeComplete):
                    RaisePropertyChanged(nameof(IsInviteCodeComplete));
                    RaisePropertyChanged(CanSubmitInviteCodePropertyName);
                    // Completeness is part of CanSubmitInviteCode, so the submit command has to be
                    // re-queried when it changes.
                    CheckCanExecuteChanged();
                    break;
            }
        }

        public int InviteCodeLength => _inviteCodeModel.InviteCodeLength;

        public string InviteCode
        {
            get => _inviteCodeModel.InviteCode;
            set => _inviteCodeModel.InviteCode = value;
        }

        public bool IsInviteCodeComplete => _inviteCodeModel.IsInviteCodeComplete;

        /// <summary>
        /// While this runs, IsCheckingLicense is true, which disables renewal and submission and
        /// makes LicenseStatus show "Activating license".
        /// </summary>
        private async Task<bool> ActivateLicense(LicenseActivationOperation op)
        {
            IsCheckingLicense = true;
            bool licenseActivationStatus;
            try
            {
                // Activate is expected to complete op.Task; awaiting it is what surfaces an
                // activation failure as an exception here.
                LicenseActivator.Activate(op);
                await op.Task;
                LicenseActivationMessage = "License successfully activated";
                licenseActivationStatus = true;
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown synchronously by Activate, is turned into a
                // user-facing message instead of propagating out of an async void handler.
                LicenseActivationMessage = "License activation error: " + ex.Message;
                licenseActivationStatus = false;
            }
            finally
            {
                // In finally so the busy flag is cleared even on failure; otherwise the commands
                // would stay disabled.
                IsCheckingLicense = false;
            }
            // The status is assigned after the busy flag clears, so bindings see the final result
            // only once activation has settled.
            LicenseActivationStatus = licenseActivationStatus;
            return licenseActivationStatus;
        }

        /// <summary>
        /// The <see cref="IsCloudLicenseActivatable" /> property's name.
        /// </summary>
        public const string IsCloudLicenseActivatablePropertyName = nameof(IsCloudLicenseActivatable);

        /// <summary>
        /// Gets a value indicating whether the cloud license can be activated.
        /// </summary>
        public bool IsCloudLicenseActivatable
            => LicenseState != LicenseManagerLicenseState.Licensed
            && LicenseActivator != null;

        /// <summary>
        /// The <see cref="CanSubmitInviteCode" /> property's name.
        /// </summary>
        public const string CanSubmitInviteCodePropertyName = nameof(CanSubmitInviteCode);

        /// <summary>
        /// Gets a value indicating whether invite code can be submitted.
        /// </summary>
        public bool CanSubmitInviteCode
            => !IsCheckingLicense
            && IsCloudLicenseActivatable
            && IsInviteCodeUIVisible
            && IsInviteCodeComplete;

        /// <summary>
        /// Command: The user wants to submit an invite code.
        /// </summary>
        /// <returns>True if an invite code can and should be submitted; otherwise false.</returns>
        public bool GetCanSubmitInviteCode() => CanSubmitInviteCode;

        /// <summary>
        /// The invite UI is hidden before activation starts, which also makes CanSubmitInviteCode
        /// false and prevents a second submission while this one is in flight.
        /// </summary>
        private async void SubmitInviteCode()
        {
            IsInviteCodeUIVisible = false;
            LicenseActivationMessage = null;

            // The code has already been filtered to upper-case letters and digits by
            // InviteCodeModel.
            var op = LicenseActivationOperation.CreateCloud(InviteCode);

            if (await this.ActivateLicense(op))
            {
                SetLicenseState(LicenseManagerLicenseState.Licensed, -1);
            }
        }

        private void CancelInviteCode()
        {
            IsInviteCodeUIVisible = false;
        }

        private bool GetCanCancelInviteCodeCommand()
        {
            return IsInviteCodeUIVisible;
        }

        private ILicenseActivator _licenseActivator;

        public ILicenseActivator LicenseActivator
        {
            get => _licenseActivator;
            set
            {
                if (_licenseActivator != value)
                {
                    _licenseActivator = value;
                    // IsCloudLicenseActivatable and IsLegacyLicenseRenewable depend on the
                    // activator, but no property change is raised for them here; only the submit
                    // command is re-queried.
                    CheckCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The <see cref="LicenseStatus" /> property's name.
        /// </summary>
        public const string LicenseStatusPropertyName = nameof(LicenseStatus);

        public string LicenseStatus =>
            IsCheckingLicense
            ? "Activating license"
            : LicenseManager.LicenseStateDescription(LicenseState, _legacyLicenseDemoDaysRemaining);

        /// <summary>
        /// -1 means no demo day count; it is passed to LicenseStateDescription together with the
        /// state.
        /// </summary>
        private int _legacyLicenseDemoDaysRemaining = -1;

        /// <summary>
        /// Sets the legacy license state.
        /// </summary>
        /// <param name="value">The new license state.</param>
        /// <param name="demoDaysRemaining">The number of demo days remaining, if state is Demo or Trial; otherwise -1.</param>
        public void SetLicenseState(LicenseManagerLicenseState value, int demoDaysRemaining)
        {
            // The state is assigned before the day count, so LicenseStatus change notifications
            // raised from the LicenseState setter read the old day count.
            LicenseState = value;
            _legacyLicenseDemoDaysRemaining = demoDaysRemaining;
        }

        private LicenseManagerLicenseState _licenseState = LicenseManagerLicenseState.Unlicensed;

        public LicenseManagerLicenseState LicenseState
        {
            get => _licenseState;
            set
            {
                if (_licenseState != value)
                {
                    _licenseState = value;
                    // Every property derived from LicenseState is re-announced here; add any new
                    // dependent property to this list.
                    RaisePropertyChanged(IsLegacyLicenseRenewablePropertyName);
                    RaisePropertyChanged(CanRenewLegacyLicenseRightNowPropertyName);
                    RaisePropertyChanged(IsCloudLicenseActivatablePropertyName);
                    RaisePropertyChanged(CanSubmitInviteCodePropertyName);
                    RaisePropertyChanged(LicenseStatusPropertyName);
                    CheckCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// The <see cref="IsCheckingLicense" /> property's name.
        /// </summary>
        public const string IsCheckingLicensePropertyName = nameof(IsCheckingLicense);

        private bool _isCheckingLicense;

        public bool IsCheckingLicense
        {
            get { return _isCheckingLicense; }
            // Private setter: only ActivateLicense toggles the busy flag.
            private set
            {
                if (_isCheckingLicense != value)
                {
                    _isCheckingLicense = value;
                    RaisePropertyChanged(IsCheckingLicensePropertyName);
                    RaisePropertyChanged(LicenseStatusPropertyName);
                    RaisePropertyChanged(CanRenewLegacyLicenseRightNowPropertyName);
                    RaisePropertyChanged(CanSubmitInviteCodePropertyName);
                    CheckCanExecuteChanged();
                }
            }
        }

        private string _licenseActivationMessage;

        /// <summary>
        /// The <see cref="LicenseActivationMessage" /> property's name.
        /// </summary>
        public const string LicenseActivationMessagePropertyName = nameof(LicenseActivationMessage);

        public string LicenseActivationMessage
        {
            get => _licenseActivationMessage;
            private set
            {
                if (_licenseActivationMessage != value)
                {
                    _licenseActivationMessage = value;
                    RaisePropertyChanged(LicenseActivationMessagePropertyName);
                    RaisePropertyChanged(HasLicenseActivationMessagePropertyName);
                }
            }
        }

        /// <summary>
        /// The <see cref="HasLicenseActivationMessage" /> property's name.
        /// </summary>
        public const string HasLicenseActivationMessagePropertyName = nameof(HasLicenseActivationMessage);

        /// <summary>
        /// Reads the field directly; the setter raises this name together with
        /// LicenseActivationMessage.
        /// </summary>
        public bool HasLicenseActivationMessage => !string.IsNullOrEmpty(_licenseActivationMessage);

        /// <summary>
        /// Starts true so that an error style does not show before any activation has been
        /// attempted.
        /// </summary>
        private bool _licenseActivationStatus = true;

        public bool LicenseActivationStatus
        {
            get => _licenseActivationStatus;
            private set => Set(nameof(LicenseActivationStatus), ref _licenseActivationStatus, value);
        }

        private void CheckCanExecuteChanged()
        {
            // The cast holds because the constructor always creates this command as a
            // RelayCommand.
            var relayCommand = (RelayCommand)SubmitInviteCodeCommand;
            relayCommand.RaiseCanExecuteChanged();
        }

        public class RenewLegacyLicenseMessage
        {
            public string LicenseKey { get; set; }
        }
    }
}
