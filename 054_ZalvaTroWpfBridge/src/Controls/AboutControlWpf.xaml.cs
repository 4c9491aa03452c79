/*
 * Shows the product name, version, company and an embedded license text in an About panel, and
 * lets the user enter an invite code to activate a license through an activator the host supplies.
 * The view model gathers the fixed details at construction and reads the license text from the
 * entry assembly's resources; the user control copies Description into a flow document viewer
 * whenever it changes. Typed invite codes go into the internal code model, whose change events are
 * relayed so the submit command re-evaluates. Submitting hides the entry panel and runs the
 * activation asynchronously; on success the state becomes Licensed.
 */
namespace ZalvaTro.WpfBridge.Controls
{
    using ZALVATRO.DeviceManagement;
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.CommandWpf;
    using PlayerManagerLink;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using Utilities = Util.Utilities;
    using WinFormsApplication = System.Windows.Forms.Application;

    public class AboutControlViewModel : ViewModelBase
    {
        public AboutControlViewModel(string productName)
        {
            // Subscribed first so that edits made through InviteCode come back as change
            // notifications for the bound InviteCode and IsInviteCodeComplete properties.
            _inviteCodeModel.PropertyChanged += InviteCodeModel_PropertyChanged;

            ProductName = productName;
            Version = $"Version {Utilities.VersionString}";
            Copyright = "Copyright © 2024";
                
            CompanyName = CompanyInfo.Company;
            // LicenseText is read only once, here; a missing or unreadable resource yields null,
            // and the Description setter then keeps the description hidden.
            Description = LicenseText;

            // Each can-execute delegate reads the same flags that the visibility and license
            // properties expose; CheckCanExecuteChanged raises a re-query only for the submit
            // command.
            ShowInviteCodeUICommand = new RelayCommand(ShowInviteCodeUI, GetCanShowInviteCodeUI);
            SubmitInviteCodeCommand = new RelayCommand(SubmitInviteCode, GetCanSubmitInviteCode);
            CancelInviteCodeCommand = new RelayCommand(CancelInviteCode, GetCanCancelInviteCodeCommand);
        }

        private string _productName;
        public string ProductName {
            get => _productName;
            set {
                if (_productName != value) {
                    _productName = value;
                    RaisePropertyChanged(() => ProductName);
                }
            }
        }

        private string _version;
        public string Version {
            get => _version;
            set {
                if (_version != value) {
                    _version = value;
                    RaisePropertyChanged(() => Version);
                }
            }
        }

        private string _companyName;
        public string CompanyName {
            get => _companyName;
            set {
                if (_companyName != value) {
                    _companyName = value;
                    RaisePropertyChanged(() => CompanyName);
                }
            }
        }

        private string _copyright;
        public string Copyright {
            get => _copyright;
            set {
                if (_copyright != value) {
                    _copyright = value;
                    RaisePropertyChanged(() => Copyright);
                }
            }
        }

        /// <summary>
        /// Public so the user control can match this exact name in its PropertyChanged handler and
        /// reload the flow document.
        /// </summary>
        public const string DescriptionPropertyName ="Description";

        private string _description;
        public string Description {
            get => _description;
            set {
                // Blank text is stored as null, so "  " and "" both become null and compare equal
                // to an unset description.
                if (string.IsNullOrWhiteSpace(value))
                    value = null;

                if (_description != value) {
                    _description = value;
                    RaisePropertyChanged(DescriptionPropertyName);
                    // IsDescriptionVisible is computed, so its notification has to be raised
                    // whenever Description changes.
                    RaisePropertyChanged(() => IsDescriptionVisible);
                }
            }
        }

        public bool IsDescriptionVisible => !string.IsNullOrWhiteSpace(Description);

        /// <summary>
        /// Returns the full text of the first manifest resource in the entry assembly whose name
        /// ends with "License.txt". It returns null when there is no entry assembly, no such
        /// resource exists, or reading fails; a read failure is also logged.
        /// </summary>
        private string LicenseText {
            get {
                // GetEntryAssembly can return null, for example when the process was started from
                // unmanaged code.
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly is null)
                    return null;

                string licenseResourceName = assembly
                    .GetManifestResourceNames()
                    .FirstOrDefault(name => name.EndsWith("License.txt"))
                ;

                if (licenseResourceName is null)
                    return null;

                try {
                    using (var stream = assembly.GetManifestResourceStream(licenseResourceName))
                    using (var reader = new StreamReader(stream)) {
                        return reader.ReadToEnd();
                    }
                }
                catch (Exception ex) {
                    Logging.Logger.Error("Error loading license text resource.", ex);
                    return null;
                }
            }
        }

        private void ShowInviteCodeUI() {
            IsInviteCodeUIVisible = true;
        }

