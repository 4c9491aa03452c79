/*
 * Saved state of one list column, holding its name, display name, position, sort order and
 * visibility.
 */
using ZalvaTro.Base;
using System;

namespace ContentManager.UI.Shared.Settings;

public class ColumnSettings
{
    public ColumnSettings(string name, string displayName, int index, SortOrder sortOrder, bool visible)
    {
        Name = name;
        DisplayName = displayName;
        Index = index;
        SortOrder = sortOrder;
        Visible = visible;
    }

    /// <summary>
    /// Defaults: empty name and display name, index 0, no sorting, visible.
    /// </summary>
    public ColumnSettings()
        : this(String.Empty, String.Empty, 0, SortOrder.None, true)
    {
    }

    public string Name { get; set; }
    public string DisplayName { get; set; }
    public SortOrder SortOrder { get; set; }
    public int Index { get; set; }
    public bool Visible { get; set; }
}
