namespace ContentManager.DataModel
{
    /// <summary>
    /// This class implements a Player Command for check for updates on the player.
    /// </summary>
    public class PlayerCommandCheckForUpdate : PlayerCommand
    {
        /// <summary>
        /// This property contains whether or not provisioining was initiated explicitly by user request.
        /// Provisioning can be started explicitly by selecting the "Check for Update" tools menu item
        /// or automatically if the contentmanager detects that the current player needs a version update
        /// based on the VersionMismatchPolicy.
        /// </summary>
        public bool ExplicitlyRequested { get; set; }
    }
}