        private bool _isInviteCodeUIVisible = false;
        /// <summary>
        /// Switches between the invite-code entry panel and the license status panel.
        /// CanSubmitInviteCode and IsLicenseStatusUIVisible both depend on this flag, so their
        /// notifications and the submit re-query are raised together.
        /// </summary>
        public bool IsInviteCodeUIVisible {
            get => _isInviteCodeUIVisible;
            set {
                if (_isInviteCodeUIVisible != value) {
                    _isInviteCodeUIVisible = value;

                    RaisePropertyChanged(() => IsInviteCodeUIVisible);
                    RaisePropertyChanged(() => CanSubmitInviteCode);
                    RaisePropertyChanged(() => IsLicenseStatusUIVisible);

                    CheckCanExecuteChanged();
                }
            }
        }

        public bool IsLicenseStatusUIVisible => !IsInviteCodeUIVisible;

        /// <summary>
        /// Entry is offered only while no activation is running and the license can still be
        /// activated.
        /// </summary>
        private bool GetCanShowInviteCodeUI() {
            return ! IsCheckingLicense && IsCloudLicenseActivatable;
        }

        public ICommand ShowInviteCodeUICommand { get; }

        public ICommand SubmitInviteCodeCommand { get; }

        public ICommand CancelInviteCodeCommand { get; }

        private readonly InviteCodeModel _inviteCodeModel = new InviteCodeModel();

