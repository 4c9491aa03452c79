/*
 * Parses Daylight DTA text, one fixed-width record per line, into Events. Each line is cut into
 * the fields GroupName through BookingCode, using widths from one of two tables chosen by line
 * length. Time and date fields are converted to typed values and stored on the event as friendly
 * text, and the typed values are then combined into begin and end date-times. A line that throws
 * is logged with its line number and skipped, so one bad record does not abort the stream.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using ContentManager.Util;

namespace ZalvaTro.Download.Parsers {
    public class DaylightDataParser : DataParser {
        /// <summary>
        /// This array is indexed by (int)DaylightField, so its order must match that enum; entries
        /// 10 to 12 are derived values and have no width in the length tables.
        /// </summary>
        public static readonly string[] FieldNames = new string[] {/*0*/"GroupName",/*1*/"RoomName",/*2*/"StartTime",
            /*3*/"EndTime",/*4*/"EventPostAs",/*5*/"MoreData",/*6*/"BeginEventDate",/*7*/"EndEventDate",/*8*/"EventId",/*9*/"BookingCode",
            /*10*/ "EventPostAsFull", /*11*/ "BeginEventDateTime", /*12*/ "EndEventDateTime" };

        /// <summary>
        /// These are the widths for fields 0 to 9 in line order and they sum to 243 characters; the
        /// extended table differs only in a 100-character GroupName, which brings its total to 295.
        /// </summary>
        private static readonly int[] StandardFieldLengths = new int[] {
            /*0*/48, /*1*/50, /*2*/5, /*3*/5, /*4*/48,
            /*5*/30, /*6*/8, /*7*/8, /*8*/34, /*9*/7};
        private static readonly int[] ExtendedFieldLengths = new int[] {
            /*0*/100, /*1*/50, /*2*/5, /*3*/5, /*4*/48, 
            /*5*/30, /*6*/8, /*7*/8, /*8*/34, /*9*/7};

        protected DaylightDataFormat _format;

        public DaylightDataParser(DaylightDataFormat format) {
            _format = format;
        }

        /// <summary>
        /// Hours are read from characters 0-1 and minutes from 3-4, skipping the separator at 2, so
        /// "09:30" gives 9h30m. Empty input yields zero, while short or non-numeric text throws,
        /// and that throw causes the whole line to be skipped.
        /// </summary>
        protected static TimeSpan TimeFromDtaTime(string dtaTime) {
            TimeSpan result = TimeSpan.Zero;
            if (!string.IsNullOrEmpty(dtaTime)) {
                int hour = int.Parse(dtaTime.Substring(0, 2), I18n.InvariantCulture);
                int min = int.Parse(dtaTime.Substring(3, 2), I18n.InvariantCulture);
                result = new TimeSpan(hour, min, 0);
            }
            return result;
        }

        /// <summary>
        /// Expects MMDDYYYY digits: the month comes from 0-1, the day from 2-3 and the year from
        /// 4-7. If any part is empty or fails to parse, the result is today's date, but numbers
        /// that parse and are out of range throw from the DateTime constructor.
        /// </summary>
        protected static DateTime DateFromDtaDate(string dtaDate) {
            DateTime result = DateTime.Today;
            if (!string.IsNullOrEmpty(dtaDate) &&
                I18n.TryParseInt(ParsedField(dtaDate, 0, 2), I18n.InvariantCulture, out int month) &&
                I18n.TryParseInt(ParsedField(dtaDate, 2, 2), I18n.InvariantCulture, out int day) &&
                I18n.TryParseInt(ParsedField(dtaDate, 4, 4), I18n.InvariantCulture, out int year)) {
                result = new DateTime(year, month, day);
            }
            return result;
        }

        protected static Event ParsedLine(string line) {

            // A line shorter than 246 characters uses the standard widths, and any longer line
            // uses the extended widths with the wider GroupName.
            int[] fieldLengths = line.Length < 246 ? StandardFieldLengths : ExtendedFieldLengths;

            Event ev = new Event();

            var typedValues = new Dictionary<DaylightField, object>();

            // Track where we are in the line for each new field we parse.
            int pos = 0;

            // This loop relies on GroupName through BookingCode being consecutive enum values, so
            // each step parses the next field, and pos carries the running offset from one call to
            // the next.
            for (DaylightField value = DaylightField.GroupName; value <= DaylightField.BookingCode; value++) {
                SetEventValue(line, ev, value, fieldLengths, typedValues, ref pos);
            }

            // Set concatenation of EventPostAs and MoreData.
            string eventPostAs = ev.Value(FieldNames[(int)DaylightField.EventPostAs]);
            string moreData = ev.Value(FieldNames[(int)DaylightField.MoreData]);
            // ParsedField has already trimmed both parts, so they are joined with no space between
            // them.
            ev.SetValue(FieldNames[(int)DaylightField.EventPostAsFull], eventPostAs + moreData);

            DateTime setupTime = ((DateTime)typedValues[DaylightField.BeginEventDate]).Add((TimeSpan)typedValues[DaylightField.StartTime]);

            DateTime breakdownTime = ((DateTime)typedValues[DaylightField.EndEventDate]).Add((TimeSpan)typedValues[DaylightField.EndTime]);

            // Event setup begin time. Always the `event_begin_date` field plus the setup / eventstart time
            ev.SetValue("BeginEventDateTime", setupTime.ToString());
            
            // Event setup end time. Always the `event_end_date` field plus the breakdown / eventENDTime
            ev.SetValue("EndEventDateTime", breakdownTime.ToString());

            return ev;
        }

        /// <summary>
        /// Parses one field from a line of Daylight DTA data and stores it on the event.
        /// </summary>
        /// <param name="line">The line of text to parse.</param>
        private static void SetEventValue(
            string line, 
            Event ev, 
            DaylightField field, 
            int[] fieldLengths, 
            IDictionary<DaylightField, object> typedValues, 
            ref int pos) {

            string fieldName = DaylightDataParser.FieldNames[(int)field];
            int fieldLength = fieldLengths[(int)field];
            string fieldValue;

            // Parse the field value. In the case of an exception, simply reset the field value parsed
            // to empty and proceed.
            try { fieldValue = ParsedField(line, pos, fieldLength); }
            catch (Exception ex) 
            {
                Logging.Logger.Error("Failed to parse Daylight field of type " + field.ToString(), ex);
                // A failed cut becomes an empty value, which the switch below then turns into zero
                // time or today's date.
                fieldValue = string.Empty;
            }

            switch (field) {
                case DaylightField.StartTime: // fall through...
                case DaylightField.EndTime:
                    TimeSpan ts = TimeFromDtaTime(fieldValue);
                    typedValues[field] = ts;
                    // The event gets friendly text, while the TimeSpan kept in typedValues is what
                    // ParsedLine later adds to the date.
                    fieldValue = TimeUtil.FriendlyTimeOfDay(ts);
                    break;

                case DaylightField.BeginEventDate: // fall through...
                case DaylightField.EndEventDate:
                    DateTime dt = DateFromDtaDate(fieldValue);
                    typedValues[field] = dt;
                    fieldValue = dt.ToShortDateString();
                    break;

                default:
                    typedValues[field] = fieldValue;
                    break;
            }

            // Ensure the Daylight event contains the field provisioned in `fieldName`

            ev.SetValue(fieldName, fieldValue);
            // The position advances by the full width even when the value came out empty or
            // failed, so later fields stay aligned with their columns.
            pos = pos + fieldLength;
        }

        /// <summary>
        /// Start and length are clamped to the line, so a short line gives a partial or empty value
        /// instead of throwing. For a 10-character line, start 8 with length 5 returns 2
        /// characters, and start 12 returns "". The result is trimmed.
        /// </summary>
        private static string ParsedField(string line, int start, int length) {
            string result = string.Empty;
            if (!string.IsNullOrEmpty(line)) {
                int lineLength = line.Length;
                int s = Math.Min(start, lineLength);
                int len = Math.Min(length, lineLength - s);
                result = line.Substring(s, len);
                if (!string.IsNullOrEmpty(result)) {
                    result = result.Trim();
                }
            }
            return result;
        }

        #region Parsing and event creation

        private List<Event> ParsedDataFromStream(Stream urlStream) {
            List<Event> data = new List<Event>();

            using(StreamReader reader = new StreamReader(urlStream)) {
                string line;
                int lineNum = 0;
                while((line = reader.ReadLine()) != null) {
                    lineNum++;
                    try {
                        // Errors are caught per line, so the list holds only lines that parsed
                        // completely.
                        data.Add(ParsedLine(line));
                    }
                    catch(Exception ex) {
                        Logging.Logger.Warn($"A Daylight event on line {lineNum} contained invalid data: {line}", ex);
                    }
                }
                reader.Close();
            }

            return data;
        }

        public override async Task<List<Event>> ParsedDataFromStreamAsync(Stream urlStream) {
            return await Task.Factory.StartNew(() => ParsedDataFromStream(urlStream));
        }
        #endregion
    }
}
