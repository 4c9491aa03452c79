using ZALVATRO.DeviceManagement;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media;

namespace ZalvaTro.WpfBridge;

/// <summary>
/// View model for a dialog that activates a device.
/// </summary>
public class DeviceActivationDialogViewModel : GalaSoft.MvvmLight.ViewModelBase {
    /// <summary>
    /// Creates an instance of <see cref="DeviceActivationDialogViewModel"/>.
    /// </summary>
    public DeviceActivationDialogViewModel() {
        // Changes from the invite-code model are forwarded so bindings on this view model refresh.
        _inviteCodeModel.PropertyChanged += InviteCodeModel_PropertyChanged;
        SubmitInviteCodeCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(SubmitInviteCode, GetCanSubmitInviteCode);
        SelectInviteCodeFlowCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(SelectInviteCodeFlow, GetCanSelectInviteCodeFlow);
        ActivationBackCommand = new GalaSoft.MvvmLight.CommandWpf.RelayCommand(ActivationBack, GetCanActivationBack);
    }

    internal Dispatcher Dispatcher { get; set; }

    #region ZalvatroCloudBaseUrl

    /// <summary>
    /// The name/key of the <see cref="ZalvatroCloudBaseUrl"/> property.
    /// </summary>
    public const string ZalvatroCloudBaseUrlPropertyName = "ZalvatroCloudBaseUrl";

    string _zalvatroCloudBaseUrl;

    /// <summary>
    /// The cloud base URL.
    /// </summary>
    public string ZalvatroCloudBaseUrl {
        get {
            return _zalvatroCloudBaseUrl;
        }
        set {
            if (_zalvatroCloudBaseUrl != value) {
                _zalvatroCloudBaseUrl = value;
                RaisePropertyChanged(ZalvatroCloudBaseUrlPropertyName);
            }
        }
    }
    #endregion

    #region SubmitInviteCodeCommand

    /// <summary>
    /// Submits the current invite code in <see cref="InviteCode"/>.
    /// </summary>
    public ICommand SubmitInviteCodeCommand { get; }
    #endregion

    #region SelectInviteCodeFlowCommand

    /// <summary>
    /// Causes the flow to switch to <see cref="DeviceActivationViewModelFlowState.InviteCode"/>.
    /// </summary>
    public ICommand SelectInviteCodeFlowCommand { get; }
    #endregion

    #region ActivationBackCommand

    /// <summary>
    /// Causes the flow to switch back to <see cref="DeviceActivationViewModelFlowState.InviteCode"/>.
    /// </summary>
    public ICommand ActivationBackCommand { get; }
    #endregion

    /// <summary>
    /// The name/key of the <see cref="DidActivateWithoutOperation"/> property.
    /// </summary>
    public const string DidActivateWithoutOperationPropertyName = "DidActivateWithoutOperation";

    /// <summary>
    /// Indicates whether activation succeeded without any user operation.
    /// </summary>
    public bool DidActivateWithoutOperation { get; private set; }

    #region FlowState

    /// <summary>
    /// The name/key of the <see cref="FlowState"/> property.
    /// </summary>
    public const string FlowStatePropertyName = "FlowState";

    DeviceActivationViewModelFlowState _flowState;

    /// <summary>
    /// The flow state of the device activation dialog.
    /// </summary>
    public DeviceActivationViewModelFlowState FlowState {
        get {
            return _flowState;
        }
        set {
            if (_flowState != value) {
                var oldValue = _flowState;
                _flowState = value;
                RaisePropertyChanged(FlowStatePropertyName);
                // CanCancel depends on FlowState, so it is raised here as well.
                RaisePropertyChanged(CanCancelPropertyName);
                // The commands' CanExecute depends on FlowState, so WPF is asked to requery them.
                CommandManager.InvalidateRequerySuggested();

                // Raised after the property notifications so handlers see the new value and the
                // other bindings are already up to date.
                OnFlowStateChanged(new FlowStateChangedEventArgs(oldValue, value));
            }
        }
    }

