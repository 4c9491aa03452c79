using System.Collections.Generic;

namespace ContentManager.UI.ViewModels.PlayerStatus
{
    /// <summary>
    /// Represents status settings that are shared across WinForms and WPF
    /// </summary>
    public interface IStatusSettings
    {
        /// <summary>
        /// Gets or sets the default update interval of the status refresh control
        /// </summary>
        int StatusRefreshInterval { get; set; }

        /// <summary>
        /// Gets or sets the status column settings to retain across sessions
        /// </summary>
        List<StatusColumnViewModel> ColumnSettings { get; set; }

    }
}
