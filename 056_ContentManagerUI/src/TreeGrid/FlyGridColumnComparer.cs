/*
 * Orders grid columns using a position map built once in the constructor. Each column's field name
 * first maps to its current index, then saved column settings overwrite those positions by name.
 * Compare looks up both columns in the map, and a null column sorts first.
 */
using System.Collections;
using System.Collections.Generic;
using ContentManager.UI.Shared.Settings;
using NineRays.Windows.Forms;
using NineRays.Windows.Forms.Grids;

namespace ContentManager.UI.TreeGrid
{
    public class FlyGridColumnComparer : IComparer
    {
        private readonly IDictionary<string, int> _indexMap = new Dictionary<string, int>();

        public FlyGridColumnComparer(IColumnsHolder grid, IEnumerable<ColumnSettings> columnSettings)
        {
            for (int index = 0; index < grid.Columns.Items.Count; index++)
            {
                Column column = grid.Columns.Items[index];
                _indexMap[column.FieldName] = index;
            }

            if (columnSettings != null)
            {
                foreach (ColumnSettings settings in columnSettings)
                {
                    // A later entry with the same name replaces an earlier one, so saved settings
                    // take precedence over the grid's order.
                    _indexMap[settings.Name] = settings.Index;
                }
            }
        }

        #region IComparer Members

        public int Compare(object x, object y)
        {
            Column left = (Column) x;
            Column right = (Column) y;

            if (left == null)
            {
                return (right == null) ? 0 : -1;
            }
            
            if (right == null)
            {
                return 1;
            }
            
            // If a column's field name is not in the map, the dictionary lookup throws
            // KeyNotFoundException.
            return _indexMap[left.FieldName].CompareTo(_indexMap[right.FieldName]);
        }

        #endregion
    }
}
