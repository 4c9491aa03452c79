/*
 * Base event data for shadow messages. The constructor parses the raw body once into JBody and
 * extracts the client token and timestamp. Derived constructors run afterwards and read their own
 * fields from JBody. A body that is not valid JSON makes JsonSerializer throw before any derived
 * code runs.
 */
using ContentManager.Util;
using System;
using System.Text.Json;

#nullable enable

namespace ZALVATRO.DeviceManagement
{
    public abstract class ShadowEventArgs : EventArgs
    {
        /// <summary>
        /// The original message body.
        /// </summary>
        public string Body { get; }

        /// <summary>
        /// The parsed message body.
        /// </summary>
        protected JsonElement JBody { get; }

        /// <summary>
        /// The client token.
        /// </summary>
        public string? ClientToken { get; }

        /// <summary>
        /// When the message was created.
        /// </summary>
        public DateTimeOffset? Timestamp { get; }

        protected ShadowEventArgs(string body)
        {
            Body = body;

            JBody = JsonSerializer.Deserialize<JsonElement>(body);

            _ = JsonUtil.TryGetString(JBody, "clientToken", out var clientToken);
            ClientToken = clientToken;

            // A numeric "timestamp" is read as Unix seconds; for example, 60 gives one minute
            // after the epoch in UTC. A missing or non-numeric value, including a string, leaves
            // Timestamp null.
            long? timestampSeconds = null;
            if (JBody.TryGetProperty("timestamp", out var timestampEl)
                && timestampEl.ValueKind == JsonValueKind.Number)
            {
                timestampSeconds = timestampEl.GetInt64();
            }
            Timestamp = timestampSeconds.HasValue ? DateTimeOffset.FromUnixTimeSeconds(timestampSeconds.Value) : null;
        }
    }
}
