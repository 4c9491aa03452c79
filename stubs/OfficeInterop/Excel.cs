// Stand-in for the Excel primary interop assembly (Microsoft.Office.Interop.Excel), which no registry serves.
// Only the members that ZalvaTro.PlayerManagerLink's ExcelDataParser calls. As in the real assembly these are
// interfaces: the objects behind them come from the Excel program through COM, which is not on this machine.
using System.Collections;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>The Excel program.</summary>
    public interface Application
    {
        Workbooks Workbooks { get; }

        void Quit();
    }

    /// <summary>The open workbooks of the Excel program.</summary>
    public interface Workbooks
    {
        Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter,
            object Editable, object Notify, object Converter, object AddToMru, object Local, object CorruptLoad);
    }

    /// <summary>An open workbook.</summary>
    public interface Workbook
    {
        Sheets Worksheets { get; }

        void Close(object SaveChanges, object Filename, object RouteWorkbook);
    }

    /// <summary>The sheets of a workbook; enumerating gives the sheet objects.</summary>
    public interface Sheets : IEnumerable
    {
    }

    /// <summary>A worksheet.</summary>
    public interface Worksheet
    {
        string Name { get; set; }

        /// <summary>The range from the first to the last cell in use.</summary>
        Range UsedRange { get; }
    }

    /// <summary>A block of cells.</summary>
    public interface Range
    {
        /// <summary>The cell values: a single value for one cell, else an object[,] indexed from 1.</summary>
        object Value2 { get; set; }
    }
}
