using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Admin
{
    /// <summary>
    /// One entry of an AdminCenterList; Item is filled when the list was asked for with expand=item.
    /// </summary>
    public class AdminCenterListElement<T>
    {
        [JsonPropertyName("item")]
        public T? Item { get; set; }
    }
}
