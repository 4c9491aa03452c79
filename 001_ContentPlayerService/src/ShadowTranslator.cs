/*
 * Converts between the device and profile settings objects and the nested dictionaries of cloud
 * shadow JSON, in both directions, using one static mapping table shared by every instance. Going
 * out, EntireState or DirtyState yields name/value pairs from both settings objects, and
 * StateToShadow places each mapped pair under its shadow property name. The value goes in the root
 * or in a named subsection, after the mapping's value function is applied. Coming in,
 * AssignShadowDeltas takes each top-level delta key and matches it to a property mapping, or else
 * treats it as a section and matches that section's members. Each failing key becomes a diagnostic
 * string and does not stop the other keys.
 */
namespace ContentPlayerService
{
    using ContentManager.DataModel;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Translate between .NET DataModel property values and Cloud-side shadow property values
    /// (essentially this is a serialization/marshalling class).
    /// </summary>
    internal class ShadowTranslator
    {
        /// <summary>
        /// These five channel mappings share this section name, so outbound they nest as
        /// shadow["channel"]["id"] and so on; inbound, "channel" matches no shadow property name
        /// and is routed through HasSection.
        /// </summary>
        private const string ChannelSectionName = "channel";
        private const string ChannelIdPropertyName = "id";
        private const string ChannelVersionPropertyName = "versionId";
        private const string ChannelUseLatestVersionPropertyName = "useLatest";
        private const string ChannelUseZalvatroCloudPropertyName = "useZalvatroCloud";
        private const string ChannelChannelTypePropertyName = "channelType";
        /// <summary>
        /// Mapped with a null section, so checkLabels lives at the root of the shadow object rather
        /// than under "channel".
        /// </summary>
        private const string CheckLabelsPropertyName = "checkLabels";

        public ShadowTranslator(DeviceSettings deviceSettings, ProfileSettings profileSettings)
        {
            // Both settings objects are required because SettingsFromType hands them out for every
            // inbound delta.
            _deviceSettings = deviceSettings ?? throw new ArgumentNullException(nameof(deviceSettings));
            _profileSettings = profileSettings ?? throw new ArgumentNullException(nameof(profileSettings));
        }

        /// <summary>Convert all of the cached state to local shadow syntax.</summary>
        /// <returns>Root shadow object, consisting of nv pairs and possibly named subsections.</returns>
        public IDictionary<string, object> EntireStateToShadow()
        {
            return StateToShadow(EntireState);
        }

        //May 2019 shadow method to dynamically reload all data for a full write to desired state
        private IEnumerable<KeyValuePair<string, object>> EntireState
        {
            get
            {
                // Device pairs come before profile pairs; if both yield the same settings name,
                // the profile value is written last and wins in StateToShadow.
                return _deviceSettings.State().Concat(_profileSettings.State());
            }
        }

        /// <summary>Convert state that has changed since last imported to local shadow syntax.</summary>
        /// <returns>Root shadow object, consisting of nv pairs and possibly named subsections.</returns>
        public IDictionary<string, object> DirtyStateToShadow()
        {
            return StateToShadow(DirtyState);
        }

        //May 2019 shadow method to dynamically recapture only data that has been changed via settings assignment operations so 
        //we can post a delta regarding previous desired + this delta to the cloud
        private IEnumerable<KeyValuePair<string, object>> DirtyState
        {
            get
            {
                return _deviceSettings.DirtyState().Concat(_profileSettings.DirtyState());
            }
        }

        /// <summary>
        /// Given a sequence of name / value pairs representing DataModel property names and values,
        /// generate a corresponding nested shadow model beneath local shadow "desired" syntax.
        /// </summary>
        public static IDictionary<string, object> StateToShadow(IEnumerable<KeyValuePair<string, object>> state)
        {
            // Pairs whose name has no mapping are dropped silently. Example: ("VolumeLevel", 150)
            // becomes shadow["VolumeLevel"] = 100 through the clamp, and
            // ("ZalvatroCloudChannelId", "abc") becomes shadow["channel"]["id"] = "abc".
            Dictionary<string, object> shadow = new();
            foreach (KeyValuePair<string, object> property in state)
            {
                WriteStatePropertyToShadow(property, shadow);
            }

            return shadow;
        }

