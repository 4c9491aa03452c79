namespace ContentPlayerService
{
    /// <summary>
    /// Which settings instance a shadow property mapping reads and writes: the device's or a profile's.
    /// </summary>
    public enum SettingsType
    {
        Device,
        Profile,
    }
}
