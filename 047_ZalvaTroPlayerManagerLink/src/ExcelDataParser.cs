using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Parsers;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace ZalvaTro.PlayerManagerLink
{
    /// <summary>Converts Excel data.
    /// </summary>
    /// <remarks>
    /// Depends on 3rd party API; currently works when Excel application is installed on the system.
    /// </remarks>
    /// <seealso cref="DataParser" />
    public partial class ExcelDataParser : DataParser
    {
        /// <summary>The Excel data format settings.
        /// </summary>
        protected ExcelDataFormat _format;
        /// <summary>Tracks the playlist context.
        /// </summary>
        private readonly IPlayerContext _context;

        /// <summary>Initializes a new instance of the <see cref="ExcelDataParser" />.
        /// </summary>
        /// <param name="context">The player context used to locate files.
        /// </param>
        /// <param name="format">Takes the <see cref="ExcelDataFormat" /> and sets <see cref="_format" />.
        /// </param>
        public ExcelDataParser(IPlayerContext context, ExcelDataFormat format)
        {
            _context = context;
            _format = format;
        }

        /// <summary>Gets the Excel worksheet by name.
        /// </summary>
        /// <param name="worksheets">Takes the collection of worksheets to get by name.
        /// </param>
        /// <param name="worksheetName">Takes the name of the worksheet to get.
        /// </param>
        /// <returns>The <see cref="Worksheet" /> object or <see langword="null" />.
        /// </returns>
        public static Worksheet? WorksheetByName(Sheets worksheets, string worksheetName)
        {
            Worksheet? result = null;

            // Linear scan with an exact, case-sensitive name match; returns the first match or
            // null.
            foreach (Worksheet sheet in worksheets)
            {
                if (sheet.Name == worksheetName)
                {
                    result = sheet;
                    break;
                }
            }
            return result;
        }

        /// <summary>Gets named <see cref="Workbook" />.
        /// </summary>
        /// <param name="excelApp">The Excel API object that accesses worksheets and workbooks by name.
        /// </param>
        /// <param name="path">The path for the <see cref="Workbook" /> to open.
        /// </param>
        /// <returns>The <see cref="Workbook" /> object.
        /// </returns>
        public static Workbook OpenWorkbook(Microsoft.Office.Interop.Excel.Application excelApp, string path)
        {
            object oMissing = Missing.Value;
            // Opens read-only without updating links or adding to the recent-files list, so the
            // user's file is neither changed nor locked for editing.
            Workbook result = excelApp.Workbooks.Open(path,
                0, // UpdateLinks
                true, // ReadOnly
                1, // Format
                oMissing,
                oMissing,
                true, // IgnoreReadOnlyRecommended
                oMissing,
                oMissing,
                false, // Editable
                false, // Notify
                oMissing,
                false, // AddToMru
                false, // Local
                false  // CorruptLoad
                );

            return result;
        }

        /// <summary>Gets the Excel worksheet names.
        /// </summary>
        /// <param name="path">The path of the workbook file.
        /// </param>
        /// <returns>List of worksheet names.
        /// </returns>
        public static List<string> WorksheetNames(string path)
        {
            List<string> results = new();
            // Starts Excel through COM by its class ID, which fails when Excel is not installed.
            Type t = Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"))!;
            Microsoft.Office.Interop.Excel.Application excelApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(t)!;
            try
            {
                Workbook workbook = OpenWorkbook(excelApp, path);
                try
                {
                    foreach (Worksheet item in workbook.Worksheets)
                    {
                        results.Add(item.Name);
                    }
                }
                finally
                {
                    // Closes without saving. The nested finally blocks make sure the workbook
                    // closes and Excel quits even if reading fails, so no Excel process is left
                    // behind.
                    workbook.Close(false, path, false);
                }
            }
            finally
            {
                excelApp.Quit();
            }

            return results;
        }

        /// <summary>Gets the <see cref="Event" /> collection that is parsed from the <see cref="Stream" />
        /// that is passed in.
        /// </summary>
        /// <param name="stream">The data to parse.
        /// </param>
        /// <returns>The parsed data.
        /// </returns>
        public override async Task<List<Event>> ParsedDataFromStreamAsync(Stream stream)
        {
            string tempPath;
            List<Event> results;

            // Excel can only open files, so the stream is copied to a temp file first. The finally
            // block deletes it even if parsing throws.
            tempPath = Path.GetTempFileName();
            try
            {
                byte[] buffer = new byte[4096];

                using (FileStream fileStream = System.IO.File.OpenWrite(tempPath))
                {
                    int bytesRead;

                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fileStream.WriteAsync(buffer, 0, bytesRead);
                    }

                    // The file is closed before Excel opens it, so the write handle does not block
                    // the read.
                    fileStream.Close();
                }

                DynamicUrl url = new(tempPath);
                results = ParsedData(url);
            }
            finally
            {
                System.IO.File.Delete(tempPath);
            }

            return results;
        }

        /// <summary>Gets the parsed data from the URL that is supplied.
        /// </summary>
        /// <param name="url">The URL of where the content is coming from (either local folder or the web).
        /// </param>
        /// <returns>A list of the parsed data.
        /// </returns>
        private List<Event> ParsedData(DynamicUrl url)
        {
            return ParsedDataCore(url);
        }

        private List<Event> ParsedDataCore(DynamicUrl url)
        {
            List<Event> result;
            string path;
            Type t;
            Microsoft.Office.Interop.Excel.Application excelApp;

            // Resolves the URL to a local path through the player context before Excel is started.
            path = DynamicUrlUtil.FindFile(url, _context);

            t = Type.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046"))!;
            excelApp = (Microsoft.Office.Interop.Excel.Application)Activator.CreateInstance(t)!;
            try
            {
                Workbook workbook = OpenWorkbook(excelApp, path);
                try
                {
                    Worksheet? sheet = WorksheetByName(workbook.Worksheets, _format.WorksheetName);
                    // A missing worksheet throws instead of returning an empty list, so a renamed
                    // sheet fails loudly.
                    if (sheet == null)
                        throw new ApplicationException("Worksheet not found: " + _format.WorksheetName);

                    // Parses the sheet while the workbook is still open; the closes below run
                    // after this.
                    result = ParsedData(sheet);
                }
                finally
                {
                    workbook.Close(false, path, false);
                }
            }
            finally
            {
                excelApp.Quit();
            }

            return result;
        }
    }
}
