/*
 * Models the JSON for one mixer: id, name, document version, shuffle flag and items. FromJson
 * reads it by hand through a JsonElement. Id, name, docVersion and shuffle must be present with
 * the right kinds, or the JsonElement getters throw. itemsList may be absent, which gives an empty
 * item array.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Signage.ContentSets
{
    /// <summary>
    /// Represents the JSON response, to our mixer api.
    /// One of these per Mixer
    /// </summary>
    internal class MixerPayload
    {
        public MixerPayload(Guid id, string name, int version, bool shuffle, MixerPayloadItem[] items)
        {
            Id = id;
            Name = name;
            Version = version;
            Shuffle = shuffle;
            Items = items;
        }

        [JsonPropertyName("id")]
        public Guid Id { get; }

        [JsonPropertyName("name")]
        public string Name { get; }

        [JsonPropertyName("docVersion")]
        public int Version { get; }

        [JsonPropertyName("shuffle")]
        public bool Shuffle { get; }

        [JsonPropertyName("itemsList")]
        public MixerPayloadItem[] Items { get; }

        internal static MixerPayload FromJson(string jsonMixerPayload)
        {
            // Malformed JSON throws here, before any property is read.
            JsonElement root = JsonSerializer.Deserialize<JsonElement>(jsonMixerPayload);
            Guid id = root.GetProperty("id").GetGuid();
            string name = root.GetProperty("name").GetString();
            int docVersion = root.GetProperty("docVersion").GetInt32();
            bool shuffle = root.GetProperty("shuffle").GetBoolean();
            List<MixerPayloadItem> items = new List<MixerPayloadItem>();
            // When itemsList exists it must be an array, or EnumerateArray throws.
            if (root.TryGetProperty("itemsList", out JsonElement mixerItemsListElement))
            {
                foreach (JsonElement jsonItem in mixerItemsListElement.EnumerateArray())
                {
                    items.Add(MixerPayloadItem.FromJsonElement(jsonItem));
                }
            }
            return new MixerPayload(id, name, docVersion, shuffle, items.ToArray());
        }
    }
}
