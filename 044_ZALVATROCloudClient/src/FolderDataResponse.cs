/*
 * One folder in a folder-list response. IsRoot comes from "root" when the server sends it, and the
 * device folder listing sets it for the parentless folder.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient
{
    public class FolderDataResponse
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("folderId")]
        public string? FolderId { get; set; }

        [JsonPropertyName("parentFolderId")]
        public string? ParentFolderId { get; set; }

        [JsonPropertyName("root")]
        public bool IsRoot { get; set; }

        /// <summary>
        /// Null parts join as empty text, so Name "Main" with FolderId "42" gives "Main (42)", and
        /// a null Name gives " (42)".
        /// </summary>
        public override string ToString()
        {
            return Name + " (" + FolderId + ")";
        }
    }
}
