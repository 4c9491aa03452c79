/*
 * Reports Age as the UTC time elapsed since this instance was created.
 */
using System;

namespace ZALVATRO.DeviceManagement;

public class CloudClientMqttConnectionState {
    private DateTime WhenCreated { get; } = DateTime.UtcNow;

    public TimeSpan Age => DateTime.UtcNow - WhenCreated;
}
