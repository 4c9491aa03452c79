// Stand-in for the cloud REST API, a service that is not here: the content library (folders, drive objects,
// tables and playlists, the item listing, bulk delete), cloud app registration, and the storage service that
// receives the data (multipart uploads addressed path-style to a bucket, signed with the temporary keys handed
// out by the keys endpoints). Folders, tables and playlists come in through AddLibraryItem, standing in for the
// web console. Point the storage client here with the environment variable AWS_ENDPOINT_URL_S3 = BaseUrl.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CloudApi
{
    public partial class CloudApiServer
    {
        public const string LibraryBucket = "content-library";
        public const string AppsBucket = "cloud-apps";
        private const string Library = "library/v1/company/{company}";
        private const string Apps = "apps/v1/companies/{company}";

        private readonly Dictionary<string, StorageUpload> _storageUploads = new Dictionary<string, StorageUpload>();
        private readonly Dictionary<string, StorageKey> _storageKeys = new Dictionary<string, StorageKey>();

        protected partial class CompanyData
        {
            public string DriveId { get; } = Guid.NewGuid().ToString();
            public List<LibraryItem> Library { get; } = new List<LibraryItem> { new LibraryItem { Type = "folder", SubType = "folder", Name = "Library", IsRoot = true } };
            public Dictionary<string, byte[]?> AppPackages { get; } = new Dictionary<string, byte[]?>();
        }

        protected class LibraryItem
        {
            public string Id = Guid.NewGuid().ToString();
            public string Type = string.Empty, SubType = string.Empty, Name = string.Empty, FileName = string.Empty;
            public string? ParentFolderId, Description;
            public bool IsRoot;
            public long FileSize;
            public byte[]? Data;
        }

        private class StorageUpload
        {
            public string Bucket = string.Empty, Key = string.Empty;
            public SortedDictionary<int, byte[]> Parts = new SortedDictionary<int, byte[]>();
            public Action<byte[]> Complete = _ => { };
        }

        private class StorageKey
        {
            public string SessionToken = NewToken();
            public DateTime Expires = DateTime.UtcNow.AddHours(1);
        }

        /// <summary>
        /// Adds a folder, table or playlist (type "folder", "table" or "playlist") to the company's library, under
        /// the root folder when parentFolderId is null; returns its ID.
        /// </summary>
        public string AddLibraryItem(Guid companyId, string type, string name, string? parentFolderId = null)
        {
            lock (_lock)
            {
                var company = Company(companyId);
                var item = new LibraryItem { Type = type, SubType = type, Name = name, ParentFolderId = parentFolderId ?? company.Library[0].Id };
                company.Library.Add(item);
                return item.Id;
            }
        }

        /// <summary>
        /// The package stored for a cloud app version, null when none was uploaded (the web console's app list).
        /// </summary>
        public byte[]? AppPackage(Guid companyId, Guid appId, string version)
        {
            lock (_lock)
            {
                return Company(companyId).AppPackages.TryGetValue(appId + "/" + version, out var package) ? package : null;
            }
        }

        partial void AddContentLibraryRoutes()
        {
            const string objects = Library + "/drives/{drive}/objects";
            Map("POST", Library, ListItems);
            Map("DELETE", Library, DeleteItems);
            Map("GET", Library + "/folders", r => CloudResponse.Json(new JsonObject
            {
                ["itemListElement"] = new JsonArray(Company(r).Library.Where(i => i.Type == "folder").Select(f => (JsonNode?)new JsonObject
                {
                    ["name"] = f.Name, ["folderId"] = f.Id, ["parentFolderId"] = f.ParentFolderId, ["root"] = f.IsRoot
                }).ToArray()),
                ["numberOfItems"] = Company(r).Library.Count(i => i.Type == "folder")
            }));
            Map("GET", Library + "/drives", r => CloudResponse.Json(new JsonObject
            {
                ["driveId"] = Company(r).DriveId,
                ["_links"] = new JsonObject
                {
                    ["objects"] = PathLink($"/library/v1/company/{r["company"]}/drives/{{drive_id}}/objects"),
                    ["keys"] = PathLink($"/library/v1/company/{r["company"]}/drives/{{drive_id}}/keys")
                }
            }));
            Map("POST", Library + "/drives/{drive}/keys", r => WithDrive(r, c => CloudResponse.Json(IssueStorageKey(LibraryBucket, null, false))));
            Map("POST", objects, RegisterObjects);
            Map("GET", objects + "/{id}", r => WithItem(r, "drive-item", o => CloudResponse.Json(ObjectJson(o, null))));
            Map("PATCH", objects + "/{id}", r => WithItem(r, "drive-item", o => ReplaceObject(r, o)));
            Map("DELETE", objects + "/{id}", r => WithItem(r, "drive-item", o =>
            {
                Company(r).Library.Remove(o);
                return CloudResponse.Empty();
            }));
            Map("GET", objects + "/{id}/download", r => WithItem(r, "drive-item", o => o.Data != null
                ? CloudResponse.Bytes(o.Data, "application/octet-stream")
                : CloudResponse.Error(404, "NoData", $"Object {o.Id} has no data yet.")));
            Map("GET", Library + "/tables/{id}", r => WithItem(r, "table", t => CloudResponse.Json(new JsonObject { ["parentFolderId"] = t.ParentFolderId })));
            Map("GET", Library + "/playlist/{id}", r => WithItem(r, "playlist", p => CloudResponse.Json(new JsonObject { ["parentFolderId"] = p.ParentFolderId })));

            Map("POST", Apps + "/applications", RegisterApp);
            Map("GET", Apps + "/keys", r => CloudResponse.Json(IssueStorageKey(AppsBucket, r["company"], true)));
            Map("DELETE", Apps + "/applications/{id}", r => Company(r).AppPackages.Remove(r["id"] + "/" + r.Query["version"])
                ? CloudResponse.Empty()
                : CloudResponse.Error(404, "AppNotFound", $"No app {r["id"]} version {r.Query["version"]}."));

            foreach (var bucket in new[] { LibraryBucket, AppsBucket })
            {
                Map("PUT", bucket + "/{prefix}/{file}", r => WithStorageUpload(r, bucket, u => ReceivePart(r, u)), signedIn: false);
                Map("POST", bucket + "/{prefix}/{file}", r => WithStorageUpload(r, bucket, u => CompleteUpload(r, u)), signedIn: false);
                Map("DELETE", bucket + "/{prefix}/{file}", r => WithStorageUpload(r, bucket, u =>
                {
                    _storageUploads.Remove(r.Query["uploadId"]);
                    return CloudResponse.Empty();
                }), signedIn: false);
            }
        }

        /// <summary>
        /// The items of one folder (the root when none is given), filtered by "type" and "sub_type", sorted by name
        /// ("sort=name asc|desc") and paged with "from" and "size"; numberOfItems counts all pages.
        /// </summary>
        private CloudResponse ListItems(CloudRequest request)
        {
            var company = Company(request);
            var body = request.Json();
            string folderId = (string?)body["parent_folder_id"] ?? company.Library[0].Id;
            var types = (body["type"] as JsonArray)?.Select(t => (string?)t).ToList();
            var subTypes = (body["sub_type"] as JsonArray)?.Select(t => (string?)t).ToList();
            var items = company.Library.Where(i => i.ParentFolderId == folderId
                && (types == null || types.Contains(i.Type)) && (subTypes == null || subTypes.Contains(i.SubType)));

            string[] sort = (request.Query["sort"] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (sort.Length > 0)
            {
                if (sort[0] != "name" || (sort.Length > 1 && sort[1] != "asc" && sort[1] != "desc"))
                {
                    return CloudResponse.Error(400, "InvalidSort", $"Cannot sort by \"{request.Query["sort"]}\".");
                }
                items = sort.Length > 1 && sort[1] == "desc"
                    ? items.OrderByDescending(i => i.Name, StringComparer.OrdinalIgnoreCase)
                    : items.OrderBy(i => i.Name, StringComparer.OrdinalIgnoreCase);
            }

            var all = items.ToList();
            int from = int.TryParse(request.Query["from"], out var f) ? f : 0;
            int size = int.TryParse(request.Query["size"], out var s) ? s : 100;
            string prefix = $"/company/{company.Id}";
            return CloudResponse.Json(new JsonObject
            {
                ["itemListElement"] = new JsonArray(all.Skip(from).Take(size).Select(i => (JsonNode?)new JsonObject
                {
                    ["id"] = i.Id, ["type"] = i.Type, ["name"] = i.Name, ["parent_folder_id"] = i.ParentFolderId,
                    ["has_children"] = company.Library.Any(c => c.ParentFolderId == i.Id), ["sub_type"] = i.SubType,
                    ["_links"] = i.Type == "drive-item" ? new JsonObject { ["download"] = PathLink($"{prefix}/drives/{company.DriveId}/objects/{i.Id}/download") }
                        : i.Type == "table" ? new JsonObject
                        {
                            ["csv"] = PathLink($"{prefix}/tables/{i.Id}/csv"), ["json"] = PathLink($"{prefix}/tables/{i.Id}/json"), ["rss"] = PathLink($"{prefix}/tables/{i.Id}/rss")
                        }
                        : i.Type == "playlist" ? new JsonObject { ["json"] = PathLink($"{prefix}/playlist/{i.Id}/json") }
                        : new JsonObject()
                }).ToArray()),
                ["numberOfItems"] = all.Count,
                // the items' links are relative to this one
                ["_links"] = new JsonObject { ["library"] = PathLink("/library/v1") }
            });
        }

        /// <summary>
        /// Removes the listed folders (with everything below them), tables, playlists and objects.
        /// </summary>
        private CloudResponse DeleteItems(CloudRequest request)
        {
            var company = Company(request);
            var body = request.Json();
            if (body["objectIds"] is JsonArray && (string?)body["driveId"] != company.DriveId)
            {
                return CloudResponse.Error(404, "DriveNotFound", $"No drive {(string?)body["driveId"]}.");
            }
            var ids = new HashSet<string?>(new[] { "folderIds", "tableIds", "objectIds" }
                .SelectMany(k => (body[k] as JsonArray)?.Select(n => (string?)n) ?? Enumerable.Empty<string?>()));
            bool grew;
            do
            {
                grew = false;
                foreach (var item in company.Library.Where(i => ids.Contains(i.ParentFolderId)))
                {
                    grew |= ids.Add(item.Id);
                }
            }
            while (grew);
            company.Library.RemoveAll(i => !i.IsRoot && ids.Contains(i.Id));
            return CloudResponse.Empty();
        }

        private CloudResponse RegisterObjects(CloudRequest request) => WithDrive(request, company =>
        {
            var registered = new JsonArray();
            foreach (var entry in (request.Json()["objects"] as JsonArray ?? new JsonArray()).OfType<JsonObject>())
            {
                string name = (string?)entry["fileName"] ?? string.Empty;
                string? folderId = (string?)entry["parentFolderId"] ?? company.Library[0].Id;
                if (name.Length == 0)
                {
                    return CloudResponse.Error(400, "InvalidName", "An object needs a file name.");
                }
                if (!company.Library.Any(i => i.Type == "folder" && i.Id == folderId))
                {
                    return CloudResponse.Error(400, "FolderNotFound", $"No folder {folderId}.");
                }
                string extension = ((string?)entry["fileExtension"] ?? System.IO.Path.GetExtension(name).TrimStart('.')).ToLowerInvariant();
                var item = new LibraryItem
                {
                    Type = "drive-item", SubType = SubTypeOf(extension), Name = name, ParentFolderId = folderId,
                    Description = (string?)entry["description"], FileSize = (long?)entry["fileSize"] ?? -1
                };
                item.FileName = extension.Length > 0 ? item.Id + "." + extension : item.Id;
                company.Library.Add(item);
                registered.Add(ObjectJson(item, StartStorageUpload(LibraryBucket, company.DriveId + "/" + item.FileName, data => item.Data = data)));
            }
            return CloudResponse.Json(new JsonObject { ["objects"] = registered, ["_links"] = ObjectLinks(request) });
        });

        /// <summary>
        /// New metadata now, new data once the returned upload completes.
        /// </summary>
        private CloudResponse ReplaceObject(CloudRequest request, LibraryItem item)
        {
            var body = request.Json();
            var metadata = body["metadata"] as JsonObject ?? new JsonObject();
            item.Name = (string?)metadata["fileName"] ?? item.Name;
            item.FileSize = (long?)metadata["fileSize"] ?? item.FileSize;
            item.Description = (string?)metadata["description"] ?? item.Description;
            item.ParentFolderId = (string?)metadata["parentFolderId"] ?? item.ParentFolderId;
            string uploadId = (bool?)body["replace"] == false ? string.Empty
                : StartStorageUpload(LibraryBucket, Company(request).DriveId + "/" + item.FileName, data => item.Data = data);
            return CloudResponse.Json(new JsonObject { ["fileName"] = item.FileName, ["uploadId"] = uploadId, ["_links"] = ObjectLinks(request) });
        }

        /// <summary>
        /// Registers an app version; its package arrives as {company}/{app id}.zip in the apps bucket.
        /// </summary>
        private CloudResponse RegisterApp(CloudRequest request)
        {
            var company = Company(request);
            var body = request.Json();
            string appId = (string?)body["id"] ?? string.Empty;
            string version = (string?)body["version"] ?? string.Empty;
            if (!Guid.TryParse(appId, out _) || version.Length == 0)
            {
                return CloudResponse.Error(400, "InvalidApp", "An app needs an ID and a version.");
            }
            string key = appId + "/" + version;
            company.AppPackages[key] = null;
            return CloudResponse.Json(new JsonObject
            {
                ["url"] = $"{BaseUrl}apps/v1/companies/{company.Id}/applications/{appId}",
                ["uploadId"] = StartStorageUpload(AppsBucket, company.Id + "/" + appId + ".zip", data => company.AppPackages[key] = data)
            });
        }

        private string StartStorageUpload(string bucket, string key, Action<byte[]> complete)
        {
            string uploadId = NewToken();
            _storageUploads[uploadId] = new StorageUpload { Bucket = bucket, Key = key, Complete = complete };
            return uploadId;
        }

        /// <summary>
        /// Temporary storage keys; the apps form nests them under "credentials" and names the key prefix.
        /// </summary>
        private JsonObject IssueStorageKey(string bucket, string? keyPrefix, bool nested)
        {
            string accessKeyId = "ASIA" + Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant();
            var key = new StorageKey();
            _storageKeys[accessKeyId] = key;
            var credentials = new JsonObject
            {
                ["AccessKeyId"] = accessKeyId, ["SecretAccessKey"] = NewToken(), ["SessionToken"] = key.SessionToken, ["Expiration"] = key.Expires
            };
            return nested
                ? new JsonObject { ["credentials"] = credentials, ["bucket"] = bucket, ["region"] = "us-east-1", ["key"] = keyPrefix }
                : new JsonObject(credentials.Select(p => new KeyValuePair<string, JsonNode?>(p.Key, p.Value?.DeepClone())))
                {
                    ["DRIVE_BUCKET"] = bucket, ["REGION"] = "us-east-1"
                };
        }

        /// <summary>
        /// Storage requests are signed with a live key handed out here (its session token beside it) and name a
        /// pending upload ("uploadId") of that bucket and key.
        /// </summary>
        private CloudResponse WithStorageUpload(CloudRequest request, string bucket, Func<StorageUpload, CloudResponse> action)
        {
            var credential = Regex.Match(request.Headers["Authorization"] ?? string.Empty, @"Credential=([^/,\s]+)/");
            if (!credential.Success || !_storageKeys.TryGetValue(credential.Groups[1].Value, out var key)
                || key.SessionToken != request.Headers["x-amz-security-token"])
            {
                return CloudResponse.Error(403, "InvalidAccessKeyId", "The storage credentials are not valid.");
            }
            if (key.Expires < DateTime.UtcNow)
            {
                return CloudResponse.Error(400, "ExpiredToken", "The storage credentials have expired.");
            }
            string uploadId = request.Query["uploadId"] ?? string.Empty;
            return _storageUploads.TryGetValue(uploadId, out var upload) && upload.Bucket == bucket && upload.Key == request["prefix"] + "/" + request["file"]
                ? action(upload)
                : CloudResponse.Error(404, "NoSuchUpload", $"No upload {uploadId} for {request.Path}.");
        }

        private static CloudResponse ReceivePart(CloudRequest request, StorageUpload upload)
        {
            if (!int.TryParse(request.Query["partNumber"], out var partNumber) || partNumber < 1)
            {
                return CloudResponse.Error(400, "InvalidArgument", "A part number is required.");
            }
            bool chunked = (request.Headers["Content-Encoding"] ?? string.Empty).Contains("aws-chunked")
                           || (request.Headers["x-amz-content-sha256"] ?? string.Empty).StartsWith("STREAMING-");
            upload.Parts[partNumber] = chunked ? Unchunk(request.Body) : request.Body;
            return CloudResponse.Empty(200);
        }

        /// <summary>
        /// Joins the parts the completion lists, in order; the data then belongs to the object or app.
        /// </summary>
        private CloudResponse CompleteUpload(CloudRequest request, StorageUpload upload)
        {
            var listed = Regex.Matches(Encoding.UTF8.GetString(request.Body), @"<PartNumber>\s*(\d+)\s*</PartNumber>")
                .Cast<Match>().Select(m => int.Parse(m.Groups[1].Value)).ToList();
            if (listed.Count == 0 && upload.Parts.Count > 0 || listed.Any(n => !upload.Parts.ContainsKey(n)))
            {
                return CloudResponse.Error(400, "InvalidPart", "The completion lists a part that was not uploaded.");
            }
            var data = listed.SelectMany(n => upload.Parts[n]).ToArray();
            _storageUploads.Remove(request.Query["uploadId"]);
            upload.Complete(data);
            string etag;
            using (var md5 = MD5.Create())
            {
                etag = BitConverter.ToString(md5.ComputeHash(data)).Replace("-", string.Empty).ToLowerInvariant();
            }
            return CloudResponse.Bytes(Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><CompleteMultipartUploadResult xmlns=\"http://s3.amazonaws.com/doc/2006-03-01/\">" +
                $"<Location>{BaseUrl}{upload.Bucket}/{upload.Key}</Location><Bucket>{upload.Bucket}</Bucket><Key>{upload.Key}</Key>" +
                $"<ETag>\"{etag}-{listed.Count}\"</ETag></CompleteMultipartUploadResult>"), "application/xml");
        }

        /// <summary>
        /// The payload of an aws-chunked body: "hex-size[;chunk-signature=...]\r\n" data "\r\n", up to a 0-size
        /// chunk (trailers after it are dropped).
        /// </summary>
        private static byte[] Unchunk(byte[] body)
        {
            var data = new List<byte>(body.Length);
            int position = 0;
            while (position < body.Length)
            {
                int lineEnd = IndexOf(body, position);
                string header = Encoding.ASCII.GetString(body, position, lineEnd - position);
                int size = Convert.ToInt32(header.Split(';')[0].Trim(), 16);
                if (size == 0)
                {
                    break;
                }
                data.AddRange(new ArraySegment<byte>(body, lineEnd + 2, size));
                position = lineEnd + 2 + size + 2;
            }
            return data.ToArray();
        }

        private static int IndexOf(byte[] body, int start)
        {
            for (int i = start; i + 1 < body.Length; i++)
            {
                if (body[i] == '\r' && body[i + 1] == '\n')
                {
                    return i;
                }
            }
            throw new FormatException("A chunk header has no line end.");
        }

        private CloudResponse WithDrive(CloudRequest request, Func<CompanyData, CloudResponse> action) =>
            Company(request).DriveId == request["drive"]
                ? action(Company(request))
                : CloudResponse.Error(404, "DriveNotFound", $"No drive {request["drive"]}.");

        private CloudResponse WithItem(CloudRequest request, string type, Func<LibraryItem, CloudResponse> action)
        {
            if (request.Values.ContainsKey("drive") && Company(request).DriveId != request["drive"])
            {
                return CloudResponse.Error(404, "DriveNotFound", $"No drive {request["drive"]}.");
            }
            var item = Company(request).Library.FirstOrDefault(i => i.Id == request["id"] && i.Type == type);
            return item != null ? action(item) : CloudResponse.Error(404, "ItemNotFound", $"No {type} {request["id"]}.");
        }

        private static JsonObject ObjectJson(LibraryItem item, string? uploadId) => new JsonObject
        {
            ["objectId"] = item.Id, ["fileName"] = item.FileName, ["parentFolderId"] = item.ParentFolderId, ["uploadId"] = uploadId
        };

        private static JsonObject ObjectLinks(CloudRequest request)
        {
            string objects = $"/library/v1/company/{request["company"]}/drives/{request["drive"]}/objects/{{object_id}}";
            return new JsonObject { ["download"] = PathLink(objects + "/download"), ["object"] = PathLink(objects) };
        }

        private static JsonObject PathLink(string path) => new JsonObject { ["path"] = path };

        private static string SubTypeOf(string extension)
        {
            switch (extension)
            {
                case "jpg": case "jpeg": case "png": case "gif": case "bmp": case "tif": case "tiff": case "webp": return "image";
                case "mp4": case "mov": case "avi": case "wmv": case "mkv": case "webm": case "mpg": case "mpeg": return "video";
                case "mp3": case "wav": case "wma": case "ogg": case "aac": return "audio";
                case "pdf": return "pdf";
                case "svg": return "vector";
                case "zip": return "zip";
                case "ppt": case "pptx": return "presentation";
                case "xls": case "xlsx": case "csv": return "spreadsheet";
                case "doc": case "docx": case "txt": case "rtf": return "document";
                default: return "other";
            }
        }
    }
}
