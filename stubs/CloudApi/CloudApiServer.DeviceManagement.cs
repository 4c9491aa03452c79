// Stand-in for the cloud REST API, a service that is not here: device activation, which hands a device the
// certificate that is its cloud licence (a licence server: this stand-in refuses every activation), a device's
// status, the move of a device from TLS+ALPN to WebSocket, software update packages, and the storage that
// receives screenshots and log zips (multipart form posts signed with a per-upload signature). The devices the
// service knows (AddDevice), device access tokens (sent to devices over MQTT by the real service), update
// packages and upload forms come in through the public methods below.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        private const string Devices = "device-management/v1/companies/{companyId}/devices/{deviceId}";

        private readonly Dictionary<string, string> _deviceTokens = new Dictionary<string, string>();
        private readonly Dictionary<string, byte[]> _softwarePackages = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, UploadForm> _uploadForms = new Dictionary<string, UploadForm>();

        protected partial class CompanyData
        {
            public Dictionary<string, DeviceRegistration> Registrations { get; } = new Dictionary<string, DeviceRegistration>();
        }

        /// <summary>
        /// What the service keeps of a device's connection beside its DeviceData.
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
        /// A licence server: every activation is refused the way the service refuses a registration it doesn't know.
        /// </summary>
        private static CloudResponse Activate(CloudRequest request)
            => CloudResponse.Json(new JsonObject { ["message"] = "No device registration matches the request." }, 404);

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
    }
}
