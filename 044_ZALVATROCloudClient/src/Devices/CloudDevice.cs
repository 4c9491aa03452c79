/*
 * The JSON shape of one device in a search result. Its keys match the fields requested by
 * SearchRequest: id, deviceId, name and labels. Id is a Guid, while DeviceId is kept as free text.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Devices
{
    public class CloudDevice
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("deviceId")]
        public string? DeviceId { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("labels")]
        public List<CloudLabel>? Labels { get; set; }
    }
}
