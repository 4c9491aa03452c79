/*
 * Defines the base contract for turning downloaded content into Event lists. Subclasses must
 * supply stream parsing, and reader parsing is available only by overriding ParsedDataFromReader.
 * ParsedDataFromArgsAsync chooses between the two according to what the download result carries.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;

namespace ZalvaTro.Download.Parsers {
    public abstract class DataParser {
        public abstract Task<List<Event>> ParsedDataFromStreamAsync(Stream stream);

        public async Task<List<Event>> ParsedDataFromArgsAsync(DynamicUrlDownloadResult downloadResult) {
            if(downloadResult?.Reader == null) {
                // This branch runs when either the result or its Reader is null, so a null result
                // passes a null stream on to the subclass.
                return await ParsedDataFromStreamAsync(downloadResult?.Stream);
            } else {
                return ParsedDataFromReader(downloadResult.Reader);
            }
        }

        public virtual List<Event> ParsedDataFromReader(IDataReader reader) {
            throw new NotSupportedException("The class " + this.GetType().Name + " does not support parsing data from a reader.");
        }

        public static string ConvertErrorMessage(Exception ex) {
            // The match is on the exact message text, so a duplicate-key error worded any other
            // way gets the generic message.
            if (ex is ArgumentException && ex.Message == "An item with the same key has already been added.") {
                return "A duplicate column name was found. Check your data source for duplicates, including multiple empty values.";
            }
            else 
                return "Unable to parse data. Please make sure the data can be read and is of the selected data format.";
        }
    }
}
