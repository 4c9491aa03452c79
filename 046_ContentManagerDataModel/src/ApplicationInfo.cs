/*
 * Reports the running Content Manager version, taking it from Forms.ApplicationVersion when the
 * product name starts with "Content " and otherwise from the executing assembly's file version
 * attribute.
 */
using System.Reflection;
using ContentManager.Util;

namespace ContentManager.DataModel;

public static class ApplicationInfo
{
    public static string ContentManagerVersion
    {
        get
        {
            var version = string.Empty;

            if (Paths.ProductName.StartsWith("Content "))
            {
                version = Forms.ApplicationVersion;
            }
            else
            {
                var attributes =
                    Assembly.GetExecutingAssembly()
                        .GetCustomAttributes(typeof (AssemblyFileVersionAttribute), true);

                // Without an AssemblyFileVersionAttribute the result stays an empty string.
                if (attributes.Length > 0)
                {
                    var fileVersionAttribute = (AssemblyFileVersionAttribute) attributes[0];
                    version = fileVersionAttribute.Version;
                }
            }

            return version;
        }
    }
}
