namespace ZalvaTro.WpfBridge;

/// <summary>
/// The pages of the device activation dialog's flow.
/// </summary>
public enum DeviceActivationViewModelFlowState {
    InviteCode,
    Activation
}

/// <summary>
/// How the device is activated.
/// </summary>
public enum DeviceActivationViewModelActivationMethod {
    InviteCode,
    HardwareNumbers
}

/// <summary>
/// The state of a running activation.
/// </summary>
public enum DeviceActivationViewModelActivationState {
    Executing,
    Success,
    Error
}

/// <summary>
/// The direction in which FlowPanelSlider moves one panel out and the next in.
/// </summary>
public enum SlideDirection {
    HorizontalLeft,
    HorizontalRight,
    VerticalUp,
    VerticalDown
}
