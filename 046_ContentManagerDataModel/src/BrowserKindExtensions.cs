/*
 * Converts a BrowserKind to a display string, showing Chromium as "Edge" and every other value by
 * its enum name.
 */
namespace ContentManager.DataModel
{
    public static class BrowserKindExtensions
    {
        public static string ToFriendlyString(this BrowserKind browserKind)
        {            
            if (browserKind == BrowserKind.Chromium)
            {
                return "Edge";
            }
            return browserKind.ToString();
        }
    }
}
