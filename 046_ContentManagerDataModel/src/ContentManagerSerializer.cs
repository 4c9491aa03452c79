namespace ContentManager.DataModel
{
    /// <summary>
    /// Versions of the deployment format this program writes; a feature is written only when the
    /// version written is at least the one it came with.
    /// </summary>
    public static class ContentManagerSerializer
    {
        public const int SerializationVersion2015Feb15 = 20150215;
        public const int SerializationVersion2022Jan28 = 20220128;

        /// <summary>The version this program writes.</summary>
        public const int SerializationVersion = SerializationVersion2022Jan28;
    }
}
