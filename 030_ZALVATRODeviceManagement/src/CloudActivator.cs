using System.Text;
using System.Text.Json;
using ContentManager.Util;
using ZALVATRO.CloudClient;
using ZALVATRO.UtilWebApiClient;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Abstracts the certificate provisioning behavior of IoT Things prior to activation.
/// </summary>
public abstract class CloudActivator
{
    private readonly string _playerVersion;
    private readonly MqttConnectionType _mqttConnectionType;

    /// <summary>
    /// Initializes a new instance of <see cref="CloudActivator"/>.
    /// </summary>
    /// <param name="playerVersion">The current build version of the player application.</param>
    /// <param name="mqttConnectionType">The intended way to connect to MQTT.</param>
    protected CloudActivator(string playerVersion, MqttConnectionType mqttConnectionType)
    {
        _playerVersion = playerVersion;
        _mqttConnectionType = mqttConnectionType;
    }

    /// <summary>
    /// Defines the request body used to create a device unique certificate.
    /// </summary>
    protected abstract IDictionary<string, object> CertificateContent { get; }

    /// <summary>
    /// Handles device certificate creation as a pre-registration step.
    /// </summary>
    /// <returns>The response of the certification creation (both successful and otherwise).</returns>
    internal async Task<ActivationResponse> ExecuteAsync(IHttpClientFactory httpClientFactory)
    {
        // The abstract body is read once per call, so subclasses may compute it freshly each time.
        return await CreateCertificate(CertificateContent, httpClientFactory).ConfigureAwait(false);
    }

    /// <summary>
    /// Calls out to ZALVATRO.Cloud to receive certificate authorization for IoT access.
    /// </summary>
    /// <param name="content">Allows request body to be tailored.</param>
    private async Task<ActivationResponse> CreateCertificate(IEnumerable<KeyValuePair<string, object>> content, IHttpClientFactory httpClientFactory)
    {
        // Assumes EffectiveBaseUrl ends with a slash, since the path is appended directly.
        var url = $"{Settings.EffectiveBaseUrl}certificates/";
        var attributes = new PlayerAttributes(_playerVersion);
        var requestContent = CreateJsonContent(ContentForCreateCertificate(content, attributes));
        using var client = httpClientFactory.GetHttpClient(Settings.EffectiveBaseUrl);

        var response = await client.PostAsync(url, requestContent).ConfigureAwait(false);

        var result = await HandleCreateCertificateResponse(response, attributes).ConfigureAwait(false);
        // Parse and the non-201 branches either return a value or throw, so this stays true in
        // practice.
        if (result != null)
        {
            result.RequestAttributes = attributes;
        }
        
        return result!;
    }
    
    private static StringContent CreateJsonContent(object obj)
    {
        return CreateJsonContent(JsonSerializer.Serialize(obj));
    }
    private static StringContent CreateJsonContent(string json)
    {
        return new StringContent(json, Encoding.UTF8, "application/json");
    }

    private IDictionary<string, object> ContentForCreateCertificate(
        IEnumerable<KeyValuePair<string, object>> baseContent,
        PlayerAttributes attributes)
    {
        // Copied so the fixed keys below override any same-named keys from the subclass without
        // changing its dictionary.
        var result = baseContent.ToDictionary(kv => kv.Key, kv => kv.Value);
        result["deviceName"] = Environment.MachineName;
        // Sent as the enum name, for example "WebSocket".
        result["mqttConnectionType"] = _mqttConnectionType.ToString();
        result["attributes"] = CloudClient.PlayerAttributesContent(attributes);

        return result;
    }

    /// <summary>
    /// Interprets the response to a certificate creation request.
    /// </summary>
    private async Task<ActivationResponse> HandleCreateCertificateResponse(
        HttpResponseMessage response,
        PlayerAttributes attributes)
    {
        // The body is read before the status is checked because every branch, including errors,
        // needs it.
        var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
        JsonElement responseBody;
        try
        {
            responseBody = JsonSerializer.Deserialize<JsonElement>(content);
        }
        catch
        {
            var msg = $"Unsuccessful status returned ({response.StatusCode}): " +
                      $"reason phrase={response.ReasonPhrase}: " + content;
            throw new BasicHttpResponseException(response.StatusCode, false, msg);
        }

        // Only 201 counts as success; 404 and 422 are expected refusals returned as values, and
        // every other status, including 200, throws.
        switch ((int)response.StatusCode)
        {
            case 201:
                return ActivationSuccess.Parse(responseBody, _mqttConnectionType);
            case 404:
            case 422:
                return ActivationFailure.Parse(responseBody, response.StatusCode);
            default:
                throw new CloudException(responseBody, response.RequestMessage!.RequestUri!, response.StatusCode);
        }
    }
}
