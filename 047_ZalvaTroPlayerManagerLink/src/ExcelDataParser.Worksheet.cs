using ContentManager.DataModel;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZalvaTro.PlayerManagerLink
{
    public partial class ExcelDataParser
    {
        /// <summary>Gets the events held in a worksheet: one event per row of its used range, skipping
        /// rows whose cells are all empty.
        /// </summary>
        /// <remarks>
        /// With <see cref="ExcelDataFormat.HasHeaderRow" /> the first row names the fields; without it
        /// the fields are named by 1-based column number ("1", "2", ...), as the CSV parser does.
        /// </remarks>
        /// <param name="sheet">The worksheet to read.
        /// </param>
        /// <returns>The parsed data.
        /// </returns>
        protected List<Event> ParsedData(Worksheet sheet)
        {
            List<Event> result = new();
            object[,] cells = CellValues(sheet.UsedRange.Value2);
            int firstRow = cells.GetLowerBound(0);
            int lastRow = cells.GetUpperBound(0);
            int firstColumn = cells.GetLowerBound(1);
            int columnCount = cells.GetLength(1);

            string[] fieldNames = new string[columnCount];
            for (int c = 0; c < columnCount; c++)
            {
                fieldNames[c] = _format.HasHeaderRow ? CellText(cells[firstRow, firstColumn + c]) : (c + 1).ToString();
            }
            if (_format.HasHeaderRow)
                firstRow++;

            for (int r = firstRow; r <= lastRow; r++)
            {
                string[] values = new string[columnCount];
                bool noValidColumns = true;
                for (int c = 0; c < columnCount; c++)
                {
                    values[c] = CellText(cells[r, firstColumn + c]);
                    if (values[c].Length > 0)
                        noValidColumns = false;
                }
                if (noValidColumns)
                    continue;

                Event ev = new();
                for (int c = 0; c < columnCount; c++)
                {
                    ev.SetValue(fieldNames[c], values[c]);
                }
                result.Add(ev);
            }

            return result;
        }

        /// <summary>Gets the cell values of a range as a two-dimensional array; a range of one cell
        /// gives its value alone, which becomes a 1x1 array.
        /// </summary>
        private static object[,] CellValues(object value2)
        {
            if (value2 is object[,] cells)
                return cells;

            cells = (object[,])Array.CreateInstance(typeof(object), new[] { 1, 1 }, new[] { 1, 1 });
            cells[1, 1] = value2;
            return cells;
        }

        /// <summary>Gets a cell's text: numbers in the invariant culture, an empty cell as "".
        /// </summary>
        private static string CellText(object value)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
    }
}
