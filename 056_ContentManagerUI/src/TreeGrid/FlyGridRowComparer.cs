/*
 * Orders grid rows by a list of columns, each with its own direction, moving on to the next column
 * on a tie. The constructor records each sort column's field-map index and order. It appends an
 * ascending sort on the default Name column unless that column is already included, so rows that
 * match on every chosen column are still ordered by name.
 */
using NineRays.Windows.Forms.Grids;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ContentManager.UI.TreeGrid
{
    public class FlyGridRowComparer : IComparer
    {
        private readonly List<(int, SortOrder)> _sorts = new List<(int, SortOrder)>();
        
        public FlyGridRowComparer(IReadOnlyList<Column> columns)
        {
            // With no columns the list stays empty, and Compare treats every pair as equal.
            if (columns != null && columns.Any())
            {
                bool hasName = false;
                Columns owner = columns[0].Owner;
                foreach (Column col in columns)
                {
                    _sorts.Add((owner.FieldMapIndexOf(col), col.SortOrder));
                    hasName |= TreeGrid.DefaultSortColumnName.Equals(col.FieldName);
                }
                if (!hasName)
                {
                    _sorts.Add((owner.FieldMapIndexOf(TreeGrid.DefaultSortColumnName), SortOrder.Ascending));
                }
            }
        }

        public int Compare(object x, object y)
        {
            var nodeX = x as NineRays.Windows.Forms.Data.NodeBase;
            var nodeY = y as NineRays.Windows.Forms.Data.NodeBase;
            int result = 0;
            foreach (var (columnIndex, sortOrder) in _sorts)
            {
                // Any exception while reading or comparing, including one from a null or
                // non-NodeBase argument, is swallowed, and the column counts as a tie.
                try
                {
                    var valueX = nodeX.GetCellValue(columnIndex);
                    var valueY = nodeY.GetCellValue(columnIndex);
                    var comparableX = valueX as IComparable;
                    var comparableY = valueY as IComparable;
                    if (sortOrder == SortOrder.Ascending)
                    {
                        // In descending order the operands swap roles. When the value that would
                        // call CompareTo is null or not IComparable, the pair ties if the other is
                        // too, and the result is -1 otherwise. A column with neither direction
                        // leaves the result at 0.
                        result = comparableX != null ? comparableX.CompareTo(comparableY) : comparableY == null ? 0 : -1;
                    }
                    else if (sortOrder == SortOrder.Descending)
                    {
                        result = comparableY != null ? comparableY.CompareTo(comparableX) : comparableX == null ? 0 : -1;
                    }

                    if (result != 0)
                    {
                        return result;
                    }
                }
                catch
                {
                    // ignored
                }
            }

            return result;
        }
    }
}
