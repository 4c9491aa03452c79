namespace ContentManager.Util
{
    /// <summary>
    /// Provides version assembly information for this application.
    /// </summary>
    public static class VersionInfo
    {
        /// <summary>
        /// Version information.
        /// </summary>
        public const string Version = "6.5.0.15584";

        /// <summary>
        /// Product version tag information.
        /// </summary>
        public const string ProductVersion = "ee2756666a0d84e745514f70f659480b0cda69a1";

        /// <summary>
        /// Copyright string.
        /// </summary>
        public const string Copyright = "Copyright © 2024";

        /// <summary>
        /// Company string.
        /// </summary>
        public const string Company = "Example Display Systems, LLC";

        /// <summary>
        /// Internal tag.
        /// </summary>
        public const string InternalTag = "";
    }
}
