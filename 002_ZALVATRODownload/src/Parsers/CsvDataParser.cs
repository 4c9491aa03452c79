using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ZalvaTro.Download.Cache;

namespace ZalvaTro.Download.Parsers {
    /// <summary>
    /// Parses delimited text feeds into events, one event per non-blank record, using the
    /// separator, qualifier and escape settings of the given CSV format.
    /// </summary>
    public class CsvDataParser : DataParser {
        protected CsvDataFormat _format;

        public CsvDataParser(CsvDataFormat format) {
            _format = format;
        }

        /// <summary>
        /// Splits a single line using comma, double-quote qualifier and double-quote escape,
        /// whatever the configured format says. Blank or whitespace-only input yields no fields.
        /// </summary>
        public static IEnumerable<string> ParseCsvLine(string s) {
            if(string.IsNullOrWhiteSpace(s)) {
                return Enumerable.Empty<string>();
            }
            using(var sr = new StringReader(s))
            using(var csvReader = new LumenWorks.Framework.IO.Csv.CachedCsvReader(sr, false, ',', '"', '"', '\0', true) { MissingFieldAction = LumenWorks.Framework.IO.Csv.MissingFieldAction.ReplaceByEmpty }) {
                if(csvReader.ReadNextRecord()) {             // ReadNextRecord() returns a bool
                    string[] fields = new string[csvReader.FieldCount];
                    csvReader.CopyCurrentRecordTo(fields);  // populate fields from the CSV format string
                    return fields;                          // return the array of fields
                }
                // Reached when the line holds no record at all, for example only a line break.
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Reads every record; a record that throws ArgumentException is logged and skipped, but an
        /// ArgumentException raised by the reader itself aborts the whole parse.
        /// </summary>
        private List<Event> ParsedDataFromStream(Stream urlStream) {
            List<Event> data = new List<Event>();
            StreamReader respStreamReader = null;

            try {
                respStreamReader = ZalvaTro.Download.Cache.TextStrategy.GetReader(urlStream);

                using(LumenWorks.Framework.IO.Csv.CachedCsvReader csvReader = new LumenWorks.Framework.IO.Csv.CachedCsvReader(
                    respStreamReader,                                                           //reader
                    _format.HasHeaderRow,                                                       //hasheaders
                    _format.Separator,                                                          //delimiter Character that separate each field
                    _format.UseQualifier ? _format.Qualifier : '\0',                            //Char used as a Qualifier for each value (which is likely to contain delimiter character)
                    _format.UseEscape ? _format.Escape : '\0',                                  //the Character used to escape a Qualifier or itself;
                    '\0',
                    true)               //cachedRecords - Allows for looking back at fields from the previously read record (i.e. csv[-1,"Id"]
                {
                    MissingFieldAction = LumenWorks.Framework.IO.Csv.MissingFieldAction.ReplaceByEmpty
                }) {

                    try {
                        while(csvReader.ReadNextRecord()) {
                            try {
                                Event ev = ParsedRecord(csvReader);
                                if(ev != null)
                                    data.Add(ev);
                            } catch(ArgumentException ae) {
                                Logging.Logger.Warn("Problem while parsing record from CSV stream. Record skipped.", ae);
                            }
                        }
                    } catch(ArgumentException ex) {
                        Logging.Logger.Warn("Error reading record from CSV stream. Please make sure there are no duplicate column names.", ex);
                        throw;
                    }
                }
            } finally {
                // The reader is disposed here rather than by a using block because it is created
                // inside the try and may be null if GetReader throws.
                respStreamReader?.Dispose();
            }
            
            return data;
        }

        public override async Task<List<Event>> ParsedDataFromStreamAsync(Stream urlStream) {
            // Runs the synchronous parse on a pool thread so the caller is not blocked by the
            // blocking reads.
            return await Task.Factory.StartNew(() => ParsedDataFromStream(urlStream));
        }

        /// <summary>
        /// Same parse as ParsedDataFromStream, but also returns the header names. Unlike that
        /// method, a reader-level ArgumentException is not logged here, only propagated. Both
        /// outputs stay unassigned if an exception escapes.
        /// </summary>
        public void ParsedDataAndHeadersFromStream(Stream urlStream, out List<Event> data, out List<string> headers) {

            List<Event> tempData = new List<Event>();
            List<string> tempHeaders = new List<string>();
            StreamReader respStreamReader = null;
            try {
                respStreamReader = ZalvaTro.Download.Cache.TextStrategy.GetReader(urlStream);
                using (LumenWorks.Framework.IO.Csv.CachedCsvReader csvReader = new LumenWorks.Framework.IO.Csv.CachedCsvReader(
                    respStreamReader,                   //reader - TextReader
                    _format.HasHeaderRow,               // Bool - Whether there is a header row 
                    _format.Separator,                  //Char used as a delimiter
                    _format.UseQualifier ? _format.Qualifier : '\0', //Char used as a Qualifier for each value 
                    _format.UseEscape ? _format.Escape : '\0',       //the Character used to escape a Qualifier or itself
                    '\0',                               //  commentIdentifierCharacter - Any line starting with this character will be treated as a comment.
                    true)                               //cachedRecords - Allows for looking back at fields from the previously read record (i.e. csv[-1,"Id"]
                {
                    MissingFieldAction = LumenWorks.Framework.IO.Csv.MissingFieldAction.ReplaceByEmpty
                })
                {
                    while (csvReader.ReadNextRecord()) {
                        try {
                            Event ev = ParsedRecord(csvReader);
                            if (ev != null)
                                tempData.Add(ev);
                        }
                        catch (ArgumentException ae) {
                            Logging.Logger.Warn("Problem while reading record from CSV stream. Record skipped.", ae);
                        }
                    }
                    // Headers are read after the loop; with no header row the list stays empty.
                    if (csvReader.HasHeaders)
                        tempHeaders.AddRange(csvReader.GetFieldHeaders());
                }
            }
            finally {
                if (respStreamReader != null)
                    respStreamReader.Dispose();
            }
            headers = tempHeaders;
            data = tempData;
        }

        /// <summary>
        /// Returns null for a record whose fields are all empty, so blank lines never become
        /// events. With headers, field names are the header texts; without, they are 1-based column
        /// numbers, so the third column is named "3".
        /// </summary>
        protected static Event ParsedRecord(LumenWorks.Framework.IO.Csv.CachedCsvReader csvReader) {
            // Check there is at least 1 non empty-value 
            bool noValidColumns = true;
            for (int i = 0; i < csvReader.FieldCount; i++) {
                if (!string.IsNullOrEmpty(csvReader[i])) {
                    noValidColumns = false;
                    break;
                }
            }
            if (noValidColumns)
                return null;

            Event ev = new Event();
            // use the headers as field names
            if (csvReader.HasHeaders) {
                string[] headers = csvReader.GetFieldHeaders();
                foreach (string h in headers) {
                    ev.SetValue(h, csvReader[h]);
                }
            }
            else {
                // use the column number
                for (int i = 0; i < csvReader.FieldCount; i++) {
                    string fieldName = (i + 1).ToString();
                    ev.SetValue(fieldName, csvReader[i]); // pass the readers string[] value straight in
                }
            }
            return ev;
        }
    }
}