        /// <summary>
        /// Relays the model's notifications under the same property names. A change in completeness
        /// also changes CanSubmitInviteCode, so the submit button is re-queried as well.
        /// </summary>
        private void InviteCodeModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case nameof(InviteCode):
                    RaisePropertyChanged(() => InviteCode);
                    break;
                case nameof(IsInviteCodeComplete):
                    RaisePropertyChanged(() => IsInviteCodeComplete);
                    RaisePropertyChanged(() => CanSubmitInviteCode);
                    CheckCanExecuteChanged();
                    break;
            }
        }

        public int InviteCodeLength => _inviteCodeModel.InviteCodeLength;

        public string InviteCode {
            get => _inviteCodeModel.InviteCode;
            set => _inviteCodeModel.InviteCode = value;
        }

        public bool IsInviteCodeComplete => _inviteCodeModel.IsInviteCodeComplete;

        /// <summary>
        /// Marks activation as running for the whole call, so LicenseStatus shows the in-progress
        /// text and submitting is blocked. Any exception, whether from starting the operation or
        /// from awaiting its task, becomes an error message and a false result.
        /// </summary>
        private async Task<bool> ActivateLicense(LicenseActivationOperation op) {

            IsCheckingLicense = true;

            bool result;

            try {
                LicenseActivator.Activate(op);
                await op.Task;

                LicenseActivationMessage = "License successfully activated";
                result = true;
            }
            catch (Exception ex) {
                LicenseActivationMessage = $"License activation error: {ex.Message}";
                result = false;
            }
            finally {
                IsCheckingLicense = false;
            }

            // Set after the finally block, so listeners already see IsCheckingLicense as false
            // when the result changes.
            LicenseActivationStatus = result;
            return result;
        }


        /// <summary>
        /// True when the state is anything other than Licensed and an activator has been supplied;
        /// Unlicensed with a null activator, for example, gives false.
        /// </summary>
        public bool IsCloudLicenseActivatable =>
               ! (LicenseState == LicenseManagerLicenseState.Licensed)
            && LicenseActivator != null;

        /// <summary>
        /// All four must hold: no activation running, a license that can be activated, the entry
        /// panel shown, and a code the model reports as complete.
        /// </summary>
        public bool CanSubmitInviteCode =>
                 ! IsCheckingLicense
              && IsCloudLicenseActivatable
              && IsInviteCodeUIVisible
              && IsInviteCodeComplete
        ;

        public bool GetCanSubmitInviteCode() => CanSubmitInviteCode;

        /// <summary>
        /// Declared async void so it can serve as a command action. The panel is hidden and the old
        /// message cleared before activation starts. On success the state becomes Licensed, which
        /// makes IsCloudLicenseActivatable false and blocks further entry.
        /// </summary>
        private async void SubmitInviteCode() {
            IsInviteCodeUIVisible = false;
            LicenseActivationMessage = null;

            var op = LicenseActivationOperation.CreateCloud(InviteCode);
            if (await ActivateLicense(op)) {
                SetLicenseState(LicenseManagerLicenseState.Licensed);
            }
        }

        private void CancelInviteCode() {
            IsInviteCodeUIVisible = false;
        }

        private bool GetCanCancelInviteCodeCommand() {
            return IsInviteCodeUIVisible;
        }

        private ILicenseActivator _licenseActivator;
        /// <summary>
        /// Changing the activator changes IsCloudLicenseActivatable, so the submit command is
        /// re-queried; no property-changed notification is raised here.
        /// </summary>
        public ILicenseActivator LicenseActivator {
            get => _licenseActivator;
            set {
                if (_licenseActivator != value) {
                    _licenseActivator = value;
                    CheckCanExecuteChanged();
                }
            }
        }


        private void CheckCanExecuteChanged() {
            ((RelayCommand)SubmitInviteCodeCommand).RaiseCanExecuteChanged();
        }

        /// <summary>
        /// While activation runs this shows fixed text; otherwise the license manager describes the
        /// current state.
        /// </summary>
        public string LicenseStatus => IsCheckingLicense
            ? "Activating license"
            : ZALVATRO.DeviceManagement.LicenseManager.LicenseStateDescription(LicenseState);

        public void SetLicenseState(LicenseManagerLicenseState value) {
            LicenseState = value;
        }

        /// <summary>
        /// Starts as Unlicensed until the host calls SetLicenseState, so activation is offered by
        /// default once an activator is set.
        /// </summary>
        private LicenseManagerLicenseState _licenseState = LicenseManagerLicenseState.Unlicensed;
        /// <summary>
        /// Every property derived from the state is computed, so each one is notified here on a
        /// real change.
        /// </summary>
        public LicenseManagerLicenseState LicenseState {
            get => _licenseState;
            set {
                if (_licenseState != value) {
                    _licenseState = value;

                    RaisePropertyChanged(() => IsCloudLicenseActivatable);
                    RaisePropertyChanged(() => CanSubmitInviteCode);
                    RaisePropertyChanged(() => LicenseStatus);

                    CheckCanExecuteChanged();
                }
            }
        }

        private bool _isCheckingLicense;
        public bool IsCheckingLicense {
            get => _isCheckingLicense;
            private set {
                if (_isCheckingLicense != value) {
                    _isCheckingLicense = value;
                    RaisePropertyChanged(() => IsCheckingLicense);
                    RaisePropertyChanged(() => LicenseStatus);
                    RaisePropertyChanged(() => CanSubmitInviteCode);

                    CheckCanExecuteChanged();
                }
            }
        }

        private string _licenseActivationMessage;
        public string LicenseActivationMessage {
            get => _licenseActivationMessage;
            private set {
                if (_licenseActivationMessage != value) {
                    _licenseActivationMessage = value;
                    RaisePropertyChanged(() => LicenseActivationMessage);
                    RaisePropertyChanged(() => HasLicenseActivationMessage);
                }
            }
        }

        /// <summary>
        /// True for any non-empty message; SubmitInviteCode sets the message to null so the message
        /// area hides while a new attempt runs.
        /// </summary>
        public bool HasLicenseActivationMessage => !string.IsNullOrEmpty(_licenseActivationMessage);

        /// <summary>
        /// Result of last license activation attempt
        /// </summary>
        private bool _licenseActivationStatus = true;
        /// <summary>
        /// Starts as true, so no failure colouring shows before the first attempt;
        /// ActivationBoolToBrushConverter maps false to red and true to blue.
        /// </summary>
        public bool LicenseActivationStatus
        {
            get => _licenseActivationStatus;
            private set => Set(ref _licenseActivationStatus, value);
        }
    }

    /// <summary>
    /// Interaction logic for AboutControlWpf.xaml
    /// </summary>
    public partial class AboutControlWpf : UserControl
    {
        public AboutControlWpf()
        {
            // The view model is created before InitializeComponent, so ViewModel is already set
            // while the XAML loads; DataContext is assigned afterwards.
            ViewModel = new AboutControlViewModel(GetProductName());
            InitializeComponent();
            DataContext = ViewModel;
        }

        public AboutControlViewModel ViewModel { get; }

        private static string GetProductName() {
            // Windows Forms reads this from the product attribute of the entry assembly.
            return WinFormsApplication.ProductName;
        }

        /// <summary>
        /// The description was set in the view model's constructor, before this handler was
        /// attached, so it is loaded once here and then again on each Description change.
        /// </summary>
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;
            UpdateProductDetails();
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            switch (e.PropertyName) {
                case AboutControlViewModel.DescriptionPropertyName:
                    UpdateProductDetails();
                    break;
            }
        }

        private void UpdateProductDetails() {
            // A null description becomes an empty stream, so loading clears the viewer. The text
            // is UTF-8 encoded and loaded as plain text, replacing the whole document from start
            // to end.
            using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(ViewModel.Description ?? string.Empty))) {
                var flowDocument = _productDetailsViewer.Document;
                new TextRange(flowDocument.ContentStart, flowDocument.ContentEnd).Load(memoryStream, DataFormats.Text);
            }
        }

        /// <summary>
        /// Moves keyboard focus to the code box each time the entry panel becomes visible.
        /// </summary>
        private void InviteCodePanel_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
            if (_inviteCodePanel.IsVisible) {
                _inviteCodeTextBox.Focus();
            }
        }
    }

    /// <summary>
    /// Colours the activation result; a value that is not a bool, including null, throws.
    /// </summary>
    public class ActivationBoolToBrushConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (!(value is bool)) throw new InvalidOperationException("Value must be a boolean.");
            return !(bool)value ? Brushes.Red : Brushes.Blue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
