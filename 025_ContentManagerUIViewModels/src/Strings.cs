namespace ContentManager.UI.ViewModels
{
    /// <summary>
    /// User-facing texts of the view models (the part ships no resource file for them).
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// Location shown for a variable or resource defined in the database settings.
        /// </summary>
        internal static string Location_Database_Settings => "Database Settings";
    }
}
