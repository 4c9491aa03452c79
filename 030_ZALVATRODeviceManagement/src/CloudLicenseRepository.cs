using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using ContentManager.Util;

namespace ZALVATRO.DeviceManagement;

/// <summary>
/// Stores a <see cref="CloudLicense"/>'s configuration.
/// </summary>
internal interface ICloudLicenseRepository
{
    /// <summary>
    /// Null when no licence is stored.
    /// </summary>
    IotClientConfiguration? Read();

    void Write(IotClientConfiguration config);

    void Delete(IotClientConfiguration config);

    string ProtectCertPassword(string certPassword);
}

/// <summary>
/// Keeps a licence's client certificate; it may add what it needs to find it again to the licence's
/// JSON (<paramref name="dict"/> on write, <paramref name="json"/> on read).
/// </summary>
public interface ICloudLicenseCertificateRepository
{
    X509Certificate2 Read(JsonElement json, string certPassword);

    void Write(X509Certificate2 clientCert, IDictionary<string, object> dict, string certPassword);

    void Erase(X509Certificate2 clientCert);
}

/// <summary>
/// Keeps the licence as a JSON file in the cloud state folder. The certificate password is stored
/// only in its protected form, and the certificate itself is left to the certificate repository.
/// </summary>
internal class CloudLicenseRepository : ICloudLicenseRepository
{
    private const string FileName = "CloudLicense.json";

    private readonly string _filePath;
    private readonly IDataProtector _dataProtector;
    private readonly ICloudLicenseCertificateRepository _certRepo;

    public CloudLicenseRepository(string folderPath, IDataProtector dataProtector, ICloudLicenseCertificateRepository certRepo)
    {
        _filePath = Path.Combine(folderPath ?? throw new ArgumentNullException(nameof(folderPath)), FileName);
        _dataProtector = dataProtector ?? throw new ArgumentNullException(nameof(dataProtector));
        _certRepo = certRepo ?? throw new ArgumentNullException(nameof(certRepo));
    }

    public string ProtectCertPassword(string certPassword) => _dataProtector.Protect(certPassword);

    public IotClientConfiguration? Read()
    {
        if (!File.Exists(_filePath))
        {
            return null;
        }

        var json = JsonSerializer.Deserialize<JsonElement>(File.ReadAllText(_filePath));
        json.TryGetString("deviceName", out var deviceName);
        json.TryGetString("attributesFingerprint", out var fingerprint);
        uint? brokerPort = json.TryGetProperty("brokerPort", out var portEl) && portEl.ValueKind == JsonValueKind.Number
            ? portEl.GetUInt32() : null;
        string protectedCertPassword = json.GetNonEmptyString("certPassword");

        var config = new IotClientConfiguration(
            json.GetNonEmptyString("endpointAddress"),
            brokerPort,
            json.GetNonEmptyString("deviceId"),
            deviceName,
            json.GetNonEmptyString("companyId"),
            protectedCertPassword,
            fingerprint);
        config.ClientCertificate = _certRepo.Read(json, _dataProtector.Unprotect(protectedCertPassword));

        if (json.TryGetProperty("webSocket", out var ws) && ws.ValueKind == JsonValueKind.Object)
        {
            ws.TryGetString("credentialsProviderEndpointAddress", out var endpoint);
            ws.TryGetString("roleAlias", out var roleAlias);
            ws.TryGetString("awsRegion", out var awsRegion);
            config.WebSocketConfiguration = new WebSocketConfiguration(endpoint, roleAlias, awsRegion);
        }

        return config;
    }

    public void Write(IotClientConfiguration config)
    {
        var dict = new Dictionary<string, object>
        {
            ["endpointAddress"] = config.EndpointAddress,
            ["brokerPort"] = config.BrokerPort,
            ["deviceId"] = config.DeviceId,
            ["companyId"] = config.CompanyId,
            ["certPassword"] = config.ProtectedCertPassword
        };
        if (config.DeviceName != null)
        {
            dict["deviceName"] = config.DeviceName;
        }
        if (config.AttributesFingerprint != null)
        {
            dict["attributesFingerprint"] = config.AttributesFingerprint;
        }
        if (config.WebSocketConfiguration is { } ws)
        {
            dict["webSocket"] = new Dictionary<string, string?>
            {
                ["credentialsProviderEndpointAddress"] = ws.CredentialsProviderEndpointAddress,
                ["roleAlias"] = ws.RoleAlias,
                ["awsRegion"] = ws.AwsRegion
            };
        }

        var cert = config.ClientCertificate ?? throw new ArgumentException("The configuration holds no client certificate.", nameof(config));
        _certRepo.Write(cert, dict, _dataProtector.Unprotect(config.ProtectedCertPassword));

        Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
        File.WriteAllText(_filePath, JsonSerializer.Serialize(dict));
    }

    public void Delete(IotClientConfiguration config)
    {
        if (config.ClientCertificate != null)
        {
            _certRepo.Erase(config.ClientCertificate);
        }

        File.Delete(_filePath);
    }
}
