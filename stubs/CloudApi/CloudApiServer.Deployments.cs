// Stand-in for the cloud REST API, a service that is not here: channels (deployment folders, registering an
// upload, the signed upload and download URLs, a channel's current version and its preview).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json.Nodes;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        private readonly Dictionary<string, PendingUpload> _uploads = new Dictionary<string, PendingUpload>();

        protected partial class CompanyData
        {
            public List<FolderData> ChannelFolders { get; } = new List<FolderData>();
            public Dictionary<string, ChannelData> Channels { get; } = new Dictionary<string, ChannelData>();
        }

        protected class ChannelData
        {
            public string Id = Guid.NewGuid().ToString();
            public string Name = string.Empty;
            public string? ParentFolderId, DeploymentUrl;
            public int Version;
            public byte[]? Package;
            public string DownloadSignature = NewToken();
        }

        private class PendingUpload
        {
            public ChannelData Channel = new ChannelData();
            public string Signature = NewToken();
        }

        /// <summary>
        /// Returns the new channel folder's ID.
        /// </summary>
        public string AddChannelFolder(Guid companyId, string name, string? parentFolderId)
        {
            lock (_lock)
            {
                var folder = new FolderData { Name = name, ParentFolderId = parentFolderId };
                Company(companyId).ChannelFolders.Add(folder);
                return folder.FolderId;
            }
        }

        /// <summary>
        /// The ID of the company's channel of that name, null when there is none (the web console's channel list).
        /// </summary>
        public string? FindChannel(Guid companyId, string name)
        {
            lock (_lock)
            {
                return Company(companyId).Channels.Values.FirstOrDefault(c => c.Name == name)?.Id;
            }
        }

        private void AddDeploymentRoutes()
        {
            const string channels = "channels/v1/companies/{company}/channels";
            Map("GET", "channels/v1/companies/{company}/folders", r => CloudResponse.Json(new JsonArray(
                Company(r).ChannelFolders.Select(f => (JsonNode?)new JsonObject
                {
                    ["folderId"] = f.FolderId, ["name"] = f.Name, ["parentFolderId"] = f.ParentFolderId
                }).ToArray())));
            Map("POST", channels + "/upload", RegisterUpload);
            Map("PUT", "uploads/{uploadId}", ReceiveUpload, signedIn: false);
            Map("GET", channels + "/{id}/download", r => WithPackage(r, c => CloudResponse.Json(new JsonObject
            {
                ["version"] = c.Version.ToString(), ["channelName"] = c.Name,
                ["channelUrl"] = $"{BaseUrl}downloads/{c.Id}?signature={c.DownloadSignature}"
            })));
            Map("GET", channels + "/{id}/preview", r => WithPackage(r, c => CloudResponse.Bytes(DeploymentXml(c.Package!), "application/xml")));
            Map("GET", "downloads/{id}", SendDownload, signedIn: false);
        }

        /// <summary>
        /// A channel of the same name in the same folder gets a new version; otherwise a new channel is made once its
        /// package arrives at the returned signed URL.
        /// </summary>
        private CloudResponse RegisterUpload(CloudRequest request)
        {
            var company = Company(request);
            var body = request.Json();
            string name = (string?)body["channelName"] ?? string.Empty;
            string? folderId = (string?)body["parentFolderId"];
            if (name.Length == 0)
            {
                return CloudResponse.Error(400, "InvalidName", "A channel needs a name.");
            }
            if (folderId != null && !company.ChannelFolders.Any(f => f.FolderId == folderId))
            {
                return CloudResponse.Error(400, "FolderNotFound", $"No folder {folderId}.");
            }
            var upload = new PendingUpload
            {
                Channel = company.Channels.Values.FirstOrDefault(c => c.Name == name && c.ParentFolderId == folderId)
                          ?? new ChannelData { Name = name, ParentFolderId = folderId }
            };
            upload.Channel.DeploymentUrl = (string?)body["deploymentUrl"];
            string uploadId = Guid.NewGuid().ToString();
            _uploads[uploadId] = upload;
            company.Channels[upload.Channel.Id] = upload.Channel;
            return CloudResponse.Json(new JsonObject { ["url"] = $"{BaseUrl}uploads/{uploadId}?signature={upload.Signature}" });
        }

        private CloudResponse ReceiveUpload(CloudRequest request)
        {
            if (!_uploads.TryGetValue(request["uploadId"], out var upload) || upload.Signature != request.Query["signature"])
            {
                return CloudResponse.Error(403, "SignatureDoesNotMatch", "The upload URL is not valid.");
            }
            try
            {
                DeploymentXml(request.Body);
            }
            catch (InvalidDataException e)
            {
                return CloudResponse.Error(400, "InvalidPackage", "The package must be a zip holding Deployment.xml: " + e.Message);
            }
            _uploads.Remove(request["uploadId"]);
            upload.Channel.Package = request.Body;
            upload.Channel.Version++;
            return CloudResponse.Empty(200);
        }

        private CloudResponse SendDownload(CloudRequest request)
        {
            var channel = _companies.Values.SelectMany(c => c.Channels.Values).FirstOrDefault(c => c.Id == request["id"]);
            return channel?.Package != null && channel.DownloadSignature == request.Query["signature"]
                ? CloudResponse.Bytes(channel.Package, "application/zip")
                : CloudResponse.Error(403, "SignatureDoesNotMatch", "The download URL is not valid.");
        }

        private CloudResponse WithPackage(CloudRequest request, Func<ChannelData, CloudResponse> action) =>
            Company(request).Channels.TryGetValue(request["id"], out var channel) && channel.Package != null
                ? action(channel)
                : CloudResponse.Error(404, "ChannelNotFound", $"No deployment for channel {request["id"]}.");

        private static byte[] DeploymentXml(byte[] package)
        {
            using (var archive = new ZipArchive(new MemoryStream(package), ZipArchiveMode.Read))
            using (var entry = (archive.GetEntry("Deployment.xml") ?? throw new InvalidDataException("The package holds no Deployment.xml.")).Open())
            using (var buffer = new MemoryStream())
            {
                entry.CopyTo(buffer);
                return buffer.ToArray();
            }
        }
    }
}
