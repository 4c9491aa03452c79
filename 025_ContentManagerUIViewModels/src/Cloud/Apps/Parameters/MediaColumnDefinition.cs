/*
 * Media table column that lists its supported media types. ValidMediaTypes is one shared set
 * holding image, video and pdf. The column has no Validate override, so it does not check cells.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ContentManager.UI.ViewModels.Cloud.Apps.Parameters
{
    public class MediaColumnDefinition : ColumnDefinition
    {
        [JsonPropertyName("mediaSupportedTypes")]
        public List<MediaType> SupportedTypes { get; set; }

        public static readonly ISet<MediaType> ValidMediaTypes = new HashSet<MediaType> { MediaType.image, MediaType.video, MediaType.pdf };
    }
}
