/*
 * Yearly rule that matches every date and whose next occurrence is exactly one year after the
 * given date's day.
 */
using System;

namespace ContentManager.DataModel
{
    [Serializable]
    public class YearlyRecurrencePattern : RecurrencePattern
    {
        public override string ToString()
        {
            return "every year";
        }
        
        public override DateTime NextOccurrence(DateTime after, DateTime startDate)
        {
            return after.AddYears(1).Date;
        }

        public override bool OccursOn(DateTime date, DateTime startDate)
        {
            // Matches any date, so which days occur depends entirely on the range.
            return true;
        }

        public override bool Equals(object obj)
        {
            // Any two yearly patterns are equal, since they hold no settings.
            return obj is YearlyRecurrencePattern;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
