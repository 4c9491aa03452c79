/*
 * Parses strings into enum values of type T. Convert lets subscribers of the static
 * EnumConversionFailure event choose between falling back to a default and throwing.
 * StringToEnumValue always falls back, and both methods log when they do.
 */
using System;
using static Logging;

namespace ContentManager.Util
{
    public static class EnumUtils
    {
        public class EnumConversionFailureEventArgs : EventArgs
        {
            public bool UseDefaultValue { get; set; }
        }

        public static event EventHandler<EnumConversionFailureEventArgs> EnumConversionFailure;

        public static T Convert<T>(
            object owner,
            string stringValue,
            T defaultValue)
            where T : struct
        {
            // Enum.TryParse here is case-sensitive and also accepts numeric strings, even ones
            // matching no named member; a null string fails.
            if (!Enum.TryParse(stringValue, out T value))
            {
                bool useDefaultValue = false;

                // All handlers share one args object, so the last handler to set UseDefaultValue
                // decides. With no subscribers the flag stays false and the method throws.
                if (EnumConversionFailure != null)
                {
                    var e = new EnumConversionFailureEventArgs();
                    EnumConversionFailure(owner, e);
                    useDefaultValue = e.UseDefaultValue;
                }

                if (useDefaultValue)
                {
                    value = defaultValue;
                    Logger.Info($"Unable to convert \"{stringValue}\" to enum value. Using default value \"{defaultValue}\" instead.");
                }
                else
                {
                    throw new InvalidOperationException($"The value \"{stringValue}\" is not valid for the type \"{typeof(T)}\". Make sure the application is compatible.");
                }
            }

            return value;
        }

        public static T StringToEnumValue<T>(string stringValue, T defaultValue)
            where T : struct
        {
            // Unlike Convert, there is no event and no throw: any parse failure, including null
            // input, returns defaultValue.
            if (!Enum.TryParse(stringValue, out T value))
            {
                value = defaultValue;
                Logger.Info($"Unable to convert '{stringValue}' to enum value. Using default value '{defaultValue}'.");
            }

            return value;
        }
    }
}
