namespace ContentManager.UI.ViewModels.Cloud.Apps
{
    /// <summary>
    /// Marks a parameter definition part (column definition, possible value, thumbnail option) that is
    /// written to and read from the app definition JSON.
    /// </summary>
    public interface IJsonSerializable
    {
    }
}
