using System;
using System.Reflection;

namespace ContentManager.UI.Shared;

public static class Util
{
    /// <summary>
    /// Used to provide localized app SSO prompt authentication message.
    /// </summary>
    public const string ContentExperienceBuilderAppName = "Content Experience Builder";

    /// <summary>
    /// Cached after the first read of ContentExperienceBuilderVersion.
    /// </summary>
    private static string? _version;

    public static string ContentExperienceBuilderVersion
    {
        get
        {
            if (_version == null)
            {
#pragma warning disable MA0011
#pragma warning disable MA0106
                // The full four-part assembly version string.
                var yearMinorValue = System.Reflection.Assembly.GetAssembly(typeof(Util)).GetName().Version.ToString();
#pragma warning restore MA0106
#pragma warning restore MA0011
                var periodIndex = yearMinorValue.IndexOf('.');
                var majorYear = (int.Parse(yearMinorValue[..periodIndex]) - 5).ToString();

                // The slice starts at the period, so the separator and all remaining parts are
                // kept unchanged.
                _version = majorYear + yearMinorValue[periodIndex..];
            }

            return _version!;
        }
    }
};
