/*
 * One item of a mixer's itemsList, read from a JsonElement. Id, url and type are all required; a
 * JSON null url or type becomes a null string.
 */
using System;
using System.Text.Json;

namespace Signage.ContentSets
{
    /// <summary>
    /// Represents a content Item within a Mixer.
    /// </summary>
    internal class MixerPayloadItem
    {
        public MixerPayloadItem(Guid id, string url, string type)
        {
            Id = id;
            Url = url;
            Type = type;
        }

        public Guid Id { get; }

        public string Url { get; }

        public string Type { get; }

        internal static MixerPayloadItem FromJsonElement(JsonElement jsonItem)
        {
            Guid id = jsonItem.GetProperty("id").GetGuid();
            string url = jsonItem.GetProperty("url").GetString();
            string type = jsonItem.GetProperty("type").GetString();
            return new MixerPayloadItem(id, url, type);
        }
    }
}
