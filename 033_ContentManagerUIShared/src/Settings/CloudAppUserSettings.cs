/*
 * Saved user interface state for a cloud app: column layout, dialog bounds and expander states.
 */
using ZalvaTro.Base;

namespace ContentManager.UI.Shared.Settings;

public class CloudAppUserSettings
{
    public ColumnSettings[]? Columns { get; set; }
    public RectangleD DialogBounds { get; set; }
    public SwitchSettings? Expanders { get; set; }
    public SwitchSettings? GroupExpanders { get; set; }
}
