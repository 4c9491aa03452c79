namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// Names which <see cref="ContentManager.DataModel.Settings"/> instance a shadow property
    /// mapping reads from and writes to: the device's settings or the player profile's.
    /// </summary>
    enum SettingsType
    {
        Device,
        Profile
    }
}
