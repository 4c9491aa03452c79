/*
 * Reads a fixed-width text export one line at a time and turns each line into an event whose
 * fields are named by FieldNames. ParsedLine slices each line at fixed column offsets, converts
 * the time and date columns through the two helpers, and then AdjustEndTime rewrites the end time
 * when the event ends on a later date. A line that is too short or holds unparsable numbers
 * throws, which ends the whole parse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Parsers
{
    public class OperaDataParser : DataParser
    {

        #region Private Members

        private OperaDataFormat _format;

        /// <summary>
        /// The order matters: ParsedLine writes each column to the name at a fixed position in this
        /// array.
        /// </summary>
        public static readonly string[] FieldNames = new[]{
            "Group",
            "Room",
            "EventDesc",
            "StartTime",
            "EndTime",
            "DoorCard",
            "StartDate",
            "EndDate",
            "EventId"};

        #endregion Private Members

        #region Constructors

        public OperaDataParser(OperaDataFormat format)
        {
            _format = format;
        }

        #endregion Constructors

        #region Private Methods
        /// <summary>
        /// Reads hours from the first two characters and minutes from characters four and five,
        /// skipping the one between, so "09:30" gives 9 hours 30 minutes.
        /// </summary>
        private static TimeSpan TimeFromOperaTime(string operaTime)
        {
            // Get hour
            int hour = int.Parse(operaTime.Substring(0, 2));

            // Get minute
            int min = int.Parse(operaTime.Substring(3, 2));

            // Build time
            return new TimeSpan(hour, min, 0);
        }

        /// <summary>
        /// Non-numeric text throws FormatException, and an out-of-range month or day throws when
        /// the DateTime is built.
        /// </summary>
        private static DateTime DateFromOperaDate(string operaDate)
        {
            //Opera date format is YYYYMMDD

            // Get year
            int year = int.Parse(operaDate.Substring(0, 4));

            // Get month
            var month = int.Parse(operaDate.Substring(4, 2));

            // Get day
            var day = int.Parse(operaDate.Substring(6, 2));

            // build date
            return new DateTime(year, month, day);
        }

        private static Event ParsedLine(string line)
        {
            // 306 is the end of the last column: Group 0-80, Room 81-161, EventDesc 162-202,
            // StartTime 203-208, EndTime 209-214, DoorCard 215-265, StartDate 266-274, EndDate
            // 275-283, EventId 284-305.
            if (line.Length < 306)
            {
                throw new ArgumentException("Invalid Opera line: " + line);
            }

            var ev = new Event();

            //start with single string ones
            ev.SetValue(FieldNames[0], line.Substring(0, 81).Trim());
            ev.SetValue(FieldNames[1], line.Substring(81, 81).Trim());
            ev.SetValue(FieldNames[2], line.Substring(162, 41).Trim());

            // Times and dates are stored in display form through TimeUtil and ToShortDateString,
            // the latter following the current culture.
            TimeSpan startTime = TimeFromOperaTime(line.Substring(203, 6).Trim());
            ev.SetValue(FieldNames[3], ContentManager.Util.TimeUtil.FriendlyTimeOfDay(startTime));

            TimeSpan endTime = TimeFromOperaTime(line.Substring(209, 6).Trim());
            ev.SetValue(FieldNames[4], ContentManager.Util.TimeUtil.FriendlyTimeOfDay(endTime));

            ev.SetValue(FieldNames[5], line.Substring(215, 51).Trim());

            DateTime startDate = DateFromOperaDate(line.Substring(266, 9).Trim());
            ev.SetValue(FieldNames[6], startDate.ToShortDateString());

            DateTime endDate = DateFromOperaDate(line.Substring(275, 9).Trim());
            ev.SetValue(FieldNames[7], endDate.ToShortDateString());

            ev.SetValue(FieldNames[8], line.Substring(284, 22).Trim());

            AdjustEndTime(ev, startDate, startTime, endDate, endTime);

            return ev;
        }

        private static void AdjustEndTime(Event ev, DateTime startDate, TimeSpan startTime, DateTime endDate, TimeSpan endTime)
        {
            // Only for multi-day events: starting on the 1st and ending on the 3rd at 10:00 gives
            // an end time of 2 days 10 hours, written with FriendlyDateTimeOfDay over the value
            // set earlier.
            if (endDate > startDate)
            {
                // We need to adjust standard time end to match date end
                endTime = endTime.Add(endDate.Subtract(startDate));
                ev.SetValue(FieldNames[4], ContentManager.Util.TimeUtil.FriendlyDateTimeOfDay(endTime));
            }
        }

        #endregion Private Methods

        #region DataParser Overrides

        public async override Task<List<Event>> ParsedDataFromStreamAsync(Stream stream)
        {
            var events = new List<Event>();
            using (var reader = new StreamReader(stream))
            {
                string line;
                // Every line, blank ones included, goes through ParsedLine, so a blank line
                // throws.
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    events.Add(ParsedLine(line));
                }
                reader.Close();
            }

            return events;
        }

        #endregion DataParser Overrides
    }
}
