using System;

namespace ContentManager.UI.Advertising
{
    using System;

    internal class AdvertiserUtils
    {

        /**
         * Method for determining the start of the month (or the last day of the previous month)
         * for standard broadcast months (always starts on Monday).
         */
        public static DateTime StandardMonthStart()
        {
            return StandardMonthStart(DateTime.Now);
        }
        public static DateTime StandardMonthStart(DateTime date)
        {

            // The broadcast month is chosen by the calendar month of date. For 29 April 2024 the
            // end is 28 April, so the start is 1 April even though that day already falls after
            // April's end.
            DateTime month_end = StandardMonthEnd(date);
            DateTime month_start = new DateTime(month_end.Year, month_end.Month, 1);
            // This steps back to the Monday on or before the 1st. Example: 1 March 2024 is a
            // Friday, offset -4, so the start is 26 February.
            int month_start_offset = - GetDayOfWeek(month_start);
            month_start = month_start.AddDays(month_start_offset);
            return month_start;
        }

        /**
         * Method for determining the end of the month (or the first day of the next month)
         * for standard broadcast months (always starts on Monday).
         */
        public static DateTime StandardMonthEnd()
        {
            return StandardMonthEnd(DateTime.Now);
        }
        public static DateTime StandardMonthEnd(DateTime date)
        {
            // The end is the Sunday before the Monday on or before the next month's 1st. Example:
            // 1 June 2024 is a Saturday, offset -5, minus one more gives -6, so the end is 26 May.
            DateTime month_end = new DateTime(date.Year, date.Month, 1);
            month_end = month_end.AddMonths(1);
            int month_end_offset = -GetDayOfWeek(month_end);
            month_end_offset--;
            month_end = month_end.AddDays(month_end_offset);
            return month_end;
        }

        /**
         * Method for determining the start of the calendar month
         */
        public static DateTime CalendarMonthStart()
        {
            return CalendarMonthStart(DateTime.Now);
        }
        public static DateTime CalendarMonthStart(DateTime date)
        {
            // The calendar helpers and the broadcast helpers return midnight values. The time of
            // date is dropped.
            return new DateTime(date.Year, date.Month, 1);
        }

        /**
         * Method for determining the end of the calendar month
         */
        public static DateTime CalendarMonthEnd()
        {
            return CalendarMonthEnd(DateTime.Now);
        }
        public static DateTime CalendarMonthEnd(DateTime date)
        {
            DateTime month_end = new DateTime(date.Year, date.Month, 1);
            month_end = month_end.AddMonths(1);
            // The result is midnight of the last day, so later times on that day sort after it.
            month_end = month_end.AddDays(-1);
            return month_end;
        }

        /**
         * Method for determing the Monday of the current week
         */
        public static DateTime GetMonday()
        {
            return GetMonday(DateTime.Now);
        }
        public static DateTime GetMonday(DateTime date)
        {
            // AddDays keeps the time of day, so GetMonday(DateTime.Now) returns Monday at the
            // current clock time.
            int offset = -GetDayOfWeek(date);
            return date.AddDays(offset);
        }

        /**
         * Method for determining the numeric equivalent of the weekday.
         */
        public static int GetDayOfWeek(DateTime date)
        {
            // Weeks start on Monday here: Monday is 0 and Sunday is 6, unlike DayOfWeek where
            // Sunday is 0. All seven cases are covered, so -1 is never returned for a valid
            // DayOfWeek.
            int day_of_week = -1;
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Monday:
                    day_of_week = 0;
                    break;
                case DayOfWeek.Tuesday:
                    day_of_week = 1;
                    break;
                case DayOfWeek.Wednesday:
                    day_of_week = 2;
                    break;
                case DayOfWeek.Thursday:
                    day_of_week = 3;
                    break;
                case DayOfWeek.Friday:
                    day_of_week = 4;
                    break;
                case DayOfWeek.Saturday:
                    day_of_week = 5;
                    break;
                case DayOfWeek.Sunday:
                    day_of_week = 6;
                    break;
            }
            return day_of_week;
        }

        public static int WeeksInRange(DateTime startDate, DateTime endDate)
        {
            return 1;
        }

        public static int CalendarMonthsInRange(DateTime startDate, DateTime endDate)
        {
            return 1;
        }

        public static int StandardBroadcastMonthsInRange(DateTime startDate, DateTime endDate)
        {
            return 1;
        }

    }
}
