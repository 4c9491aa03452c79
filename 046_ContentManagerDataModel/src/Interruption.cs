using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    /// <summary>
    /// Possible interruptions on a base schedule.
    /// </summary>
    [Serializable]
    public class Interruption : RangePattern
    {
        /// <summary>
        /// Null until first read, then fixed to the hour then current.
        /// </summary>
        private TimeSpan? _timeOfDay;
        private int _priority;

        ///<summary>
        /// The time of day that this event will occur. Takes effect per date.
        ///</summary>
        [XmlIgnore]
        [ExternalProperty("property_timeOfDay")]
        public virtual TimeSpan TimeOfDay
        {
            get
            {
                if (!_timeOfDay.HasValue)
                {
                    // Default is the whole current hour, e.g. 14:37 gives 14:00:00; once read,
                    // later reads keep that value.
                    _timeOfDay = TimeSpan.FromHours(TimeSource.Current.Now.Hour);
                }
                return _timeOfDay.Value;
            }
            set { _timeOfDay = value; }
        }

        /// <summary>
        /// Gets or sets the time of day as a number of ticks.
        /// </summary>
        public virtual long TimeOfDayTicks
        {
            get
            {
                return TimeOfDay.Ticks;
            }
            set
            {
                TimeOfDay = TimeSpan.FromTicks(value);
            }
        }

        /// <summary>
        /// The priority of the interruption. Used on a schedule when more than
        /// one interruption happens on a given date and time.
        /// </summary>
        public virtual int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        /// <summary>
        /// Gets the interrutpion i.e. Occurs Every M F 8:00 PM, Range Indefinite
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Occurs ");
            if (Pattern != null)
            {
                sb.Append(Pattern);
                sb.Append(", ");
            }
            sb.Append("at ");
            // Reading TimeOfDay here may lock in the default time.
            sb.Append(TimeUtil.FriendlyTimeOfDay(TimeOfDay));
            sb.Append(", ");
            sb.Append(Range.ToString(Pattern));
            return sb.ToString();
        }

        /// <summary>
        /// Calls the onDate method for each interrupt fire date from start to end ascending.
        /// </summary>
        /// <param name="start">The starting date</param>
        /// <param name="end">The ending date</param>
        /// <param name="onDate">A method to call for each interrupt occurrance</param>
        public virtual void IterateDates(DateTime start, DateTime end, DateIteration onDate)
        {
            if (onDate == null)
            {
                throw new ArgumentNullException("onDate");
            }
            // Reversed bounds are accepted and swapped rather than rejected.
            if (start > end)
            {
                // Swap the values
                DateTime tmp = end;
                end = start;
                start = tmp;
            }

            Range.IterateDates(Pattern, delegate (DateTime dt, out Boolean keepGoing)
            {
                // Stops the range walk once dates pass end, so the range is assumed to yield
                // ascending dates.
                keepGoing = dt <= end;
                if (keepGoing)
                {
                    // Dates without a time take the interruption's time of day.
                    DateTime now = (dt.TimeOfDay == TimeSpan.Zero) ? (dt + TimeOfDay) : dt;
                    if (start <= now && now <= end)
                    {
                        // The callback can set keepGoing false to stop early.
                        onDate(now, out keepGoing);
                    }
                }
            });
        }

        /// <summary>
        /// Gets the last date OR null if the last date cannot be determined.
        /// </summary>
        /// <returns>The last date that the pattern will occur.</returns>
        public virtual DateTime? LastDate()
        {
            return Range.LastDate(Pattern);
        }

        /// <summary>
        /// Determines if the pattern falls on a given date
        /// </summary>
        /// <param name="start">Starting date</param>
        /// <param name="end">Last date</param>
        /// <returns>True if the pattern happens on any date in the specified time range</returns>
        public virtual Boolean Happens(DateTime start, DateTime end)
        {
            bool result = false;
            IterateDates(start, end, delegate (DateTime dt, out Boolean keepGoing)
            {
                // Start is exclusive here, though IterateDates includes it, so an occurrence
                // exactly at start does not count.
                result = (start < dt && dt <= end);
                keepGoing = !result;
            });
            return result;
        }

        private static Interruption InterruptionHappens(IEnumerable<Interruption> interruptions, DateTime start, DateTime end)
        {
            Interruption result = null;
            // Lowest Priority number is tried first, so the smaller value wins when several
            // happen.
            foreach (Interruption i in interruptions.OrderBy(x => x.Priority))
            {
                if (i.Happens(start, end))
                {
                    result = i;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Determines if any interruption happens from start and end
        /// </summary>
        /// <param name="schedule">The schedule to test</param>
        /// <param name="start">The starting date</param>
        /// <param name="end">The ending date</param>
        /// <returns>true if an interruption happened before the end date starting from the start date</returns>
        public static bool InterruptionHappens(IScheduled schedule, DateTime start, DateTime end)
        {
            return InterruptionHappens(schedule.Interruptions, start, end) != null;
        }

        /// <summary>
        /// Finds the interruption that applies between two times in a time range
        /// </summary>
        /// <param name="schedule">The schedule to test</param>
        /// <param name="start">The starting date</param>
        /// <param name="end">The ending date</param>
        /// <returns>The interrupt object or null if there is not interrupt that happens in the specified time range</returns>
        public static Interruption FindActiveInterruption(IScheduled schedule, DateTime start, DateTime end)
        {
            return InterruptionHappens(schedule.Interruptions, start, end);
        }

        /// <summary>
        /// Standard override of Equals
        /// </summary>
        /// <param name="obj">An object to compare to this one</param>
        /// <returns>true if the the supplied value is equivalent to this value</returns>
        public override bool Equals(object obj)
        {
            Interruption i = obj as Interruption;
            if (i == null)
            {
                return false;
            }
            // Reference check comes after the type test, so null never reaches it.
            if (this == obj)
            {
                return true;
            }

            // Reading TimeOfDay can set the lazy default on either object.
            return (TimeOfDay.Equals(i.TimeOfDay) &&
                Priority == i.Priority &&
                EqualsHelpers.ObjectEquals(Pattern, i.Pattern) &&
                EqualsHelpers.ObjectEquals(Range, i.Range));
        }

        /// <summary>
        /// Standard override of GetHashCode
        /// </summary>
        /// <returns>The XOR of all properties' hash codes</returns>
        public override int GetHashCode()
        {
            // Matches the fields Equals compares, keeping equal objects at equal hashes.
            return TimeOfDay.GetHashCode() ^ Priority.GetHashCode() ^ EqualsHelpers.ObjectGetHashCode(Pattern) ^ EqualsHelpers.ObjectGetHashCode(Range);
        }

        /// <summary>
        /// Standard implementation of an object copy for non-null sources.
        /// </summary>
        /// <param name="source">The object to make a copy of</param>
        public override void Assign(Object source)
        {
            if (this == source) return; // No work needed

            base.Assign(source);

            Interruption sourceC = (Interruption)source;

            // Value types are straightforward.
            TimeOfDay = sourceC.TimeOfDay;
            Pattern = Cloning ? this.Clone(sourceC.Pattern) : sourceC.Pattern;
            Range = Cloning ? this.Clone(sourceC.Range) : sourceC.Range;
            Priority = sourceC.Priority;
        }
    }
}
