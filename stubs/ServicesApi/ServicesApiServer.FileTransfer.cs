// Stand-in for the on-premises services (a server that is not here): the chunked file transfer 010's LogClient
// uploads log archives with (filetransfer/getmaxrequestlength, appendchunk, processlogarchive). Files are kept in
// memory by directory choice and name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace ServicesApi
{
    public partial class ServicesApiServer
    {
        private readonly Dictionary<string, MemoryStream> _files = new Dictionary<string, MemoryStream>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> _processedLogArchives = new List<string>();

        /// <summary>The largest request it takes, in kilobytes, as getmaxrequestlength reports it.</summary>
        public int MaxRequestLengthKb { get; set; } = 64;

        /// <summary>The log archives uploaded and handed over for processing, with their bytes.</summary>
        public IReadOnlyList<(string Name, byte[] Bytes)> ProcessedLogArchives
        {
            get
            {
                lock (_lock)
                {
                    return _processedLogArchives
                        .Select(name => (name, _files.TryGetValue("Log/" + name, out var file) ? file.ToArray() : null))
                        .ToList();
                }
            }
        }

        private (int, string, string) FileTransfer(string method, string action, System.Collections.Specialized.NameValueCollection query, string body)
        {
            const string Json = "application/json";
            JsonObject request = method == "POST" && body.Length > 0 ? JsonNode.Parse(body)!.AsObject() : null;
            string Field(string name) => request?.FirstOrDefault(kv => string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)).Value?.ToString();
            switch (action)
            {
                case "getmaxrequestlength":
                    return (200, Json, JsonSerializer.Serialize(MaxRequestLengthKb.ToString()));
                case "appendchunk":
                    {
                        string key = ChoiceName(Field("Choice")) + "/" + Field("FileName");
                        if (!_files.TryGetValue(key, out var file))
                        {
                            _files[key] = file = new MemoryStream();
                        }
                        byte[] data = Convert.FromBase64String(Field("Buffer") ?? string.Empty);
                        file.Position = long.Parse(Field("Offset") ?? "0");
                        file.Write(data, 0, data.Length);
                        return (200, Json, null);
                    }
                case "processlogarchive":
                    {
                        string name = Field("FileName");
                        if (!_files.ContainsKey("Log/" + name))
                        {
                            return (404, Json, "\"no such file\"");
                        }
                        _processedLogArchives.Add(name);
                        return (200, Json, JsonSerializer.Serialize("1"));
                    }
                default:
                    return (404, Json, "\"no such route\"");
            }
        }

        /// <summary>
        /// The directory choice arrives as its number (System.Text.Json's default for enums) or its name; the log
        /// folder is 2, "LogErrors" or "Log".
        /// </summary>
        private static string ChoiceName(string choice)
        {
            switch (choice)
            {
                case "0": return "Deployment";
                case "1": return "Upload";
                case "2": case "LogErrors": return "Log";
                case "3": return "RootedDirectory";
                default: return choice;
            }
        }
    }
}
