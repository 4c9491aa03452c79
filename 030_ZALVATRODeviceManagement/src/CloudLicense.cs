/*
 * Holds the device's cloud client configuration in memory and keeps a license repository in step
 * with it. One constructor loads a saved configuration. The other builds one from an activation
 * response and saves it. Either constructor leaves the configuration null when that fails. A null
 * configuration reads as Expired, which blocks CreateClient, and a present one reads as Activated.
 * Deactivate, UseWebSocket and UpdatePlayerAttributes first change the in-memory configuration and
 * then delete or rewrite the stored copy.
 */
using ZALVATRO.CloudClient;
using ZALVATRO.UtilWebApiClient;
using System;
using System.Security.Cryptography;

namespace ZALVATRO.DeviceManagement;

class CloudLicense {
    private readonly ICloudLicenseRepository _repo;
    private IotClientConfiguration? _iotClientConfig;
        
    /// <summary>
    /// A failed read is logged rather than thrown and leaves the license Expired, so callers can
    /// still check LicenseState.
    /// </summary>
    public CloudLicense(ICloudLicenseRepository repo) {
        _repo = repo ?? throw new ArgumentNullException(nameof(repo));

        try {
            _iotClientConfig = _repo.Read();
        } catch (Exception ex) {
            Logging.Logger.Error("Error loading Cloud license configuration from repository.", ex);
            _iotClientConfig = null;
        }
    }

    public CloudLicense(ICloudLicenseRepository repo, ActivationSuccess activationSuccess) {
        _repo = repo ?? throw new ArgumentNullException(nameof(repo));

        if (activationSuccess == null) {
            throw new ArgumentNullException(nameof(activationSuccess));
        }

        // If Write throws after the configuration is built, the in-memory copy is dropped too, so
        // this constructor never keeps a configuration the repository did not accept.
        try {
            _iotClientConfig = ConfigFromActivation(activationSuccess);
            _repo.Write(_iotClientConfig);
        } catch (Exception ex) {
            Logging.Logger.Error("Error loading cloud license configuration from activator response.", ex);
            _iotClientConfig = null;
        }
    }

    /// <summary>
    /// Only the protected form of the 16-character password goes into the configuration. The plain
    /// one is used here to build the PFX and to load the certificate from it. A null
    /// CloudAttributes dictionary or a missing "name" key leaves the device name null.
    /// </summary>
    private IotClientConfiguration ConfigFromActivation(ActivationSuccess activationSuccess) {
        string? deviceName;
        if (activationSuccess.CloudAttributes == null) {
            deviceName = null;
        } else {
            activationSuccess.CloudAttributes.TryGetValue("name", out deviceName);
        }

        string certPassword = GetRandomString(16);
        string protectedCertPassword = _repo.ProtectCertPassword(certPassword);
        byte[] pfx = ContentManager.Util.CryptoUtil.ConvertToPfx(activationSuccess.Certificate.CertificatePem, activationSuccess.Certificate.PrivateKey, certPassword);

        IotClientConfiguration config = new(
            activationSuccess.EndpointAddress,
            null,
            activationSuccess.Thing.ThingName,
            deviceName,
            activationSuccess.Thing.Attributes["companyId"],
            protectedCertPassword,
            AttributesFingerprint(activationSuccess.RequestAttributes)) {
            ClientCertificate = IotClientConfiguration.CertficateFromBytes(pfx, certPassword),
            WebSocketConfiguration = activationSuccess.WebSocketConfiguration
        };

        return config;
    }

    /// <summary>
    /// Each character uses 8 random bytes read as a ulong and reduced modulo the 62-character
    /// alphabet. For length 16 that is 128 bytes, and bytes 8 to 15 give the second character.
    /// </summary>
    private static string GetRandomString(int length) {
        char[] chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789".ToCharArray();
        byte[] data = RandomNumberGenerator.GetBytes(length * 8);

        char[] result = new char[length];
        for (int i = 0; i < length; i++) {
            ulong rand = BitConverter.ToUInt64(data, i * 8);
            result[i] = chars[rand % (uint)chars.Length];
        }

        return new String(result);
    }

    public string? DeviceId => _iotClientConfig?.DeviceId;
    public string? DeviceName => _iotClientConfig?.DeviceName;

    public string? CompanyId => _iotClientConfig?.CompanyId;

    /// <summary>
    /// For company c1 and device d1 this gives "c1/d1".
    /// </summary>
    public string? InstallationSerial => _iotClientConfig is null ? null : CompanyId + "/" + DeviceId;

    internal CloudLicenseState LicenseState => _iotClientConfig is null ? CloudLicenseState.Expired : CloudLicenseState.Activated;        

    internal CloudClient CreateClient(ICommandExecutorFactory commandExecutorFactory, IMqttClientFactory mqttClientFactory, IHttpClientFactory httpClientFactory) {
        if (LicenseState != CloudLicenseState.Activated) {
            throw new InvalidOperationException("License must be activated to create a CloudClient.");
        }
            
        return new CloudClient(_iotClientConfig!, commandExecutorFactory, mqttClientFactory, httpClientFactory);
    }

    /// <summary>
    /// The field is cleared before Delete runs, so the license reads as Expired even if deleting
    /// the stored copy throws.
    /// </summary>
    internal void Deactivate() {
        IotClientConfiguration? deletedConfig = _iotClientConfig;

        _iotClientConfig = null;

        if (deletedConfig != null) {
            _repo.Delete(deletedConfig);
        }
    }

    /// <summary>
    /// This property and UseWebSocket need an activated license: with a null configuration the
    /// null-forgiving access throws NullReferenceException.
    /// </summary>
    public MqttConnectionType MqttConnectionType => _iotClientConfig!.MqttConnectionType;

    public void UseWebSocket(WebSocketConfiguration config) {
        if (config is null) {
            throw new ArgumentNullException(nameof(config));
        }

        _iotClientConfig!.WebSocketConfiguration = config;
        _repo.Write(_iotClientConfig);
    }

    /// <summary>
    /// Updates the player attributes in the device configuration from the most recent activation sequence and writes them to disk
    /// </summary>
    /// <param name="attributes"></param>
    /// <returns>
    /// True if the configuration passed in has different attributes than the current device configuration, and the
    /// configuration in memory and on disk has been updated. Otherwise false and no changes made.
    /// </returns>
    public bool UpdatePlayerAttributes(PlayerAttributes attributes) {
        if (_iotClientConfig is null) {
            return false;
        }

        // Null attributes give a null fingerprint, and String.Equals treats two nulls as equal. So
        // passing null while the stored fingerprint is also null returns false without writing.
        string? attributesFingerprint = AttributesFingerprint(attributes);
        if (String.Equals(attributesFingerprint, _iotClientConfig.AttributesFingerprint,
                StringComparison.OrdinalIgnoreCase)) {
            return false;
        }

        _iotClientConfig.AttributesFingerprint = attributesFingerprint;
        _repo.Write(_iotClientConfig);
        return true;
    }
        
    private static string? AttributesFingerprint(PlayerAttributes? attributes) {
        if (attributes is null) {
            return null;
        }

        return attributes.Fingerprint.ToString("x2");
    }
}
