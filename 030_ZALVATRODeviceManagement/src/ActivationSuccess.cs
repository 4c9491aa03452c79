/*
 * Builds a successful activation result from a JSON reply and checks that the fields the chosen
 * MQTT connection type needs are present. Parse hands the work to ParseWithErrorMessage, which
 * returns either an error text or null, and Parse turns any error into an exception. Certificate,
 * thing, endpoint address and cloud attributes are needed for every connection type. WebSocket
 * replies also need the credentials-provider settings, and whether those were stored decides
 * MqttConnectionType.
 */
using System.Text.Json;
using ContentManager.Util;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Indicates a successful response to an activation attempt.
/// </summary>
internal class ActivationSuccess : ActivationResponse
{
    public IotActivationThing Thing { get; }
    public IotActivationCertificate Certificate { get; }
    public string EndpointAddress { get; }
    public IDictionary<string, string> CloudAttributes { get; }
    public WebSocketConfiguration? WebSocketConfiguration { get; private set; }

    private ActivationSuccess(
        IotActivationThing thing, IotActivationCertificate cert, string endpointAddress, IDictionary<string, string> cloudAttributes)
    {
        Thing = thing;
        Certificate = cert;
        EndpointAddress = endpointAddress;
        CloudAttributes = cloudAttributes;
    }

    /// <summary>
    /// Reports WebSocket only when parsing stored a WebSocketConfiguration; every other result
    /// reports TlsAlpn.
    /// </summary>
    public MqttConnectionType MqttConnectionType
    {
        get
        {
            return WebSocketConfiguration != null
                ? MqttConnectionType.WebSocket
                : MqttConnectionType.TlsAlpn;
        }
    }

    /// <summary>
    /// Any error text causes an ArgumentException, so a returned instance has passed every check
    /// for the requested connection type.
    /// </summary>
    public static ActivationSuccess Parse(JsonElement jobj, MqttConnectionType mqttConnectionType)
    {
        var msg = ParseWithErrorMessage(jobj, mqttConnectionType, out ActivationSuccess? result);
        if (!string.IsNullOrEmpty(msg))
        {
            throw new ArgumentException(msg, nameof(jobj));
        }

        return result!;
    }
    
    /// <summary>
    /// Checks run in this order: certificate, thing, endpointAddress, cloudAttributes, then the
    /// WebSocket fields. The first failure returns its text, and null means success.
    /// </summary>
    private static string? ParseWithErrorMessage(JsonElement jobj, MqttConnectionType mqttConnectionType, out ActivationSuccess? result)
    {
        if (!jobj.TryGetProperty("certificate", out var jsonCert) || 
            !IotActivationCertificate.TryParse(jsonCert, out var cert))
        {
            result = null;
            return "certificate not supplied";
        }

        if (!jobj.TryGetProperty("thing", out var jsonThing) ||
            !IotActivationThing.TryParse(jsonThing, out var thing))
        {
            result = null;
            return "thing not supplied";
        }

        JsonUtil.TryGetString(jobj, "endpointAddress", out string? endpointAddress);
        if (string.IsNullOrEmpty(endpointAddress))
        {
            result = null;
            return "endpointAddress not supplied";
        }
        
        // cloudAttributes has no error message: GetProperty throws if it is absent, and
        // deserialization throws if a value is not a string.
        var cloudAttributes = JsonSerializer.Deserialize<Dictionary<string, string>>(
            jobj.GetProperty("cloudAttributes").GetRawText());

        // result is assigned before the WebSocket checks, so when those fail it is non-null but
        // has no WebSocketConfiguration; Parse discards it by throwing.
        result = new ActivationSuccess(thing, cert, endpointAddress, cloudAttributes!);

        if (mqttConnectionType == MqttConnectionType.WebSocket)
        {
            JsonUtil.TryGetString(jobj, "credentialsProviderEndpointAddress", out string? credsProviderEndpointAddress);
            if (string.IsNullOrEmpty(credsProviderEndpointAddress))
            {
                return "credentialsProviderEndpointAddress not supplied";
            }
            
            JsonUtil.TryGetString(jobj, "roleAlias", out string? roleAlias);
            if (string.IsNullOrEmpty(roleAlias))
            {
                return "roleAlias not supplied";
            }

            JsonUtil.TryGetString(jobj, "awsRegion", out string? awsRegion);
            if (string.IsNullOrEmpty(awsRegion))
            {
                return "awsRegion not supplied";
            }

            // Reached only when all three values are non-empty.
            result.WebSocketConfiguration = new WebSocketConfiguration(credsProviderEndpointAddress, roleAlias, awsRegion);
        }

        return null;
    }
}
