/*
 * Event data for a shadow get response, adding the document version and the reported state to the
 * common fields.
 */
using System;
using System.Text.Json;
using System.Text.Json.Nodes;

#nullable enable

namespace ZALVATRO.DeviceManagement
{
    public class ShadowGetEventArgs : ShadowEventArgs
    {
        public ShadowGetEventArgs(string body) : base(body)
        {
            // The version must be a JSON number. Any other kind, or no version at all, throws
            // ArgumentException, so every instance has a Version.
            int? ver = null;
            if (JBody.TryGetProperty("version", out var verEl)
                && verEl.ValueKind == JsonValueKind.Number)
            {
                ver = verEl.GetInt32();
            }
            if (!ver.HasValue)
            {
                throw new ArgumentException("AWS IoT Shadow response document did not contain a version node.");
            }
            Version = ver.Value;
            if (JBody.TryGetProperty("state", out var stateEl))
            {
                // When "state" or "state.reported" is missing, Reported keeps a default
                // JsonElement whose ValueKind is Undefined. Check ValueKind before reading it.
                _ = stateEl.TryGetProperty("reported", out var reportedEl);
                Reported = reportedEl;
            }
        }

        public int Version { get; }

        public JsonElement Reported { get; }
    }
}