        private static void WriteStatePropertyToShadow(KeyValuePair<string, object> property,
            IDictionary<string, object> shadow)
        {
            if (_mapping.TryGetPropertyBySettings(property.Key, out ShadowPropertyMapping? pm))
            {
                // Find or add the section in which nv lives
                IDictionary<string, object> section = GetShadowSection(shadow, pm!);
                // The stored value may be null if the settings value or the mapping's value
                // function yields null; the null-forgiving operator only silences the compiler.
                section[pm!.ShadowProperty.PropertyName] = pm.ShadowValue(property.Value)!;
            }
        }

        private static IDictionary<string, object> GetShadowSection(IDictionary<string, object> shadow,
            ShadowPropertyMapping propertyMapping)
        {
            // ShadowProperty turns an empty section name into null, so this test covers both cases
            // and root properties go straight into the top-level dictionary.
            if (string.IsNullOrEmpty(propertyMapping.ShadowProperty.SectionName))
            {
                return shadow;
            }

            if (shadow.TryGetValue(propertyMapping.ShadowProperty.SectionName,
                out object? nestedSectionVal))
            {
                // The cast holds for sections created below, but if a root property already
                // occupied this key with a non-dictionary value, it throws InvalidCastException.
                return (IDictionary<string, object>)nestedSectionVal!;
            }

            // A section is created lazily on its first mapped property, so a section with no
            // present properties never appears in the output.
            IDictionary<string, object> newSection = new Dictionary<string, object>();
            shadow[propertyMapping.ShadowProperty.SectionName] = newSection;
            return newSection;
        }

        /// <summary>
        /// Apply the cloud delta mapping on a name by name basis. Failure to map leads to diagnostic strings,
        /// but no other consequences, and allows the method to optimistically try to assign
        /// cloud values to settings.
        /// </summary>
        public IEnumerable<string> AssignShadowDeltas(IEnumerable<KeyValuePair<string, JToken>> deltas)
        {
            // Each delta is applied on its own; settings changed by earlier deltas stay changed
            // when a later one throws, and only the exception message is kept.
            List<string> diagnostics = new();
            foreach (KeyValuePair<string, JToken> delta in deltas)
            {
                try
                {
                    AssignShadowDelta(delta);
                }
                catch (Exception ex)
                {
                    diagnostics.Add($"ShadowTranslator.AssignShadowDeltas: {ex.Message}");
                }
            }

            return diagnostics;
        }

        private void AssignShadowDelta(KeyValuePair<string, JToken> delta)
        {
            // Names listed as unused (here "WebPlayerURL") are skipped without producing any
            // diagnostic.
            if (_mapping.IsShadowPropertyUnused(delta.Key))
            {
                return;
            }

            // The property lookup runs first, so a key that is both a shadow property name and a
            // section name is treated as a property.
            if (!TryAssignShadowDeltaToSettings(delta))
            {
                if (_mapping.HasSection(delta.Key))
                {
                    // If the section's delta is not a JSON object, this cast throws, and the
                    // exception is reported as a diagnostic by AssignShadowDeltas.
                    AssignShadowSectionDeltaToSettings((JObject)delta.Value);
                }
                else
                {
                    throw new ArgumentException($"Unknown property name \"{delta.Key}\".");
                }
            }
        }

