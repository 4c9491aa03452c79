/*
 * Event data for a shadow delta message. The version is required, the "state" object is exposed as
 * a dictionary of raw JSON elements, and NewState is left for consumers to fill with the state to
 * report back.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

#nullable enable

namespace ZALVATRO.DeviceManagement
{
    public class ShadowUpdateDeltaEventArgs : ShadowEventArgs
    {
        public ShadowUpdateDeltaEventArgs(string body) : base(body)
        {
            // A missing or non-numeric version throws ArgumentException below.
            int? ver
                = JBody.TryGetProperty("version", out var verEl) && verEl.ValueKind == JsonValueKind.Number ? verEl.GetInt32() : null;
            if (!ver.HasValue)
            {
                throw new ArgumentException("AWS IoT Shadow response document did not contain a version node.");
            }
            Version = ver.Value;
            // A "state" that is not an object makes State null. Otherwise its raw text is
            // deserialized a second time into a dictionary keyed by property name.
            State
                = JBody.TryGetProperty("state", out var stateEl) && stateEl.ValueKind == JsonValueKind.Object
                ? JsonSerializer.Deserialize<IDictionary<string, JsonElement>>(stateEl.GetRawText()) : null;
        }

        /// <summary>
        /// The version of the document.
        /// </summary>
        public int Version { get; }

        /// <summary>
        /// The message body, f/k/a "state"
        /// </summary>
        public IDictionary<string, JsonElement>? State { get; }

        /// <summary>
        /// This stays null unless something sets it. ShadowUpdate.Execute sends a shadow update
        /// only when it is non-null after the delta event has been raised.
        /// </summary>
        public IDictionary<string, object>? NewState { get; set; }
    }
}
