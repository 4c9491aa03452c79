/*
 * One entry of the folder listing. ParentFolderId is nullable, and IsRoot maps the JSON 'root'
 * flag.
 */
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.ContentLibrary
{
    public class FolderResponse
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("folderId")]
        public string FolderId { get; set; }

        [JsonPropertyName("parentFolderId")]
        public string? ParentFolderId { get; set; }

        [JsonPropertyName("root")]
        public bool IsRoot { get; set; }

        /// <summary>
        /// Renders as 'Name (FolderId)', for example 'Media (f1)'.
        /// </summary>
        public override string ToString()
        {
            return $"{Name} ({FolderId})";
        }
    }
}
