namespace ContentManager.DataModel
{
    /// <summary>
    /// Represents a menu object for Signage Menu Player data model.
    /// </summary>
    public class SignageMenu : ContentManager.DataModel.Playlist {}
}
