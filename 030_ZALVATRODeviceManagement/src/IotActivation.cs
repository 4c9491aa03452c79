using System.Text.Json;
using ContentManager.Util;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// The thing the cloud registered for the device: {"thingName", "attributes": {"companyId", ...}}.
/// </summary>
internal class IotActivationThing
{
    private IotActivationThing(string thingName, IDictionary<string, string> attributes)
    {
        ThingName = thingName;
        Attributes = attributes;
    }

    public string ThingName { get; }

    public IDictionary<string, string> Attributes { get; }

    public static bool TryParse(JsonElement json, out IotActivationThing thing)
    {
        thing = null!;
        if (json.ValueKind != JsonValueKind.Object
            || !json.TryGetString("thingName", out var thingName) || string.IsNullOrEmpty(thingName)
            || !json.TryGetProperty("attributes", out var attributesEl) || attributesEl.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        var attributes = attributesEl.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ToString());
        thing = new IotActivationThing(thingName, attributes);
        return true;
    }
}

/// <summary>
/// The device's new client certificate and its private key, both PEM: {"certificatePem", "privateKey"}.
/// </summary>
internal class IotActivationCertificate
{
    private IotActivationCertificate(string certificatePem, string privateKey)
    {
        CertificatePem = certificatePem;
        PrivateKey = privateKey;
    }

    public string CertificatePem { get; }

    public string PrivateKey { get; }

    public static bool TryParse(JsonElement json, out IotActivationCertificate cert)
    {
        cert = null!;
        if (json.ValueKind != JsonValueKind.Object
            || !json.TryGetString("certificatePem", out var pem) || string.IsNullOrEmpty(pem)
            || !json.TryGetString("privateKey", out var key) || string.IsNullOrEmpty(key))
        {
            return false;
        }

        cert = new IotActivationCertificate(pem, key);
        return true;
    }
}
