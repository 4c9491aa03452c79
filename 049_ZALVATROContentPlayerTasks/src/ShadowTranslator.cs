using ZalvaTro.Base;
using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.Json;

namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Encapsulates rules about transferring <see cref="Settings"/> values to and from an
    /// Azure IoT Hub Device Shadow object.
    /// </summary>
    class ShadowTranslator
    {
        const string ChannelSectionName = "channel" ;
        const string ChannelIdPropertyName = "id" ;
        const string ChannelVersionPropertyName = "versionId" ;
        const string ChannelUseLatestVersionPropertyName = "useLatest" ;
        const string ChannelUseZalvatroCloudPropertyName = "useZalvatroCloud" ;
        const string ChannelChannelTypePropertyName = "channelType" ;
        const string CheckLabelsPropertyName = "checkLabels" ;

        /// <summary>
        /// Defines the correspondences between <see cref="Settings"/> and <see cref="DeviceShadow"/>.
        /// Properties that exist on a <see cref="Settings"/> object, but do not exist
        /// on a <see cref="DeviceShadow"/> object, are not defined here.
        /// </summary>
        static readonly ShadowMapping _mapping = new ShadowMapping(
            new[]
            {
                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.DisplayType)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.DisplayPort)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.DisplayIds)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.IsDisplayPowerManaged)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.DisplayPowerOffTime))
                {
                    ShadowValueFunc = ShadowHelper.TimeOfDayToShadowValue,
                    ShadowDeltaToSettingsValueFunc = ShadowHelper.ShadowDeltaToTimeOfDay,
                },

                new ShadowPropertyMapping(
                    SettingsType.Device,
                    nameof(DeviceSettings.DisplayPowerOnTime),
                    nameof(DeviceSettings.DisplayPowerOnTime),
                    null)
                {
                    ShadowValueFunc = ShadowHelper.TimeOfDayToShadowValue,
                    ShadowDeltaToSettingsValueFunc = ShadowHelper.ShadowDeltaToTimeOfDay,
                },

                new ShadowPropertyMapping(
                    SettingsType.Device,
                    nameof(DeviceSettings.IsDisplayAdjustedOnPowerOn),
                    nameof(DeviceSettings.IsDisplayAdjustedOnPowerOn),
                    null),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.MonitorVideoInput)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.IsKeyboardWedgePresent)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.WantReboot)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.RebootTime))
                {
                    ShadowValueFunc = ShadowHelper.TimeOfDayToShadowValue,
                    ShadowDeltaToSettingsValueFunc = ShadowHelper.ShadowDeltaToTimeOfDay,
                },

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.WantPlayerRestart)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.PlayerRestartRecurrenceType)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.PlayerRestartTime))
                {
                    ShadowValueFunc = ShadowHelper.TimeOfDayToShadowValue,
                    ShadowDeltaToSettingsValueFunc = ShadowHelper.ShadowDeltaToTimeOfDay,
                },

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.PlayerRestartInterval)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.VolumeLevel))
                {
                    ShadowValueFunc = ShadowHelper.VolumeLevelToShadowValue,
                },

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.IsScreenshotConcealed)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.LogLevel)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.WantSendLogs)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.WantSendLogsToZalvatroCloud)),

                new ShadowPropertyMapping(
                    SettingsType.Device,
                    nameof(DeviceSettings.SendLogsToZalvatroCloudInterval),
                    nameof(DeviceSettings.SendLogsToZalvatroCloudInterval),
                    null),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.GestureHorizontalThreshold)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.GestureVerticalThreshold)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.GestureSwipeSpeedThreshold)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.UseWindowsTouch)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.WindowsTouchDragThresholdX)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.WindowsTouchDragThresholdY)),

                new ShadowPropertyMapping(
                    SettingsType.Device,
                    nameof(DeviceSettings.WindowsTouchSwipeSpeedThreshold)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.UsePlayerMonitor)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.SyncTypeExpr)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.MulticastIPAddressExpr)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.MulticastPortExpr)),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.MulticastTtl)),
                
                new ShadowPropertyMapping(
                    SettingsType.Device,
                    nameof(DeviceSettings.CheckZalvatroCloudLabels),
                    CheckLabelsPropertyName,
                    null),

                new ShadowPropertyMapping(
                    SettingsType.Device,
                    nameof(DeviceSettings.ZalvatroCloudChannelId),
                    ChannelIdPropertyName,
                    ChannelSectionName),

                new ShadowPropertyMapping(
                    SettingsType.Device,
                    nameof(DeviceSettings.ZalvatroCloudChannelVersion),
                    ChannelVersionPropertyName,
                    ChannelSectionName)
                {
                    ShadowValueFunc = ShadowHelper.VersionNumberToShadowValue,
                    ShadowDeltaToSettingsValueFunc = ShadowHelper.ShadowDeltaToString
                },

                new ShadowPropertyMapping(
                    SettingsType.Device,
                    nameof(DeviceSettings.ZalvatroCloudUseLatestChannel),
                    ChannelUseLatestVersionPropertyName,
                    ChannelSectionName),

                new ShadowPropertyMapping(
                    SettingsType.Device,
                    nameof(DeviceSettings.UseZalvatroCloud),
                    ChannelUseZalvatroCloudPropertyName,
                    ChannelSectionName),

                new ShadowPropertyMapping(
                    SettingsType.Device,
                    nameof(DeviceSettings.ZalvatroCloudChannelType),
                    ChannelChannelTypePropertyName,
                    ChannelSectionName),

                new ShadowPropertyMapping(SettingsType.Device, nameof(DeviceSettings.IsZalvatroCloudPlaylogEnabled)),

                new ShadowPropertyMapping(SettingsType.Profile, nameof(ProfileSettings.TickerSpeed)),

                new ShadowPropertyMapping(SettingsType.Profile, nameof(ProfileSettings.AccessCode)),

                new ShadowPropertyMapping(
                    SettingsType.Profile,
                    nameof(ProfileSettings.IsPrincipalApplicationOnDefaultDesktop)),

                new ShadowPropertyMapping(SettingsType.Profile, nameof(ProfileSettings.ShowChrome)),

                new ShadowPropertyMapping(SettingsType.Profile, nameof(ProfileSettings.ShowChromeCloseButton)),

                new ShadowPropertyMapping(SettingsType.Profile, nameof(ProfileSettings.TvPlayerType)),

                new ShadowPropertyMapping(SettingsType.Profile, nameof(ProfileSettings.PlayerBounds))
                {
                    ShadowValueFunc = ShadowHelper.GdiRectangleToShadowValue,
                    ShadowDeltaToSettingsValueFunc = ShadowHelper.ShadowDeltaToGdiRectangle,
                },

                new ShadowPropertyMapping(SettingsType.Profile, nameof(ProfileSettings.PlayerWindowState)),
            },
            // Unused shadow properties
            new[]
            {
                "WebPlayerURL",
            }
        );

        readonly DeviceSettings _deviceSettings;
        readonly ProfileSettings _profileSettings;

        /// <summary>
        /// Initializes a new instance with the given values.
        /// </summary>
        /// <param name="deviceSettings"></param>
        /// <param name="profileSettings"></param>
        public ShadowTranslator(DeviceSettings deviceSettings, ProfileSettings profileSettings)
        {
            // Both settings objects are required because SettingsFromType may pick either one for
            // a delta.
            _deviceSettings = deviceSettings ?? throw new ArgumentNullException(nameof(deviceSettings));
            _profileSettings = profileSettings ?? throw new ArgumentNullException(nameof(profileSettings));
        }

        /// <summary>
        /// Combines the <see cref="Settings.State()"/> key-value pair collections
        /// from <see cref="DeviceSettings"/> and <see cref="ProfileSettings"/> objects.
        /// </summary>
        private IEnumerable<KeyValuePair<string, object?>> EntireState =>
            _deviceSettings.State().Concat(_profileSettings.State());

        /// <summary>
        /// Converts <see cref="EntireState"/> into a shadow dictionary using
        /// <see cref="StateToShadow(IEnumerable{KeyValuePair{string, object}})"/>.
        /// </summary>
        public IDictionary<string, object?> EntireStateToShadow()
        {
            return StateToShadow(EntireState);
        }

        /// <summary>
        /// Combines the <see cref="Settings.DirtyState()"/> key-value pair collections
        /// from <see cref="DeviceSettings"/> and <see cref="ProfileSettings"/> objects.
        /// </summary>
        private IEnumerable<KeyValuePair<string, object?>> DirtyState =>
            _deviceSettings.DirtyState().Concat(_profileSettings.DirtyState());

        /// <summary>
        /// Converts <see cref="DirtyState"/> into a shadow dictionary using
        /// <see cref="StateToShadow(IEnumerable{KeyValuePair{string, object}})"/>.
        /// </summary>
        public IDictionary<string, object?> DirtyStateToShadow()
        {
            return StateToShadow(DirtyState);
        }

        /// <summary>
        /// Converts a <see cref="Settings.State()"/> outcome into a new dictionary that can be
        /// serialized into a correct value to pass into the device shadow properties.
        /// </summary>
        /// <param name="state">
        /// Key-value pairs of settings properties.
        /// </param>
        /// <returns>
        /// Dictionary whose keys are the values from <see cref="ShadowPropertyMapping.ShadowProperty"/>'s
        /// getter and whose values are the corresponding values from <paramref name="state"/>.
        /// </returns>
        public static IDictionary<string, object?> StateToShadow(
            IEnumerable<KeyValuePair<string, object?>> state
            )
        {
            // The result holds nested dictionaries for sections, for example {"channel": {"id":
            // ..., "versionId": 3}}, along with root-level keys.
            var shadow = new Dictionary<string, object?>();

            foreach (var property in state )
            {
                WriteStatePropertyToShadow(property, shadow );
            }
            return shadow;
        }

        /// <summary>
        /// Converts the given <see cref="Settings"/>'s state into its shadow counterpart and adds it
        /// to the given shadow.
        /// </summary>
        /// <param name="property">
        /// Key-value pair from <see cref="Settings.State()"/>, whose value, when it exists,
        /// will used to assign a corresponding value the shadow dictionary.
        /// </param>
        /// <param name="shadow">
        /// Destination instance to which the given property and value will be assigned under the key
        /// name whose corresponding property in <see cref="ShadowPropertyMapping.ShadowProperty"/>
        /// has the same value. Keys are as defined in the mapping, so to modify the naming of the key
        /// in the given dictionary, do so in the mapping when defining it in the first place.
        /// </param>
        private static void WriteStatePropertyToShadow(
            KeyValuePair<string, object?> property,
            IDictionary<string, object?> shadow
        )
        {
            // State keys without a mapping are dropped, so settings that are not part of the
            // shadow are never reported.
            if (_mapping.TryGetPropertyBySettings(property.Key, out ShadowPropertyMapping? mapping))
            {
                var section = GetShadowSection(shadow, mapping );
                section[mapping.ShadowProperty.PropertyName] = mapping.ShadowValue(property.Value);
            }
        }

        private static IDictionary<string, object?> GetShadowSection(
            IDictionary<string, object?> shadow,
            ShadowPropertyMapping propertyMapping
        )
        {
            if (string.IsNullOrEmpty(propertyMapping.ShadowProperty.SectionName))
                return shadow;

            if (shadow.TryGetValue(propertyMapping.ShadowProperty.SectionName, out object? result))
            {
                // The cast holds because only this method stores values under section names,
                // provided no root property shares a section's name.
                return (IDictionary<string, object?>) result;
            }
            else
            {
                var newSection = new Dictionary<string, object?>();
                shadow[propertyMapping.ShadowProperty.SectionName] = newSection;
                return newSection;
            }
        }

        /// <summary>
        /// Assigns the deltas to their corresponding named settings properties.
        /// </summary>
        /// <param name="deltas">
        /// Deltas of device shadow properties to set in the settings object, when
        /// <see cref="ShadowPropertyMapping.AppliesToShadowProperty(string)"/> declares
        /// that the given name is to receive fields from the delta.
        /// </param>
        /// <returns>
        /// List of messages for deltas that could not be assigned.
        /// </returns>
        public IEnumerable<string> AssignShadowDeltas(IEnumerable<KeyValuePair<string, JsonElement>> deltas)
        {
            var problems = new List<string>();
            foreach ( var delta in deltas)
            {
                try
                {
                    AssignShadowDelta(delta);
                }
                catch (Exception ex)
                {
                    // Each failure is collected and the loop goes on, so one bad delta does not
                    // stop the others from being applied.
                    problems.Add($"{nameof(ShadowTranslator)}.{nameof( AssignShadowDeltas )}: {ex.Message}");
                }
            }
            return problems;
        }

        private void AssignShadowDelta(KeyValuePair<string, JsonElement> delta)
        {
            // Names on the unused list, such as "WebPlayerURL", are skipped without error.
            if (_mapping.IsShadowPropertyUnused(delta.Key) == false )
            {
                // A direct property match is tried before a section name, so a property named like
                // a section would take the whole section delta as its own value.
                if (!TryAssignShadowDeltaToSettings(delta))
                {
                    if (_mapping.HasSection(delta.Key))
                    {
                        AssignShadowSectionDeltaToSettings(delta.Value);
                    }
                    else
                    {
                        throw new ArgumentException($"Unknown property name \"{delta.Key}\".");
                    }
                }
            }
        }

        private bool TryAssignShadowDeltaToSettings(KeyValuePair<string, JsonElement> delta)
        {
            if (_mapping.TryGetPropertyByShadow(delta.Key, out ShadowPropertyMapping? mapping))
            {
                var settings = SettingsFromType(mapping.SettingsType);
                var shadowValue = delta.Value;
                // PropertyByName comes from IPropertySet; the mapped name must exist there for the
                // assignment to work.
                var propertyInfo = settings.PropertyByName(mapping.SettingsPropertyName);

                mapping.AssignShadowDeltaToSettings(shadowValue, settings, propertyInfo);
                return true;
            }
            return false;
        }

        private IPropertySet SettingsFromType(SettingsType settingsType)
        {
            IPropertySet settings;
            switch (settingsType)
            {
                case SettingsType.Device:
                    settings = _deviceSettings;
                    break;
                case SettingsType.Profile:
                    settings = _profileSettings;
                    break;
                default:
                    throw new ArgumentException($"Unexpected {nameof(SettingsType)} value {settingsType}.", nameof(settingsType));
            }

            return settings;
        }

        private void AssignShadowSectionDeltaToSettings(JsonElement sectionDelta)
        {
            var unknownPropNames = new List<string>();
            // A non-object section delta makes EnumerateObject throw, and the whole section is
            // reported as one problem.
            foreach (var field in sectionDelta.EnumerateObject())
            {
                // Each field is looked up by shadow name across all mappings, so a field belonging
                // to another section or to the root is applied as well.
                if (!TryAssignShadowDeltaToSettings(new KeyValuePair<string, JsonElement>(field.Name, field.Value)))
                {
                    unknownPropNames.Add(field.Name);
                }
            }

            // Known fields are already applied when this throws, so unknown names are reported but
            // do not undo the others.
            if (unknownPropNames.Count == 1)
            {
                throw new ArgumentException($"Unknown property name \"{unknownPropNames[0]}\".");
            }
            else if (unknownPropNames.Count > 1)
            {
                string unknownPropNamesCsv = string.Join(",", unknownPropNames);
                throw new ArgumentException($"Unknown property names ({unknownPropNamesCsv}).");
            }
        }
    }
}
