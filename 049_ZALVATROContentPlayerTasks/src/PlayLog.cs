namespace ZALVATRO.ContentPlayerTasks
{
    /// <summary>
    /// The cloud play log files the player writes ("CloudPlaylog*") beside its other logs.
    /// </summary>
    public static class PlayLog
    {
        public static readonly string DefaultExtension = ".json";
    }
}
