/*
 * Code-behind for a modal activation window driven by a DeviceActivationDialogViewModel held in
 * DataContext. On Loaded it attaches animators to three buttons, subscribes to the view model's
 * property and flow-state events, shows the current flow panel without animation, and checks
 * whether activation already happened without user input. Later flow-state changes slide the old
 * and new panels in a direction given by enum order. When the view model reports activation
 * without user input, the window sets DialogResult two seconds later, which ends ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Threading.Tasks;

namespace ZalvaTro.WpfBridge;

/// <summary>
/// Modal window for activating a device.
/// </summary>
public partial class DeviceActivationDialog : Window, ZalvaTro.ContentPlayerShared.IDeviceActivationControl {
    /// <summary>
    /// Creates an instance of <see cref="DeviceActivationDialog"/>.
    /// </summary>
    public DeviceActivationDialog() {
        InitializeComponent();

        this.Loaded += DeviceActivationDialog_Loaded;
        // The view model uses this Dispatcher to run its activator callback on the UI thread when
        // that callback arrives on another thread.
        this.ViewModel.Dispatcher = this.Dispatcher;
    }

    /// <summary>
    /// The core waits on the activation: the dialog is shown modally (Submit sets DialogResult).
    /// </summary>
    void ZalvaTro.ContentPlayerShared.IDeviceActivationControl.Show() {
        // ShowDialog blocks the caller until DialogResult is set or the window closes.
        this.ShowDialog();
    }

    /// <summary>
    /// The dialog's <see cref="DeviceActivationDialogViewModel"/>.
    /// </summary>
    public DeviceActivationDialogViewModel ViewModel => (DeviceActivationDialogViewModel) DataContext;

    void DeviceActivationDialog_Loaded(object sender, RoutedEventArgs e) {
        ConfigureButtonToAnimateColorsWhenIsEnabledChanges(_inviteCodeNextButton);
        ConfigureButtonToAnimateVisibilityWhenIsEnabledChanges(_submitButton);
        ConfigureButtonToAnimateVisibilityWhenIsEnabledChanges(_activationBackButton);

        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
        ViewModel.FlowStateChanged += ViewModel_FlowStateChanged;

        // A null old panel takes the initial-state branch: the panel is shown instantly, and the
        // text box is focused if it is the invite-code panel.
        HandleFlowStatePanelChangeStatic(null, PanelFromFlowState(ViewModel.FlowState));
        SubmitIfActivatedWithoutOperation();
    }

    void ConfigureButtonToAnimateColorsWhenIsEnabledChanges(Button b) {
        var animator = new ControlAnimator(
            b,
            ViewModel.ActivateButtonEnabledForegroundColor,
            ViewModel.ActivateButtonDisabledForegroundColor,
            ViewModel.ActivateButtonEnabledBackgroundColor,
            ViewModel.ActivateButtonDisabledBackgroundColor
            );
        animator.AnimationCompleted += ControlAnimator_ColorAnimationCompleted;
    }

    void ConfigureButtonToAnimateVisibilityWhenIsEnabledChanges(Button b) {
        var animator = new ControlAnimator(b);
        animator.AnimationCompleted += ControlAnimator_VisibilityAnimationCompleted;
    }

    void ControlAnimator_ColorAnimationCompleted(object sender, EventArgs e) {
        var animator = (ControlAnimator) sender;
        // After a colour animation, only the invite-code Next button takes focus, and only while
        // it is enabled.
        if (animator.Control == _inviteCodeNextButton) {
            FocusElementIfEnabled(animator.Control);
        }
    }

    void ControlAnimator_VisibilityAnimationCompleted(object sender, EventArgs e) {
        var animator = (ControlAnimator) sender;
        FocusElementIfEnabled(animator.Control);
    }

    void FocusElementIfEnabled(UIElement element) {
        if (element.IsEnabled) {
            element.Focus();
        }
    }

    void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
        switch (e.PropertyName) {
            case DeviceActivationDialogViewModel.DidActivateWithoutOperationPropertyName: {
                SubmitIfActivatedWithoutOperation();
                break;
            }
        }
    }

    void ViewModel_FlowStateChanged(object sender, DeviceActivationDialogViewModel.FlowStateChangedEventArgs e) {
        HandleFlowStatePanelChangeAnimated(e.OldValue, e.NewValue);
    }

    /// <summary>
    /// Every other flow state maps to null, which the handlers treat as an end state (hide the old
    /// panel) or as nothing to show.
    /// </summary>
    FrameworkElement PanelFromFlowState(DeviceActivationViewModelFlowState state) {
        switch (state) {
            case DeviceActivationViewModelFlowState.InviteCode: {
                return _inviteCodePanel;
            }
            case DeviceActivationViewModelFlowState.Activation: {
                return _activationPanel;
            }
            default: {
                return null;
            }
        }
    }

    // Handles a flow-state change by immediately showing/hiding panels; does not animate.
    void HandleFlowStatePanelChangeStatic(FrameworkElement oldPanel, FrameworkElement newPanel) {
        if (oldPanel == null) {
            if (newPanel != null) {
                // Initial state.
                newPanel.Visibility = Visibility.Visible;
                HandleFlowStatePanelShown(newPanel);
            }
        } else {
            if (newPanel == null) {
                // End state.
                oldPanel.Visibility = Visibility.Hidden;
            } else {
                // Normal state change.
                oldPanel.Visibility = Visibility.Hidden;
                newPanel.Visibility = Visibility.Visible;
                HandleFlowStatePanelShown(newPanel);
            }
        }
    }

    // Handles a flow-state change by animating panels.
    void HandleFlowStatePanelChangeAnimated(DeviceActivationViewModelFlowState oldState, DeviceActivationViewModelFlowState newState) {
        // An unchanged state would otherwise slide a panel out and back in over itself.
        if (oldState == newState) {
            return;
        }

        var oldPanel = PanelFromFlowState(oldState);
        var newPanel = PanelFromFlowState(newState);

        if (oldPanel == null) {
            if (newPanel != null) {
                // Initial state.
                newPanel.Visibility = Visibility.Visible;
                HandleFlowStatePanelShown(newPanel);
            }
        } else {
            if (newPanel == null) {
                // End state.
                oldPanel.Visibility = Visibility.Hidden;
            } else {
                // Normal state change.
                var direction = DirectionFromFlowStateChange(oldState, newState);
                // This window is the container, so the slide distance is its current width. The
                // old panel slides out and the new one slides in the same direction.
                new FlowPanelSlider(oldPanel, this).ExecuteOut(direction);
                new FlowPanelSlider(newPanel, this).ExecuteIn(direction);
                HandleFlowStatePanelShown(newPanel);
            }
        }
    }

    void HandleFlowStatePanelShown(FrameworkElement newPanel) {
        if (newPanel == _inviteCodePanel) {
            _inviteCodeTextBox.Focus();
        }
    }

    SlideDirection DirectionFromFlowStateChange(DeviceActivationViewModelFlowState oldState, DeviceActivationViewModelFlowState newState) {
        // Moving to an equal or higher enum value slides left. Moving back to a lower value slides
        // right.
        if (oldState <= newState) {
            return SlideDirection.HorizontalLeft;
        } else {
            return SlideDirection.HorizontalRight;
        }
    }

    void SubmitIfActivatedWithoutOperation() {
        if (ViewModel.DidActivateWithoutOperation) {
            DelayAndSubmit();
        }
    }

    async Task DelayAndSubmit() {
        // The close happens two seconds after the flag is seen.
        await Task.Delay(TimeSpan.FromSeconds(2));
        Submit();
    }

    void _submitButton_Click(object sender, RoutedEventArgs e) {
        Submit();
    }

    void Submit() {
        // Setting DialogResult to true on a window shown with ShowDialog closes it, and ShowDialog
        // returns true.
        this.DialogResult = true;
    }
}
