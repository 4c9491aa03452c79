/*
 * Parses a "screenshot" command into an upload URL with its credential body, an optional
 * alternative URL and body, and optional dimensions. FromJson picks the body format from "version"
 * and builds the message through the V1 or V2 helpers. InitMessage then sets Width and Height, so
 * they hold their values only once FromJson returns. A missing upload URL or upload body throws
 * ArgumentException. A missing or malformed alternative target or size becomes null or 0 instead.
 */
using ContentManager.Util;
using ZalvaTro.Base;
using System;
using System.Net.Http;
using System.Text.Json;

#nullable enable

namespace ZALVATRO.DeviceManagement
{
    public class ScreenshotMessage
    {
        /// <summary>
        /// The constructor is private, so instances come only from FromJson.
        /// </summary>
        private ScreenshotMessage(string uploadUrl, ScreenshotMessageBody uploadBody, string? alternativeUrl, ScreenshotMessageBody? alternativeBody)
        {
            UploadUrl = uploadUrl;
            UploadBody = uploadBody;
            AlternativeUrl = alternativeUrl;
            AlternativeBody = alternativeBody;
        }

        /// <summary>
        /// Width and Height have private setters that only InitMessage writes. A value of 0 means
        /// the field was absent or could not be parsed.
        /// </summary>
        public int Width { get; private set; }

        public int Height { get; private set; }

        public string UploadUrl { get; }

        public ScreenshotMessageBody UploadBody { get; }

        public string? AlternativeUrl { get; }

        public ScreenshotMessageBody? AlternativeBody { get; }

        internal static bool Match(JsonElement jobj)
        {
            return JsonUtil.TryGetString(jobj, "command", out var command)
                && command == "screenshot";
        }

        internal static ScreenshotMessage FromJson(JsonElement jobj)
        {
            ScreenshotMessage message;
            // The version is read as a string. An absent or empty value selects V1, exactly "2"
            // selects V2, and any other value, such as "3", throws ArgumentException.
            _ = JsonUtil.TryGetString(jobj, "version", out var versionStr);
            if (string.IsNullOrEmpty(versionStr))
            {
                message = FromJsonV1(jobj);
            }
            else if (versionStr.Equals("2"))
            {
                message = FromJsonV2(jobj);
            }
            else
            {
#pragma warning disable CA2208 // Instantiate argument exceptions correctly
                throw new ArgumentException($"{nameof(ScreenshotMessage)}.FromJObject: unexpected version value \"" + versionStr + "\".");
#pragma warning restore CA2208 // Instantiate argument exceptions correctly
            }

            // Width and Height are set after the version-specific parse because both formats carry
            // them in the same way.
            InitMessage(message, jobj);

            return message;
        }

        /// <summary>
        /// FromJsonV1 and FromJsonV2 share the URL readers. They differ only in which body class
        /// parses uploadBody and alternativeBody.
        /// </summary>
        private static ScreenshotMessage FromJsonV1(JsonElement jobj)
        {
            string uploadUrl = UploadUrlFromJson(jobj);
            ScreenshotMessageBodyV1 uploadBody = UploadBodyV1FromJObject(jobj);
            string? alternativeUrl = AlternativeUrlFromJson(jobj);
            ScreenshotMessageBodyV1? alternativeBody = AlternativeBodyV1FromJObject(jobj);

            return new ScreenshotMessage(uploadUrl, uploadBody, alternativeUrl, alternativeBody);
        }

        private static ScreenshotMessage FromJsonV2(JsonElement jobj)
        {
            string uploadUrl = UploadUrlFromJson(jobj);
            ScreenshotMessageBodyV2 uploadBody = UploadBodyV2FromJObject(jobj);
            string? alternativeUrl = AlternativeUrlFromJson(jobj);
            ScreenshotMessageBodyV2? alternativeBody = AlternativeBodyV2FromJObject(jobj);

            return new ScreenshotMessage(uploadUrl, uploadBody, alternativeUrl, alternativeBody);
        }

