// Stand-in for the cloud REST API, a service that is not here: device management (device folders, device
// search) and the label service (label definitions, a device's labels). Devices, folders and labels come in
// through AddDeviceFolder / AddLabel / AddDevice, standing in for device activation and the web console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        protected partial class CompanyData
        {
            public List<FolderData> DeviceFolders { get; } = new List<FolderData>();
            public List<DeviceData> Devices { get; } = new List<DeviceData>();
            public List<LabelData> Labels { get; } = new List<LabelData>();
        }

        protected class FolderData
        {
            public string FolderId = Guid.NewGuid().ToString();
            public string Name = string.Empty;
            public string? ParentFolderId;
        }

        protected class DeviceData
        {
            public Guid Id = Guid.NewGuid();
            public string DeviceId = string.Empty, Name = string.Empty, Status = string.Empty;
            public string? ParentFolderId;
            public Dictionary<string, string> Labels = new Dictionary<string, string>();
        }

        protected class LabelData
        {
            public Guid Id = Guid.NewGuid();
            public string Name = string.Empty;
            public bool IsDefault;
            public Dictionary<string, Guid> Values = new Dictionary<string, Guid>();
        }

        /// <summary>
        /// Returns the new folder's ID.
        /// </summary>
        public string AddDeviceFolder(Guid companyId, string name, string? parentFolderId)
        {
            lock (_lock)
            {
                var folder = new FolderData { Name = name, ParentFolderId = parentFolderId };
                Company(companyId).DeviceFolders.Add(folder);
                return folder.FolderId;
            }
        }

        public void AddLabel(Guid companyId, string name, bool isDefault, params string[] values)
        {
            lock (_lock)
            {
                Company(companyId).Labels.Add(new LabelData { Name = name, IsDefault = isDefault, Values = values.ToDictionary(v => v, v => Guid.NewGuid()) });
            }
        }

        /// <summary>
        /// A device the service knows, with its status ("activated", ...) and labels (name -> value, each one a defined
        /// label value); it connects over TLS+ALPN until it moves to WebSocket.
        /// </summary>
        public void AddDevice(Guid companyId, string deviceId, string name, string status, string? parentFolderId, IDictionary<string, string> labels)
        {
            lock (_lock)
            {
                var company = Company(companyId);
                foreach (var label in labels)
                {
                    if (!company.Labels.Any(l => l.Name == label.Key && l.Values.ContainsKey(label.Value)))
                    {
                        throw new ArgumentException($"Label {label.Key}={label.Value} is not defined.", nameof(labels));
                    }
                }
                company.Devices.Add(new DeviceData
                {
                    DeviceId = deviceId, Name = name, Status = status, ParentFolderId = parentFolderId,
                    Labels = new Dictionary<string, string>(labels)
                });
                company.Registrations[deviceId] = new DeviceRegistration { MqttConnectionType = "TlsAlpn" };
            }
        }

        private void AddDeviceRoutes()
        {
            Map("GET", "device-management/v1/companies/{company}/folders", r => CloudResponse.Json(new JsonArray(
                Company(r).DeviceFolders.Select(f => (JsonNode?)new JsonObject
                {
                    ["folderId"] = f.FolderId, ["name"] = f.Name, ["parentFolderId"] = f.ParentFolderId
                }).ToArray())));
            Map("POST", "device-management/v1/companies/{company}/devices/search", SearchDevices);
            Map("GET", "label-service/v1/companies/{company}/labels", GetLabelDefinitions);
            Map("GET", "label-service/v1/companies/{company}/entities/{deviceId}/keys", GetDeviceLabels);
        }

        /// <summary>
        /// Filters by status, free text (name or device ID), folder and labels (every label named, any of its values),
        /// sorts, pages, and returns only the requested fields.
        /// </summary>
        private CloudResponse SearchDevices(CloudRequest request)
        {
            var company = Company(request);
            var body = request.Json();
            string[] statuses = (body["status"] as JsonArray)?.Select(s => (string)s!).ToArray() ?? new string[0];
            string search = (string?)body["search"] ?? string.Empty;
            string? folderId = (string?)body["parentFolderId"];
            var labelFilter = (body["labels"] as JsonObject)?.ToDictionary(
                l => l.Key, l => (l.Value as JsonArray)?.Select(v => (string)v!).ToList() ?? new List<string>());
            string[]? fields = (body["fields"] as JsonArray)?.Select(f => (string)f!).ToArray();

            var devices = company.Devices.Where(d =>
                (statuses.Length == 0 || statuses.Contains(d.Status))
                && (search.Length == 0 || d.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0
                    || d.DeviceId.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0)
                && (folderId == null || d.ParentFolderId == folderId)
                && (labelFilter == null || labelFilter.All(f => d.Labels.Any(l => LabelName(request, l.Key) == f.Key && f.Value.Contains(l.Value)))));
            devices = (string?)body["sortOrder"] == "desc"
                ? devices.OrderByDescending(d => d.Name, StringComparer.OrdinalIgnoreCase)
                : devices.OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase);
            devices = devices.Skip((int?)body["offset"] ?? 0).Take((int?)body["size"] ?? 100);

            var items = new JsonArray();
            foreach (var device in devices)
            {
                var json = new JsonObject
                {
                    ["id"] = device.Id.ToString(), ["deviceId"] = device.DeviceId, ["name"] = device.Name, ["status"] = device.Status,
                    ["parentFolderId"] = device.ParentFolderId, ["labels"] = new JsonArray(device.Labels.Select(l => (JsonNode?)DeviceLabelJson(request, company, l)).ToArray())
                };
                foreach (var name in json.Select(p => p.Key).Where(k => fields != null && !fields.Contains(k)).ToList())
                {
                    json.Remove(name);
                }
                items.Add(json);
            }
            return CloudResponse.Json(new JsonObject { ["items"] = items });
        }

        private CloudResponse GetLabelDefinitions(CloudRequest request) =>
            CloudResponse.Json(new JsonArray(Company(request).Labels.Select(l => (JsonNode?)new JsonObject
            {
                ["id"] = l.Id.ToString(), ["name"] = LabelName(request, l.Name), ["inputType"] = "select", ["isDefault"] = l.IsDefault,
                ["values"] = new JsonArray(l.Values.Select(v => (JsonNode?)new JsonObject { ["id"] = v.Value.ToString(), ["name"] = v.Key }).ToArray())
            }).ToArray()));

        private CloudResponse GetDeviceLabels(CloudRequest request)
        {
            var device = Company(request).Devices.FirstOrDefault(d => d.DeviceId == request["deviceId"]);
            if (device == null)
            {
                return CloudResponse.Error(404, "DeviceNotFound", $"No device {request["deviceId"]}.");
            }
            var labels = new JsonObject();
            foreach (var label in device.Labels)
            {
                labels[label.Key] = label.Value;
            }
            return CloudResponse.Json(new JsonObject { ["labels"] = labels });
        }

        private static JsonObject DeviceLabelJson(CloudRequest request, CompanyData company, KeyValuePair<string, string> label)
        {
            var definition = company.Labels.First(l => l.Name == label.Key);
            return new JsonObject
            {
                ["labelId"] = definition.Id.ToString(), ["labelValueId"] = definition.Values[label.Value].ToString(),
                ["labelName"] = LabelName(request, label.Key), ["labelValueName"] = label.Value, ["isDefault"] = definition.IsDefault,
                ["assignmentType"] = "DEVICE"
            };
        }

        /// <summary>
        /// With replaceSpaces=true label names come (and are matched) with their spaces as underscores.
        /// </summary>
        private static string LabelName(CloudRequest request, string name) =>
            request.Query["replaceSpaces"] == "true" ? name.Replace(' ', '_') : name;
    }
}
