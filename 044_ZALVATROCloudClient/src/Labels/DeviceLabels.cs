namespace ZALVATRO.CloudClient.Labels
{
    using System.Collections.Generic;
    using System.Text.Json.Serialization;

    /// <summary>
    /// Labels that belong to a single device.
    /// </summary>
    public class DeviceLabels
    {
        /// <summary>
        /// <see cref="Dictionary{TKey,TValue}"/> of label name -> label value
        /// </summary>
        [JsonPropertyName("labels")]
        public Dictionary<string, string>? Labels { get; set; }
    }
}
