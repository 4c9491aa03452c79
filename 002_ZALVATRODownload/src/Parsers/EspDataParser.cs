using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.DataModel;
using static Logging;
using ContentManager.Util;
using System.IO;

namespace ZalvaTro.Download.Parsers {
    /// <summary>
    /// Parses tab-separated feeds whose first line gives the field names.
    /// </summary>
    public class EspDataParser : DataParser {
        /// <summary>
        /// Parses a line from an ESP stream.
        /// </summary>
        /// <param name="fieldNames">The field names.</param>
        /// <param name="line">The line.</param>
        protected static Event ParsedLine(string[] fieldNames, string line) {
            Event ev = new Event();

            // Split the line using a tab delimiter
            string[] fieldValues = line.Split('\t');
            // Every data line must have exactly as many tabs as the header; a mismatch throws and
            // aborts the whole parse.
            if (fieldNames.Length != fieldValues.Length) {
                throw new ArgumentException("Invalid ESP line. It does not contain " + fieldNames.Length + " fields: \"" + line + "\".");
            }

            // Commit all the fields to the Event
            // The fields are about as wild as they come. For example:
            //      Field 'TEXTLIN1' can be lowercase, upper, sentence case, multiline (notes in the db space), etc.
            //      Field 'DESCR' can and is normally lowercase, can and is 'XYZ COMPANY Function' etc...  
            for (int i = 0; i < fieldNames.Length; i++) {
                ev.SetValue(fieldNames[i], fieldValues[i]);
            }

            // Ensure we capture the day portion of the Start Time
            DateTime today = System.DateTime.Today;
            if (!string.IsNullOrEmpty(ev.Value(FUNCTSTARTDATE))) {
                DateTime sdt = System.DateTime.Parse(ev.Value(FUNCTSTARTDATE), I18n.InvariantCulture);
                // Times are only rewritten with a date when the start date is not today; otherwise
                // they keep their raw text and today is used below.
                if (sdt.Date != today.Date) {
                    today = sdt;
                    if (!string.IsNullOrEmpty(ev.Value(FUNCTSTARTTIME))) {
                        TimeSpan t = System.DateTime.Parse(ev.Value(FUNCTSTARTTIME), I18n.InvariantCulture).TimeOfDay;
                        DateTime date = today.Date + t;
                        ev.SetValue(FUNCTSTARTTIME, FriendlyDateTimeOfDay(date));
                    }
                    if (!string.IsNullOrEmpty(ev.Value(FUNCTENDTIME))) {
                        TimeSpan ets = System.DateTime.Parse(ev.Value(FUNCTENDTIME), I18n.InvariantCulture).TimeOfDay;
                        DateTime endDate = today.Date + ets;
                        ev.SetValue(FUNCTENDTIME, FriendlyDateTimeOfDay(endDate));
                    }
                }
            }

            // Ensure we capture the day portion of the End Time
            if (!string.IsNullOrEmpty(ev.Value(FUNCTSTARTTIME)) && !string.IsNullOrEmpty(ev.Value(FUNCTENDTIME))) {
                TimeSpan ts = System.DateTime.Parse(ev.Value(FUNCTSTARTTIME), I18n.InvariantCulture).TimeOfDay;
                TimeSpan te = System.DateTime.Parse(ev.Value(FUNCTENDTIME), I18n.InvariantCulture).TimeOfDay;
                // Handles events crossing midnight: start 22:00 and end 02:00 put the end on the
                // following day. Both values are reformatted with dates.
                if (te < ts) {
                    DateTime startDate = today + ts;
                    DateTime endDate = today + (TimeSpan.FromDays(1.0) + te);
                    ev.SetValue(FUNCTSTARTTIME, FriendlyDateTimeOfDay(startDate));
                    ev.SetValue(FUNCTENDTIME, FriendlyDateTimeOfDay(endDate));
                }
            }

            return ev;
        }

        public override async Task<List<Event>> ParsedDataFromStreamAsync(Stream stream) {
            List<Event> result = new List<Event>();
            // Stays empty if the stream has no lines; a header-only stream yields no events.
            string[] fieldNames = new string[0];
            using(StreamReader reader = new StreamReader(stream)) {
                bool firstLine = true;
                string line;
                while((line = await reader.ReadLineAsync()) != null) {
                    if(firstLine) {
                        fieldNames = line.Split('\t');
                        firstLine = false;
                    } else {
                        result.Add(ParsedLine(fieldNames, line));
                    }
                }
                reader.Close();
            }
            return result;
        }

        private static string FriendlyDateTimeOfDay(System.DateTime time) {
            // Uses the invariant culture so the text parses back with the invariant culture.
            return time.ToString("M/d/yyyy h:mm tt", I18n.InvariantCulture);
        }

        private static string FUNCTSTARTDATE = "FunctStartDate";
        private static string FUNCTSTARTTIME = "FunctStartTime";
        private static string FUNCTENDTIME = "FunctEndTime";
    }
}
