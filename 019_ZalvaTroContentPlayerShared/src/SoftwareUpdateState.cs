namespace ZALVATRO.PlayerSoftwareUpdate
{
    /// <summary>
    /// The stage a player software update has reached, reported to the player in progress requests.
    /// </summary>
    public enum SoftwareUpdateState
    {
        CheckCompleted,
        UpdateCompleted,
        ShuttingDown,
        RestartApplication
    }
}