    /// <summary>
    /// Raises the <see cref="FlowStateChanged"/> event.
    /// </summary>
    /// <param name="e">
    /// Event args.
    /// </param>
    protected virtual void OnFlowStateChanged(FlowStateChangedEventArgs e) {
        FlowStateChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Event args for <see cref="FlowStateChanged"/>.
    /// </summary>
    public class FlowStateChangedEventArgs : EventArgs {
        /// <summary>
        /// The flow state before the change.
        /// </summary>
        public DeviceActivationViewModelFlowState OldValue { get; }

        /// <summary>
        /// The flow state after the change.
        /// </summary>
        public DeviceActivationViewModelFlowState NewValue { get; }

        /// <summary>
        /// Creates an instance.
        /// </summary>
        /// <param name="oldValue">
        /// Indicates <see cref="OldValue"/>.
        /// </param>
        /// <param name="newValue">
        /// Indicates <see cref="NewValue"/>.
        /// </param>
        public FlowStateChangedEventArgs(DeviceActivationViewModelFlowState oldValue, DeviceActivationViewModelFlowState newValue) {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

    /// <summary>
    /// Raised after <see cref="FlowState"/> changes.
    /// </summary>
    /// <remarks>
    /// Handler is called on the thread that modified <see cref="FlowState"/>; typically the UI thread.
    /// </remarks>
    public event EventHandler<FlowStateChangedEventArgs> FlowStateChanged;

    #endregion

    #region SelectInviteCodeFlowCommand

    bool GetCanSelectInviteCodeFlow() {
        return CanActivateLicense;
    }

    void SelectInviteCodeFlow() {
        FlowState = DeviceActivationViewModelFlowState.InviteCode;
    }
    #endregion

    #region CanCancel

    /// <summary>
    /// The name/key of the <see cref="CanCancel"/> property.
    /// </summary>
    public const string CanCancelPropertyName = "CanCancel";

    /// <summary>
    /// Indicates whether the flow can be canceled.
    /// <value>
    /// Can cancel while not yet activated, or after activation fails, but cannot cancel after success.
    /// </value>
    /// </summary>
    public bool CanCancel {
        get {
            // Example: in Activation with Success, both terms are false, so Cancel is disabled; in
            // InviteCode, or in Activation with Error, it stays enabled.
            return (FlowState != DeviceActivationViewModelFlowState.Activation) || (ActivationState != DeviceActivationViewModelActivationState.Success);
        }
    }
    #endregion

    DeviceActivationViewModelActivationMethod _howActivating;

    #region LicenseActivator


    ILicenseActivator _licenseActivator;

    /// <summary>
    /// Provides functionality to activate the physical device.
    /// </summary>
    public ILicenseActivator LicenseActivator {
        get {
            return _licenseActivator;
        }
        set {
            if (_licenseActivator != value) {
                // The handler is detached from the old activator so it cannot keep driving this
                // view model after being replaced.
                if (_licenseActivator != null) {
                    _licenseActivator.ActivatedWithoutOperation -= LicenseActivator_ActivatedWithoutOperation;
                }
                _licenseActivator = value;
                if (_licenseActivator != null) {
                    _licenseActivator.ActivatedWithoutOperation += LicenseActivator_ActivatedWithoutOperation;
                }
                // CanActivateLicense depends on this property, which gates the submit and select
                // commands.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    void LicenseActivator_ActivatedWithoutOperation(object sender, EventArgs e) {
        // The activator may raise its event on any thread, and state changes must run on the UI
        // thread because they raise binding notifications and start animations.
        if (Dispatcher.CheckAccess()) {
            HandleActivatedWithoutOperation();
        } else {
            Dispatcher.BeginInvoke(new Action(HandleActivatedWithoutOperation));
        }
    }

    /// <summary>
    /// The order matters: BeginActivation switches to the Activation state first, since
    /// SetActivationSuccess throws otherwise.
    /// </summary>
    void HandleActivatedWithoutOperation() {
        BeginActivation(
            "Self-activating...",
            DeviceActivationViewModelActivationMethod.HardwareNumbers
            );
        DidActivateWithoutOperation = true;
        // The dialog listens for this name to close itself after a short delay.
        RaisePropertyChanged(DidActivateWithoutOperationPropertyName);
        SetActivationSuccess("Successfully self-activated");
    }

    #endregion

    #region ActivationState

    /// <summary>
    /// The name/key of the <see cref="ActivationState"/> property.
    /// </summary>
    public const string ActivationStatePropertyName = "ActivationState";

    /// <summary>
    /// The name/key of the <see cref="IsActivationExecuting"/> property.
    /// </summary>
    public const string IsActivationExecutingPropertyName = "IsActivationExecuting";

    DeviceActivationViewModelActivationState _activationState;

    /// <summary>
    /// Indicates the current state of activation.
    /// </summary>
    public DeviceActivationViewModelActivationState ActivationState {
        get {
            return _activationState;
        }
        private set {
            if (_activationState != value) {
                _activationState = value;
                // CanCancel and IsActivationExecuting are derived from this state, so they are
                // raised together with it.
                RaisePropertyChanged(CanCancelPropertyName);
                RaisePropertyChanged(ActivationStatePropertyName);
                RaisePropertyChanged(IsActivationExecutingPropertyName);
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    /// <summary>
    /// Convenience method for <see cref="ActivationState"/>.
    /// </summary>
    public bool IsActivationExecuting {
        get {
            return ActivationState == DeviceActivationViewModelActivationState.Executing;
        }
    }
    #endregion

    #region ActivationMessage

    /// <summary>
    /// The name/key of the <see cref="ActivationMessage"/> property.
    /// </summary>
    public const string ActivationMessagePropertyName = "ActivationMessage";

    string _activationMessage;

    /// <summary>
    /// Describes the progress or result of the current activation; only set during/after activation.
    /// </summary>
    public string ActivationMessage {
        get {
            return _activationMessage;
        }
        private set {
            if (_activationMessage != value) {
                _activationMessage = value;
                RaisePropertyChanged(ActivationMessagePropertyName);
            }
        }
    }
    #endregion

    readonly InviteCodeModel _inviteCodeModel = new InviteCodeModel();

    void InviteCodeModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        switch (e.PropertyName) {
            case nameof(InviteCodeModel.InviteCode): {
                RaisePropertyChanged(nameof(InviteCode));
                break;
            }
            case nameof(InviteCodeModel.IsInviteCodeComplete): {
                RaisePropertyChanged(nameof(IsInviteCodeComplete));
                CommandManager.InvalidateRequerySuggested();
                break;
            }
        }
    }

    /// <summary>
    /// The required length of an invite code.
    /// </summary>
    public int InviteCodeLength => _inviteCodeModel.InviteCodeLength;

    /// <summary>
    /// The invite code.
    /// </summary>
    public string InviteCode {
        get {
            return _inviteCodeModel.InviteCode;
        }
        set {
            _inviteCodeModel.InviteCode = value;
        }
    }

    /// <summary>
    /// Indicates whether <see cref="InviteCode"/> contains enough valid characters.
    /// </summary>
    public bool IsInviteCodeComplete => _inviteCodeModel.IsInviteCodeComplete;

    void BeginActivation(string message, DeviceActivationViewModelActivationMethod howActivating) {
        FlowState = DeviceActivationViewModelFlowState.Activation;
        ActivationState = DeviceActivationViewModelActivationState.Executing;
        ActivationMessage = message;
        _howActivating = howActivating;
    }

    /// <summary>
    /// Guards the success and error setters so results only apply while the Activation panel is
    /// showing.
    /// </summary>
    void AssertActivating() {
        if (FlowState != DeviceActivationViewModelFlowState.Activation) {
            throw new InvalidOperationException($"Cannot set activation success: FlowState should be {DeviceActivationViewModelFlowState.Activation} but instead is {FlowState}");
        }
    }

    void SetActivationError(string message) {
        AssertActivating();

        ActivationState = DeviceActivationViewModelActivationState.Error;
        ActivationMessage = message;
    }

    void SetActivationSuccess(string message) {
        AssertActivating();

        ActivationState = DeviceActivationViewModelActivationState.Success;
        ActivationMessage = message;
    }

    void ReportUnexpectedActivationError(Exception ex) {
        Logging.Logger.Error("Unexpected error activating device.", ex);
        SetActivationError("An error occurred during activation. See log file for details.");
    }

    bool GetCanSubmitInviteCode() {
        return FlowState == DeviceActivationViewModelFlowState.InviteCode
            && CanActivateLicense
            && IsInviteCodeComplete;
    }

    /// <summary>
    /// Async void is used because RelayCommand takes an Action; ActivateLicenseAsync catches
    /// everything, so no exception escapes here.
    /// </summary>
    async void SubmitInviteCode() {
        await ActivateLicenseAsync(DeviceActivationViewModelActivationMethod.InviteCode);
    }

    async Task ActivateLicenseAsync(DeviceActivationViewModelActivationMethod method) {
        // Runs before the try block, so a failure anywhere inside it still finds FlowState set to
        // Activation when reporting the error.
        BeginActivation(
            "Activating...",
            method
            );
        try {
            // Only the InviteCode method can build an operation; any other method throws, and that
            // exception surfaces as the error message.
            var operation = CreateActivationOperation(method);
            LicenseActivator.Activate(operation);
            await operation.Task;
            SetActivationSuccess("Successfully activated");
        } catch (Exception ex) {
            SetActivationError(ex.Message);
        }
    }

    LicenseActivationOperation CreateActivationOperation(DeviceActivationViewModelActivationMethod method) {
        switch (method) {
            default:
                throw new InvalidOperationException($"Cannot create {nameof(LicenseActivationOperation)}: unexpected {nameof(method)} value {method}");
            case DeviceActivationViewModelActivationMethod.InviteCode: {
                return LicenseActivationOperation.CreateCloud(InviteCode);
            }
        }
    }

    bool CanActivateLicense {
        get {
            return LicenseActivator != null;
        }
    }

    void ActivationBack() {
        // Back is only defined for the invite-code method; the self-activation method has no
        // earlier step to go back to.
        switch (_howActivating) {
            default: {
                throw new InvalidOperationException($"Cannot perform {nameof(ActivationBack)}: unexpected {nameof(_howActivating)} value {_howActivating}");
            }
            case DeviceActivationViewModelActivationMethod.InviteCode: {
                SelectInviteCodeFlow();
                break;
            }
        }
    }

    bool GetCanActivationBack() {
        // Back is only offered after an error, so a success or a running activation cannot be
        // undone.
        return FlowState == DeviceActivationViewModelFlowState.Activation
            && ActivationState == DeviceActivationViewModelActivationState.Error;
    }

    public Color ActivateButtonEnabledBackgroundColor => (Color) global::System.Windows.Media.ColorConverter.ConvertFromString("#FF00A7F7");
    public Color ActivateButtonDisabledBackgroundColor => (Color) global::System.Windows.Media.ColorConverter.ConvertFromString("#EEE");
    public Color ActivateButtonEnabledForegroundColor => (Color) global::System.Windows.Media.ColorConverter.ConvertFromString("#FFF");
    public Color ActivateButtonDisabledForegroundColor => (Color) global::System.Windows.Media.ColorConverter.ConvertFromString("#888");
}
