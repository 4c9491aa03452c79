namespace ContentPlayerService
{
    using ContentManager.DataModel;
    using ZalvaTro.Base;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Reflection;
    using System.Text;

    /// <summary>
    /// Relationship between a DataModel class property name and the Shadow syntax for a member with the same purpose.
    /// </summary>
    /// <remarks><para>
    /// This class uses the terms "property" and "shadow property" with specific meanings,
    /// in an attempt to make the code more understandable. It uses "property name" to mean the name
    /// of a DataModel property or field, and "shadow property name" to mean the name of a property
    /// in the JSON used for shadow data modeling in the cloud. A shadow property name is given
    /// as though there is an active JSON section named "desired" always visible to a program. Clearly
    /// this isn't how things work internally, but for this class that is sufficient. "Shadow section name"
    /// refers to the name of the nested JSON object in which "shadow property" lives.
    /// </para><para>
    /// Most Shadow properties live beneath "desired". There are some exceptions to this that
    /// pertain to deltas (see e.g. <see cref="ShadowMapping.IsShadowPropertyUnused" />).
    /// </para></remarks>
    internal class ShadowPropertyMapping
    {
        public ShadowPropertyMapping(SettingsType settingsType, string settingsPropertyName) :
            this(settingsType, settingsPropertyName, null, null)
        {
        }

        public ShadowPropertyMapping(SettingsType settingsType, string settingsPropertyName,
            string? shadowPropertyName, string? shadowSectionName)
        {
            // An empty name falls back to itself as the shadow name below, which ShadowProperty
            // would reject anyway.
            if (string.IsNullOrEmpty(settingsPropertyName))
            {
                throw new ArgumentException("Cannot be null or empty.", nameof(settingsPropertyName));
            }

            SettingsType = settingsType;
            SettingsPropertyName = settingsPropertyName;
            if (string.IsNullOrEmpty(shadowPropertyName))
            {
                // With no explicit shadow name the JSON key is the DataModel name, for example
                // "VolumeLevel".
                shadowPropertyName = settingsPropertyName;
            }
            ShadowProperty = new ShadowProperty(shadowPropertyName, shadowSectionName);
        }

        public ShadowPropertyMapping(SettingsType settingsType, string settingsPropertyName,
            ShadowProperty shadowProperty)
        {
            SettingsType = settingsType;
            SettingsPropertyName = settingsPropertyName;
            // settingsPropertyName is not validated on this path, unlike in the other constructor.
            ShadowProperty = shadowProperty ?? throw new ArgumentNullException(nameof(shadowProperty));
        }

        /// <summary>
        /// Determine whether the given shadow property name matches this property mapping,
        /// via its ShadowProperty member.
        /// </summary>
        /// <param name="shadowPropertyName">Name of a JSON property, with implied "desired" prefix.</param>
        public bool AppliesToShadowProperty(string shadowPropertyName)
        {
            // The comparison is ordinal and case-sensitive, and the section is ignored.
            return ShadowProperty.PropertyName.Equals(shadowPropertyName);
        }

        /// <summary>
        /// Gets or sets the function to use to derive a "shadow property value" from a "property value." If null,
        /// <see cref="ShadowValue" /> returns the value unchanged.
        /// </summary>
        /// <value>The shadow value function.</value>
        public Func<object, object?>? ShadowValueFunc { get; set; }

        /// <summary>Reflect a DataModel property value to a shadow property value of the same type.</summary>
        /// <param name="propertyValue">Value of the DataModel property.</param>
        /// <returns>
        /// Shadow property value derived from <paramref name="propertyValue" />, which may be
        /// the unaltered value.
        /// </returns>
        public object? ShadowValue(object propertyValue)
        {
            // A null result is possible and is stored as a null entry in the uploaded section.
            return (ShadowValueFunc != null) ? ShadowValueFunc(propertyValue) : propertyValue;
        }

        /// <summary>
        /// Assign a DataModel property value, to a value derived from a given shadow delta value.
        /// </summary>
        /// <param name="deltaValue">JToken data from a shadow Delta event.</param>
        /// <param name="settings">Base object we're updating with the translated value we determine herein.</param>
        /// <param name="propertyInfo">Reflection Info for the DataModel class whose instance we're updating.</param>
        public void AssignShadowDeltaToSettings(JToken deltaValue, IPropertySet settings, PropertyInfo propertyInfo)
        {
            // Without a custom function Newtonsoft converts the token to the property type
            // directly, so a type mismatch throws here and nothing is assigned.
            object? settingsValue = (ShadowDeltaToSettingsValueFunc == null)
                ? deltaValue.ToObject(propertyInfo.PropertyType)
                : ShadowDeltaToSettingsValueFunc(deltaValue, settings, propertyInfo);

            settings.SetValue(propertyInfo, settingsValue);
        }

        /// <summary>
        /// Gets or sets the function to use to translate a proffered cloud shadow delta to a value suitable for
        /// storage in the proffered settings instance. If null, the proffered cloud shadow delta is coerced to be
        /// of the proper type and used as is.
        /// </summary>
        /// <value>The shadow delta to settings value function.</value>
        public Func<JToken, IPropertySet, PropertyInfo, object?>? ShadowDeltaToSettingsValueFunc { get; set; }
        public override bool Equals(object? obj)
        {
            // ShadowValueFunc and ShadowDeltaToSettingsValueFunc are left out of equality and
            // hashing.
            return obj is ShadowPropertyMapping other
                && SettingsType == other.SettingsType
                && string.Equals(SettingsPropertyName, other.SettingsPropertyName)
                && ShadowProperty.Equals(other.ShadowProperty);
        }

        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(SettingsType, SettingsPropertyName, ShadowProperty);
        }

        public override string ToString()
        {
            StringBuilder text = new(SettingsType.ToString());
            text.Append('.');
            text.Append(SettingsPropertyName);
            text.Append(" => ");
            text.Append(ShadowProperty);
            return text.ToString();
        }

        public SettingsType SettingsType { get; }
        public string SettingsPropertyName { get; }
        public ShadowProperty ShadowProperty { get; }
    }
}
