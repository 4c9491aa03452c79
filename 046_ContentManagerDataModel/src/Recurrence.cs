/*
 * Models when a piece of content is scheduled: a range (start date and how it ends), an optional
 * repeating pattern, and either an all-day flag or a time-of-day window made of a start time and a
 * duration. OccursOn decides whether a moment is covered. It first checks the range and pattern on
 * that day or the previous day, then falls back to IterateDates, which lists occurrence windows
 * from the range and pattern. LastDate, Description, Contains and CompareTo build on the same
 * fields, and the static ScheduleOccursOn helpers apply OccursOn across a schedule's recurrences.
 * The XML properties keep tick-based elements and older time-span elements side by side, and the
 * migration flags decide which one wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Xml.Serialization;
using T = ContentManager.Util.TimeUtil;
using TimeUtil = ContentManager.Util.TimeUtil;
using TimeSource = ContentManager.Util.TimeSource;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
    [Serializable]
    public class Recurrence : RangePattern, IComparable
    {
        /// <summary>
        /// Defaults to all day, with a three-hour duration that only matters once the recurrence
        /// becomes timed.
        /// </summary>
        private bool _isAllDay = true;
        /// <summary>
        /// Null means no start time has been set or read yet.
        /// </summary>
        private TimeSpan? _startTime;
        private TimeSpan _duration = TimeSpan.FromHours(3);

        public virtual bool IsAllDay
        {
            get { return _isAllDay; }
            set { _isAllDay = value; }
        }

        [XmlIgnore]
        public virtual TimeSpan StartTime
        {
            get
            {
                // The first read of an unset start time pins it to the whole hour of the current
                // clock time, so 14:37 gives 14:00. That value is then kept, so EndTime, Equals,
                // ToString and StartTimeTicks all see the same fixed start.
                if (!_startTime.HasValue)
                    _startTime = TimeSpan.FromHours(TimeSource.Current.Now.Hour); // Round to the hour

                return _startTime.Value;
            }
        }

        [XmlIgnore]
        public virtual TimeSpan EndTime
        {
            get { return StartTime.Add(_duration); }
        }

        [XmlIgnore]
        public virtual TimeSpan Duration
        {
            get { return _duration; }
        }

        public virtual bool HasMigratedStartTime { get; set; }

        public virtual bool HasMigratedDuration { get; set; }

        [XmlElement("StartTime")]
        public virtual SerializableTimeSpan SerializableStartTime
        {
            // Unlike StartTime, this getter does not pin an unset start time; it writes zero
            // instead.
            get { return new(_startTime ?? TimeSpan.Zero); }
            set
            {
                // The older StartTime element is applied only while no start time has come from
                // StartTimeTicks or SetStartTimeAndDuration. The ticks setter always overwrites,
                // so ticks win whichever element is read first.
                if (!HasMigratedStartTime)
                {
                    _startTime = value.TimeSpan; 
                    HasMigratedStartTime = true;
                }
            }
        }

        [XmlElement("Duration")]
        public virtual SerializableTimeSpan SerializableDuration
        {
            get { return new(_duration); }
            set
            {
                // Same rule as the start time: the older Duration element is ignored once
                // DurationTicks or SetStartTimeAndDuration has supplied a duration.
                if (!HasMigratedDuration)
                {
                    _duration = value.TimeSpan;
                    HasMigratedDuration = true;
                }
            }
        }
        
        [XmlElement("StartTimeTicks")]
        public virtual long StartTimeTicks
        {
            // Reading this during serialization pins an unset start time to the current hour.
            get { return StartTime.Ticks; }
            set 
            {
                _startTime = TimeSpan.FromTicks(value);
                HasMigratedStartTime = true;
            }
        }

        [XmlElement("DurationTicks")]
        public virtual long DurationTicks
        {
            get { return _duration.Ticks; }
            set 
            {
                _duration = TimeSpan.FromTicks(value);
                HasMigratedDuration = true;
            }
        }

        /// <summary>
        /// Makes the recurrence timed and marks both values as migrated, so older XML elements read
        /// later cannot override them.
        /// </summary>
        public virtual void SetStartTimeAndDuration(TimeSpan startTime, TimeSpan duration)
        {
            _startTime = startTime;
            _duration = duration;
            _isAllDay = false;
            HasMigratedDuration = true;
            HasMigratedStartTime = true;
        }

        /// <summary>
        /// Starts from the range's last pattern date and steps a day forward while OccursOn still
        /// reports an occurrence at that date. An occurrence that runs past midnight therefore
        /// moves the result to the last day it covers. A range with no dates gives null.
        /// </summary>
        public virtual DateTime? LastDate()
        {
            DateTime? result = null;

            DateTime? lastdate = Range.LastDate(Pattern);
            if (lastdate != null)
            {
                DateTime tomorrow = (DateTime)lastdate;
                result = tomorrow;

                while (OccursOn(tomorrow))
                {
                    result = tomorrow;
                    tomorrow = tomorrow.AddDays(1);
                }
            }
            
            return result;
        }

        public virtual bool OccursOn(DateTime dateTime)
        {
            // UTC inputs are converted to local time so the time of day is measured on the same
            // clock as StartTime.
            DateTime dt = dateTime.Kind == DateTimeKind.Utc ? dateTime.ToLocalTime() : dateTime;

            // Changes in daylight savings time mean that the time doesn't always
            // have the same value; for example when the clocks go back an hour
            // 01:00-02:00 then occurs twice for the same day; we want to be able
            // to test for an event at the later 01:00-02:00, which will be 02:00-03:00
            // in absolute terms. Conversely, when clocks are advanced 01:00-02:00
            // is skipped, so testing with an absolute time of 01:00-02:00 will still
            // show events that only fall in the 'skipped' absolute range 00:00-01:00.
            TimeSpan timeOfDay = dt.TimeOfDay;
            TimeSpan startTime = StartTime;
            TimeSpan endTime = EndTime;
            TimeSpan duration = Duration;

            // The first case needs the day itself to be in the range and pattern and, for timed
            // recurrences, the time to fall in [start, end). The second case catches a timed
            // occurrence that began the previous day and runs past midnight. With start 22:00 and
            // a 3-hour duration, end is 25:00, so at 00:30 the shifted window is -02:00 to 01:00
            // and the check succeeds if yesterday was an occurrence day.
            var result = (Range.Contains(dt, Pattern) &&
                          (IsAllDay || ((startTime <= timeOfDay) && (timeOfDay < endTime)))
                         ) ||
                         (!IsAllDay &&
                          Range.Contains(dt.Subtract(OneDay), Pattern) && 
                          (startTime.Subtract(OneDay) <= timeOfDay) && 
                          (timeOfDay < endTime.Subtract(OneDay))
                         );

            if (result)    // check for a recurrence containing the specified dateTime
            {
                // if there is no recurrence pattern, then we only enable the content from the start date
                // and for a limited period (the time span duration)
                if (Pattern == null)
                {
                    // Without a pattern, an all-day recurrence covers one day from the range
                    // start, so the window is widened to 00:00 plus 24 hours.
                    if (IsAllDay)
                    {
                        startTime = TimeSpan.Zero;
                        endTime = OneDay;
                        duration = endTime.Subtract(startTime);
                    }

                    var selectedDateTime = Range.StartDate;
                    selectedDateTime = selectedDateTime.Add(startTime);
                    // A one-off occurrence ends at range start date plus start time plus duration,
                    // and any moment after that is rejected even though the range matched.
                    if (selectedDateTime.Add(duration) < dt)
                    {
                        result = false;
                    }
                }
                else if (Range is EndDateRange endRange)
                {
                    // For an end-date range, the range's own Check has the final say.
                    result = endRange.Check(this, dt);
                }
            }

            if (!result)
            {
                // Fallback: occurrences starting up to one duration before dt are listed, and any
                // whose window [start, end) contains dt sets the result. This covers windows the
                // day-based checks miss, such as durations over a day. For an all-day one-off,
                // duration here is the widened 24 hours.
                this.IterateDates(dt.Subtract(duration), dt, (DateTime startDate, DateTime endDate) =>
                    {
                        if (startDate <= dt && dt < endDate)
                        {
                            result = true;
							// Should break but unable to in a lambda
                        }
                });
            }

            return result;
        }

        public override string ToString()
        {
            return Description(IsAllDay, StartTime, EndTime, Pattern, Range);
        }

        /// <summary>
        /// Builds text of the form Occurs, then the pattern and a comma when there is one, then all
        /// day or the from-to times, then the range's own text.
        /// </summary>
        public static string Description(
            bool isAllDay, TimeSpan startTime, TimeSpan endTime, 
            RecurrencePattern pattern, RecurrenceRange range)
        {
            var result = new StringBuilder("Occurs ");
            if (pattern != null)
            {
                result.Append(pattern);
                result.Append(", ");
            }

            if (isAllDay)
                result.Append("all day");
            else
            {
                result.Append($"from {TimeUtil.FriendlyTimeOfDay(startTime)} to {TimeUtil.FriendlyTimeOfDay(endTime)}");
                
                // Since endTime minus startTime is the duration, the suffix depends only on
                // length. 30 hours gives 1.25 days and " the next day", 50 hours gives about 2.08
                // and " 2 days later", and anything under 24 hours adds nothing.
                var daysDifference = (endTime - startTime).TotalDays;
                if (daysDifference >= 1)
                    result.Append(daysDifference < 2 ? " the next day" : $" {(int)daysDifference} days later");
            }

            result.Append(", ");
            result.Append(range.ToString(pattern));

            return result.ToString();
        }

        /// <summary>
        /// One calendar day, used by OccursOn to shift the time window back for occurrences that
        /// started the day before.
        /// </summary>
        private static readonly TimeSpan OneDay = TimeSpan.FromDays(1);

        /// <summary>
        /// Asks the range to walk its pattern dates and passes the callback each occurrence window
        /// that overlaps [start, end].
        /// </summary>
        public virtual void IterateDates(DateTime start, DateTime end, RecurrenceDateIteration callback)
        {
            if (callback == null)
                throw new System.ArgumentNullException("callback");
            Range.IterateDates(Pattern, delegate(DateTime dt, out bool keepGoing)
            {
                // Iteration stops at the first pattern date after end.
                keepGoing = dt <= end;

                if (keepGoing)
                {
                    DateTime startDate;
                    DateTime endDate;

                    // All-day windows span the whole date. Timed ones start at date plus StartTime
                    // and last Duration, so they can reach into following days.
                    if (IsAllDay)
                    {
                        startDate = dt;
                        endDate = dt.AddDays(1);
                    }
                    else
                    {
                        startDate = dt + StartTime;
                        endDate = startDate + Duration;
                    }

                    // Overlap test: the window's start or end lies inside [start, end], or the
                    // window encloses the whole query span.
                    if ((start <= startDate && startDate <= end) || 
                        (start <= endDate && endDate <= end) || 
                        (startDate <= start && endDate >= end) )
                    {
                        callback(startDate, endDate);
                    }
                }
            });
        }
        
        public override void Assign(object source)
        {
            base.Assign(source);

            if (source != null && source != this)
            {
                if (source is Recurrence value)
                {
                    // SetStartTimeAndDuration forces IsAllDay to false and both migration flags to
                    // true, so the source's flag values are copied after it to restore them.
                    // Reading value.StartTime also pins the source's start time if it was still
                    // unset.
                    SetStartTimeAndDuration(value.StartTime, value.Duration);
                    IsAllDay = value.IsAllDay;
                    // When Cloning is set, the pattern and range are copied; otherwise both
                    // recurrences share the same instances.
                    Pattern = Cloning ? Clone(value.Pattern) : value.Pattern;
                    Range = Cloning ? Clone(value.Range) : value.Range;
                    HasMigratedDuration = value.HasMigratedDuration;
                    HasMigratedStartTime = value.HasMigratedStartTime;
                }
            }
        }

        /// <summary>
        /// Equality reads StartTime, so comparing recurrences pins any unset start time.
        /// GetHashCode uses the same five values, so equal recurrences hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            Recurrence rec = obj as Recurrence;

            return 
                rec != null &&
                StartTime == rec.StartTime &&
                Duration == rec.Duration &&
                IsAllDay == rec.IsAllDay && 
                object.Equals(Pattern, rec.Pattern) && 
                object.Equals(Range, rec.Range);
        }
        
        public override int GetHashCode()
        {
            return HashHelper.GetHashCode(IsAllDay, StartTime, Duration, Pattern, Range);
        }

        /// <summary>
        /// Returns true at the first recurrence that occurs at dt; an empty sequence gives false.
        /// </summary>
        public static bool ScheduleOccursOn(IEnumerable<Recurrence> recurrences, DateTime dt)
        {
            var result = false;

            // Iterate through each recurrence to see if
            // any of them occur on the date parameter.
            foreach (var recurrence in recurrences)
            {
                if (recurrence.OccursOn(dt) == true)
                {
                    result = true;
                    break;
                }
            }
            
            return result;
        }

        /// <summary>
        /// A region that inherits recurrences matches if its parent template occurs at dt.
        /// Otherwise, or if that check fails, its own recurrences decide. A null schedule never
        /// occurs.
        /// </summary>
        public static bool ScheduleOccursOn(IScheduled schedule, DateTime dt)
        {
            if (schedule != null)
            {
                return
                (
                    schedule is ScheduledFormatTemplateRegion region && 
                    region.InheritRecurrences &&
                    ScheduleOccursOn(schedule.FindParentTemplate(), dt)
                ) || ScheduleOccursOn(schedule.Recurrences, dt);
            }
            else
                return false;
        }

        /// <summary>
        /// Tests whether the other recurrence is covered by this one, using conservative rules: a
        /// timed recurrence cannot contain an all-day one, and the patterns must be compatible.
        /// </summary>
        public virtual bool Contains(Recurrence recurrence)
        {
            if (recurrence == null)
            {
                return false;
            }

            if (!IsAllDay && !recurrence.IsAllDay)
            {
                // When both are timed, this one must start on the same or an earlier date, last at
                // least as long, start no later and end no earlier in the day.
                if (this.Range.StartDate > recurrence.Range.StartDate ||
                    this.Duration < recurrence.Duration ||
                    this.StartTime > recurrence.StartTime ||
                    this.EndTime < recurrence.EndTime)
                {
                    return false;
                }
            }

            if (!IsAllDay && recurrence.IsAllDay)
            {
                return false;
            }

            if (Pattern == null || recurrence.Pattern == null)
            {
                // If either side has no pattern, two timed recurrences must also share the start
                // date.
                if (!IsAllDay && !recurrence.IsAllDay && Range.StartDate != recurrence.Range.StartDate)
                {
                    return false;
                }
            }

            // A weekly pattern contains a weekly one whose days are a subset, so Monday,
            // Wednesday, Friday contains Monday and Friday but not Tuesday. It also contains a
            // monthly one whose Day is among its days. Any other pattern, including none, is not
            // contained.
            if (Pattern is WeeklyRecurrencePattern thisWeekly)
            {
                if (recurrence.Pattern is WeeklyRecurrencePattern thatWeekly)
                {
                    foreach (DayOfWeek dayOfWeek in thatWeekly.Days)
                    {
                        if (thisWeekly.Days.Contains(dayOfWeek) == false)
                        {
                            return false;
                        }
                    }
                }
                else if (recurrence.Pattern is MonthlyRecurrencePattern thatMonthly)
                {
                    if (thisWeekly.Days.Contains(thatMonthly.Day) == false)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            else if (Pattern is MonthlyRecurrencePattern thisMonthly)
            {
                // A monthly pattern only contains a monthly one with the same Week and Day. Any
                // other pattern on this side, such as daily or none, passes this step.
                if (recurrence.Pattern is MonthlyRecurrencePattern thatMonthly)
                {
                    if (thisMonthly.Week != thatMonthly.Week)
                    {
                        return false;
                    }

                    if (thisMonthly.Day != thatMonthly.Day)
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ordering: null sorts before this. Otherwise compare by range, start time, duration, then
        /// the all-day flag (timed before all-day, since false sorts first), then pattern, with no
        /// pattern before any pattern.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            Recurrence r = (Recurrence)obj;

            if ((r == null))
            {
                //'this' is greater
                return 1;
            }
            else if (this == r)
            {
                return 0;
            }

            int result = Range.CompareTo(r.Range);
            if (result != 0)
            {
                return result;
            }

            result = StartTime.CompareTo(r.StartTime);
            if (result != 0)
            {
                return result;
            }

            result = _duration.CompareTo(r.Duration);
            if (result != 0)
            {
                return result;
            }

            result = IsAllDay.CompareTo(r.IsAllDay);
            if (result != 0)
            {
                return result;
            }

            if (Pattern == null)
            {
                return r.Pattern != null ? -1 : 0;
            }

            return Pattern.CompareTo(r.Pattern);
        }
        
        /// <summary>
        /// Every day, all day, with no end; the range's start date keeps its default of today.
        /// </summary>
        public static Recurrence CreatePlayAlways() =>
            new Recurrence() {
                IsAllDay = true,
                Pattern = new DailyRecurrencePattern(),
                Range = new EternalRange()
            };

        /// <summary>
        /// All-day, every day, from <paramref name="start"/> to <paramref name="end"/> (no end date
        /// when none is given).
        /// </summary>
        public static Recurrence ForPeriod(DateTime start, DateTime? end = null)
        {
            // The StartDate setter drops the time of day from start.
            RecurrenceRange range = end == null ? new EternalRange() : new EndDateRange { EndDate = end.Value };
            range.StartDate = start;
            return new Recurrence { IsAllDay = true, Pattern = new DailyRecurrencePattern(), Range = range };
        }

        /// <summary>The first date of the range; null without a range.</summary>
        [XmlIgnore]
        public virtual DateTime? StartDate
        {
            get { return Range?.StartDate; }
            // Assignments are ignored when value is null or there is no range.
            set { if (value.HasValue && Range != null) Range.StartDate = value.Value; }
        }

        /// <summary>The last date of an end-date range; null when the range never ends.</summary>
        [XmlIgnore]
        public virtual DateTime? EndDate => (Range as EndDateRange)?.EndDate;
    }
}
