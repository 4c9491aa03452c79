/*
 * Wrapper for a device search response. The devices sit under "items", and Items is null if the
 * key is absent.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ZALVATRO.CloudClient.Devices
{
    public class CloudDeviceList
    {
        [JsonPropertyName("items")]
        public List<CloudDevice>? Items { get; set; }
    }
}
