/*
 * Formats times of day, dates and durations for display, and compares DateTime values with a
 * two-second tolerance. It also tests whether a moment falls inside a daily window that may span
 * midnight, and converts dates to and from an eight-digit yyyyMMdd stamp.
 */
using System;
using System.Globalization;
using System.Text;


namespace ContentManager.Util
{
    /// <summary>
    ///     Time utilities to convert <see cref="DateTime"/>
    ///     and <see cref="TimeSpan"/> values to invariant values
    ///     depending on application culture, and providing 'friendly'
    ///     string representations given objects.
    /// </summary>
    public static class TimeUtil
    {
        public static readonly string StampFormat = "yyyyMMdd";

        public static string FriendlyTimeOfDay(TimeSpan ts)
        {
            // ts is added to today's midnight, so a span of 24 hours or more rolls into a later
            // day instead of being rejected.
            var timeToday = DateTime.Today + ts;
            var culture = CultureInfo.CurrentCulture;
            return timeToday.ToString(culture.DateTimeFormat.ShortTimePattern ?? "");
        }

        public static string FriendlyDateTimeOfDay(TimeSpan ts)
        {
            var timeToday = DateTime.Today + ts;
            var culture = CultureInfo.CurrentCulture;
            return timeToday.ToString(culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.ShortTimePattern);
        }

        public static string FriendlyDate(DateTime date)
        {
            return date.ToString("M/d/yyyy");
        }

        public static string FriendlyTimeSpan(TimeSpan ts)
        {
            // Duration makes negative spans format like positive ones. Milliseconds are dropped,
            // and a zero span yields an empty string.
            ts = ts.Duration();

            var sb = new StringBuilder();

            // Worked: 1 day, 2 hours, 0 minutes and 5 seconds gives "1 day, 2 hours, 5 secs". Zero
            // parts are skipped, and a comma goes in only when an earlier part was written.
            if (ts.Days > 0)
            {
                sb.Append(ts.Days).Append(" day");
                if (ts.Days != 1)
                    sb.Append("s");
            }

            if (ts.Hours > 0)
            {
                if (sb.Length > 0) sb.Append(", ");
                sb.Append(ts.Hours).Append(" hour");
                if (ts.Hours != 1)
                    sb.Append("s");
            }

            if (ts.Minutes > 0)
            {
                if (sb.Length > 0) sb.Append(", ");
                sb.Append(ts.Minutes).Append(" min");
                if (ts.Minutes != 1)
                    sb.Append("s");
            }

            if (ts.Seconds > 0)
            {
                if (sb.Length > 0) sb.Append(", ");
                sb.Append(ts.Seconds).Append(" sec");
                if (ts.Seconds != 1)
                    sb.Append("s");
            }
			
            return sb.ToString();
        }

        public static int CompareTimeStamps(DateTime t1, DateTime t2)
        {
            var tolerance = TimeSpan.FromSeconds(2);
            // Times within two seconds of each other count as equal, so 12:00:00 and 12:00:01.5
            // compare as 0.
            if ((t2 - t1).Duration() <= tolerance)
            {
                return 0;
            }
            return t1 > t2 ? 1 : -1;
        }

        /// <summary>
        ///     Returns true if the DateTime is within the interval described
        ///     by the TimeSpans.  If start is not before end, the interval
        ///     wraps around midnight.
        /// </summary>
        public static bool IsWithinInterval(DateTime checkDateTime, TimeSpan start, TimeSpan end)
        {
            var checkStart = checkDateTime.Date + start;
            var checkEnd = checkDateTime.Date + end;
            // Worked wrap case: with start 22:00 and end 06:00, a check at 23:00 is not before the
            // start, so true; 12:00 fails both tests, so false. If start equals end, every time
            // passes one of the two tests, so the result is always true.
            return start >= end
                       ? (CompareTimeStamps(checkDateTime, checkEnd) <= 0 || !(CompareTimeStamps(checkDateTime, checkStart) < 0))
                       : (CompareTimeStamps(checkDateTime, checkEnd) <= 0 && !(CompareTimeStamps(checkDateTime, checkStart) < 0));
        }

        public static TimeSpan TimeSpanMultiply(TimeSpan t, double factor)
        {
            // The cast truncates toward zero, so 10 ticks times 0.55 gives 5.
            return TimeSpan.FromTicks((long)(t.Ticks * factor));
        }

        public static string DateToStamp(DateTime dt)
        {
            return dt.ToString(StampFormat);
        }

        public static DateTime StampToDate(string stamp)
        {
            // Characters 0-3 are the year, 4-5 the month and 6-7 the day. A shorter string makes
            // Substring throw, and non-digits make int.Parse throw.
            var y = int.Parse(stamp.Substring(0, 4), I18n.InvariantCulture);
            var m = int.Parse(stamp.Substring(4, 2), I18n.InvariantCulture);
            var d = int.Parse(stamp.Substring(6, 2), I18n.InvariantCulture);
            return new DateTime(y, m, d);
        }
    }
}
