/*
 * Saves and restores DataGridView column layout and reads the selected row. GetColumnSettings
 * takes a snapshot of each column as a ColumnSettings entry. RestoreColumnOrderForGrid records
 * every column's current position in a map the caller supplies. It then reapplies saved display
 * indices through SortColumns, which falls back to an ascending sort on a default column.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using ContentManager.UI.Settings;
using ContentManager.UI.Shared.Settings;

namespace ContentManager.UI.Utilities;

public static class DataGridViewUtil
{
    /// <summary>
    /// Applies saved display indices in ascending Index order and skips settings that name a column
    /// the grid lacks. The default sort runs when the settings are null, when none match, or when
    /// every matched entry has SortOrder.None. Otherwise the grid is left unsorted here.
    /// </summary>
    static void SortColumns(DataGridView grid, IEnumerable<ColumnSettings> columnsSettings, string defaultSortColumn)
    {
        bool hadSortSettings = false;
        if (columnsSettings != null)
        {
            foreach (ColumnSettings cs in columnsSettings.OrderBy(i => i.Index))
            {
                if (grid.Columns[cs.Name] != null)
                {
                    grid.Columns[cs.Name].DisplayIndex = cs.Index;
                    hadSortSettings |= cs.SortOrder != ZalvaTro.Base.SortOrder.None;
                }
            }
        }

        if (!hadSortSettings)
        {
            grid.Sort(grid.Columns[defaultSortColumn], ListSortDirection.Ascending);
        }
    }

    /// <summary>
    /// Gets column settings object list populated with values from the specified data grid.
    /// </summary>
    /// <param name="grid">Data grid to get column settings from.</param>    
    public static List<ColumnSettings> GetColumnSettings(DataGridView grid)
    {
        if (grid == null)
            return new List<ColumnSettings>();

        List<ColumnSettings> columnSettings = new List<ColumnSettings>();
        for (int i = 0; i < grid.Columns.Count; i++)
        {
            DataGridViewColumn column = grid.Columns[i];
            // The sort order is read from the grid as a whole, not from the column, so every entry
            // in the list carries the same value.
            ColumnSettings newSetting = new ColumnSettings(column.Name, column.HeaderText, column.DisplayIndex,
                UserSettings.Convert(column.DataGridView.SortOrder), column.Visible);
            columnSettings.Add(newSetting);
        }
        return columnSettings;
    }

    public static void RestoreColumnOrderForGrid(DataGridView grid
        , IDictionary<string, int> columnMap, IEnumerable<ColumnSettings> columnSettings
        , string columnName = "Name")
    {
        for (int i = 0; i < grid.Columns.Count; i++)
        {
            // Keys are column names and values are collection indexes. An existing key is
            // overwritten, so a reused map keeps only the latest positions.
            columnMap[grid.Columns[i].Name] = i;
        }

        SortColumns(grid, columnSettings, columnName);
    }

    /// <summary>
    /// Returns the first entry of SelectedRows, or null when the grid is null or no row is
    /// selected.
    /// </summary>
    public static DataGridViewRow SelectedGridNode(DataGridView grid)
    {
        if (grid == null)
        {
            return null;
        }
        if (grid.SelectedRows.Count > 0)
        {
            return grid.SelectedRows[0];
        }
        return null;
    }
}
