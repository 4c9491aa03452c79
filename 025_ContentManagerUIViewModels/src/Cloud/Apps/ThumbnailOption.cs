using System.Text.Json.Serialization;

using ZalvaTro.Contracts;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
    /// <summary>
    /// Option that can appear in a thumbnail parameter editor's combo box.
    /// </summary>
    public class ThumbnailOption : IJsonSerializable
    {
        #region [Properties]

        /// <summary>
        /// Gets or sets value.
        /// </summary>
        [JsonPropertyName("value")]
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets label.
        /// </summary>
        [JsonPropertyName("label")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets icon.
        /// </summary>
        [JsonPropertyName("icon")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Icon { get; set; }

        /// <summary>
        /// Gets or sets the URL to use when rendering the icon.
        /// </summary>
        [JsonPropertyName("thumbnailUrl")]
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string Url { get; set; }

        #endregion [Properties]
    }
}
