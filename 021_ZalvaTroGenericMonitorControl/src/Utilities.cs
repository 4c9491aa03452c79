using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using ZalvaTro.Base;

namespace ZalvaTro.GenericMonitorControl
{
    /// <summary>
    /// Logging and the byte-level work of the monitor control: hex strings, number encodings,
    /// percentages of a continuous range, and filling a message skeleton's placeholders.
    /// A skeleton is a space-separated list of hex bytes and placeholders: [ST] and [EN] (the
    /// configured start and end bytes), [ID] (display ID), [LN] (message length), [V0]..[V9]
    /// (data slots), [OK] (success code), [**] (a wildcard byte, sent as the padding byte) and
    /// [CK] (check byte). A run of identical placeholders is one slot as many bytes wide.
    /// </summary>
    public static class Utilities
    {
        private const string LengthPlaceholder = "LN";
        private const string WildcardToken = "[**]";

        public static void Log(string message, LogLevel level = LogLevel.Info)
        {
            global::Logging.Write(level, message, null);
        }

        public static void LogException(string message, Exception ex, LogLevel level)
        {
            global::Logging.Write(level, message, ex);
        }

        /// <summary>
        /// Reads hex bytes separated by white space; a token may hold several bytes ("3041").
        /// Empty text gives no bytes. On a bad token the failure message is set and no bytes are
        /// returned.
        /// </summary>
        public static byte[] ConvertHexStringToBytes(string hexString, out string failureMessage)
        {
            failureMessage = string.Empty;
            if (string.IsNullOrWhiteSpace(hexString))
            {
                return Array.Empty<byte>();
            }

            var bytes = new List<byte>();
            foreach (var token in hexString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                for (int i = 0; i < token.Length; i += 2)
                {
                    if (i + 2 > token.Length || !byte.TryParse(token.Substring(i, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
                    {
                        failureMessage = "Cannot convert \"" + token + "\" in \"" + hexString + "\" to bytes: it is not a hex byte string.";
                        return Array.Empty<byte>();
                    }
                    bytes.Add(value);
                }
            }
            return bytes.ToArray();
        }

        public static string GetHexAsciiStringFromByteArray(byte[] bytes)
        {
            if (bytes == null)
            {
                return string.Empty;
            }
            return string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }

        public static byte[] ConvertStringToBytes(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Array.Empty<byte>();
            }
            return Encoding.ASCII.GetBytes(text);
        }

        public static string ConvertByteStringToString(string hexString, out string failureMessage)
        {
            var bytes = ConvertHexStringToBytes(hexString, out failureMessage);
            return Encoding.ASCII.GetString(bytes).Trim('\0');
        }

        /// <summary>
        /// Writes a number as a hex byte string in the given character mapping: TenIs0A as binary
        /// bytes, most significant first; TenIs3130 as ASCII decimal digits; TenIs3041 as ASCII
        /// upper-case hex digits, at least two.
        /// </summary>
        public static string ConvertIntToByteString(int value, CharacterMapping characterMapping)
        {
            switch (characterMapping)
            {
                case CharacterMapping.TenIs3130:
                    return GetHexAsciiStringFromByteArray(Encoding.ASCII.GetBytes(value.ToString(CultureInfo.InvariantCulture)));
                case CharacterMapping.TenIs3041:
                    return GetHexAsciiStringFromByteArray(Encoding.ASCII.GetBytes(value.ToString("X2", CultureInfo.InvariantCulture)));
                default:
                    var bytes = new List<byte>();
                    var remaining = (uint)value;
                    do
                    {
                        bytes.Insert(0, (byte)(remaining & 0xFF));
                        remaining >>= 8;
                    } while (remaining > 0);
                    return GetHexAsciiStringFromByteArray(bytes.ToArray());
            }
        }

        /// <summary>
        /// The inverse of ConvertIntToByteString. Padding spaces and NULs around ASCII digits are
        /// ignored. On failure the message is set and 0 is returned.
        /// </summary>
        public static int ConvertByteStringToInt(string hexString, CharacterMapping characterMapping, out string failureMessage)
        {
            var bytes = ConvertHexStringToBytes(hexString, out failureMessage);
            if (failureMessage != string.Empty)
            {
                return 0;
            }
            if (bytes.Length == 0)
            {
                failureMessage = "No bytes were received for a number.";
                return 0;
            }

            switch (characterMapping)
            {
                case CharacterMapping.TenIs3130:
                case CharacterMapping.TenIs3041:
                    var text = Encoding.ASCII.GetString(bytes).Trim(' ', '\0');
                    var style = characterMapping == CharacterMapping.TenIs3130 ? NumberStyles.Integer : NumberStyles.AllowHexSpecifier;
                    if (int.TryParse(text, style, CultureInfo.InvariantCulture, out var value))
                    {
                        return value;
                    }
                    failureMessage = "Cannot read a number from \"" + hexString + "\" (\"" + text + "\") with character mapping " + characterMapping + ".";
                    return 0;
                default:
                    int number = 0;
                    foreach (var b in bytes)
                    {
                        number = (number << 8) | b;
                    }
                    return number;
            }
        }

        /// <summary>
        /// Maps a percentage (0-100) onto the encoding's Min..Max range, rounding to the nearest
        /// whole value and keeping within the range. possibleTargetValue is the percentage that
        /// the returned value stands for, which may differ from the one asked for.
        /// </summary>
        public static int GetAbsoluteValueFromPercentage(int percentage, ValueEncodingContinuous valueEncoding, out int possibleTargetValue)
        {
            int low = Math.Min(valueEncoding.Min, valueEncoding.Max);
            int high = Math.Max(valueEncoding.Min, valueEncoding.Max);
            int absoluteValue = valueEncoding.Min + (int)Math.Round(percentage * (valueEncoding.Max - valueEncoding.Min) / 100d, MidpointRounding.AwayFromZero);
            absoluteValue = Math.Max(low, Math.Min(high, absoluteValue));
            possibleTargetValue = GetPercentageFromAbsoluteValue(absoluteValue, valueEncoding);
            return absoluteValue;
        }

        public static int GetPercentageFromAbsoluteValue(int absoluteValue, ValueEncodingContinuous valueEncoding)
        {
            if (valueEncoding.Max == valueEncoding.Min)
            {
                return 0;
            }
            return (int)Math.Round((absoluteValue - valueEncoding.Min) * 100d / (valueEncoding.Max - valueEncoding.Min), MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Puts a skeleton from the config file on one line, its tokens separated by single spaces.
        /// </summary>
        public static string FormatSkeletonString(string skeleton)
        {
            if (skeleton == null)
            {
                return null;
            }
            return string.Join(" ", skeleton.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Fills [LN] with the number of bytes from lengthStart to lengthEnd (inclusive; a
        /// negative index counts back from the end), in the given character mapping.
        /// </summary>
        public static string EncodeLength(string msg, CharacterMapping characterMapping, int lengthStart, int lengthEnd, out string encodingError)
        {
            encodingError = string.Empty;
            if (msg == null || !msg.Contains("[" + LengthPlaceholder + "]"))
            {
                return msg;
            }
            int count = msg.Split(' ').Length;
            int length = ResolveIndex(lengthEnd, count) - ResolveIndex(lengthStart, count) + 1;
            if (length < 0)
            {
                encodingError = "The length endpoints " + lengthStart + "," + lengthEnd + " do not fit the message \"" + msg + "\".";
                return msg;
            }
            string padding = characterMapping == CharacterMapping.TenIs0A ? "00" : "30";
            return FillPlaceholder(msg, LengthPlaceholder, ConvertIntToByteString(length, characterMapping), true, padding);
        }

        /// <summary>
        /// Fills [ID] with the display ID: ASCII decimal digits when the config says encodeIDAsAscii,
        /// else a binary byte.
        /// </summary>
        public static string EncodeDisplayId(string msg, uint displayId, bool alignValueRight, string paddingByteString)
        {
            var mapping = GenericMonitorControlConfig.EncodeIDAsAscii ? CharacterMapping.TenIs3130 : CharacterMapping.TenIs0A;
            return FillPlaceholder(msg, "ID", ConvertIntToByteString((int)displayId, mapping), alignValueRight, paddingByteString);
        }

        /// <summary>
        /// Fills each data slot value's placeholder with its bytes.
        /// </summary>
        public static string EncodeDataSlotValues(string msg, List<DataSlotValue> dataSlotValues, bool alignValueRight, string paddingByteString)
        {
            foreach (var dataSlotValue in dataSlotValues)
            {
                if (!string.IsNullOrEmpty(dataSlotValue.Placeholder) && dataSlotValue.ValueBytes != null)
                {
                    msg = FillPlaceholder(msg, dataSlotValue.Placeholder, GetHexAsciiStringFromByteArray(dataSlotValue.ValueBytes), alignValueRight, paddingByteString);
                }
            }
            return msg;
        }

        public static string EncodeSuccess(string msg, bool alignValueRight, string paddingByteString, byte[] successBytes)
        {
            if (successBytes == null || successBytes.Length == 0)
            {
                return msg;
            }
            return FillPlaceholder(msg, "OK", GetHexAsciiStringFromByteArray(successBytes), alignValueRight, paddingByteString);
        }

        /// <summary>
        /// Replaces every [placeholder] with the given bytes; an empty byte string leaves it.
        /// </summary>
        public static string EncodeAByte(string msg, string byteString, string placeholder)
        {
            if (msg == null || string.IsNullOrEmpty(byteString))
            {
                return msg;
            }
            return msg.Replace("[" + placeholder + "]", byteString);
        }

        public static string EncodeWildcard(string msg, bool alignValueRight, string paddingByteString)
        {
            if (msg == null || string.IsNullOrEmpty(paddingByteString))
            {
                return msg;
            }
            return msg.Replace(WildcardToken, paddingByteString.Trim());
        }

        /// <summary>
        /// Fills [CK] with the check byte of the skeleton's checked bytes. A skeleton without [CK]
        /// is left as it is; one with [CK] but no scheme configured is an error.
        /// </summary>
        public static string EncodeCheckSum(string msg, MessageSkeleton skeleton, CheckSumComputationScheme checkSumComputationScheme, out string errorHex, bool alignValueRight, string paddingByteString)
        {
            errorHex = string.Empty;
            if (msg == null || !msg.Contains("[CK]"))
            {
                return msg;
            }
            if (checkSumComputationScheme == CheckSumComputationScheme.NotDefined)
            {
                errorHex = "The message \"" + msg + "\" has a checksum placeholder [CK], but no checkSumComputationScheme is configured.";
                return msg;
            }
            var checkCode = CalculateCheckCodeBytes(checkSumComputationScheme != CheckSumComputationScheme.Sum, GetByteStringsToChecksum(msg, skeleton), out errorHex);
            if (errorHex != string.Empty)
            {
                return msg;
            }
            return FillPlaceholder(msg, "CK", checkCode, alignValueRight, paddingByteString);
        }

        /// <summary>
        /// The byte strings from the skeleton's CheckedBytesStart to CheckedBytesEnd, inclusive;
        /// a negative index counts back from the end of the message.
        /// </summary>
        public static string[] GetByteStringsToChecksum(string msg, MessageSkeleton skeleton)
        {
            var parts = msg.Split(' ');
            int start = ResolveIndex(skeleton.CheckedBytesStart, parts.Length);
            int end = ResolveIndex(skeleton.CheckedBytesEnd, parts.Length);
            if (start < 0 || end >= parts.Length || end < start)
            {
                return Array.Empty<string>();
            }
            return parts.Skip(start).Take(end - start + 1).ToArray();
        }

        /// <summary>
        /// The one-byte check code of the given byte strings. includeCarry false is the SUM scheme:
        /// the bytes are added and the carry out of the byte is dropped. Callers pass true for
        /// every other scheme, which is XOR: the bytes are combined by exclusive or.
        /// </summary>
        public static string CalculateCheckCodeBytes(bool includeCarry, string[] byteStrings, out string failureMessage)
        {
            failureMessage = string.Empty;
            if (byteStrings == null || byteStrings.Length == 0)
            {
                failureMessage = "There are no bytes to compute a checksum over; check the checksumEndpoints.";
                return string.Empty;
            }
            var bytes = ConvertHexStringToBytes(string.Join(" ", byteStrings), out failureMessage);
            if (failureMessage != string.Empty)
            {
                return string.Empty;
            }
            int code = 0;
            foreach (var b in bytes)
            {
                code = includeCarry ? code ^ b : (code + b) & 0xFF;
            }
            return code.ToString("X2");
        }

        private static int ResolveIndex(int index, int count)
        {
            return index < 0 ? count + index : index;
        }

        /// <summary>
        /// Replaces each run of [placeholder] tokens with the value's bytes. A shorter value is
        /// padded to the run's width (on the left when aligned right); a longer one widens it.
        /// </summary>
        private static string FillPlaceholder(string msg, string placeholder, string valueByteString, bool alignValueRight, string paddingByteString)
        {
            if (msg == null)
            {
                return msg;
            }
            var token = "[" + placeholder + "]";
            var tokens = msg.Split(' ').ToList();
            var padding = string.IsNullOrWhiteSpace(paddingByteString) ? null : paddingByteString.Trim();
            int index;
            while ((index = tokens.IndexOf(token)) >= 0)
            {
                int width = 0;
                while (index + width < tokens.Count && tokens[index + width] == token)
                {
                    width++;
                }
                var valueTokens = valueByteString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).ToList();
                while (padding != null && valueTokens.Count < width)
                {
                    if (alignValueRight)
                    {
                        valueTokens.Insert(0, padding);
                    }
                    else
                    {
                        valueTokens.Add(padding);
                    }
                }
                tokens.RemoveRange(index, width);
                tokens.InsertRange(index, valueTokens);
            }
            return string.Join(" ", tokens);
        }
    }
}
