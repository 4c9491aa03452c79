using ContentManager.DataModel ;
using ZalvaTro.Base ;
using System ;
using System.Reflection;
using System.Text;
using System.Text.Json ;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Encapsulates rules about transferring <see cref="Settings"/> values to and from an
    /// Azure IoT Hub Device Shadow object.
    /// </summary>
    class ShadowPropertyMapping
    {
        /// <summary>
        /// Determines to which <see cref="Settings"/> object instance this mapping will be applied.
        /// </summary>
        public SettingsType SettingsType { get; }

        /// <summary>
        /// Names the property that should receive a shadow delta when receiving an Azure IoT Hub Device
        /// Shadow delta for this property mapping's shadow property.
        /// </summary>
        public string SettingsPropertyName { get; }

        /// <summary>
        /// Stores the trivial name and section of the property as it is stored in the Azure IoT Hub
        /// Device Shadow object.
        /// </summary>
        public ShadowProperty ShadowProperty { get; }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="settingsType">
        /// Used to locate the correct <see cref="Settings"/> object instance to assign values to.
        /// </param>
        /// <param name="settingsPropertyName">
        /// Name of the property as it exists on its instance in a <see cref="Settings"/> data
        /// structure. Also used as the shadow property name.
        /// </param>
        public ShadowPropertyMapping(SettingsType settingsType, string settingsPropertyName) :
            this(settingsType, settingsPropertyName, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="settingsType">
        /// Used to locate the correct <see cref="Settings"/> object instance to assign values to
        /// when updating the local JSON Metadata object.
        /// </param>
        /// <param name="settingsPropertyName">
        /// Name of the property as it exists on its instance in a <see cref="Settings"/> data
        /// structure.
        /// </param>
        /// <param name="shadowPropertyName">
        /// Name given when receiving a FieldDelta update from Azure IoT Hub.
        /// When empty or null, the value of <paramref name="settingsPropertyName"/> is used.
        /// </param>
        /// <param name="shadowSectionName">
        /// Name of the section within the Azure IoT Hub Device Shadow document where
        /// the FieldDelta property is stored. Set this to null when the property is stored at the root
        /// level of the Device Shadow document.
        /// </param>
        public ShadowPropertyMapping(
            SettingsType settingsType,
            string settingsPropertyName,
            string shadowPropertyName,
            string shadowSectionName)
        {
            if (string.IsNullOrEmpty(settingsPropertyName))
                throw new ArgumentException("Cannot be null or empty.", nameof(settingsPropertyName));

            this.SettingsType = settingsType;
            this.SettingsPropertyName = settingsPropertyName;

            // Defaulting here means a mapping built with only a settings name is reported and
            // matched under that same name at the root.
            if (string.IsNullOrEmpty(shadowPropertyName))
                shadowPropertyName = settingsPropertyName;

            this.ShadowProperty = new ShadowProperty(shadowPropertyName, shadowSectionName);
        }

        /// <summary>
        /// Initializes a new instance.
        /// </summary>
        /// <param name="settingsType">
        /// Used to locate the correct <see cref="Settings"/> object instance to assign values to
        /// when updating the local JSON Metadata object.
        /// </param>
        /// <param name="settingsPropertyName">
        /// Name of the property as it exists on its instance in a <see cref="Settings"/> data
        /// structure.
        /// </param>
        /// <param name="shadowProperty">
        /// Name and section of the property in the Device Shadow document. Must not be null.
        /// </param>
        public ShadowPropertyMapping(
            SettingsType settingsType,
            string settingsPropertyName,
            ShadowProperty shadowProperty)
        {
            // Unlike the other constructor, this one does not check settingsPropertyName for null
            // or empty.
            this.SettingsType = settingsType;
            this.SettingsPropertyName = settingsPropertyName;
            this.ShadowProperty = shadowProperty ?? throw new ArgumentNullException(nameof(shadowProperty));
        }

        /// <summary>
        /// Determines whether the created instance is responsible for the given shadow property.
        /// </summary>
        /// <param name="shadowPropertyName">
        /// Name of the property as it exists in a device shadow.
        /// </param>
        /// <returns>
        /// True when the given name equals <see cref="ShadowProperty.PropertyName"/>, otherwise
        /// False when not.
        /// </returns>
        public bool AppliesToShadowProperty(string shadowPropertyName)
        {
            // This uses ordinal, case-sensitive comparison, so "displaytype" does not match
            // "DisplayType".
            return this.ShadowProperty.PropertyName.Equals(shadowPropertyName);
        }

        /// <summary>
        /// The callback that will transform a property value from its normal representation
        /// to its shadow representation. When not specified, the normal value is returned as-is.
        /// </summary>
        public Func<object, object>? ShadowValueFunc { get; set; }

        /// <summary>
        /// Transforms the given property value into the shadow representation. When
        /// the <see cref="ShadowValueFunc"/> property is not set, then <c>propertyValue</c>
        /// is returned as-is; otherwise, the value of <c>ShadowValueFunc(propertyValue)</c>
        /// is returned.
        /// </summary>
        /// <param name="propertyValue"></param>
        /// <returns></returns>
        public object ShadowValue(object? propertyValue)
        {
            // ShadowValueFunc receives the value as it is, including null; the time and rectangle
            // converters cast and would throw on null.
            return ShadowValueFunc == null
                ? propertyValue
                : ShadowValueFunc(propertyValue );
        }

        /// <summary>
        /// Transforms the given value from a shadow delta into the appropriate value
        /// and type to assign to an existing <see cref="PropertyInfo"/> instance
        /// using its <see cref="PropertyInfo.SetValue(object?, object?, object?[]?)"/> method.
        /// </summary>
        /// <param name="deltaValue">
        /// Value that was retrieved from an Azure IoT Hub Device Shadow delta message.
        /// </param>
        /// <param name="settings">
        /// <see cref="Settings"/> instance that will be called upon to set the value of
        /// the property using the value in <c>deltaValue</c>.
        /// </param>
        public void AssignShadowDeltaToSettings(
            JsonElement deltaValue,
            IPropertySet settings,
            PropertyInfo propertyInfo)
        {
            object newValue;
            if (ShadowDeltaToSettingsValueFunc == null)
            {
                // Default System.Text.Json options apply: property names are case-sensitive and
                // enums are expected as numbers, so the shadow must send values in that form.
                newValue = JsonSerializer.Deserialize(
                    deltaValue.GetRawText(),
                    propertyInfo.PropertyType);
            }
            else
            {
                newValue = ShadowDeltaToSettingsValueFunc(deltaValue, settings, propertyInfo);
            }

            // The value is assigned only after conversion succeeds, so a throwing converter leaves
            // the setting unchanged.
            settings.SetValue(propertyInfo, newValue);
        }

        /// <summary>
        /// The callback that will transform a property value from its shadow representation
        /// to the representation that a Settings object expects when the FieldDelta is received. When not specified, the shadow value is deserialized into the property's type.
        /// </summary>
        public Func<JsonElement, IPropertySet, PropertyInfo, object?>? ShadowDeltaToSettingsValueFunc {
            get;
            set;
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>true if the specified object  is equal to the current object; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as ShadowPropertyMapping;
            return (other != null
                && this.SettingsType == other.SettingsType
                && string.Equals(this.SettingsPropertyName, other.SettingsPropertyName)
                && this.ShadowProperty.Equals(other.ShadowProperty )
            );
        }

        /// <summary>
        /// Hash function combining the hash codes of <see cref="SettingsType"/>,
        /// <see cref="SettingsPropertyName"/>, and <see cref="ShadowProperty"/>.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(this.SettingsType, this.SettingsPropertyName, this.ShadowProperty);
        }

        /// <summary>
        /// String representation of the current instance. Formatted as
        /// "<see cref="SettingsType"/>.<see cref="SettingsPropertyName"/> => <see cref="ShadowProperty"/>"
        /// (without quotes).
        /// </summary>
        /// <returns>
        /// For example, "Device.ZalvatroCloudChannelId => channel/id" (without the quotes of course).
        /// </returns>
        public override string ToString()
        {
            var result = new StringBuilder( this.SettingsType.ToString());
            result.Append('.');
            result.Append(SettingsPropertyName);
            result.Append(" => ");
            result.Append(this.ShadowProperty);
            return result.ToString();
        }
    }
}
