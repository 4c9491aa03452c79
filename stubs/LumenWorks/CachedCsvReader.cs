// Stand-in for the LumenWorks cached CSV reader (not served by any registry): the constructor 002 and 056 call.
using System.IO;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// The reader the callers construct. Its last argument is, in the callers' words, whether
    /// records read are kept for looking back; no caller looks back, so it is not used.
    /// </summary>
    public class CachedCsvReader : CsvReader
    {
        public CachedCsvReader(TextReader reader, bool hasHeaders, char delimiter, char quote, char escape, char comment, bool cacheRecords)
            : base(reader, hasHeaders, delimiter, quote, escape, comment)
        {
        }
    }
}
