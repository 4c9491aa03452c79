namespace ZALVATRO.DeviceManagement;

/// <summary>
/// An MQTT topic name. Equal to another topic or to a string of the same text.
/// </summary>
internal sealed class MqttTopic
{
    private readonly string _name;

    public MqttTopic(string name)
    {
        _name = name ?? throw new ArgumentNullException(nameof(name));
    }

    public override string ToString() => _name;

    public override bool Equals(object? obj)
    {
        return obj switch
        {
            MqttTopic topic => string.Equals(_name, topic._name, StringComparison.Ordinal),
            string name => string.Equals(_name, name, StringComparison.Ordinal),
            _ => false
        };
    }

    public override int GetHashCode() => _name.GetHashCode();
}

/// <summary>
/// The topics of the device cloud: company-wide ones under "companies/{companyId}", and the device
/// shadow's under "$aws/things/{deviceId}/shadow".
/// </summary>
internal static class Topics
{
    private static MqttTopic CompanyTopic(string companyId, string suffix) => new($"companies/{companyId}/{suffix}");

    private static MqttTopic ShadowTopic(string deviceId, string suffix) => new($"$aws/things/{deviceId}/shadow/{suffix}");

    public static MqttTopic Company(string companyId) => new($"companies/{companyId}");

    public static MqttTopic Device(string companyId, string deviceId) => CompanyTopic(companyId, "devices/" + deviceId);

    public static MqttTopic Attributes(string companyId) => CompanyTopic(companyId, "attributes");

    public static MqttTopic DeviceState(string companyId) => CompanyTopic(companyId, "devicestate");

    public static MqttTopic Logs(string companyId) => CompanyTopic(companyId, "logs");

    public static MqttTopic Request(string companyId) => CompanyTopic(companyId, "request");

    public static MqttTopic Command(string companyId) => CompanyTopic(companyId, "command");

    public static MqttTopic PlayerToPlayer(string companyId) => CompanyTopic(companyId, "playertoplayer");

    public static MqttTopic ShadowUpdate(string deviceId) => ShadowTopic(deviceId, "update");

    public static MqttTopic ShadowUpdateAccepted(string deviceId) => ShadowTopic(deviceId, "update/accepted");

    public static MqttTopic ShadowUpdateDocuments(string deviceId) => ShadowTopic(deviceId, "update/documents");

    public static MqttTopic ShadowUpdateRejected(string deviceId) => ShadowTopic(deviceId, "update/rejected");

    public static MqttTopic ShadowUpdateDelta(string deviceId) => ShadowTopic(deviceId, "update/delta");

    public static MqttTopic ShadowGet(string deviceId) => ShadowTopic(deviceId, "get");

    public static MqttTopic ShadowGetAccepted(string deviceId) => ShadowTopic(deviceId, "get/accepted");

    public static MqttTopic ShadowGetRejected(string deviceId) => ShadowTopic(deviceId, "get/rejected");
}
