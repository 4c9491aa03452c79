/*
 * Models a player command carried as JSON. Match recognizes an element whose "command" is
 * "playerCommand", and FromJson builds an instance from such an element. ToJson writes the same
 * keys back, including that marker, so the serialized form would match again. Only the command
 * name is required on input; the event id, request id and attributes may be absent.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using ContentManager.Util;
using ZalvaTro.Base;
using ZALVATRO.CloudClient;
using System.Text.Json;
using System.Text.Json.Nodes;

#nullable enable

namespace ZALVATRO.DeviceManagement
{
    public class PlayerCommandMessage
    {
        private const string CommandKey = "command";
        private const string PlayerCommandToken = "playerCommand";
        private const string CommandNameKey = "commandName";
        private const string EventIdKey = "eventId";
        private const string RequestIdKey = "requestId";
        private const string AttributesKey = "attributes";

        public PlayerCommandMessage
            (string commandName,
            string eventId,
            string requestId,
            IDictionary<string, string>? attributes)
        {
            CommandName = commandName;
            EventId = eventId;
            RequestId = requestId;
            // A null attributes argument becomes an empty dictionary, whether the JSON key was
            // missing or held null, so Attributes is never null.
            Attributes = attributes ?? new Dictionary<string, string>();
        }

        public string CommandName { get; }

        public string EventId { get; }

        public string RequestId { get; }

        public IDictionary<string, string> Attributes { get; }

        internal static bool Match(JsonElement element)
        {
            return JsonUtil.TryGetString(element, CommandKey, out var command)
                && command == PlayerCommandToken;
        }

        internal static PlayerCommandMessage FromJson(JsonElement element)
        {
            var commandName = CommandNameFromJson(element);
            // The TryGetString results are discarded, and the ids pass through with the
            // null-forgiving operator, so a missing eventId or requestId is not rejected here.
            _ = JsonUtil.TryGetString(element, EventIdKey, out var eventId);
            _ = JsonUtil.TryGetString(element, RequestIdKey, out var requestId);
            
            Dictionary<string, string>? dictAttributes = null;
            if (element.TryGetProperty(AttributesKey, out var argsEl))
            {
                // The options are built for each call and carry only JsonUtil.StringConverter.
                // They apply while the attributes object is read into a string-to-string
                // dictionary.
                var options = new JsonSerializerOptions();
                options.Converters.Add(new JsonUtil.StringConverter());
                dictAttributes = argsEl.Deserialize<Dictionary<string, string>>(options);
            }

            return new PlayerCommandMessage(commandName, eventId!, requestId!, dictAttributes);
        }

        private static string CommandNameFromJson(JsonElement element)
        {
            _ = JsonUtil.TryGetString(element, CommandNameKey, out var commandName);
            // A missing, null or empty commandName throws ArgumentException. That makes it the
            // only field whose absence FromJson rejects.
            if (string.IsNullOrEmpty(commandName))
            {
#pragma warning disable CA2208 // Instantiate argument exceptions correctly
                throw new ArgumentException($"{nameof(PlayerCommandMessage)}.{nameof(CommandNameFromJson)}: body does not contain {CommandNameKey}");
#pragma warning restore CA2208 // Instantiate argument exceptions correctly
            }
            return commandName;
        }

        internal Dictionary<string, object?> ToJson()
        {
            // The attributes dictionary is stored by reference, so changes made to it before
            // serialization appear in the output.
            return new Dictionary<string, object?>
            {
                [CommandKey] = PlayerCommandToken,
                [CommandNameKey] = CommandName,
                [EventIdKey] = EventId,
                [RequestIdKey] = RequestId,
                [AttributesKey] = Attributes
            };
        }
    }
}
