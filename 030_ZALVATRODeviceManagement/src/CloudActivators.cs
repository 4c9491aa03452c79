namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Activates with an invite code made in the cloud's web console.
/// </summary>
public class InviteCodeBasedActivator : CloudActivator
{
    private readonly string _inviteCode;

    public InviteCodeBasedActivator(string playerVersion, MqttConnectionType mqttConnectionType, string inviteCode)
        : base(playerVersion, mqttConnectionType)
    {
        _inviteCode = inviteCode ?? throw new ArgumentNullException(nameof(inviteCode));
    }

    protected override IDictionary<string, object> CertificateContent
        => new Dictionary<string, object> { ["inviteCode"] = _inviteCode };
}

/// <summary>
/// Activates with a hardware ID the company registered for the device in the cloud.
/// </summary>
public class HardwareNumberBasedActivator : CloudActivator
{
    private readonly string? _hardwareId;

    /// <param name="hardwareId">The ID to activate with; null for the device's BIOS serial number.</param>
    public HardwareNumberBasedActivator(string playerVersion, MqttConnectionType mqttConnectionType, string? hardwareId = null)
        : base(playerVersion, mqttConnectionType)
    {
        _hardwareId = hardwareId;
    }

    protected override IDictionary<string, object> CertificateContent
        => new Dictionary<string, object> { ["hardwareId"] = _hardwareId ?? PlayerAttributes.DeviceSerialNumber() ?? string.Empty };
}