        private static string UploadUrlFromJson(JsonElement jobj)
        {
            _ = JsonUtil.TryGetString(jobj, "uploadUrl", out var uploadUrl);
            // A null or empty uploadUrl rejects the whole message.
            if (string.IsNullOrEmpty(uploadUrl))
            {
#pragma warning disable CA2208 // Instantiate argument exceptions correctly
                throw new ArgumentException($"{nameof(ScreenshotMessage)}.FromJson: body did not contain uploadUrl");
#pragma warning restore CA2208 // Instantiate argument exceptions correctly
            }
            return uploadUrl;
        }

        private static ScreenshotMessageBodyV1 UploadBodyV1FromJObject(JsonElement jobj)
        {
            // uploadBody must be present and a JSON object. An array, string or null throws before
            // any body-level parsing happens.
            if (!jobj.TryGetProperty("uploadBody", out var uploadBodyObj)
                || uploadBodyObj.ValueKind != JsonValueKind.Object)
            {
#pragma warning disable CA2208 // Instantiate argument exceptions correctly
                throw new ArgumentException($"{nameof(ScreenshotMessage)}.FromJson: uploadBody was not specified");
#pragma warning restore CA2208 // Instantiate argument exceptions correctly
            }
            return ScreenshotMessageBodyV1.FromJson(uploadBodyObj);
        }

        private static ScreenshotMessageBodyV2 UploadBodyV2FromJObject(JsonElement jobj)
        {
            if (!jobj.TryGetProperty("uploadBody", out var uploadBodyObj)
                || uploadBodyObj.ValueKind != JsonValueKind.Object)
            {
#pragma warning disable CA2208 // Instantiate argument exceptions correctly
                throw new ArgumentException($"{nameof(ScreenshotMessage)}.FromJson: uploadBody was not specified");
#pragma warning restore CA2208 // Instantiate argument exceptions correctly
            }
            return ScreenshotMessageBodyV2.FromJson(uploadBodyObj);
        }

        private static string? AlternativeUrlFromJson(JsonElement jobj)
        {
            // Unlike uploadUrl, this value gets no emptiness check; whatever TryGetString outputs
            // is returned.
            _ = JsonUtil.TryGetString(jobj, "alternativeUrl", out var alternativeUrl);
            return alternativeUrl;
        }

        private static ScreenshotMessageBodyV1? AlternativeBodyV1FromJObject(JsonElement jobj)
        {
            // A missing alternativeBody, or one that is not an object, returns null instead of
            // throwing. So an alternative URL can arrive without a body, and a body without a URL.
            if (!jobj.TryGetProperty("alternativeBody", out var alternateBodyObj)
                || alternateBodyObj.ValueKind != JsonValueKind.Object)
            {
                return null;
            }

            return ScreenshotMessageBodyV1.FromJson(alternateBodyObj);
        }

        private static ScreenshotMessageBodyV2? AlternativeBodyV2FromJObject(JsonElement jobj)
        {
            if (!jobj.TryGetProperty("alternativeBody", out var alternateBodyObj)
                || alternateBodyObj.ValueKind != JsonValueKind.Object)
            {
                return null;
            }
            return ScreenshotMessageBodyV2.FromJson(alternateBodyObj);
        }

        private static void InitMessage(ScreenshotMessage msg, JsonElement jobj)
        {
            msg.Width = MaybeInt(jobj, "width");
            msg.Height = MaybeInt(jobj, "height");
        }

        private static int MaybeInt(JsonElement jobj, string key)
        {
            // A missing key, or a value that is neither a string nor a number, yields 0. Numbers
            // are read with GetInt32, and strings go through int.TryParse.
            if (!jobj.TryGetProperty(key, out var valueEl)
                || valueEl.ValueKind != JsonValueKind.String && valueEl.ValueKind != JsonValueKind.Number)
            {
                return 0;
            }

            if (valueEl.ValueKind == JsonValueKind.Number)
            {
                return valueEl.GetInt32();
            }

            string str = valueEl.GetString()!;
            // For example, "1080" gives 1080. "wide" logs a warning and returns 0, because
            // TryParse sets its out value to 0 on failure.
            if (!int.TryParse(str, out int intVal))
            {
                Logging.Logger.Warn($"{nameof(ScreenshotMessage)}: unable to parse {key} value \"{str}\". Ignoring.");
            }
            return intVal;
        }
    }
}
