/*
 * Holds static, settable device-management configuration and shared WMI lookups. Callers assign
 * BaseUrl, IotKeepAlive, ConnectionTimeout and SoftwareUpdateServiceFactory. Readers get
 * normalized forms: EffectiveBaseUrl, its host-only variant, and a keep-alive clamped on
 * assignment. GetMakeModel and ManagementObjectPropertyValue query WMI and are also used by
 * PlayerAttributes.
 */
using ZALVATRO.UtilWebApiClient;
using System;
using System.Management;

#nullable enable

namespace ZALVATRO.DeviceManagement
{
    public static class Settings
    {
        private const string DefaultBaseUrl = "https://api.devicecloud.example/device-management";

        public static uint DefaultBrokerPort => 443;

        public static string? BaseUrl { get; set; }

        internal static string EffectiveBaseUrl
        {
            get
            {
                var baseUrlOriginal = BaseUrl;
                // A null, empty or whitespace BaseUrl falls back to the built-in default. A
                // trailing slash is added when missing so that relative paths resolve beneath the
                // last segment instead of replacing it.
                var baseUrl = string.IsNullOrWhiteSpace(baseUrlOriginal) ? DefaultBaseUrl : baseUrlOriginal;
                if (!baseUrl.EndsWith("/"))
                {
                    baseUrl += "/";
                }
                return baseUrl;
            }
        }

        internal static string? EffectiveBaseUrlHostOnly
        {
            get
            {
                string? baseUrl = EffectiveBaseUrl;
                // Only the scheme, host and any non-default port are kept, plus a trailing slash,
                // so a base with a path reduces to its server root. A string that is not absolute
                // is logged and returned unchanged as the full effective URL.
                if (Uri.TryCreate(baseUrl, UriKind.Absolute, out var uri))
                {
                    string authority = uri.GetComponents(UriComponents.SchemeAndServer, UriFormat.UriEscaped);
                    baseUrl = authority + (authority.EndsWith("/") ? string.Empty : "/");
                }
                else
                {
                    Logging.Logger.Error("Unable to create Uri for " + (baseUrl ?? "null"));
                }
                return baseUrl;
            }
        }

        private static TimeSpan _iotKeepAlive
            = TimeSpan.FromSeconds(15);

        public static TimeSpan IotKeepAlive
        {
            get { return _iotKeepAlive; }
            set
            {
                // Negative values are stored as zero, and values above ushort.MaxValue seconds are
                // stored as 65535 seconds. For example, 70000 seconds becomes 65535. The default
                // is 15 seconds.
                var min = TimeSpan.Zero;
                if (value < min)
                {
                    value = min;
                }
                else
                {
                    var max = TimeSpan.FromSeconds(ushort.MaxValue);
                    if (value > max)
                    {
                        value = max;
                    }
                }
                _iotKeepAlive = value;
            }
        }

        /// <summary>
        /// Maximum time to wait for connection establishment.
        /// </summary>
        public static TimeSpan ConnectionTimeout { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// When set, SoftwareUpdate uses this factory's result. A null factory, or a factory that
        /// returns null, falls back to DefaultSoftwareUpdateService.
        /// </summary>
        public static Func<ISoftwareUpdateService>? SoftwareUpdateServiceFactory { get; set; }

        public static Tuple<string?, string?> GetMakeModel()
        {
            // This reads the Win32_Processor class. Manufacturer becomes the first item and Name
            // the second; each is an empty string, not null, when no instance reports it.
            using var obj = new ManagementClass("Win32_Processor");
            using var instances = obj.GetInstances();
            string manufacturer = ManagementObjectPropertyValue("Manufacturer", instances);
            string model = ManagementObjectPropertyValue("Name", instances);
            return Tuple.Create<string?, string?>(manufacturer, model);
        }

        internal static string ManagementObjectPropertyValue(string name, ManagementObjectCollection instances)
        {
            object? value = null;
            // The loop keeps the first non-null value it finds. An exception while reading the
            // property on one instance counts as null, and the search moves on to the next
            // instance.
            foreach (var instance in instances)
            {
                try
                {
                    value = instance.Properties[name].Value;
                }
                catch
                {
                    // Don't care about these exceptions,
                    // just want to continue trying to retrieve a value.
                    value = null;
                }
                if (value != null)
                {
                    break;
                }
            }
            // The value is converted with ToString. Finding no value yields an empty string, which
            // is why callers test with IsNullOrEmpty.
            string? str = value?.ToString();
            if (str == null)
            {
                str = string.Empty;
            }
            return str;
        }
    }
}
