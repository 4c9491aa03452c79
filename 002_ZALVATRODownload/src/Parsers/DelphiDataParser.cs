/*
 * Parses NSS fixed-column lines into Events by slicing each line at hard-coded offsets into eleven
 * trimmed fields. Times are read as four-digit HHMM values, and an end time earlier than the start
 * time is moved into the next day. A malformed line throws, and because the stream loop has no
 * catch, one such line fails the whole parse.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.Util;
using System.IO;
using System.Threading.Tasks;

namespace ZalvaTro.Download.Parsers {
    public class DelphiDataParser : DataParser {

        public DelphiDataParser() { }

        /// <summary>
        /// This array is indexed by (int)DelphiField, so its order must match that enum.
        /// </summary>
        public static readonly string[] FieldNames = new string[] {
            /*0*/"GroupName", /*1*/"BookingPostAs", /*2*/"Name", /*3*/"FunctionRoomNumber", /*4*/"FunctionRoomAbbrev", /*5*/"FunctionRoomName",
            /*6*/"StartTime", /*7*/"EndTime", /*8*/"EventType", /*9*/"EventTypeAbbrev", /*10*/"AgreedAttendance"
        };

        private static readonly TimeSpan OneDay = TimeSpan.FromDays(1.0);

        /// <summary>
        /// Expects exactly HHMM digits, so "2330" gives 23h30m; text that is shorter or not numeric
        /// throws.
        /// </summary>
        protected static TimeSpan TimeFromNssTime(string nssTime) {
                 int hour = int.Parse(nssTime.Substring(0, 2), I18n.InvariantCulture);
                 int min = int.Parse(nssTime.Substring(2, 2),  I18n.InvariantCulture);
                return new TimeSpan(hour, min, 0);
        }

        private static string TimeTextFromTimeSpan(TimeSpan ts) {
            return TimeUtil.FriendlyDateTimeOfDay(ts);
        }

        protected static Event ParsedLine(string line) {
            // The last field ends at column 250, so a shorter line would fail the substring calls;
            // a longer line is accepted and its extra text is ignored.
            if (line.Length < 250) {
                throw new ArgumentException("Invalid NSS line: " + line);
            }

            Event ev = new Event();
            ev.SetValue(FieldNames[(int)DelphiField.GroupName], line.Substring(0, 60).Trim());
            ev.SetValue(FieldNames[(int)DelphiField.BookingPostAs], line.Substring(60, 60).Trim());
            ev.SetValue(FieldNames[(int)DelphiField.Name], line.Substring(120, 40).Trim());
            ev.SetValue(FieldNames[(int)DelphiField.FunctionRoomNumber], line.Substring(160, 3).Trim());
            ev.SetValue(FieldNames[(int)DelphiField.FunctionRoomAbbrev], line.Substring(163, 8).Trim());
            ev.SetValue(FieldNames[(int)DelphiField.FunctionRoomName], line.Substring(171, 40).Trim());

            TimeSpan ts = TimeFromNssTime(line.Substring(211, 4).Trim());
            ev.SetValue(FieldNames[(int)DelphiField.StartTime], TimeUtil.FriendlyTimeOfDay(ts));

            // An end time before the start time belongs to the following day
            // Otherwise comparisons will fail due to this
            TimeSpan timeSpanEnd = TimeFromNssTime(line.Substring(215, 4).Trim());
            // For example, a 2200 start with a 0130 end gives 1 day 1h30m, which is written with
            // the date-time formatter rather than the plain time one.
            if (timeSpanEnd < ts) {
                timeSpanEnd = timeSpanEnd.Add(OneDay);
                ev.SetValue(FieldNames[(int)DelphiField.EndTime], TimeUtil.FriendlyDateTimeOfDay(timeSpanEnd));
            }
            else {
                ev.SetValue(FieldNames[(int)DelphiField.EndTime], TimeUtil.FriendlyTimeOfDay(timeSpanEnd));
            }


            ev.SetValue(FieldNames[(int)DelphiField.EventType], line.Substring(219, 20).Trim());
            ev.SetValue(FieldNames[(int)DelphiField.EventTypeAbbrev], line.Substring(239, 4).Trim());
            ev.SetValue(FieldNames[(int)DelphiField.AgreedAttendance], line.Substring(243, 7).Trim());
                        
            return ev;
        }

        public override async Task<List<Event>> ParsedDataFromStreamAsync(Stream stream) {
            List<Event> result = new List<Event>();
            using(StreamReader reader = new StreamReader(stream)) {
                string line;
                // There is no per-line catch here, so the first invalid line throws out of this
                // method and all earlier results are lost.
                while((line = await reader.ReadLineAsync()) != null) {
                    result.Add(ParsedLine(line));
                }
                reader.Close();
            }
            return result;
        }
    }
}
