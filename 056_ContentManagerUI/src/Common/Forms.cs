using System.Reflection;

namespace ContentManager.UI.Common
{
    /// <summary>
    /// Facts about the running Windows Forms program that its windows and logs show.
    /// </summary>
    public static class Forms
    {
        /// <summary>The running program's version (its entry assembly's, else this library's).</summary>
        public static string ApplicationVersion => (Assembly.GetEntryAssembly() ?? typeof(Forms).Assembly).GetName().Version.ToString();
    }
}
