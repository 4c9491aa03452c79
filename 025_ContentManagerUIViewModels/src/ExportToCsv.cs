/*
 * Writes comma-separated text to a TextWriter, quoting every field and doubling any quote inside
 * it. ExportSearchResults uses these helpers to save search results as a three-column file with a
 * header row.
 */
using ContentManager.UI.ViewModels.Search;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ContentManager.UI.ViewModels
{
    public static class ExportToCsv
    {
        public static void WriteRow(IEnumerable<string> values, TextWriter textWriter)
        {
            // A null first value or an empty sequence gives just a line break. The sequence is
            // enumerated twice, once here and once for the rest.
            string firstValue = values.FirstOrDefault();
            if (firstValue is not null)
            {
                WriteValue(firstValue, textWriter);

                foreach (string value in values.Skip(1))
                {
                    WriteSeparator(textWriter);
                    WriteValue(value, textWriter);
                }
            }

            textWriter.WriteLine();
        }

        /// <summary>
        /// The value must not be null; Replace would throw. For example, a"b is written as "a""b".
        /// </summary>
        public static void WriteValue(string value, TextWriter textWriter)
        {
            // Replace any double quotes with 2 double quotes in case we need to quote value.
            string csvValue = value.Replace("\"", "\"\"");

            // Always quote when writing.
            textWriter.Write("\"");
            textWriter.Write(csvValue);
            textWriter.Write("\"");
        }

        public static void WriteSeparator(TextWriter textWriter)
        {
            textWriter.Write(',');
        }

        public static void ExportSearchResults(string exportFilePath, IEnumerable<SearchResultViewModel> searchResults)
        {
            using TextWriter tw = new StreamWriter(exportFilePath);

            // Header row
            string[] values = ["Item", "Type", "Location"];

            WriteRow(values, tw);

            // Null fields become empty quoted fields, so every row keeps three columns.
            foreach (SearchResultViewModel result in searchResults)
            {
                WriteValue(result.Item ?? string.Empty, tw);
                WriteSeparator(tw);
                WriteValue(result.Type ?? string.Empty, tw);
                WriteSeparator(tw);
                WriteValue(result.Location ?? string.Empty, tw);
                tw.WriteLine();
            }
        }
    }
}
