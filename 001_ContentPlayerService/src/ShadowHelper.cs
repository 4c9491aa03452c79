namespace ContentPlayerService
{
    using ContentManager.DataModel;
    using ZalvaTro.Base;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Reflection;

    /// <summary>
    /// Collection of helpers relating to translating between DataModel =&gt; Shadow properties
    /// and Shadow delta =&gt; DataModel properties.
    /// </summary>
    internal static class ShadowHelper
    {
        /// <summary>Translate a <see cref="DateTime" /> to a "Shadow value".</summary>
        /// <param name="dateTimeValue">
        /// DataModel property value, appropriate for binding to a shadow mapping's 
        /// <see cref="ShadowPropertyMapping.ShadowValueFunc" />.
        /// </param>
        /// <returns><paramref name="dateTimeValue" />, formatted as HH:mm:ss.</returns>
        public static object TimeOfDayToShadowValue(object dateTimeValue)
        {
            // The cast throws InvalidCastException for anything but a boxed DateTime, including
            // null; only the time of day survives, so 2019-06-03 07:05:09 becomes "07:05:09".
            var dt = (DateTime)dateTimeValue;
            return dt.ToString("HH:mm:ss");
        }

        /// <summary>Translate a <see cref="Rectangle" /> to a "Shadow value".</summary>
        /// <param name="rectValue">
        /// DataModel property value, appropriate for binding to a shadow mapping's 
        /// <see cref="ShadowPropertyMapping.ShadowValueFunc" />.
        /// </param>
        /// <returns>
        /// Dictionary of integer-valued members. June 2019 shadow revisions use JSON technology
        /// that inhibits shadow-izing a .NET value type such as <see cref="Rectangle" /> directly.
        /// </returns>
        public static object GdiRectangleToShadowValue(object rectValue)
        {
            // Unboxing requires a Rectangle; a null value throws here rather than producing an
            // empty section.
            var r = (Rectangle)rectValue;
            // Keys match those read back by ShadowDeltaToGdiRectangle, so a round trip restores
            // all four members.
            return new Dictionary<string, object>
            {
                { "X", r.X }, { "Y", r.Y }, { "Width", r.Width }, { "Height", r.Height },
            };
        }

        /// <summary>Translate a <see cref="SftpConnectionProperties" /> to a "Shadow value".</summary>
        /// <param name="cnxnPropsValue">
        /// DataModel property value, appropriate for binding to a shadow mapping's 
        /// <see cref="ShadowPropertyMapping.ShadowValueFunc" />.
        /// </param>
        /// <returns>
        /// Dictionary of members, omitting null ones. June 2019 shadow revisions use JSON technology
        /// that inhibits shadow-izing a .NET class such as <see cref="SftpConnectionProperties" /> directly.
        /// </returns>
        public static object ConnectionPropertiesToShadowValue(object cnxnPropsValue)
        {
            // Port and Protocol are value members and are always written; the string members below
            // appear only when set.
            var cp = (SftpConnectionProperties)cnxnPropsValue;
            var res = new Dictionary<string, object>
            {
                { "Port", cp.Port }, { "Protocol", cp.Protocol },
            };

            // Omitting nulls keeps absent members out of the upload, so the cloud copy never
            // receives an explicit null for them.
            SetDictValueIfNotNull(res, "Hostname", cp.Hostname);
            SetDictValueIfNotNull(res, "Username", cp.Username);
            SetDictValueIfNotNull(res, "ExtendedProperties", cp.ExtendedProperties);
            SetDictValueIfNotNull(res, "Path", cp.Path);

            return res;
        }

        /// <summary>If value is not null, store it in dict with the given propName key.</summary>
        public static void SetDictValueIfNotNull(IDictionary<string, object> dict, string propName, object value)
        {
            // A null value leaves any existing entry under propName untouched rather than removing
            // it.
            if (value != null)
            {
                dict[propName] = value;
            }
        }

        /// <summary>
        /// Translate an integer volume level to a "Shadow value": the level itself, clamped at [0, 100].
        /// </summary>
        /// <param name="volumeLevelValue">
        /// DataModel property value, appropriate for binding to a shadow mapping's 
        /// <see cref="ShadowPropertyMapping.ShadowValueFunc" />.
        /// </param>
        /// <returns><paramref name="volumeLevelValue" />, clamped to [0, 100].</returns>
        public static object VolumeLevelToShadowValue(object volumeLevelValue)
        {
            // The unboxing cast throws for a non-int value; 150 becomes 100 and -5 becomes 0.
            return MathUtil.Clamp((int)volumeLevelValue, 0, 100);
        }

        /// <summary>
        /// Provide a way to shadow-ize a <see cref="SftpConnectionProperties" />, which we can't easily because
        /// it's a .NET class subject to JSON serialization.
        /// </summary>
        /// <param name="deltaValue">json disassembled from the desired json from the cloud.</param>
        /// <param name="settings">Object we're updating with the translated value we determine herein.</param>
        /// <param name="propertyInfo">Reflection Info for the DataModel class whose instance we're updating.</param>
        /// <returns>
        /// Updated connection properties, built from data in <paramref name="settings" /> and
        /// leveraging missing <paramref name="deltaValue" /> data.
        /// </returns>
        public static SftpConnectionProperties ShadowDeltaToConnectionProperties(JToken deltaValue,
            IPropertySet settings, PropertyInfo propertyInfo)
        {
            // The current value may be null; the Clone calls below mean the stored instance is
            // never mutated in place.
            var scp = (SftpConnectionProperties)settings.Value(propertyInfo);
            // A delta with no children, such as an empty object or a scalar, keeps the current
            // value as a copy, or null when none exists.
            if (!deltaValue.HasValues)
            {
                return (SftpConnectionProperties?)scp?.Clone();
            }
            else
            {
                // May 2019 shadow: If the given section exists in the delta, any section members
                // missing from the delta must be defaulted (when conn-props created) or left unaffected
                // (when instance already exists) within that section
                SftpConnectionProperties res = (SftpConnectionProperties?)scp?.Clone()
                    ?? new SftpConnectionProperties();
                // Each member is applied only when present in the delta, so absent members keep
                // their cloned or default values.
                JToken? cnxnBaseTok = deltaValue["Hostname"];
                if (cnxnBaseTok is not null)
                {
                    res.Hostname = (string)cnxnBaseTok;
                }

                cnxnBaseTok = deltaValue["Username"];
                if (cnxnBaseTok is not null)
                {
                    res.Username = (string)cnxnBaseTok;
                }

                cnxnBaseTok = deltaValue["ExtendedProperties"];
                if (cnxnBaseTok is not null)
                {
                    res.ExtendedProperties = (string)cnxnBaseTok;
                }

                cnxnBaseTok = deltaValue["Port"];
                if (cnxnBaseTok is not null)
                {
                    // An explicit null or non-numeric Port token throws from the int conversion,
                    // and the caller records it as a diagnostic.
                    res.Port = (int)cnxnBaseTok;
                }

                cnxnBaseTok = deltaValue["Protocol"];
                if (cnxnBaseTok is not null)
                {
                    // ToObject lets Newtonsoft accept either an enum name or its number for
                    // Protocol.
                    res.Protocol = cnxnBaseTok.ToObject<Protocol>();
                }

                cnxnBaseTok = deltaValue["Path"];
                if (cnxnBaseTok is not null)
                {
                    res.Path = (string)cnxnBaseTok;
                }

                return res;
            }
        }

        /// <summary>
        /// Provide a way to shadow date times, which we can't easily do because
        /// DateTime is a struct and the base method and utcPerm json serializer match only on class types.
        /// </summary>
        /// <param name="deltaValue">Date time value decomposed from json from the cloud.</param>
        /// <param name="settings">Not used for TOD props.</param>
        /// <param name="propertyInfo">Not used for TOD props.</param>
        /// <returns>Whatever <paramref name="deltaValue" /> designates it should be.</returns>
        public static object ShadowDeltaToTimeOfDay(JToken deltaValue, IPropertySet settings,
            PropertyInfo propertyInfo)
        {
            // DateTime.Parse uses the current culture; a time-only string such as "07:05:09"
            // yields that time on today's date, and a null token throws.
            return DateTime.Parse(deltaValue.ToObject<string>());
        }

        /// <summary>
        /// Provide a way to shadow-ize a <see cref="Rectangle" />, which we can't easily because
        /// it's a .NET value type and the base method and utcPerm json serializer match only on more general types.
        /// </summary>
        /// <param name="deltaValue">json decomposed from the desired json from the cloud.</param>
        /// <param name="settings">Object we're updating with the translated Rectangle.</param>
        /// <param name="propertyInfo">Reflection Info for the Rectangle property being updated.</param>
        /// <returns>
        /// Updated rectangle, built from data in <paramref name="settings" /> and leveraging missing
        /// <paramref name="deltaValue" /> data. 
        /// </returns>
        public static object ShadowDeltaToGdiRectangle(JToken deltaValue, IPropertySet settings,
            PropertyInfo propertyInfo)
        {
            // Rectangle is a struct, so r is a copy and the settings are changed only when the
            // caller stores the returned value.
            var r = (Rectangle)settings.Value(propertyInfo);
            // Unlike the connection and channel helpers, there is no HasValues check here; a
            // scalar delta throws on indexing.
            JToken? rectComTok  = deltaValue["X"];
            if (rectComTok is not null)
            {
                r.X = (int)rectComTok;
            }
            rectComTok = deltaValue["Y"];
            if (rectComTok is not null)
            {
                r.Y = (int)rectComTok;
            }
            rectComTok = deltaValue["Width"];
            if (rectComTok is not null)
            {
                r.Width = (int)rectComTok;
            }
            rectComTok = deltaValue["Height"];
            if (rectComTok is not null)
            {
                r.Height = (int)rectComTok;
            }
            return r;
        }

        /// <summary>
        /// Provide a way to shadow-ize a <see cref="ChannelOverride" />, which we can't easily because
        /// it's a .NET class subject to JSON serialization.
        /// </summary>
        /// <param name="deltaValue">json disassembled from the desired json from the cloud.</param>
        /// <param name="settings">Object we're updating w/the translated channel override data.</param>
        /// <param name="propertyInfo">Reflection Info for the channel override property being updated.</param>
        /// <returns>
        /// Updated channel override, built from data in <paramref name="settings" /> and
        /// leveraging missing <paramref name="deltaValue" /> data.
        /// </returns>
        public static ChannelOverride ShadowDeltaToChannelOverride(JToken deltaValue, IPropertySet settings,
            PropertyInfo propertyInfo)
        {
            // The same merge rule as for connection properties applies: members missing from the
            // delta keep their current values.
            var co = (ChannelOverride)settings.Value(propertyInfo);
            if (!deltaValue.HasValues)
            {
                return (ChannelOverride?)co?.Clone();
            }
            else
            {
                // May 2019 shadow: If either section exists in the delta, any sub-members of it
                // missing from the delta must be defaulted (when instance is created) or
                // left unaffected (when instance already exists)
                ChannelOverride res = (ChannelOverride?)co?.Clone()
                    ?? new ChannelOverride();
                JToken? chnlTok = deltaValue["ChannelId"];
                if (chnlTok is not null)
                {
                    res.ChannelId = (string)chnlTok;
                }

                chnlTok = deltaValue["EndDateTime"];
                if (chnlTok is not null)
                {
                    // A JSON null clears EndDateTime, because the nullable cast accepts it.
                    res.EndDateTime = (DateTime?)chnlTok;
                }

                chnlTok = deltaValue["Variables"];
                if (chnlTok is not null)
                {
                    // The cast throws when Variables is not a JSON object. The merge may alter
                    // res.Variables in place; an empty object leaves the dictionary as it is.
                    res.Variables = ShadowDeltaToDictionary<string>((JObject)chnlTok, res.Variables);
                }

                return res;
            }
        }


        /// <summary>
        /// Provide a way to shadow-ize a general dictionary, which we can't easily because
        /// it's a .NET generic type and the base method and utcPerm json serializer match only on more general types.
        /// </summary>
        /// <param name="deltaValue">json disassembled from the desired json from the cloud.</param>
        /// <param name="baseValue">Dictionary we're updating w/the translated delta data.</param>
        /// <returns>
        /// Updated dictionary, built from data in <paramref name="baseValue" /> and
        /// leveraging missing <paramref name="deltaValue" /> data.
        /// </returns>
        public static IDictionary<string, TValue>? ShadowDeltaToDictionary<TValue>(JObject deltaValue, IDictionary<string, TValue>? baseValue)
        {
            // An empty delta object returns baseValue unchanged, which may be null.
            if (deltaValue.HasValues)
            {
                // utcPerm shadow: If the given section exists in the delta, any members missing from
                // the delta must be defaulted (when dictionary created) or left unaffected (when instance already exists)
                IDictionary<string, TValue> variables = baseValue ?? new Dictionary<string, TValue>();
                foreach (KeyValuePair<string, JToken> nvp in deltaValue)
                {
                    // A JSON null removes the key; removing a missing key does nothing.
                    if (nvp.Value.Type == JTokenType.Null)  // json null means delete this var
                    {
                        variables.Remove(nvp.Key);
                    }
                    else
                    {
                        // Existing keys are overwritten; a value that cannot convert to TValue
                        // throws partway through, so entries processed earlier stay applied.
                        variables[nvp.Key] = nvp.Value.ToObject<TValue>();
                    }
                }
                return variables;
            }

            return baseValue;
        }
    }
}