        private bool TryAssignShadowDeltaToSettings(KeyValuePair<string, JToken> delta)
        {
            // Matching compares only the shadow property name and ignores the section, so a nested
            // "id" and a top-level "id" both resolve to ZalvatroCloudChannelId.
            if (_mapping.TryGetPropertyByShadow(delta.Key, out ShadowPropertyMapping? pm))
            {
                IPropertySet propertySet = SettingsFromType(pm!.SettingsType);
                PropertyInfo propertyInfo = propertySet.PropertyByName(pm.SettingsPropertyName);
                // The mapping either runs its custom delta function, such as merging
                // X/Y/Width/Height into the current rectangle, or converts the token straight to
                // the property's type.
                pm.AssignShadowDeltaToSettings(delta.Value, propertySet, propertyInfo);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the Settings instance that's willing to store the DataModel properties
        /// for a given SettingsType.
        /// </summary>
        private IPropertySet SettingsFromType(SettingsType settingsType)
        {
            IPropertySet propertySet;
            switch (settingsType)
            {
                case SettingsType.Device:
                    propertySet = _deviceSettings;
                    break;

                case SettingsType.Profile:
                    propertySet = _profileSettings;
                    break;

                default:
                    // Only Device and Profile have backing settings objects; any other enum value
                    // cannot be stored.
                    throw new ArgumentException($"Unexpected {nameof(SettingsType)} value {settingsType}.",
                        nameof(settingsType));
            }

            return propertySet;
        }

        private void AssignShadowSectionDeltaToSettings(JObject sectionDelta)
        {
            List<string> unrecognized = new();
            // Only one level of nesting is handled: each member must be a plain mapped property,
            // and a nested object inside a section would be looked up as a property name.
            foreach (KeyValuePair<string, JToken> nestedValu in sectionDelta)
            {
                if (!TryAssignShadowDeltaToSettings(nestedValu))
                {
                    unrecognized.Add(nestedValu.Key);
                }
            }

            // All recognized members are assigned before this throws, so a delta
            // {"id":"a","foo":1,"bar":2} still sets the channel id and then reports "Unknown
            // property names (foo,bar)."
            if (unrecognized.Count == 1)
            {
                throw new ArgumentException($"Unknown property name \"{unrecognized[0]}\".");
            }

            if (unrecognized.Count > 1)
            {
                string unrecognizedNames = string.Join(",", unrecognized);
                throw new ArgumentException($"Unknown property names ({unrecognizedNames}).");
            }
        }

        /// <summary>
        /// Built once per type. ShadowMapping keys this table by settings property name, so a
        /// repeated name would replace the earlier entry. Two-argument entries use the settings
        /// name as the root shadow name. Time-of-day properties travel as HH:mm:ss strings and
        /// PlayerBounds as a member dictionary. VolumeLevel is clamped only outbound; inbound it is
        /// plainly converted. The second array lists shadow names that are ignored.
        /// </summary>
        private static readonly ShadowMapping _mapping = new(
            new ShadowPropertyMapping[] {
                new(SettingsType.Device, "DisplayType"),
                new(SettingsType.Device, "DisplayPort"),
                new(SettingsType.Device, "DisplayIds"),
                new(SettingsType.Device, "IsDisplayPowerManaged"),
                new(SettingsType.Device, "DisplayPowerOffTime")
                    {ShadowValueFunc = ShadowHelper.TimeOfDayToShadowValue,
                     ShadowDeltaToSettingsValueFunc = ShadowHelper.ShadowDeltaToTimeOfDay},
                new(SettingsType.Device, "DisplayPowerOnTime")
                    {ShadowValueFunc = ShadowHelper.TimeOfDayToShadowValue,
                     ShadowDeltaToSettingsValueFunc = ShadowHelper.ShadowDeltaToTimeOfDay},
                new(SettingsType.Device, "IsDisplayAdjustedOnPowerOn"),
                new(SettingsType.Device, "MonitorVideoInput"),
                new(SettingsType.Device, "IsKeyboardWedgePresent"),
                new(SettingsType.Device, "WantReboot"),
                new(SettingsType.Device, "RebootTime")
                    {ShadowValueFunc = ShadowHelper.TimeOfDayToShadowValue,
                     ShadowDeltaToSettingsValueFunc = ShadowHelper.ShadowDeltaToTimeOfDay},
                new(SettingsType.Device, "WantPlayerRestart"),
                new(SettingsType.Device, "PlayerRestartRecurrenceType"),
                new(SettingsType.Device, "PlayerRestartTime")
                    {ShadowValueFunc = ShadowHelper.TimeOfDayToShadowValue,
                     ShadowDeltaToSettingsValueFunc = ShadowHelper.ShadowDeltaToTimeOfDay},
                new(SettingsType.Device, "PlayerRestartInterval"),
                new(SettingsType.Device, "VolumeLevel")
                    {ShadowValueFunc = ShadowHelper.VolumeLevelToShadowValue},
                new(SettingsType.Device, "IsScreenshotConcealed"),
                new(SettingsType.Device, "LogLevel"),
                new(SettingsType.Device, "WantSendLogs"),
                new(SettingsType.Device, "WantSendLogsToZalvatroCloud"),
                new(SettingsType.Device, "SendLogsToZalvatroCloudInterval"),
                new(SettingsType.Device, "GestureHorizontalThreshold"),
                new(SettingsType.Device, "GestureVerticalThreshold"),
                new(SettingsType.Device, "GestureSwipeSpeedThreshold"),
                new(SettingsType.Device, "UseWindowsTouch"),
                new(SettingsType.Device, "WindowsTouchDragThresholdX"),
                new(SettingsType.Device, "WindowsTouchDragThresholdY"),
                new(SettingsType.Device, "WindowsTouchSwipeSpeedThreshold"),
                new(SettingsType.Device, "UsePlayerMonitor"),
                new(SettingsType.Device, "SyncTypeExpr"),
                new(SettingsType.Device, "MulticastIPAddressExpr"),
                new(SettingsType.Device, "MulticastPortExpr"),
                new(SettingsType.Device, "MulticastTtl"),
                new(SettingsType.Device, "CheckZalvatroCloudLabels", CheckLabelsPropertyName, null),
                new(SettingsType.Device, "ZalvatroCloudChannelId", ChannelIdPropertyName, ChannelSectionName),
                new(SettingsType.Device, "ZalvatroCloudChannelVersion", ChannelVersionPropertyName, ChannelSectionName),
                new(SettingsType.Device, "ZalvatroCloudUseLatestChannel", ChannelUseLatestVersionPropertyName, ChannelSectionName),
                new(SettingsType.Device, "UseZalvatroCloud", ChannelUseZalvatroCloudPropertyName, ChannelSectionName),
                new(SettingsType.Device, "ZalvatroCloudChannelType", ChannelChannelTypePropertyName, ChannelSectionName),
                new(SettingsType.Profile, "TickerSpeed"),
                new(SettingsType.Profile, "AccessCode"),
                new(SettingsType.Profile, "IsPrincipalApplicationOnDefaultDesktop"),
                new(SettingsType.Profile, "ShowChrome"),
                new(SettingsType.Profile, "ShowChromeCloseButton"),
                new(SettingsType.Profile, "TvPlayerType"),
                new(SettingsType.Profile, "PlayerBounds")
                    {ShadowValueFunc = ShadowHelper.GdiRectangleToShadowValue,
                     ShadowDeltaToSettingsValueFunc = ShadowHelper.ShadowDeltaToGdiRectangle},
                new(SettingsType.Profile, "PlayerWindowState"),
            },
            new string[] { "WebPlayerURL" }
         );

        /// <summary>
        /// These instances are written by inbound deltas and read by the outbound state methods, so
        /// both directions see the same settings.
        /// </summary>
        private readonly DeviceSettings _deviceSettings;
        private readonly ProfileSettings _profileSettings;
    }
}
