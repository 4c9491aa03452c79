using System.Reflection;

namespace Util
{
    /// <summary>
    /// Facts about the running program that the player's windows show.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// The running program's version (its entry assembly's, or this library's when hosted
        /// without one), as "major.minor.build.revision".
        /// </summary>
        public static string VersionString => (Assembly.GetEntryAssembly() ?? typeof(Utilities).Assembly).GetName().Version.ToString();
    }
}
