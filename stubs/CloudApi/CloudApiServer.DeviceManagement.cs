// Stand-in for the cloud REST API, a service that is not here: device activation (a device is registered and
// handed a new client certificate for an invite code or a hardware ID the web console set up), a device's
// status, the move of a device from TLS+ALPN to WebSocket, software update packages, and the storage that
// receives screenshots and log zips (multipart form posts signed with a per-upload signature). Invite codes,
// hardware IDs, device access tokens (sent to devices over MQTT by the real service), update packages and upload
// forms come in through the public methods below.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Asn1.X509;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        private const string Devices = "device-management/v1/companies/{companyId}/devices/{deviceId}";

        private readonly Dictionary<string, Guid> _inviteCodes = new Dictionary<string, Guid>();
        private readonly Dictionary<string, Guid> _hardwareIds = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _deviceTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> _softwarePackages = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, UploadForm> _uploadForms = new Dictionary<string, UploadForm>();

        protected partial class CompanyData
        {
            public Dictionary<string, DeviceRegistration> Registrations { get; } = new Dictionary<string, DeviceRegistration>();
        }

        /// <summary>
        /// What activation recorded for a device beside its DeviceData.
        /// </summary>
        public class DeviceRegistration
        {
            public string MqttConnectionType { get; set; } = string.Empty;
            public JsonObject Attributes { get; set; } = new JsonObject();
            public string? SoftwarePackageId { get; set; }
        }

        private class UploadForm
        {
            public string Key = string.Empty;
            public string Signature = NewToken();
            public byte[]? File;
            public string? FileName;
        }

        /// <summary>
        /// An invite code the web console made: one device of the company may activate with it, once.
        /// </summary>
        public void AddInviteCode(Guid companyId, string inviteCode)
        {
            lock (_lock)
            {
                Company(companyId);
                _inviteCodes[inviteCode] = companyId;
            }
        }

        /// <summary>
        /// A hardware ID the company registered: the device with it may activate.
        /// </summary>
        public void AddHardwareId(Guid companyId, string hardwareId)
        {
            lock (_lock)
            {
                Company(companyId);
                _hardwareIds[hardwareId] = companyId;
            }
        }

        public DeviceRegistration? Registration(Guid companyId, string deviceId)
        {
            lock (_lock)
            {
                return Company(companyId).Registrations.TryGetValue(deviceId, out var registration) ? registration : null;
            }
        }

        /// <summary>
        /// Stands in for the web console changing a device's status, e.g. deleting it ("deleted").
        /// </summary>
        public void SetDeviceStatus(Guid companyId, string deviceId, string status)
        {
            lock (_lock)
            {
                Company(companyId).Devices.First(d => d.DeviceId == deviceId).Status = status;
            }
        }

        /// <summary>
        /// The device access token the service sends an activated device over MQTT; it signs the device's REST calls.
        /// </summary>
        public string IssueDeviceToken(Guid companyId, string deviceId)
        {
            lock (_lock)
            {
                string token = NewToken();
                _deviceTokens[token] = companyId + "/" + deviceId;
                return token;
            }
        }

        /// <summary>
        /// Makes a zip the next software update of the device.
        /// </summary>
        public void SetSoftwareUpdate(Guid companyId, string deviceId, byte[] package)
        {
            lock (_lock)
            {
                var registration = Company(companyId).Registrations[deviceId];
                registration.SoftwarePackageId = Guid.NewGuid().ToString();
                _softwarePackages[registration.SoftwarePackageId] = package;
            }
        }

        /// <summary>
        /// A signed form for one upload under the given key, as the service hands out in a screenshot or log request:
        /// the URL to post to and its fields ("key", "signature").
        /// </summary>
        public (string Url, IDictionary<string, string> Fields) CreateUploadForm(string key)
        {
            lock (_lock)
            {
                var form = new UploadForm { Key = key };
                _uploadForms[key] = form;
                return (BaseUrl + "device-uploads", new Dictionary<string, string> { ["key"] = key, ["signature"] = form.Signature });
            }
        }

        /// <summary>
        /// The file posted for the key, with its file name; null until then.
        /// </summary>
        public (byte[] File, string? FileName)? UploadedFile(string key)
        {
            lock (_lock)
            {
                return _uploadForms.TryGetValue(key, out var form) && form.File != null ? (form.File, form.FileName) : ((byte[], string?)?)null;
            }
        }

        private void AddDeviceManagementRoutes()
        {
            Map("POST", "device-management/certificates", Activate, signedIn: false);
            Map("GET", Devices + "/status", r => WithDevice(r, (company, device) =>
                CloudResponse.Json(new JsonObject { ["status"] = device.Status })), signedIn: false);
            Map("POST", Devices + "/upgrade", r => WithDevice(r, (company, device) =>
            {
                company.Registrations[device.DeviceId].MqttConnectionType = "WebSocket";
                return CloudResponse.Json(WebSocketSettings(new JsonObject()));
            }), signedIn: false);
            Map("GET", Devices + "/software-update", SoftwareUpdateUrl, signedIn: false);
            Map("GET", "software/{packageId}", r => _softwarePackages.TryGetValue(r["packageId"], out var package)
                ? CloudResponse.Bytes(package, "application/zip")
                : CloudResponse.Error(404, "NotFound", "No such package."), signedIn: false);
            Map("POST", "device-uploads", ReceiveFormUpload, signedIn: false);
        }

        /// <summary>
        /// An invite code (used up here) or a registered hardware ID names the company; an unknown one gives 404, a
        /// request without a device name or with an unknown connection type 422, both with a "message".
        /// </summary>
        private CloudResponse Activate(CloudRequest request)
        {
            var body = request.Json();
            string inviteCode = (string?)body["inviteCode"] ?? string.Empty;
            string hardwareId = (string?)body["hardwareId"] ?? string.Empty;
            string deviceName = (string?)body["deviceName"] ?? string.Empty;
            string connectionType = (string?)body["mqttConnectionType"] ?? string.Empty;

            if (deviceName.Length == 0 || (connectionType != "TlsAlpn" && connectionType != "WebSocket"))
            {
                return CloudResponse.Json(new JsonObject { ["message"] = "A device name and a connection type of TlsAlpn or WebSocket are required." }, 422);
            }

            Guid companyId;
            if (inviteCode.Length > 0 && _inviteCodes.TryGetValue(inviteCode, out companyId))
            {
                _inviteCodes.Remove(inviteCode);
            }
            else if (inviteCode.Length > 0 || !_hardwareIds.TryGetValue(hardwareId, out companyId))
            {
                return CloudResponse.Json(new JsonObject { ["message"] = "No device registration matches the request." }, 404);
            }

            var attributes = body["attributes"] as JsonObject ?? new JsonObject();
            body.Remove("attributes");
            var company = Company(companyId);
            var device = new DeviceData { DeviceId = Guid.NewGuid().ToString(), Name = deviceName, Status = "activated" };
            company.Devices.Add(device);
            company.Registrations[device.DeviceId] = new DeviceRegistration
            {
                MqttConnectionType = connectionType,
                Attributes = attributes
            };

            var (certificatePem, privateKeyPem) = NewClientCertificate(device.DeviceId);
            var response = new JsonObject
            {
                ["certificate"] = new JsonObject { ["certificatePem"] = certificatePem, ["privateKey"] = privateKeyPem },
                ["thing"] = new JsonObject
                {
                    ["thingName"] = device.DeviceId,
                    ["attributes"] = new JsonObject { ["companyId"] = companyId.ToString() }
                },
                ["endpointAddress"] = new Uri(BaseUrl).Host,
                ["cloudAttributes"] = new JsonObject { ["name"] = deviceName }
            };
            return CloudResponse.Json(connectionType == "WebSocket" ? WebSocketSettings(response) : response, 201);
        }

        private JsonObject WebSocketSettings(JsonObject json)
        {
            json["credentialsProviderEndpointAddress"] = new Uri(BaseUrl).Host;
            json["roleAlias"] = "device-websocket";
            json["awsRegion"] = "local";
            return json;
        }

        /// <summary>
        /// Needs the device's own access token; 404 when no update is waiting.
        /// </summary>
        private CloudResponse SoftwareUpdateUrl(CloudRequest request) => WithDevice(request, (company, device) =>
        {
            string header = request.Headers["Authorization"] ?? string.Empty;
            string token = header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : string.Empty;
            if (!_deviceTokens.TryGetValue(token, out var owner) || owner != company.Id + "/" + device.DeviceId)
            {
                return CloudResponse.Error(401, "Unauthorized", "The device's access token is required.");
            }
            string? packageId = company.Registrations[device.DeviceId].SoftwarePackageId;
            return packageId == null
                ? CloudResponse.Error(404, "NoUpdate", "No software update is waiting for the device.")
                : CloudResponse.Json(new JsonObject { ["url"] = $"{BaseUrl}software/{packageId}" });
        });

        private CloudResponse WithDevice(CloudRequest request, Func<CompanyData, DeviceData, CloudResponse> action)
        {
            if (Guid.TryParse(request["companyId"], out var companyId) && _companies.TryGetValue(companyId, out var company))
            {
                var device = company.Devices.FirstOrDefault(d => d.DeviceId == request["deviceId"]);
                if (device != null && company.Registrations.ContainsKey(device.DeviceId))
                {
                    return action(company, device);
                }
            }
            return CloudResponse.Error(404, "DeviceNotFound", $"No device {request["deviceId"]}.");
        }

        private CloudResponse ReceiveFormUpload(CloudRequest request)
        {
            var parts = MultipartParts(request);
            string key = parts.TryGetValue("key", out var keyPart) ? Encoding.UTF8.GetString(keyPart.Data) : string.Empty;
            if (!_uploadForms.TryGetValue(key, out var form)
                || !parts.TryGetValue("signature", out var signature) || Encoding.UTF8.GetString(signature.Data) != form.Signature)
            {
                return CloudResponse.Error(403, "SignatureDoesNotMatch", "The upload form is not valid.");
            }
            if (!parts.TryGetValue("file", out var file))
            {
                return CloudResponse.Error(400, "MissingFile", "The form holds no file.");
            }
            form.File = file.Data;
            form.FileName = file.FileName;
            return CloudResponse.Empty(204);
        }

        /// <summary>
        /// The parts of a multipart/form-data body by field name.
        /// </summary>
        private static Dictionary<string, (byte[] Data, string? FileName)> MultipartParts(CloudRequest request)
        {
            var result = new Dictionary<string, (byte[], string?)>();
            string contentType = request.Headers["Content-Type"] ?? string.Empty;
            int at = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                return result;
            }
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + contentType.Substring(at + 9).Trim('"'));
            byte[] body = request.Body;
            int start = IndexOf(body, delimiter, 0);
            while (start >= 0)
            {
                int partStart = start + delimiter.Length + 2; // past the delimiter and its CRLF
                int next = IndexOf(body, delimiter, partStart);
                if (next < 0)
                {
                    break;
                }
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), partStart);
                string headers = Encoding.UTF8.GetString(body, partStart, headerEnd - partStart);
                string? name = HeaderParameter(headers, "name");
                if (name != null)
                {
                    int dataStart = headerEnd + 4;
                    byte[] data = new byte[next - 2 - dataStart]; // the CRLF before the delimiter is not data
                    Array.Copy(body, dataStart, data, 0, data.Length);
                    result[name] = (data, HeaderParameter(headers, "filename"));
                }
                start = next;
            }
            return result;
        }

        private static string? HeaderParameter(string headers, string parameter)
        {
            foreach (var piece in headers.Split(';', '\r', '\n').Select(p => p.Trim()))
            {
                if (piece.StartsWith(parameter + "=", StringComparison.OrdinalIgnoreCase))
                {
                    return piece.Substring(parameter.Length + 1).Trim('"');
                }
            }
            return null;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// A new RSA key and a certificate for it naming the device, both PEM.
        /// </summary>
        private static (string CertificatePem, string PrivateKeyPem) NewClientCertificate(string deviceId)
        {
            var random = new SecureRandom();
            var keyGenerator = new RsaKeyPairGenerator();
            keyGenerator.Init(new KeyGenerationParameters(random, 2048));
            AsymmetricCipherKeyPair keyPair = keyGenerator.GenerateKeyPair();

            var certGenerator = new X509V3CertificateGenerator();
            certGenerator.SetSerialNumber(new BigInteger(64, random).Add(BigInteger.One));
            certGenerator.SetIssuerDN(new X509Name("CN=CloudApi device CA"));
            certGenerator.SetSubjectDN(new X509Name("CN=" + deviceId));
            certGenerator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
            certGenerator.SetNotAfter(DateTime.UtcNow.AddYears(1));
            certGenerator.SetPublicKey(keyPair.Public);
            var certificate = certGenerator.Generate(new Asn1SignatureFactory("SHA256WithRSA", keyPair.Private, random));

            return (Pem(certificate), Pem(keyPair.Private));
        }

        private static string Pem(object value)
        {
            using (var writer = new StringWriter())
            {
                new PemWriter(writer).WriteObject(value);
                return writer.ToString();
            }
        }
    }
}
