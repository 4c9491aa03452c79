/*
 * Holds the status refresh interval and the per-column view settings.
 */
using System.Collections.Generic;

namespace ContentManager.UI.PlayerStatus
{

    public interface IStatusSettings
    {
        int StatusRefreshInterval { get; set; }

        List<StatusColumnViewModel> ColumnSettings { get; set; }
    }
}
