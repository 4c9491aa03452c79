namespace ContentManager.UI.Controls
{
    /// <summary>
    /// Определяет иконку быстрого диалога.
    /// </summary>
    public enum MessageBoxExIcon
    {
        /// <summary>
        /// Zero means no icon, so a default-initialized value shows none.
        /// </summary>
        None = 0,
        Asterisk,
        Error,
        Exclamation,
        Hand,
        Information,
        Question,
        Stop,
        Warning
    }
}
