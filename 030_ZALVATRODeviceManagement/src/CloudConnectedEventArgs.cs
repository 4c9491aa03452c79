/*
 * Event data carrying an optional, untyped shadow state for a cloud connection event.
 */
using System;

namespace ZALVATRO.DeviceManagement;

public class CloudConnectedEventArgs : EventArgs {
    public object? ShadowState { get; set; }
}
