/*
 * Models a schedule as a RangePattern that pairs a recurrence pattern (which days or times occur,
 * and what the next one is) with a recurrence range (where the schedule starts, where it stops and
 * how its dates are walked). The two setters keep the pair consistent: a NoRange clears the
 * pattern, a null pattern forces a NoRange, and any other range regains a daily pattern if none is
 * set. Ranges walk dates by calling the pattern's NextOccurrence over and over and handing each
 * date to a callback, which sets an out flag to stop. There are custom-interval, daily, hourly and
 * monthly patterns, and end-date, eternal, single-day and occurrence-count ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	public class RangePattern : BaseLevel, ICompanyItem
	{
		/// <summary>
		/// The default is a daily pattern with an eternal range, and both are given this object as
		/// Owner.
		/// </summary>
		public RangePattern()
		{
			_pattern = new DailyRecurrencePattern();
			_pattern.Owner = this;
			
			_range = new EternalRange();
			_range.Owner = this;
		}

		public virtual RecurrencePattern Pattern
		{
			get
			{
				return _pattern;
			}
			set
			{
				ProcessChange(ref _pattern, value);
				// Clearing the pattern switches the range to NoRange through the Range setter;
				// that setter writes null straight to _pattern, so the two setters do not call
				// each other in a loop.
				if ((_pattern == null) && !(_range is NoRange))
				{
					Range = new NoRange();
				}
				if (_pattern != null)
				{
					_pattern.Owner = this;
				}
			}
		}

		public virtual RecurrenceRange Range
		{
			get
			{
				return _range;
			}
			set
			{
				// A missing range is modelled as a NoRange instance, so null is rejected before
				// any state changes.
				if (value == null) { throw new ArgumentException("Can't set a null range. Use NoRange instead."); }
				ProcessChange(ref _range, value);
				if (_range is NoRange)
				{
					// The field is written directly, not through Pattern, so the Pattern setter's
					// range logic does not run again.
					_pattern = null;
				}
				else if (_pattern == null)
				{
					// This goes through the Pattern setter so the new pattern gets its Owner; a
					// non-null pattern leaves the range alone, so the calls end here.
					Pattern = new DailyRecurrencePattern();
				}
				if (_range != null)
				{
					_range.Owner = this;
				}
			}
		}

		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Builds a new list from the base items and adds the pattern and range when
				// present.
				List<ILevel> items = new List<ILevel>(base.DependentPersistentItems);
				if (Pattern != null) { items.Add(Pattern); }
				if (Range != null) { items.Add(Range); }
				return items;
			}
		}

		#region ICloneAssign implementation

		/// <summary>
		/// Only a RangePattern source supplies company fields; for any other type only the base
		/// part is copied.
		/// </summary>
		public override void Assign(object source)
		{
			base.Assign(source);
			if ((source != null) && (source != this))
			{
				RangePattern other = source as RangePattern;
				if (other != null)
				{
					CompanyId = other.CompanyId;
					// This runs after the CompanyId setter has derived the flag, so the source's
					// stored flag wins even if it disagrees with its id.
					IsCompanyItem = other.IsCompanyItem;
				}
			}
		}

		#endregion
		#region ICompanyItem implementation

		[XmlIgnore]
		public virtual Guid? CompanyId
		{
			get
			{
				return _companyId;
			}
			set
			{
				_companyId = value;
				// A null id and Guid.Empty both give false.
				IsCompanyItem = (value != null) && (value != Guid.Empty);
			}
		}

		[XmlIgnore]
		public virtual bool IsCompanyItem { get; set; }

		#endregion

		private RecurrencePattern _pattern;
		private RecurrenceRange _range;
		private Guid? _companyId;
	}

	[Serializable]
	public class CustomRecurrencePattern : RecurrencePattern
	{
		private TimeSpan _interval;

		[XmlIgnore]
		public virtual TimeSpan Interval
		{
			get
			{
				return _interval;
			}
			set
			{
				_interval = value;
			}
		}

		/// <summary>
		/// Interval is excluded from XML, so this tick count is the form that gets serialized.
		/// </summary>
		public virtual long IntervalTicks
		{
			get
			{
				return Interval.Ticks;
			}
			set
			{
				Interval = TimeSpan.FromTicks(value);
			}
		}

		public override DateTime NextOccurrence(DateTime after, DateTime startDate)
		{
			// The next occurrence is always after plus Interval; startDate plays no part, and
			// OccursOn accepts every date.
			return after + Interval;
		}

		public override bool OccursOn(DateTime date, DateTime startDate)
		{
			return true;
		}

		public override string ToString()
		{
			return "every day";
		}

		public override void Assign(Object source)
		{
			if (this != source)
			{
				base.Assign(source);
				CustomRecurrencePattern pattern = (CustomRecurrencePattern)source;
				Interval = pattern.Interval;
			}
		}

		public override bool Equals(Object obj)
		{
			CustomRecurrencePattern other = obj as CustomRecurrencePattern;
			return (other != null)
			       && (Interval == other.Interval);
		}

		public override int GetHashCode()
		{
			return Interval.GetHashCode();
		}
	}

	[Serializable]
	public class DailyRecurrencePattern : RecurrencePattern
	{
		public override string ToString()
		{
			return "every day";
		}

		public override DateTime NextOccurrence(DateTime after, DateTime startDate)
		{
			// Always returns midnight of the following day, so a time of 15:30 on one day gives
			// 00:00 on the next.
			return after.AddDays(1).Date;
		}

		public override bool OccursOn(DateTime date, DateTime startDate)
		{
			return true;
		}

		public override bool Equals(Object obj)
		{
			// All daily patterns compare equal because the type has no state.
			return obj is DailyRecurrencePattern;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	[Serializable]
	public class EndDateRange : RecurrenceRange
	{
		private static readonly TimeSpan TenDays = new TimeSpan(10, 0, 0, 0);
		private static readonly TimeSpan OneDay = TimeSpan.FromDays(1);

		private DateTime _endDate;
		private TimeSpan? _endTime;

		public EndDateRange()
		{
			// The default end is ten days after whatever StartDate the base holds at construction.
			EndDate = StartDate.Add(TenDays);
		}

		[XmlIgnore]
		public virtual DateTime EndDate
		{
			get
			{
				return _endDate;
			}
			set
			{
				// The time of day is dropped, so EndDate is always a midnight value.
				_endDate = value.Date;
			}
		}

		/// <summary>
		/// The XML form writes EndDate in round-trip format; on reading, the text is parsed as a
		/// DateTimeOffset and only its date part is kept.
		/// </summary>
		[XmlElement(ElementName = "EndDate")]
		public virtual string XmlEndDate
		{
			get
			{
				return XmlConvert.ToString(_endDate, XmlDateTimeSerializationMode.RoundtripKind);
			}
			set
			{
				_endDate = DateTimeOffset.Parse(value).DateTime.Date;
			}
		}

		[XmlIgnore]
		public virtual TimeSpan? EndTime
		{
			get
			{
				return _endTime;
			}
			set
			{
				_endTime = value;
			}
		}

		/// <summary>
		/// The XML form of EndTime uses ticks, and null stands for no end time.
		/// </summary>
		public virtual long? EndTimeTicks
		{
			get
			{
				return (_endTime.HasValue) ? (long?)_endTime.Value.Ticks : null;
			}
			set
			{
				_endTime = (value.HasValue) ? (TimeSpan?)TimeSpan.FromTicks(value.Value) : null;
			}
		}

		public virtual void SetStartAndEndDate(DateTime startDate, DateTime endDate)
		{
			// Equal dates are allowed; both dates are cut to midnight after the order check.
			if (startDate > endDate) { throw new ArgumentException("Start date can't be after end date."); }
			StartDate = startDate.Date;
			EndDate = endDate.Date;
		}

		/// <summary>
		/// Only the first date is tested with Contains. Each later date comes from the pattern and
		/// is passed on while it is before EndDate, so the loop ends at EndDate or when the
		/// callback clears goOn.
		/// </summary>
		public override void IterateDates(DateTime start, RecurrencePattern pattern, DateIteration callback)
		{
			if (callback == null) { throw new ArgumentNullException("callback"); }
			DateTime date = start;
			bool goOn = date < EndDate;
			if (goOn && Contains(date, pattern))
			{
				callback(start, out goOn);
			}
			date = pattern.NextOccurrence(date, StartDate);
			while (goOn && (date < EndDate))
			{
				callback(date, out goOn);
				date = pattern.NextOccurrence(date, StartDate);
			}
		}

		/// <summary>
		/// With an EndTime set, the cutoff is a moment on EndDate; without one, it is the whole
		/// EndDate.
		/// </summary>
		public virtual bool Check(Recurrence recurrence, DateTime dt)
		{
			if (EndTime != null)
			{
				return CheckEndDateTime(recurrence, dt);
			}
			return CheckEndDate(recurrence, dt);
		}

		/// <summary>
		/// Times before EndDate always pass. For a daily pattern the limit is recurrence.EndTime
		/// minus (days past EndDate + 1 day). On EndDate itself that is EndTime − 24h, so only a
		/// recurrence ending after midnight passes: an EndTime of 26h with dt at 01:00 gives 2h
		/// &gt; 1h, which is true. Patterns that are neither daily nor weekly always pass.
		/// </summary>
		private bool CheckEndDate(Recurrence recurrence, DateTime dt)
		{
			bool goOn = true;
			DateTime date = dt.Date;
			TimeSpan time = dt.TimeOfDay;
			if (EndDate <= date)
			{
				if (recurrence.Pattern is DailyRecurrencePattern)
				{
					goOn = (recurrence.EndTime - ((date - EndDate) + OneDay)) > time;
				}
				else if (recurrence.Pattern is WeeklyRecurrencePattern)
				{
					goOn = CheckWeeklyRecurrencePattern(recurrence, dt);
				}
			}
			return goOn;
		}

		private bool CheckEndDateTime(Recurrence recurrence, DateTime dt)
		{
			bool goOn = true;
			// The cutoff is EndDate plus EndTime, with zero used if EndTime is missing.
			DateTime dateTime = new DateTime(EndDate.Ticks + (EndTime ?? TimeSpan.Zero).Ticks);
			if (dateTime <= dt)
			{
				if (recurrence.Pattern is DailyRecurrencePattern)
				{
					if (recurrence.IsAllDay)
					{
						goOn = false;
					}
					else
					{
						// Past the cutoff, a timed daily recurrence may run until its own end time
						// on the cutoff day. With an EndTime of 12:00 and a recurrence ending at
						// 18:00, 15:00 passes and 19:00 fails.
						DateTime value = dateTime.Date + recurrence.EndTime;
						goOn = dt < value;
					}
				}
				else if (recurrence.Pattern is WeeklyRecurrencePattern)
				{
					goOn = CheckWeeklyRecurrencePattern(recurrence, dt);
				}
			}
			return goOn;
		}

		private bool CheckWeeklyRecurrencePattern(Recurrence recurrence, DateTime dt)
		{
			var result = false;
			// The search starts eight days before dt, one week plus a day, but never before
			// StartDate.
			var start = dt.Subtract(TimeSpan.FromDays(8));
			if (StartDate > start)
			{
				start = StartDate;
			}
			recurrence.IterateDates(start, dt, (DateTime startDate, DateTime _) =>
			{
				// The result is true when dt falls in any occurrence's window, from its start time
				// up to but not including start time plus Duration.
				if ((startDate.Add(recurrence.StartTime) <= dt) && dt < startDate.Add(recurrence.StartTime).Add(recurrence.Duration))
				{
					result = true;
				}
			});
			return result;
		}

		public override string ToString(RecurrencePattern pattern)
		{
			return string.Format(
				"starting {0} until {1}{2}",
			  ToString(StartDate),
			  ToString(_endDate),
			  _endTime.HasValue ? " " + _endTime.Value.ToString("g") : ""
			);
		}

		public override bool Contains(DateTime date, RecurrencePattern pattern)
		{
			// Days after EndDate are out; EndDate itself stays in, so Check can apply EndTime.
			return (StartDate <= date)
			       && (date.Date <= EndDate)
			       && pattern.OccursOn(date, StartDate);
		}

		public override void Assign(Object source)
		{
			if (this != source)
			{
				base.Assign(source);
				EndDateRange range = (EndDateRange)source;
				EndDate = range.EndDate;
				EndTime = range.EndTime;
			}
		}

		public override bool Equals(Object obj)
		{
			if (base.Equals(obj))
			{
				EndDateRange other = obj as EndDateRange;
				if ((other != null)
				    && (EndDate == other.EndDate))
				{
					TimeSpan? time = EndTime;
					TimeSpan? otherTime = other.EndTime;
					if (time.HasValue != otherTime.HasValue)
					{
						return false;
					}
					// Two missing end times count as equal; two present ones must match exactly.
					if (!time.HasValue)
					{
						return true;
					}
					return time.GetValueOrDefault() == otherTime.GetValueOrDefault();
				}
			}
			return false;
		}

		public override int GetHashCode()
		{
			return ZalvaTro.Base.HashHelper.GetHashCode(base.GetHashCode(), EndDate, EndTime);
		}
	}

	[Serializable]
	public class EternalRange : RecurrenceRange
	{
		public override string ToString(RecurrencePattern pattern)
		{
			return "starting " + ToString(StartDate);
		}

		public override bool Contains(DateTime date, RecurrencePattern pattern)
		{
			// A null pattern means every day from StartDate onward.
			return (StartDate <= date.Date)
			       && ((pattern == null) || pattern.OccursOn(date, StartDate));
		}

		public override DateTime? LastDate(RecurrencePattern pattern)
		{
			// Null means the range has no last date.
			return null;
		}

		public override void IterateDates(DateTime start, RecurrencePattern pattern, DateIteration callback)
		{
			if (callback == null) { throw new ArgumentNullException("callback"); }
			Boolean go = true;
			DateTime dT = start;
			if (Contains(dT, pattern))
			{
				callback(start, out go);
			}
			if (!go) { return; }
			if (pattern != null)
			{
				// With a pattern, this loop stops only when the callback clears go, so the
				// callback must end the walk; later dates are not checked with Contains.
				while (go)
				{
					dT = pattern.NextOccurrence(dT, StartDate);
					callback(dT, out go);
				}
			}
		}

		public override bool Equals(Object obj)
		{
			return (obj is EternalRange)
			       && base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class HourlyRecurrencePattern : RecurrencePattern
	{
		/// <summary>
		/// _timeWithinHour caches the minutes and seconds of the start time past its hour; setting
		/// StartDateTime clears it.
		/// </summary>
		private DateTime _startDateTime;
		private TimeSpan? _timeWithinHour;

		[XmlIgnore]
		public virtual DateTime StartDateTime
		{
			get
			{
				return _startDateTime;
			}
			set
			{
				_startDateTime = value;
				_timeWithinHour = null;
			}
		}

		private TimeSpan TimeOfDay
		{
			get
			{
				return _startDateTime.TimeOfDay;
			}
		}

		private DateTime StartDate
		{
			get
			{
				return _startDateTime.Date;
			}
		}

		private TimeSpan TimeWithinHour
		{
			get
			{
				TimeSpan value;
				if (_timeWithinHour == null)
				{
					// For a start time of 09:25:30 the cached offset is 00:25:30.
					value = (TimeOfDay - TimeSpan.FromHours(TimeOfDay.Hours));
					_timeWithinHour = value;
				}
				else
				{
					value = _timeWithinHour.GetValueOrDefault();
				}

				return value;
			}
		}

		public virtual long StartDateTimeTicks
		{
			get
			{
				return _startDateTime.Ticks;
			}
			set
			{
				_startDateTime = new DateTime(value);
			}
		}

		/// <summary>
		/// The own start date is used and the startDate argument is ignored. With a start time of
		/// 09:25: a time of 08:00 on the start day gives the start itself, 10:10 gives 10:25, 10:25
		/// gives 11:25, and 10:40 gives 10:40 + 1h − 40m + 25m = 11:25.
		/// </summary>
		public override DateTime NextOccurrence(DateTime after, DateTime startDate)
		{
			DateTime result;
			DateTime hour = after;
			var timeWithinHour = TimeWithinHour;
			var afterTime = (after.TimeOfDay - TimeSpan.FromHours(after.TimeOfDay.Hours));
			if ((after.Date == StartDate)
			    && (after.TimeOfDay < TimeOfDay))
			{
				result = StartDateTime;
			}
			else if (timeWithinHour > afterTime)
			{
				result = hour + timeWithinHour - afterTime;
			}
			else if (timeWithinHour == afterTime)
			{
				result = hour + TimeSpan.FromHours(1);
			}
			else
			{
				result = hour + TimeSpan.FromHours(1) - afterTime + timeWithinHour;
			}

			return result;
		}

		/// <summary>
		/// Any day matches when the minutes and seconds equal the offset, but on the start day the
		/// time must also be at or after the start time; with a 09:25 start, 08:25 on that day
		/// fails.
		/// </summary>
		public override bool OccursOn(DateTime date, DateTime startDate)
		{
			TimeSpan hourTime = date.TimeOfDay - TimeSpan.FromHours(date.TimeOfDay.Hours);
			TimeSpan timeWithinHour = TimeWithinHour;
			if (date.Date == StartDate)
			{
				return (date.TimeOfDay >= TimeOfDay)
				       && (hourTime == timeWithinHour);
			}
			return hourTime == timeWithinHour;
		}

		public override string ToString()
		{
			// TotalMinutes can be fractional, for example 25.5 for an offset of 25 minutes 30
			// seconds.
			return $"on minute {TimeWithinHour.TotalMinutes} of every hour";
		}

		public override void Assign(Object source)
		{
			if (this != source)
			{
				base.Assign(source);
				HourlyRecurrencePattern pattern = (HourlyRecurrencePattern)source;
				// Going through the setter clears the cached offset so it is rebuilt from the
				// copied start.
				StartDateTime = pattern.StartDateTime;
			}
		}

		public override bool Equals(Object obj)
		{
			HourlyRecurrencePattern other = obj as HourlyRecurrencePattern;
			return (other != null)
			       && (StartDateTime == other.StartDateTime);
		}

		public override int GetHashCode()
		{
			return StartDateTime.GetHashCode();
		}
	}

	[Serializable]
	public class MonthlyRecurrencePattern : RecurrencePattern
	{
		/// <summary>
		/// A new instance uses specific-day mode with the current day of the month at construction.
		/// </summary>
		private Boolean _isSpecificDay = true;
		private Int32 _specificDay = DateTime.Today.Day;
		private WeekOfMonth _week;
		private DayOfWeek _day;

		public virtual bool IsSpecificDay
		{
			get { return _isSpecificDay; }
			set { _isSpecificDay = value; }
		}

		public virtual int SpecificDay
		{
			get { return _specificDay; }
			set { _specificDay = value; }
		}

		[XmlIgnore]
		public virtual WeekOfMonth Week
		{
			get
			{
				return _week;
			}
			set
			{
				_week = value;
			}
		}

		[XmlElement("Week")]
		public virtual string SerializableWeek
		{
			get
			{
				return Week.ToString();
			}
			set
			{
				// Week is stored in XML as its name text.
				Week = Util.EnumUtils.Convert(this, value, WeekOfMonth.First);
			}
		}

		[XmlIgnore]
		public virtual DayOfWeek Day
		{
			get
			{
				return _day;
			}
		}

		[XmlElement("Day")]
		public virtual DayOfWeek SerializableDay
		{
			get
			{
				return _day;
			}
			set
			{
				_day = value;
			}
		}

		[XmlIgnore]
		public virtual string SerializableDayOfWeek
		{
			get
			{
				return SerializableDay.ToString();
			}
			set
			{
				// Enum.Parse is case-sensitive here and throws ArgumentException for an unknown
				// day name.
				SerializableDay = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), value);
			}
		}

		/// <summary>
		/// This switches to weekday-of-month mode; SpecificDay is kept but ignored until
		/// IsSpecificDay is set again.
		/// </summary>
		public virtual void SetWeekAndDay(WeekOfMonth week, DayOfWeek day)
		{
			_week = week;
			_day = day;
			_isSpecificDay = false;
		}

		public override string ToString()
		{
			string result;
			if (IsSpecificDay)
			{
				result = $"on day {SpecificDay} of every month";
			}
			else
			{
				string wname = Week.ToString().ToLower();
				result = $"on the {wname} {Day} of every month";
			}
			return result;
		}

		public virtual int DayOfMonth(int year, int month)
		{
			int result;
			if (IsSpecificDay)
			{
				int daysInMonth = DateTime.DaysInMonth(year, month);
				// The day is capped at the month's length, so 31 gives 30 in a 30-day month and 28
				// in a 28-day February.
				result = Math.Min(SpecificDay, daysInMonth);
			}
			else
			{
				DateTime date;
				DayOfWeek weekDay;
				int first, day;
				DateTime last;
				DayOfWeek weekDay2;
				int day2;
				switch (Week)
				{
					case WeekOfMonth.Last:
						int daysInMonth = DateTime.DaysInMonth(year, month);
						last = new DateTime(year, month, daysInMonth);
						weekDay2 = last.DayOfWeek;
						// Example: a 30-day month ending on a Wednesday with Day set to Friday
						// gives 30 − (3 − 5) = 32. That is past the end, so 7 is subtracted to
						// give 25, the last Friday.
						day2 = daysInMonth - (weekDay2 - Day);
						if (day2 > daysInMonth)
						{
							day2 -= 7;
						}
						result = day2;
						break;

					case WeekOfMonth.First:
					case WeekOfMonth.Second:
					case WeekOfMonth.Third:
					case WeekOfMonth.Fourth:
						date = new DateTime(year, month, 1);
						weekDay = date.DayOfWeek;
						// Example: the 1st is a Tuesday and Day is Sunday, so 1 + 0 − 2 = −1,
						// which becomes 6; then (int)Week − 1 whole weeks are added.
						first = 1 + Day - weekDay;
						if (first < 1)
						{
							first += 7;
						}
						day = first + (((int)Week - 1) * 7);
						result = day;
						break;

					default:
						throw new InvalidOperationException("Unknown WeekOfMonth: " + Week);
				}
			}
			return result;
		}

		public override DateTime NextOccurrence(DateTime after, DateTime startDate)
		{
			DateTime date = after;
			int day = DayOfMonth(date.Year, date.Month);
			// When after is on or past this month's day, the next month is used instead; the
			// result is at midnight and startDate is ignored. With day 15, an after on the 10th
			// gives the 15th, and an after on the 15th gives the 15th of the next month.
			if (date.Day >= day)
			{
				date = date.AddMonths(1);
				day = DayOfMonth(date.Year, date.Month);
			}
			return new DateTime(date.Year, date.Month, day);
		}

		public override bool OccursOn(DateTime date, DateTime startDate)
		{
			// Only the day number is compared with this month's computed day.
			return (date.Day == DayOfMonth(date.Year, date.Month));
		}

		public override void Assign(Object source)
		{
			if (this != source)
			{
				base.Assign(source);
				MonthlyRecurrencePattern pattern = (MonthlyRecurrencePattern)source;
				_isSpecificDay = pattern._isSpecificDay;
				_specificDay = pattern._specificDay;
				_week = pattern._week;
				_day = pattern._day;
			}
		}

		public override bool Equals(Object obj)
		{
			MonthlyRecurrencePattern other = obj as MonthlyRecurrencePattern;
			return (other != null)
			       && (IsSpecificDay == other.IsSpecificDay)
			       && (SpecificDay == other.SpecificDay)
			       && (Week == other.Week)
			       && (Day == other.Day);
		}

		public override int GetHashCode()
		{
			return ZalvaTro.Base.HashHelper.GetHashCode(
			  IsSpecificDay,
			  SpecificDay,
			  Week,
			  Day
			);
		}
	}

	[Serializable]
	public class NoRange : RecurrenceRange
	{
		public override string ToString(RecurrencePattern pattern)
		{
			return "on " + ToString(StartDate);
		}

		public override bool Contains(DateTime date, RecurrencePattern pattern)
		{
			// The pattern is ignored; only the StartDate day is inside the range.
			return (StartDate == date.Date);
		}

		public override void IterateDates(DateTime start, RecurrencePattern pattern, DateIteration callback)
		{
			if (callback == null) { throw new ArgumentNullException("callback"); }
			bool goOn;
			// The callback is called once with start, whether or not start is inside the range,
			// and its flag is not used.
			callback(start, out goOn);
		}

		public override bool Equals(Object obj)
		{
			return base.Equals(obj)
			       && (obj is NoRange);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	[Serializable]
	public class OccurrenceCountRange : RecurrenceRange
	{
		/// <summary>
		/// A new range allows ten occurrences by default.
		/// </summary>
		private int _count = 10;

		public virtual int Count
		{
			get
			{
				return _count;
			}
			set
			{
				// A new value below 1 is rejected and the current count is kept.
				if (value < 1)
				{
					throw new ArgumentException("Invalid count: " + value);
				}
				_count = value;
			}
		}

		public override string ToString(RecurrencePattern pattern)
		{
			IList<DateTime> dates = Dates(pattern);
			// A last entry equal to DateTime.MaxValue gives "(0 occurrences)"; otherwise the
			// "until" date shown is the day after the last occurrence.
			if (dates[dates.Count - 1] != DateTime.MaxValue)
			{
				DateTime until = dates[dates.Count - 1].AddDays(1);
				return string.Format(
					"starting {0} until {1} ({2} occurrence{3})",
					ToString(StartDate),
					ToString(until),
					dates.Count,
					(dates.Count != 1) ? "s" : ""
				);
			}
			return "(0 occurrences)";
		}

		public override bool Contains(DateTime date, RecurrencePattern pattern)
		{
			DateTime day = date.Date;
			// The date is cut to its day and must also be one of the dates from Dates, so days
			// after the last counted occurrence are out.
			return ((StartDate <= day)
			        && pattern.OccursOn(day, StartDate))
			       && Dates(pattern).Any(d => d.Date == day);
		}

		public override void IterateDates(DateTime start, RecurrencePattern pattern, DateIteration callback)
		{
			if (callback == null) { throw new ArgumentNullException("callback"); }
			DateTime date = start;
			if (pattern != null)
			{
				// A start before StartDate, or one that is not an occurrence, is moved once to the
				// pattern's next occurrence.
				if (StartDate > date || !pattern.OccursOn(date, StartDate))
				{
					date = pattern.NextOccurrence(date, StartDate);
				}
			}
			// The callback runs at most Count times and stops early when it clears goOn; with a
			// null pattern, the same start is passed each time.
			for (int dx = 0; dx < Count; dx++)
			{
				bool goOn;
				callback(date, out goOn);
				if (!goOn) { break; }
				if (pattern != null)
				{
					date = pattern.NextOccurrence(date, StartDate);
				}
			}
		}

		public override void Assign(Object source)
		{
			if (this != source)
			{
				base.Assign(source);
				OccurrenceCountRange range = (OccurrenceCountRange)source;
				// This goes through the Count setter, so the copied value is checked again.
				Count = range.Count;
			}
		}

		public override bool Equals(Object obj)
		{
			return base.Equals(obj)
			       && (obj is OccurrenceCountRange)
			       && (Count == ((OccurrenceCountRange)obj).Count);
		}

		public override int GetHashCode()
		{
			return ZalvaTro.Base.HashHelper.GetHashCode(base.GetHashCode(), Count);
		}
	}
}
