using ZalvaTro.Base;
using ContentManager.DataModel ;
using ContentManager.Util ;
using System ;
using System.Collections ;
using System.Collections.Generic;
using System.Drawing;
using System.IO ;
using System.Reflection;
using System.Text.Json ;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Helper class for <see cref="ShadowTranslator"/>.
    /// </summary>
    static class ShadowHelper
    {
        /// <summary>
        /// Convert a <see cref="DateTime"/> object that represents a specific time (a "time of day")
        /// into a <see cref="string"/> object that represents the time of day.
        /// </summary>
        /// <param name="dateTimeValue">
        /// Time of day to convert into a <see cref="string"/>.
        /// </param>
        public static object TimeOfDayToShadowValue(object dateTimeValue)
        {
            // The format has no date part, so a round trip through ShadowDeltaToTimeOfDay gives
            // today's date with the same time; an object that is not a DateTime throws
            // InvalidCastException.
            return ((DateTime)dateTimeValue).ToString("HH:mm:ss");
        }

        /// <summary>
        /// Converts a <see cref="Rectangle"/> object to an <see cref="object"/> that can be serialized as
        /// a <see cref="JsonElement"/>.
        /// </summary>
        /// <param name="rectValue">
        /// Object parameter that must be a <see cref="Rectangle"/> value.
        /// </param>
        /// <returns>
        /// A <see cref="Dictionary{TKey, TValue}"/> of key-value pairs that serialize to the same
        /// JSON object as the input object's <see cref="JsonSerializer"/> serialization.
        /// </returns>
        public static object GdiRectangleToShadowValue(object rectValue)
        {
            var rect = (Rectangle)rectValue;
            // Keys come from nameof, so the JSON names match the Rectangle members that
            // ShadowDeltaToGdiRectangle reads back: X, Y, Width and Height.
            return new Dictionary<string, object>
            {
                [nameof(rect.X)] = rect.X,
                [nameof(rect.Y)] = rect.Y,
                [nameof(rect.Width)] = rect.Width,
                [nameof(rect.Height)] = rect.Height,
            };
        }

        /// <summary>
        /// Converts a <see cref="SftpConnectionProperties"/> object to an <see cref="object"/> that can be
        /// serialized as a <see cref="JsonElement"/>.
        /// </summary>
        /// <param name="cnxnPropsValue">
        /// Object parameter that must be a <see cref="SftpConnectionProperties"/> value.
        /// </param>
        /// <returns>
        /// A <see cref="Dictionary{TKey, TValue}"/> of key-value pairs that serialize to the same
        /// JSON object as the input object's <see cref="JsonSerializer"/> serialization.
        /// </returns>
        public static object ConnectionPropertiesToShadowValue(object cnxnPropsValue)
        {
            var cnxnProps = (SftpConnectionProperties)cnxnPropsValue;
            var dataElement = new Dictionary<string, object>
            {
                [nameof(cnxnProps.Port)] = cnxnProps.Port,
                [nameof(cnxnProps.Protocol)] = cnxnProps.Protocol
            };

            // Null members are left out rather than written as null, so the reported JSON lacks
            // those keys instead of holding null for them.
            SetDictValueIfNotNull(dataElement, nameof(cnxnProps.Hostname), cnxnProps.Hostname);
            SetDictValueIfNotNull(dataElement, nameof(cnxnProps.Username), cnxnProps.Username);
            SetDictValueIfNotNull(dataElement, nameof(cnxnProps.ExtendedProperties), cnxnProps.ExtendedProperties);
            SetDictValueIfNotNull(dataElement, nameof(cnxnProps.Path), cnxnProps.Path);

            return dataElement;
        }

        /// <summary>
        /// Adds a value for a specific key to an `IDictionary<string, object>` only if the value is not null.
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="propName"></param>
        /// <param name="value"></param>
        public static void SetDictValueIfNotNull(IDictionary<string, object> dict, string propName, object value)
        {
            // An existing entry is never removed: a null value leaves whatever the key already
            // held.
            if (value != null) dict[propName] = value;
        }

        /// <summary>
        /// Converts an <see cref="int"/> object into a value that can be serialized to JSON.
        /// </summary>
        /// <param name="volumeLevelValue">
        /// Object parameter that must be an <see cref="int"/> value.
        /// </param>
        /// <returns>
        /// An <see cref="int"/> object no less than 0 and no greater than 100.
        /// </returns>
        public static object VolumeLevelToShadowValue(object volumeLevelValue)
        {
            int shadowValue = (int)volumeLevelValue;
            // A setting of 150 is reported as 100 and -5 as 0, but only the reported value is
            // clamped; the setting itself is unchanged.
            return MathUtil.Clamp(shadowValue, 0, 100);
        }

        /// <summary>
        /// Converts a version value into an integer shadow value, or 0 if the version is
        /// missing or cannot be parsed as an integer.
        /// </summary>
        /// <param name="version">
        /// A version value, a search reserved string such as "MostRecent", or an empty string.
        /// </param>
        /// <returns>
        /// The parsed integer version or 0.
        /// </returns>
        public static object VersionNumberToShadowValue(object version)
        {
            var shadowValue = 0;
            // A null version gives a null string, which TryParse rejects, so "MostRecent", "",
            // null and "12a" all report 0, while "12" reports 12.
            if (Int32.TryParse(version?.ToString(), out int shadowValueChecked ))
            {
                shadowValue = shadowValueChecked;
            }

            return shadowValue;
        }

        /// <summary>
        /// Converts a <see cref="JsonElement"/> into a <see cref="SftpConnectionProperties"/> formatted value.
        /// </summary>
        /// <param name="deltaValue">
        /// JSON object that may have some of these properties:
        /// * <see cref="SftpConnectionProperties.Hostname"/>
        /// * <see cref="SftpConnectionProperties.Port"/>
        /// * <see cref="SftpConnectionProperties.Username"/>
        /// * <see cref="SftpConnectionProperties.Protocol"/>
        /// * <see cref="SftpConnectionProperties.ExtendedProperties"/>
        /// * <see cref="SftpConnectionProperties.Path"/>
        /// </param>
        /// <param name="settings">
        /// Settings object that holds the present value of the given property.
        /// </param>
        /// <param name="propertyInfo">
        /// <see cref="PropertyInfo"/> referencing the get-accessor that should
        /// return the present value of the given property.
        /// </param>
        /// <returns>
        /// When <paramref name="deltaValue"/> is not an object, then the returned value
        /// duplicates the present value of <paramref name="propertyInfo"/>; otherwise, a clone of the present value
        /// of the given property is updated with any available properties from <paramref name="deltaValue"/>
        /// and the result is returned.
        /// </returns>
        public static SftpConnectionProperties? ShadowDeltaToConnectionProperties(
            JsonElement deltaValue,
            IPropertySet settings,
            PropertyInfo propertyInfo)
        {
            // The present value is read first because every branch below builds on it; a missing
            // value gives null here.
            var oldProp = (SftpConnectionProperties?)settings.Value(propertyInfo);
            if (deltaValue.ValueKind == JsonValueKind.Object)
            {
                // Changes go to a clone, so the object still held by settings is not changed
                // before SetValue assigns the result.
                var cnxnProps = oldProp?.Clone() as SftpConnectionProperties
                    ?? new SftpConnectionProperties();

                if (deltaValue.TryGetString(nameof(cnxnProps.Hostname), out string host))
                {
                    cnxnProps.Hostname = host;
                }

                if (deltaValue.TryGetString(nameof(cnxnProps.Username), out string user))
                {
                    cnxnProps.Username = user;
                }

                // If the key is missing, port stays default with ValueKind Undefined, so the
                // Number check below also covers absence; a number that does not fit an Int32
                // makes GetInt32 throw.
                deltaValue.TryGetProperty(nameof(cnxnProps.Port), out JsonElement port);
                if (port.ValueKind == JsonValueKind.Number)
                {
                    cnxnProps.Port = port.GetInt32();
                }

                if (deltaValue.TryGetString(nameof(cnxnProps.Protocol), out string protoString))
                {
                    // Enum.Parse is case-sensitive and throws ArgumentException on an unknown
                    // name; the caller turns that into a problem message for this delta.
                    cnxnProps.Protocol = Enum.Parse<Protocol>(protoString);
                }

                if (deltaValue.TryGetString(nameof(cnxnProps.ExtendedProperties), out string? extendedProps))
                {
                    cnxnProps.ExtendedProperties = extendedProps;
                }

                if (deltaValue.TryGetString(nameof(cnxnProps.Path), out string path))
                {
                    cnxnProps.Path = path;
                }

                return cnxnProps;
            }

            // For a non-object delta, including JSON null, the present value is returned as a
            // clone (or null), so the setting does not change.
            return (oldProp?.Clone() as SftpConnectionProperties);
        }

        /// <summary>
        /// Converts a <see cref="JsonElement"/> into a <see cref="DateTime"/> formatted value.
        /// </summary>
        /// <param name="deltaValue">
        /// JSON string that represents a <see cref="DateTime"/> value, in the format returned from
        /// <see cref="DateTime.TimeOfDay"/>
        /// `.ToString("HH:mm:ss")` (such as `"13:00:00"`).
        /// </param>
        /// <param name="settings">
        /// (Unused) Settings object that holds the present value of the given property.
        /// </param>
        /// <param name="propertyInfo">
        /// (Unused) <see cref="PropertyInfo"/> describing the <see cref="System.Type.PropertyType">type</see>
        /// that the JSON should be deserialized into, and also referencing the get-accessor that should
        /// return the present value of the given property.
        /// </param>
        /// <returns>
        /// The result from <see cref="DateTime.Parse(string)"/>.
        /// </returns>
        public static object? ShadowDeltaToTimeOfDay(
            JsonElement deltaValue,
            IPropertySet settings,
            PropertyInfo propertyInfo)
        {
            // GetString throws InvalidOperationException when the delta is not a JSON string or
            // null; a null string makes DateTime.Parse throw ArgumentNullException.
            return DateTime.Parse(deltaValue.GetString());
        }

        /// <summary>
        /// Converts a <see cref="JsonElement"/> into a <see cref="Rectangle"/> formatted value.
        /// </summary>
        /// <param name="deltaValue">
        /// JSON object that may have some of these properties:
        /// * <see cref="Rectangle.X"/>
        /// * <see cref="Rectangle.Y"/>
        /// * <see cref="Rectangle.Width"/>
        /// * <see cref="Rectangle.Height"/>
        /// </param>
        /// <param name="settings">
        /// Settings object that holds the present value of the given property.
        /// </param>
        /// <param name="propertyInfo">
        /// <see cref="PropertyInfo"/> describing the <see cref="System.Type.PropertyType">type</see>
        /// that the JSON should be deserialized into, and also referencing the get-accessor that should
        /// return the present value of the given property.
        /// </param>
        /// <returns>
        /// A copy of the <see cref="Rectangle"/> from <paramref name="settings"/> where its
        /// <see cref="Rectangle.X"/>, <see cref="Rectangle.Y"/>, <see cref="Rectangle.Width"/>,
        /// and <see cref="Rectangle.Height"/> are taken from <paramref name="deltaValue"/> when present.
        /// </returns>
        public static object? ShadowDeltaToGdiRectangle(
            JsonElement deltaValue,
            IPropertySet settings,
            PropertyInfo propertyInfo)
        {
            // Rectangle is a struct, so the setters below change this local copy only; the setting
            // changes when the caller assigns the returned value.
            var currentRect = (Rectangle)settings.Value(propertyInfo);

            // A non-object delta makes TryGetProperty throw InvalidOperationException, so a JSON
            // null for this rectangle is reported as a problem rather than ignored.
            deltaValue.TryGetProperty(nameof(Rectangle.X), out JsonElement x);
            if (x.ValueKind == JsonValueKind.Number) currentRect.X = x.GetInt32();

            deltaValue.TryGetProperty(nameof(Rectangle.Y), out JsonElement y);
            if (y.ValueKind == JsonValueKind.Number) currentRect.Y = y.GetInt32();

            deltaValue.TryGetProperty(nameof(Rectangle.Width), out JsonElement width);
            if (width.ValueKind == JsonValueKind.Number) currentRect.Width = width.GetInt32();

            deltaValue.TryGetProperty(nameof(Rectangle.Height), out JsonElement height);
            if (height.ValueKind == JsonValueKind.Number) currentRect.Height = height.GetInt32();

            return currentRect;
        }

        /// <summary>
        /// Converts a <see cref="JsonElement"/> into a <see cref="ChannelOverride"/> formatted value.
        /// </summary>
        /// <param name="deltaValue">
        /// JSON object that may have some of these properties:
        /// * <see cref="ChannelOverride.ChannelId"/>
        /// * <see cref="ChannelOverride.EndDateTime"/>
        /// * <see cref="ChannelOverride.Variables"/>
        /// </param>
        /// <param name="settings">
        /// Settings object that holds the present value of the given property.
        /// </param>
        /// <param name="propertyInfo">
        /// <see cref="PropertyInfo"/> referencing the get-accessor that should
        /// return the present value of the given property.
        /// </param>
        /// <returns>
        /// When <paramref name="deltaValue"/> is not an object, then a clone of the present value
        /// is returned; otherwise, the returned value is cloned from the present value of the given
        /// property (or newly created) and any available properties from <paramref name="deltaValue"/>
        /// are applied.
        /// </returns>
        public static ChannelOverride? ShadowDeltaToChannelOverride(
            JsonElement deltaValue,
            IPropertySet settings,
            PropertyInfo propertyInfo)
        {
            var oldProp = (ChannelOverride?)settings.Value(propertyInfo);
            if (deltaValue.ValueKind == JsonValueKind.Object)
            {
                var prop = oldProp?.Clone() as ChannelOverride ?? new ChannelOverride();

                if (deltaValue.TryGetString(nameof(ChannelOverride.ChannelId), out string id))
                {
                    prop.ChannelId = id;
                }

                if (deltaValue.TryGetString(nameof(ChannelOverride.EndDateTime), out string endString))
                {
                    // DateTime.Parse uses the current culture and throws FormatException on bad
                    // text; the whole delta for this property then fails.
                    prop.EndDateTime = DateTime.Parse(endString);
                }

                deltaValue.TryGetProperty(nameof(ChannelOverride.Variables), out JsonElement variables);
                if (variables.ValueKind == JsonValueKind.Object)
                {
                    // The dictionary is changed in place, but prop is already a clone, so the
                    // settings' copy is affected only if Clone shares the dictionary.
                    prop.Variables = ShadowDeltaToDictionary<string>(variables, prop.Variables);
                }

                return prop;
            }
            else
            {
                return oldProp?.Clone() as ChannelOverride;
            }
        }

        /// <summary>
        /// Converts a shadow delta into the proper value to assign to a configuration setting.
        /// </summary>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="deltaValue">
        /// JSON object that forms the changes to apply to <paramref name="baseValue"/>.
        /// </param>
        /// <param name="baseValue">
        /// Current value <see cref="IDictionary{string, TValue}"/> for the given shadow property.
        /// This instance will be modified because the returned value is the same one.
        /// </param>
        /// <returns>
        /// <paramref name="baseValue"/> (or a new dictionary when it is null) with its keys adjusted by
        /// <paramref name="deltaValue"/>, or <paramref name="baseValue"/> unchanged when <paramref name="deltaValue"/>
        /// is not a <see cref="JsonValueKind.Object"/>.
        /// </returns>
        private static IDictionary<string, TValue>? ShadowDeltaToDictionary<TValue>(
            JsonElement deltaValue,
            IDictionary<string, TValue>? baseValue)
        {
            if (deltaValue.ValueKind == JsonValueKind.Object)
            {
                var result = baseValue ?? new Dictionary<string, TValue>();
                foreach (var prop in deltaValue.EnumerateObject())
                {
                    // A JSON null deletes the key, which follows the device-shadow convention of
                    // null meaning removal; removing an absent key does nothing.
                    if (prop.Value.ValueKind == JsonValueKind.Null)
                    {
                        result.Remove(prop.Name);
                    }
                    else
                    {
                        // Each value is deserialized on its own, so a value of the wrong type
                        // throws partway through and leaves the earlier keys already changed.
                        result[prop.Name] = JsonSerializer.Deserialize<TValue>(prop.Value.GetRawText());
                    }
                }
                return result;
            }
            else
            {
                return baseValue;
            }
        }

        /// <summary>
        /// Converts a <see cref="JsonElement"/> into a <see cref="string"/> (which must already be formtted as
        /// JSON).
        /// </summary>
        /// <param name="deltaValue">
        /// JSON value that is the new value of the corresponding configuration setting.
        /// </param>
        /// <param name="settings">
        /// (Unused) Settings object that holds the present value of the given property.
        /// </param>
        /// <param name="propertyInfo">
        /// (Unused) <see cref="PropertyInfo"/> describing the <see cref="System.Type.PropertyType">type</see>
        /// that the JSON should be deserialized into, and also referencing the get-accessor that should
        /// return the present value of the given property.
        /// </param>
        /// <returns>
        /// Raw JSON format of <paramref name="deltaValue"/>.
        /// </returns>
        public static object ShadowDeltaToString(
            JsonElement deltaValue,
            IPropertySet settings,
            PropertyInfo propertyInfo)
        {
            return deltaValue.GetRawText();
        }
    }
}
